/*
 * Runs the home screen, where a web container shows local HTML pages and the pages send commands
 * back to Unity. Start calls Init, which locks the screen to portrait, sets up LogicManager from
 * AppData and saved settings, hooks the container's events, and then opens the remembered page or
 * the landing page. WebReceivedMessage routes each message head to page navigation, LogicManager
 * calls, scene loads, or one of two coroutines that fetch book data or check an e-book page. The
 * static currentUrl outlives this component, so a page remembered before a scene change is loaded
 * again when the home screen starts.
 */
using UnityEngine;
using System.Collections;
using ARBookStore;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 主页的控制类
/// </summary>
public class HomeUIController : UIController {

    #region Serialize Fields

    /// <summary>
    /// 扫描加载界面的场景数据
    /// </summary>
    [SerializeField]
    private SceneData scene_ScanLoading;

    /// <summary>
    /// 扫描界面的场景数据
    /// </summary>
    [SerializeField]
    private SceneData scene_Scan;

    /// <summary>
    /// 播放视频界面的场景数据
    /// </summary>
    [SerializeField]
    private SceneData scene_Vedio;

    /// <summary>
    /// 播放模型界面的场景数据
    /// </summary>
    [SerializeField]
    private SceneData scene_Model;

    /// <summary>
    /// 应用数据类
    /// </summary>
    [SerializeField]
    private AppData appData;

    /// <summary>
    /// 加载界面的旋转图片对象
    /// </summary>
    [SerializeField]
    private GameObject image_Loading;

    /// <summary>
    /// 前端网页容器
    /// </summary>
    [SerializeField]
    private WebContainer webContainer;

    #endregion

    /// <summary>
    /// Only WebLoadComplete writes this field, and only for successful loads outside the excluded
    /// pages. Init and the "reload" message both read it.
    /// </summary>
    private static string currentUrl = string.Empty;

    #region Unity Main Functions

    private void Start() {
        Init();
    }

    private void Update() {
        // 使加载界面的旋转图片对象在Z轴旋转
        if (image_Loading.activeSelf) {
            // Turns the image 10 degrees around Z each frame it is shown, so the spin speed
            // depends on the frame rate.
            image_Loading.transform.Rotate(new Vector3(0, 0, 90), 10);
        }
    }

    #endregion

    #region Override Functions

    protected override void Init() {
        base.Init();

        // 强制竖屏
        Screen.orientation = ScreenOrientation.Portrait;

        // LogicManager is set up before LocalHtmlURL is read below, and the event handlers are
        // attached before the first URL is assigned.
        InitLogicManager();
        InitWebContainer();
        
        // Empty only on the first start in the process. Later starts reopen the last remembered
        // content page.
        if (string.IsNullOrEmpty(currentUrl)) {
            currentUrl = LogicManager.LocalHtmlURL.Landing;
        }
        webContainer.URL = currentUrl;
    }

    #endregion

    #region Private Functions

    private void InitLogicManager() {
        // 获得本地文件根目录
        // Pages always load from the Android asset root.
        var path = "file:///android_asset";

        appData.LocalHtmlRoot = path + "/" + appData.LocalHtmlRoot;
        appData.DeviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;

        // Passes the settings stored under the key "default" together with the updated appData.
        LogicManager.Init(PlayerPrefsHelper.Get<AppLocalSettings>("default"), appData);
    }

    private void InitWebContainer() {
        webContainer.Init();

        webContainer.OnLoadComplete += WebLoadComplete;
        webContainer.OnReceivedKeyCode += WebReceivedKeyCode;
        webContainer.OnReceivedMessage += WebReceivedMessage;
    }

    #endregion

    #region Events

    // 当网页加载成功或者失败回调的函数
    private void WebLoadComplete(bool _success, string _url) {

        // A failed load switches to the error page. The loading image is hidden in both cases.
        if (_success) {
            // load local html success
            if (!string.IsNullOrEmpty(_url) &&
                !_url.Contains(LogicManager.LocalHtmlURL.Error) &&
                !_url.Contains(LogicManager.LocalHtmlURL.Setting) &&
                !_url.Contains(LogicManager.LocalHtmlURL.Start) &&
                !_url.Contains(LogicManager.LocalHtmlURL.Start_Help) &&
                !_url.Contains(LogicManager.LocalHtmlURL.Landing) &&
                !_url.Contains("404.html") &&
                !_url.Contains("chromewebdata")) {
                // The checks are substring matches, so any URL that contains one of the excluded
                // names is never remembered. Reload and the next Init then return to a content
                // page, not to error, setting, start, help or landing pages.
                currentUrl = _url;
            }
        } else {
            // load local html failed
            webContainer.URL = LogicManager.LocalHtmlURL.Error;
        }

        // 加载界面的旋转图片消失
        image_Loading.SetActive(false);
    }

    // 当捕获到原生层接收到(Android or iOS)系统消息值的回调函数
    private void WebReceivedKeyCode(int _keyCode) {
        // android原生 KEYCODE_BACK键值 = 4
        if (_keyCode == 4) {
            // On the error and flash pages the back key does nothing. Elsewhere the page's own
            // returnback() function handles it.
            if (!webContainer.URL.Contains("error.html") && !webContainer.URL.Contains("flash.html")) {
                webContainer.EvaluatingJavaScript("returnback()");
            }
        }
    }

    // 当捕获到原生层接收消息值的回调函数
    private void WebReceivedMessage(string _head, Dictionary<string, string> _body) {
        // Unknown heads do nothing. Required body keys are read with the indexer, so a message
        // that lacks one throws KeyNotFoundException.
        switch (_head) {
            case "exit":
                {
                    // 退出应用程序
                    Application.Quit();
                    break;
                }
            case "back":
                {
                    // 返回书本界面
                    webContainer.URL = LogicManager.URLAddToken(LogicManager.URLAddBookID(LogicManager.LocalHtmlURL.Book));
                    break;
                }
            case "runjs":
                {
                    // Only the "init" function name injects script. Other names are ignored.
                    if (_body["function"] == "init") {
                        webContainer.EvaluatingJavaScript(LogicManager.RunningJS.HomeInitJS);
                    }
                    break;
                }
            case "start":
                {
                    webContainer.URL = LogicManager.GetStartURL();
                    break;
                }
            case "updateversion":
                {
                    Application.OpenURL(LogicManager.ServerURL.UpdateVersion);
                    break;
                }
            case "setting":
                {
                    // Adds the custom-server flag, the address and port, and remember-me to the
                    // settings URL, in that order.
                    var url = LogicManager.LocalHtmlURL.Setting;
                    url = LogicManager.URLAddUseCustomServer(url);
                    url = LogicManager.URLAddServerAddressAndPort(url);
                    url = LogicManager.URLAddRememberMe(url);

                    webContainer.URL = url;
                    break;
                }
            case "token":
                {
                    // Logs in first, so the book list URL is built with the token from this
                    // message.
                    LogicManager.Login(_body["token"], _body["log"] , _body["path"]);
                    webContainer.URL = LogicManager.URLAddToken(LogicManager.LocalHtmlURL.MyBookList);
                    break;
                }
            case "about":
                {
                    Application.OpenURL(LogicManager.ServerURL.About);
                    break;
                }
            case "systeminfo":
                {
                    webContainer.EvaluatingJavaScript(LogicManager.RunningJS.DeviceIDJS);
                    break;
                }
            case "server":
                {
                    // Each flag is true only when its key is present with the value "on". A
                    // missing key counts as false, unlike ip and port, which must be present.
                    LogicManager.SetServer(_body["ip"], _body["port"],
                        _body.Any(o => o.Key == "useCustomServer" && o.Value == "on"),
                        _body.Any(o => o.Key == "rememberMe" && o.Value == "on"));

                    webContainer.EvaluatingJavaScript(LogicManager.RunningJS.ServerURL);
                    break;
                }
            case "reload":
                {
                    webContainer.URL = currentUrl;
                    break;
                }
            case "getbook":
                {
                    Application.OpenURL(LogicManager.ServerURL.GetBook);
                    break;
                }
            case "add_book_by_qr":
                {
                    LogicManager.StartScanBook();
                    LoadScene(scene_Scan);
                    break;
                }
            case "send_book_info":
                {
                    // Starting the coroutine by name passes the book id as its one argument and
                    // lets StopCoroutine("GetBook") cancel it.
                    StartCoroutine("GetBook", _body["bookid"]);
                    break;
                }
            case "scan_book":
                {
                    LogicManager.StartScanAsset(_body.GetValue("file"));
                    LoadScene(scene_ScanLoading);
                    break;
                }
            case "ebook":
                {
                    var arg = _body["arg"];

                    // Keeps the text before the last "Upload" and adds index.html, so
                    // "a/b/Upload/c.png" becomes "a/b/index.html". Without "Upload", LastIndexOf
                    // returns -1 and Substring throws.
                    var url = arg.Substring(0, arg.LastIndexOf("Upload")) + "index.html";
                    StartCoroutine("GetEBook", url);
                    break;
                }
            case "file":
                {
                    LogicManager.PlayAssetFromAssetsList(_body["fileId"], _body["value"], _body["markerId"]);

                    // LogicManager sets the asset type. Asset types other than Model and Vedio
                    // load no scene.
                    switch (LogicManager.CurrentAssetType) {
                        case AssetType.Model:
                            LoadScene(scene_Model);
                            break;
                        case AssetType.Vedio:
                            LoadScene(scene_Vedio);
                            break;
                    }
                    break;
                }
            case "file2":
                {
                    // Removes the extension, so "pages/clip.mp4" becomes "pages/clip". An href
                    // without a dot makes Substring throw.
                    LogicManager.PlayAssetFromEBook(_body["href"].Substring(0, _body["href"].LastIndexOf('.')));
                    switch (LogicManager.CurrentAssetType) {
                        case AssetType.Model:
                            LoadScene(scene_Model);
                            break;
                        case AssetType.Vedio:
                            LoadScene(scene_Vedio);
                            break;
                    }
                    break;
                }
            // This head is accepted with no action.
            case "WebReceivedKeyCode":
                {
                    break;
                }
           case "CleanCache":
                {
                    // Clears Unity's cache of downloaded asset bundles.
                    Caching.CleanCache();
                    break;
                }
        }
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// 获得图书
    /// </summary>
    /// <param name="_bookID">图书的唯一标识</param>
    private IEnumerator GetBook(string _bookID) {
        // Adds the book id to the request URL, then the token.
        var _questUrl = LogicManager.ServerURL.BookQuest + _bookID;
        _questUrl = LogicManager.URLAddToken(_questUrl);

        var _request = new WWW(_questUrl);
        yield return _request;
        // Only an error-free response is passed to SetBook. A failure is only logged.
        if (string.IsNullOrEmpty(_request.error)) {
            LogicManager.SetBook(_bookID, _request.text);
        }
        else {
            Debug.Log("Book::" + _request.error);
        }
    }

    private IEnumerator GetEBook(string _url) {
        var _request = new WWW(_url.Encode());

        yield return _request;
        // The e-book counts as missing on a request error, a status header containing 404, or a
        // page titled 404. The page then shows an alert and stays where it is.
        if (!string.IsNullOrEmpty(_request.error) ||
            _request.responseHeaders.Any(o => o.Key.ToLower() == "status" && o.Value.Contains("404")) || 
            _request.text.Contains("<title>404</title>")) {
            webContainer.EvaluatingJavaScript("weui.alert('电子书制作中')");
            yield break;
        }
        else {
            // Opens the same encoded URL that the check requested.
            webContainer.URL = _url.Encode();
        }
    }

    #endregion

}
