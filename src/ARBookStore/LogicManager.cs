/*
 * Holds the app's shared state in static fields: the settings and app data passed to Init, the
 * current book parsed from JSON, and the current asset chosen from that book's file list. The
 * nested classes build server URLs, local page URLs and JavaScript call strings from this state
 * each time they are read, so they follow later changes to the settings. Many members dereference
 * the stored settings or app data without a null check, so Init must run before them. Login and
 * SetServer change the settings and save them through PlayerPrefsHelper. The URLAdd methods append
 * query parameters taken from the current state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ARBookStore
{
	/// <summary>
	/// Read by the URL and script builders. LocalHtmlRoot is joined to page file names with no
	/// separator added, so it must end with its own separator.
	/// </summary>
	[System.Serializable]
	public class AppData
	{
		public string ServerURL;
		public string UpdateVersionURL;
		public string AboutURL;
		public string LocalHtmlRoot;
		public string AppVersion;
		public string DeviceUniqueIdentifier;
	}

    /// <summary>
    /// The user-editable settings. Login and SetServer change them and save the whole object with
    /// PlayerPrefsHelper.Set.
    /// </summary>
    [System.Serializable]
    public class AppLocalSettings
    {
        /// <summary>
        /// In GetServerURL this takes effect only when ServerAddress is also non-empty. When set,
        /// it also stops GetStartURL from skipping the login page.
        /// </summary>
        public bool UseCustomServer;
        public bool RememberMe;
        public string Token;
        public string ServerAddress;
        /// <summary>
        /// Kept as a string. When it is empty, GetServerURL builds the address with no port.
        /// </summary>
        public string ServerPort;
        /// <summary>
        /// GetFileURL puts the escaped file path directly after this value, so any separator must
        /// already be part of it.
        /// </summary>
        public string FileBaseURL;
        public string PostLogURL;
    }

	/// <summary>
	/// Filled by SetBook through JsonUtility, which maps JSON keys to these field names.
	/// </summary>
	[System.Serializable]
	public class BookDto
	{
		public string Name;
		public bool HasMarkerFile;
		public bool HasBarcode;
		public bool HasChapter;
		public string MarkerFile;
		public bool EnabledPremium;
		/// <summary>
		/// Searched by both PlayAsset methods, and turned into markers by MarkerManger.GetMarkers.
		/// </summary>
		public MarkerFileDto[] Files;
	}

    /// <summary>
    /// PlayAssetFromAssetsList picks an entry by File.Id, File.Name and MarkerId together.
    /// </summary>
    [System.Serializable]
	public class MarkerFileDto
    {
        public string MarkerId;
        public string Name;
        public string NFT;
        /// <summary>
        /// The square-barcode id. It becomes the marker's BarcodeID and is compared with the parsed
        /// QRCode in MultiARTrackedObjectManager.
        /// </summary>
        public int Barcode;
        /// <summary>
        /// The ending of File.Name decides whether the asset is treated as a Model or a Vedio.
        /// </summary>
        public ResourceDto File;
        public string Script;
        public bool HasQuestion;
		public bool Premium;
        public bool Disabled;
    }

    [System.Serializable]
    public class ResourceDto
    {
        public string Id;
        public string Name;
    }

    [System.Serializable]
    public class ModelHighlightData
    {
        public string ButtonName;
        public string ModelItemName;
    }

    [System.Serializable]
    public class ActiveBookResponse
	{
        public bool Success;
        public string Message;
    }

    public class ButtonsResponse
    {
        public ModelHighlightData[] Buttons;
    }

    public static class LogicManager
    {
        /// <summary>
        /// Both are null until Init sets them, and Init never replaces them once set.
        /// </summary>
        static AppLocalSettings appLocalSettings = null;
        static AppData appData = null;

        public static string CurrentBookID = string.Empty;
        /// <summary>
        /// Replaced as a whole by SetBook.
        /// </summary>
        public static BookDto CurrentBookData = new BookDto();//Current stored book data in JSON Format
        public static string CurrentBookMarkerFilePath = string.Empty;//Current stored Book Marker File
        /// <summary>
        /// Starts as an empty placeholder whose File is null, so the type derived from it is None
        /// until a PlayAsset method finds a match.
        /// </summary>
        public static MarkerFileDto CurrentAssetData = new MarkerFileDto();
        public static AssetSource CurrentAssetSource = AssetSource.Scan;//Current using  Asset Source
        public static AssetType CurrentAssetType = AssetType.Model;//Current using  Asset Type
        public static ScanTargetType CurrentScanTargetType = ScanTargetType.Asset;
        /// <summary>
        /// Names of the NFT markers that MarkerManger.GetMarkers turns into markers.
        /// </summary>
        public static List<string> CurrentBookMarkerFiles = new List<string>();

        public static string MarkerCachePath = string.Empty;

        /// <summary>
        /// The endpoint properties prefix GetServerURL, so they follow a custom server as soon as
        /// the settings change. About and UpdateVersion come from app data, and PostLog comes from
        /// the URL stored by Login.
        /// </summary>
        public static class ServerURL
        {
            public static string About { get { return appData.AboutURL; } }
			public static string GetBook { get { return GetServerURL() + "ebook/index.html"; } }
            public static string UpdateVersion { get { return appData.UpdateVersionURL; } }
            public static string BookQuest { get { return GetServerURL() + "AppService/GetMapping/"; } }
            public static string BookActive { get { return GetServerURL() + "AppService/ActiveBook/"; } }
            public static string PostLog { get { return appLocalSettings.PostLogURL; } }
        }

         /// <summary>
         /// Each page is LocalHtmlRoot followed by a fixed file name. Index and BookList give the
         /// same page.
         /// </summary>
         public static class LocalHtmlURL
        {
			public static string Index{ get{ return appData.LocalHtmlRoot + "index.html"; } }
			public static string Landing { get { return appData.LocalHtmlRoot + "landing.html"; } }
			public static string Start { get { return appData.LocalHtmlRoot + "start.html"; } }
			public static string Start_Help { get { return appData.LocalHtmlRoot + "userhelpfromstart.html"; } }
            public static string Login { get { return appData.LocalHtmlRoot + "login.html"; } }
            public static string Setting { get { return appData.LocalHtmlRoot + "setting.html"; } }
			public static string Register { get { return appData.LocalHtmlRoot + "register.html"; } }
			public static string MyBookList { get { return appData.LocalHtmlRoot + "mybook.html"; } }
			public static string Book { get { return appData.LocalHtmlRoot + "book.html"; } }
			public static string Book_EBook { get { return appData.LocalHtmlRoot + "book_resources_ebook.html"; } }

			public static string Book_ResourceList { get { return appData.LocalHtmlRoot + "book_resources.html"; } }
			public static string Book_Resource_Record { get { return appData.LocalHtmlRoot + "book_resources_log.html"; } }
			public static string Book_Resource_Statistics { get { return appData.LocalHtmlRoot + "book_resources_statistics.html"; } }
			public static string Book_QuestionList { get { return appData.LocalHtmlRoot + "book_questions.html"; } }
			public static string Book_Questions_Record { get { return appData.LocalHtmlRoot + "book_answers_log.html"; } }
			public static string Book_Questions_Statistics { get { return appData.LocalHtmlRoot + "book_answers_statistics.html"; } }
			public static string Book_Question { get { return appData.LocalHtmlRoot + "questionsingle.html"; } }
			public static string Asset_Vedio { get { return appData.LocalHtmlRoot + "flash.html"; } }
			public static string Asset_Question { get { return appData.LocalHtmlRoot + "question.html"; } }

			public static string Course { get { return appData.LocalHtmlRoot + "course.html"; } }
			public static string Course_Answers_Ranks { get { return appData.LocalHtmlRoot + "course_answers_ranks.html"; } }
			public static string Course_Answers_Statistics { get { return appData.LocalHtmlRoot + "course_answers_statistics.html"; } }

			public static string Course_Resources_Ranks { get { return appData.LocalHtmlRoot + "course_resources_ranks.html"; } }
			public static string Course_Resources_Statistics { get { return appData.LocalHtmlRoot + "course_resources_statistics.html"; } }
			public static string Course_AnswerLog_Statistics { get { return appData.LocalHtmlRoot + "Student_AnswerLog_Statistics.html"; } }
			public static string Course_ResourceLog_Statistics { get { return appData.LocalHtmlRoot + "Student_ResourceLog_Statistics.html"; } }

			public static string User { get { return appData.LocalHtmlRoot + "user.html"; } }
			public static string About { get { return appData.LocalHtmlRoot + "about.html"; } }
			public static string User_Help { get { return appData.LocalHtmlRoot + "userhelp.html"; } }

			public static string BookList{ get{ return appData.LocalHtmlRoot + "index.html"; } }
			public static string BookList_Categories{ get{ return appData.LocalHtmlRoot + "categories.html"; } }
			public static string Book_Detail{ get{ return appData.LocalHtmlRoot + "book_detail.html"; } }

			public static string Error { get { return appData.LocalHtmlRoot + "error.html"; } }
		}

        /// <summary>
        /// Builds JavaScript calls to run inside the web pages. Each value is placed between single
        /// quotes as it is, with no escaping.
        /// </summary>
        public static class RunningJS
        {
			public static string HomeInitJS{get{ return  string.Format("init('{0}','{1}','{2}')", GetServerURL(), appData.AppVersion, appData.DeviceUniqueIdentifier); }}
			/// <summary>
			/// Shows the device identifier in a weui alert dialog.
			/// </summary>
			public static string DeviceIDJS { get { return string.Format("weui.alert('设备编号：{0}')", appData.DeviceUniqueIdentifier); } }
            public static string ServerURL { get { return string.Format("init('{0}')", GetServerURL()); } }
        }

        /// <summary>
        /// Each field is set only while it is still null, so later calls cannot replace it. Passing
        /// null leaves the field open for a later call to fill.
        /// </summary>
        public static void Init(AppLocalSettings _appLocalSettings, AppData _appData)
        {
            if(appLocalSettings == null) {
                appLocalSettings = _appLocalSettings;
            }
            if(appData == null)
            {
                appData = _appData;
            }
        }

        /// <summary>
        /// Returns an empty string until both objects are set.
        /// </summary>
        static string GetServerURL()
        {
            if(appLocalSettings == null || appData == null) {
                return string.Empty;
            }
            // The custom server is used only when its flag is set and its address is non-empty.
            // Otherwise the configured appData.ServerURL is returned.
            if(appLocalSettings.UseCustomServer && !string.IsNullOrEmpty(appLocalSettings.ServerAddress)) {
                return string.IsNullOrEmpty(appLocalSettings.ServerPort)
                ? string.Format("http://{0}/",
                 appLocalSettings.ServerAddress, appLocalSettings.ServerPort)
                : string.Format("http://{0}:{1}/",
                appLocalSettings.ServerAddress, appLocalSettings.ServerPort);
            }
            return appData.ServerURL;
        }

        /// <summary>
        /// The file path is escaped as UTF-8 and then its slashes are restored so directory
        /// separators survive. Example: "models/a.mp4" escapes to "models%2fa.mp4" and comes back
        /// as "models/a.mp4", and a space, escaped to "+", becomes "%20" as a path needs. The replaces
        /// run over the whole URL, token included.
        /// </summary>
        public static string GetFileURL(string _file)
        {
            string url;
            // The token query is left out when the token is empty. When present, the token is
            // escaped like the path.
            if(string.IsNullOrEmpty(appLocalSettings.Token)) {
                url = string.Format("{0}{1}", appLocalSettings.FileBaseURL, EscapeURL_UTF8(_file));
            } else {
                url = string.Format("{0}{1}?token={2}", appLocalSettings.FileBaseURL, EscapeURL_UTF8(_file), EscapeURL_UTF8(appLocalSettings.Token));
            }
            return url.Replace("%2f", "/").Replace("%2F", "/").Replace("+", "%20");
        }

        /// <summary>
        /// The login page is skipped only when the default server is in use, RememberMe is set and
        /// a token exists. Only null is tested, so an empty token still passes this check.
        /// </summary>
        public static string GetStartURL()
        {
            if(!appLocalSettings.UseCustomServer
            && appLocalSettings.RememberMe
            && appLocalSettings.Token != null) {
                // Opens the book list directly, carrying the saved token.
                return LocalHtmlURL.MyBookList.SetQueryParam("token", appLocalSettings.Token);
            }

            return LocalHtmlURL.Login;
        }

        /// <summary>
        /// Builds the form fields for a log post. It needs a current asset whose File is set.
        /// </summary>
        public static Dictionary<string, string> GetPostLogData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("fileId", CurrentAssetData.File.Id);
            data.Add("token", appLocalSettings.Token);
            return data;
        }

        public static void Login(string _token, string _log, string _path)
        {
            appLocalSettings.Token = _token;
            appLocalSettings.PostLogURL = _log + "/";
            appLocalSettings.FileBaseURL = _path;
            PlayerPrefsHelper.Set(appLocalSettings);
        }

        /// <summary>
        /// make current target scan is book
        /// </summary>
        public static void StartScanBook()
        {
            CurrentScanTargetType = ScanTargetType.Book;
        }

        /// <summary>
        /// set current book marker file path, make current target scan is asset
        /// </summary>
        public static void StartScanAsset(string _path)
        {
            // An empty path falls back to the marker file named in the current book's data.
            CurrentBookMarkerFilePath = _path;
            if(string.IsNullOrEmpty(CurrentBookMarkerFilePath)) {
                CurrentBookMarkerFilePath = CurrentBookData.MarkerFile;
            }
            CurrentScanTargetType = ScanTargetType.Asset;
        }

        /// <summary>
        /// All files are scanned, so the last match wins. With no match the previous
        /// CurrentAssetData stays and its type is derived again; with none before, the type is None.
        /// </summary>
        public static void PlayAssetFromAssetsList(string _fileID, string _fileName, string _markerID)
        {
            foreach(var file in CurrentBookData.Files) {
                if(file.File.Id == _fileID && file.File.Name == _fileName && file.MarkerId == _markerID) {
                    CurrentAssetData = file;
                }
            }
            
            CurrentAssetSource = AssetSource.BookFileList;
            // A file name ending in android, ios or windows (case-sensitive) is a Model, and any
            // other name is a Vedio. For example, "car_android" is a Model and "intro.mp4" is a
            // Vedio.
            CurrentAssetType = CurrentAssetData.File == null ? AssetType.None
                : System.Text.RegularExpressions.Regex.IsMatch(CurrentAssetData.File.Name, "(android|ios|windows)$")
				? AssetType.Model : AssetType.Vedio;
        }

        /// <summary>
        /// Matches on part of the name, so the last file whose name contains _fileName wins. An
        /// empty _fileName is contained in every name and selects the last file.
        /// </summary>
        public static void PlayAssetFromEBook(string _fileName)
        {
            foreach(var file in CurrentBookData.Files) {
                if(file.File.Name.Contains(_fileName)) {
                    CurrentAssetData = file;
                }
            }
            
            CurrentAssetSource = AssetSource.Ebook;
            CurrentAssetType = CurrentAssetData.File == null ? AssetType.None
                : System.Text.RegularExpressions.Regex.IsMatch(CurrentAssetData.File.Name, "(android|ios|windows)$")
				? AssetType.Model : AssetType.Vedio;
        }

        /// <summary>
        /// Changes the server and remember-me settings together and saves them at once.
        /// </summary>
        public static void SetServer(string _address, string _port, bool _isCustomServer, bool _isRememberUser)
        {
            appLocalSettings.ServerAddress = _address;
            appLocalSettings.ServerPort = _port;
            appLocalSettings.UseCustomServer = _isCustomServer;
            appLocalSettings.RememberMe = _isRememberUser;
            PlayerPrefsHelper.Set(appLocalSettings);
        }

        /// <summary>
        /// Replaces only the book. CurrentAssetData keeps the asset chosen from the previous book
        /// until a PlayAsset method runs.
        /// </summary>
        public static void SetBook(string _bookID, string _bookData)
        {
            CurrentBookID = _bookID;
			CurrentBookData = JsonUtility.FromJson<BookDto>(_bookData);
        }

        /// <summary>
        /// Each URLAdd method returns the URL unchanged when its value is missing. Otherwise it
        /// passes the URL through SetQueryParam with the named key.
        /// </summary>
        public static string URLAddToken(string _url)
        {
            if(appLocalSettings != null) {
                if(!string.IsNullOrEmpty(appLocalSettings.Token)) {
                    _url = _url.SetQueryParam("token", appLocalSettings.Token);
                }
            }
            return _url;
        }

        public static string URLAddBookID(string _url)
        {
            if(!string.IsNullOrEmpty(CurrentBookID)) {
                _url = _url.SetQueryParam("id", CurrentBookID);
            }
            return _url;
        }

        public static string URLAddFileID(string _url)
        {
            if(CurrentAssetData != null && CurrentAssetData.File != null) {
                if(!string.IsNullOrEmpty(CurrentAssetData.File.Id)) {
                    _url = _url.SetQueryParam("fileId", CurrentAssetData.File.Id);
                }
            }
            return _url;
        }

        public static string URLAddMarkerID(string _url)
        {
            if(CurrentAssetData != null) {
                if(!string.IsNullOrEmpty(CurrentAssetData.MarkerId)) {
                    _url = _url.SetQueryParam("markerId", CurrentAssetData.MarkerId);
                }
            }
            return _url;
        }

        /// <summary>
        /// The bool becomes "True" or "False".
        /// </summary>
        public static string URLAddUseCustomServer(string _url)
        {
            if(appLocalSettings != null) {
                _url = _url.SetQueryParam("useCustomServer", appLocalSettings.UseCustomServer.ToString());
            }
            return _url;
        }

        /// <summary>
        /// Adds both ip and port as long as the settings exist, even when they are empty.
        /// </summary>
        public static string URLAddServerAddressAndPort(string _url)
        {
            if(appLocalSettings != null) {
                _url = _url.SetQueryParam("ip", appLocalSettings.ServerAddress);
                _url = _url.SetQueryParam("port", appLocalSettings.ServerPort);
            }
            return _url;
        }

        public static string URLAddRememberMe(string _url)
        {
            if(appLocalSettings != null) {
                _url = _url.SetQueryParam("rememberMe", appLocalSettings.RememberMe.ToString());
            }
            return _url;
        }

        /// <summary>
        /// Form-style escaping turns spaces into "+" and slashes into "%2f". GetFileURL reverses
        /// both for paths.
        /// </summary>
        static string EscapeURL_UTF8(string _url)
        {
            return WWW.EscapeURL(_url, System.Text.Encoding.UTF8);
        }
	}
}
