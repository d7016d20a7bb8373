/*
 * Shows an asset's video page in a web container. Init builds the local page URL with the token,
 * marker id and file id, and the container's events drive the rest. A failed load switches to the
 * local error page, and a received key code can make the page run returnback. Page messages either
 * leave the scene or call a named page function. Leaving goes to the scan loading scene for
 * scanned assets, or home for book file list and e-book assets.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ARBookStore;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class VedioUIController : UIController
{
    [SerializeField]
    private SceneData scene_Home;
    [SerializeField]
    private SceneData scene_ScanLoading;

    [SerializeField]
    private WebContainer webContainer;

    private void Start()
    {
        Init();
    }

    protected override void Init()
    {
        base.Init();

        Screen.orientation = ScreenOrientation.LandscapeLeft;

        InitWebContainer();

        string url = LogicManager.LocalHtmlURL.Asset_Vedio;
        url = LogicManager.URLAddToken(url);
        url = LogicManager.URLAddMarkerID(url);
        url = LogicManager.URLAddFileID(url);
        webContainer.URL = url;
    }

    private void InitWebContainer()
    {
        webContainer.Init();
        webContainer.OnLoadComplete += WebLoadComplete;
        webContainer.OnReceivedKeyCode += WebReceivedKeyCode;
        webContainer.OnReceivedMessage += WebReceivedMessage;

        // The container's own back handling is off; this class reacts to key code 4 here and to
        // back messages from the page.
        webContainer.BackEnable = false;
    }

    private void WebLoadComplete(bool _success, string _url)
    {
        if (_success)
        {
           webContainer.Show();
        }
        else
        {
            // On failure the URL is switched to the local error page.
            webContainer.URL = LogicManager.LocalHtmlURL.Error;
        }
    }

    private void WebReceivedKeyCode(int _keyCode)
    {
        // returnback is only evaluated for key code 4 and when the current URL is neither the
        // error page nor the flash page.
        if (_keyCode == 4
            && !webContainer.URL.Contains("error.html")
            && !webContainer.URL.Contains("flash.html"))
        {
            webContainer.EvaluatingJavaScript("returnback()");
        }
    }

    private void WebReceivedMessage(string _head, Dictionary<string, string> _body)
    {
        switch (_head)
        {
            case "back":
            case "flashback":
                // Any other asset source leaves the current scene loaded.
                switch (LogicManager.CurrentAssetSource)
                {
                    case AssetSource.Scan:
                        LoadScene(scene_ScanLoading);
                        break;
                    case AssetSource.BookFileList:
                    case AssetSource.Ebook:
                        LoadScene(scene_Home);
                        break;
                }

                break;
            case "callback":
                // The dictionary indexer throws if the message carries no function entry.
                string _function = _body["function"];
                // Only a valid name is evaluated, with () appended: app.refresh runs as
                // app.refresh(), while alert(1) or an empty name is ignored.
                if (IsFunctionName(_function))
                {
                    webContainer.EvaluatingJavaScript(_function + "()");
                }
                break;
        }
    }

    /// <summary>
    /// Accepts dot-separated identifier parts, each starting with a letter, underscore or dollar
    /// sign followed by those or digits; a leading digit or trailing dot fails.
    /// </summary>
    private static bool IsFunctionName(string _name)
    {
        return !string.IsNullOrEmpty(_name)
            && Regex.IsMatch(_name, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
    }
}
