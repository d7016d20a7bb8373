// Stand-in for the UniWebView plug-in, a native web view that can't be had here. A load finishes in
// the next frame and prints `page: URL`; file:///android_asset/X is read from the streaming assets.
// The console's `uniwebview://path?k=v` lines and `key N` reach the newest shown web view.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public struct UniWebViewEdgeInsets
{
    public int top, left, bottom, right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

public class UniWebViewMessage
{
    public string rawMessage, scheme, path;
    public Dictionary<string, string> args = new Dictionary<string, string>();

    /// <summary>Parses scheme://path?k=v&amp;…, URL-decoding the values.</summary>
    public UniWebViewMessage(string rawMessage)
    {
        this.rawMessage = rawMessage;
        var schemeEnd = rawMessage.IndexOf("://", StringComparison.Ordinal);
        scheme = rawMessage.Substring(0, schemeEnd);
        var rest = rawMessage.Substring(schemeEnd + 3).Split('?', 2);
        path = Uri.UnescapeDataString(rest[0]);
        foreach (var pair in rest.Length > 1 ? rest[1].Split('&', StringSplitOptions.RemoveEmptyEntries) : new string[0])
        {
            var kv = pair.Split('=', 2);
            args[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : string.Empty;
        }
    }
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void ReceivedKeyCodeDelegate(UniWebView webView, int keyCode);
    public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event ReceivedKeyCodeDelegate OnReceivedKeyCode;
    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;

    static readonly List<UniWebView> shown = new List<UniWebView>();
    static readonly List<UniWebView> loading = new List<UniWebView>();

    public string url;
    public bool backButtonEnable = true;
    public bool toolBarShow;
    public UniWebViewEdgeInsets insets;

    WWW request;
    string html;

    static UniWebView()
    {
        Player.BusyChecks.Add(() => loading.Any(v => v));
    }

    public string currentUrl { get; private set; } = string.Empty;

    public void Load() => Load(url);

    public void Load(string aUrl)
    {
        url = currentUrl = aUrl;
        html = null;
        request = aUrl.StartsWith("http") ? new WWW(aUrl) : null;
        loading.Add(this);
    }

    public void LoadHTMLString(string htmlString, string baseUrl)
    {
        currentUrl = baseUrl ?? string.Empty;
        html = htmlString;
        request = null;
        loading.Add(this);
    }

    public void Stop() => loading.Remove(this);

    /// <summary>A load ends in the frame after it began, or when its download is done.</summary>
    void Update()
    {
        if (!loading.Contains(this) || request != null && !request.isDone)
            return;
        loading.Remove(this);
        string error = null;
        if (html != null)
            Player.Print("html: " + Regex.Match(html, "<title>(.*?)</title>").Groups[1].Value);
        else
        {
            var file = currentUrl.StartsWith("file:///android_asset/")
                ? Path.Combine(Application.streamingAssetsPath, currentUrl.Substring(22).Split('?', '#')[0]) : null;
            error = request != null ? request.error : File.Exists(file) ? null : "net::ERR_FILE_NOT_FOUND";
            Player.Print(error == null ? "page: " + currentUrl : $"page failed: {currentUrl} ({error})");
        }
        OnLoadComplete?.Invoke(this, error == null, error);
    }

    public void Show(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
    {
        shown.Remove(this);
        shown.Add(this);
        finishAction?.Invoke();
    }

    public void Hide(bool fade, UniWebViewTransitionEdge direction, float duration, Action finishAction)
    {
        shown.Remove(this);
        finishAction?.Invoke();
    }

    public void EvaluatingJavaScript(string javaScript) => Player.Print("js: " + javaScript);

    public void CleanCache() => Player.Print("webview cache cleaned");

    void OnDestroy()
    {
        shown.Remove(this);
        loading.Remove(this);
    }

    static UniWebView Newest => shown.LastOrDefault(v => v) ?? throw new InvalidOperationException("No web view is shown");

    /// <summary>A message from the page of the newest shown web view.</summary>
    internal static void Receive(string rawMessage)
    {
        var view = Newest;
        view.OnReceivedMessage?.Invoke(view, new UniWebViewMessage(rawMessage));
    }

    /// <summary>A device key; with the back button enabled, key 4 also closes the view when allowed.</summary>
    internal static void ReceiveKey(int keyCode)
    {
        var view = Newest;
        view.OnReceivedKeyCode?.Invoke(view, keyCode);
        if (keyCode == 4 && view.backButtonEnable && (view.OnWebViewShouldClose?.Invoke(view) ?? true))
        {
            view.Hide(false, UniWebViewTransitionEdge.None, 0, null);
            DestroyImmediate(view);
        }
    }

    internal override string Describe() => $" webview={(shown.Contains(this) ? "shown" : "hidden")} url={currentUrl}";
}
