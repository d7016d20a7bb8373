/*
 * Prepares the AR scan screen by downloading the current book's marker archive, unpacking it into
 * the temporary cache folder and then loading the scan scene. Any failure shows a retry message,
 * and confirming it runs StartAR again through MessageMakeSure. When the book has no marker file
 * path, the download is skipped and the scan scene loads at once. Unpacking stores the marker
 * names and the path of the last written file in LogicManager for the scan scene to read.
 */
using System;
using System.Collections;
using System.IO;
using ARBookStore;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

public class ScanLoadUIController : UIController
{
    [SerializeField]
    private SceneData scene_Scan;

    private void Start()
    {
        Init();
    }

    protected override void Init()
    {
        base.Init();

        Screen.orientation = ScreenOrientation.LandscapeLeft;

        StartAR();
    }

    /// <summary>
    /// Confirming the retry message starts the whole download again.
    /// </summary>
    protected override void MessageMakeSure()
    {
        base.MessageMakeSure();

        StartAR();
    }

    private void StartAR()
    {
        // Without a book ID there is nothing to fetch, so only the retry message is shown.
        if (string.IsNullOrEmpty(LogicManager.CurrentBookID))
        {
            ShowMessage("下载出现异常，点击确定重试");
            return;
        }

        if (string.IsNullOrEmpty(LogicManager.CurrentBookMarkerFilePath))
        {
            LoadScene(scene_Scan);
            return;
        }

        string _url = LogicManager.GetFileURL(LogicManager.CurrentBookMarkerFilePath);
        // The coroutine is started by name, with the URL as its single argument.
        StartCoroutine("RequestNFT", _url);
    }

    IEnumerator RequestNFT(string _url)
    {
        WWW _request = new WWW(_url);
        yield return _request;
        if (string.IsNullOrEmpty(_request.error))
        {
            using (var memoryStream = new MemoryStream(_request.bytes))
            {
                using (var zipStream = new ZipInputStream(memoryStream))
                {
                    // The name list is cleared before reading, so afterwards it holds only the
                    // markers from this archive.
                    LogicManager.CurrentBookMarkerFiles.Clear();
                    try
                    {
                        ZipEntry entry;
                        while ((entry = zipStream.GetNextEntry()) != null)
                        {
                            string _entryPath = Path.Combine(Application.temporaryCachePath, entry.Name);
                            // An entry whose combined path resolves outside the cache folder is
                            // skipped and never written.
                            if (IsInsideFolder(_entryPath, Application.temporaryCachePath) == false)
                                continue;
                            // A folder entry holds no marker; the folders of each file are made
                            // before it is written.
                            if (entry.IsDirectory)
                                continue;

                            // Marker name is the entry name without its last extension; an entry
                            // with none keeps its whole name.
                            string _name = Path.ChangeExtension(entry.Name, null);
                            if (LogicManager.CurrentBookMarkerFiles.Contains(_name) == false)
                                LogicManager.CurrentBookMarkerFiles.Add(_name);

                            // Updated for every file, so after the loop it holds the path of the
                            // last file written.
                            LogicManager.MarkerCachePath = _entryPath;
                            Directory.CreateDirectory(Path.GetDirectoryName(LogicManager.MarkerCachePath));
                            // The buffer is sized by the stream's Length and filled from the
                            // current entry's data.
                            byte[] dataByte = new byte[zipStream.Length];
                            zipStream.Read(dataByte, 0, (int)zipStream.Length);
                            File.WriteAllBytes(LogicManager.MarkerCachePath, dataByte);
                        }
                    }
                    catch
                    {
                        ShowMessage("下载出现异常，点击确定重试");
                        yield break;
                    }
                }
            }

            // Reached only when unpacking succeeded; after an error the screen stays with the
            // message, and confirming it retries.
            LoadScene(scene_Scan);
        }
        else
        {
            // A failed download shows the retry message and stays on this screen.
            ShowMessage("下载出现异常，点击确定重试");
        }
    }

    /// <summary>
    /// The folder gets exactly one trailing separator before the ordinal, case-sensitive prefix
    /// check, so "/cache/a" counts as inside "/cache" but "/cache2/a" does not.
    /// </summary>
    private static bool IsInsideFolder(string _path, string _folder)
    {
        string _fullPath = Path.GetFullPath(_path);
        string _fullFolder = Path.GetFullPath(_folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return _fullPath.StartsWith(_fullFolder, StringComparison.Ordinal);
    }
}
