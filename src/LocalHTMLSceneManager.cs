/*
 * Opens a UniWebView that shows either a bundled file from the streaming assets folder or an
 * inline HTML string. Both load methods get the view from CreateWebView and then show it without
 * an animated transition.
 */
using UnityEngine;

public class LocalHTMLSceneManager : MonoBehaviour {
    public string fileName;
    public string htmlText;

    public void LoadFromFile()
    {
        UniWebView webView = CreateWebView();
        webView.url = UniWebViewHelper.streamingAssetURLForPath(fileName);
        webView.Load();
        webView.Show(false,UniWebViewTransitionEdge.None,0.4f,null);
    }

    public void LoadFromText()
    {
        UniWebView webView = CreateWebView();
        webView.LoadHTMLString(htmlText, null);
        webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
    }

    /// <summary>
    /// Reuses the scene object named WebView if one exists, else creates it, and adds a new
    /// UniWebView component with its toolbar on each time it is called.
    /// </summary>
    UniWebView CreateWebView() 
    {
        GameObject webObject = GameObject.Find("WebView");
        if (webObject == null)
        {
            webObject = new GameObject("WebView");
        }
        UniWebView webView = webObject.AddComponent<UniWebView>();
        webView.toolBarShow = true;
        return webView;
    }
}
