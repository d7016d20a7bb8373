/*
 * Wraps a UniWebView component behind a smaller interface and raises its load, message and key
 * events again through its own delegates. The component stays disabled until Init adds and
 * configures the web view, so Init must run before URL or any other member that uses the view.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class WebContainer : MonoBehaviour 
{
    #region Private Variables
    private UniWebView webView;
    #endregion

    #region Public Variables
    //Event
    public BoolDelegate OnLoadComplete;
    public IntDelegate OnReceivedKeyCode;
    public MessageDelegate OnReceivedMessage;
    public ShouldClose OnShouldClose;

    public string URL
    {
        // Reading returns the view's current URL; assigning starts a load rather than storing the
        // value.
        get { return webView.currentUrl; }
        set { webView.Load(value); }
    }
    #endregion

    #region Unity Function
    void Awake()
    {
        // Stays disabled until Init has created the web view.
        base.enabled = false;
    }
    #endregion

    #region Public Function
    public void Init()
    {
        webView = this.gameObject.AddComponent<UniWebView>();
        webView.OnLoadComplete += OnWebViewLoadComplete;
        webView.OnReceivedMessage += OnWebViewReceivedMessage;
        webView.OnReceivedKeyCode += OnWebViewReceivedKeyCode;
        // JavaScript results are ignored, and requests to close the view are always allowed.
        webView.OnEvalJavaScriptFinished += (w, r) => { return; };
        webView.OnWebViewShouldClose += (w) => { return true; };
        webView.backButtonEnable = false;       //解决返回键重复调用的问题
        // Zero insets on every edge.
        webView.insets = new UniWebViewEdgeInsets( 0,0,0,0 );
        webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        base.enabled = true;
    }

    public void EvaluatingJavaScript(string _js)
    {
        webView.EvaluatingJavaScript(_js);
    }

    public void Show()
    {
        webView.Show(false, UniWebViewTransitionEdge.None, 0.4f,null);
    }

    public void Hide()
    {
        webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f,null);
    }

    public void CleanCache()
    {
        webView.CleanCache();
    }

    public void Stop()
    {
        webView.Stop();
    }

    public bool BackEnable
    {
        get { return webView.backButtonEnable; }
        set { webView.backButtonEnable = value; }
    }
    #endregion

    #region Private Function
    private void OnWebViewLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        if (OnLoadComplete != null)
        {
            // The error message is dropped; listeners get the success flag and the URL read at
            // completion.
            OnLoadComplete(success, webView.currentUrl);
        }
    }

    private void OnWebViewReceivedMessage (UniWebView webView, UniWebViewMessage message)
    {
        if (OnReceivedMessage != null)
        {
            // The message path becomes the head, and its arguments are copied into a new
            // dictionary for the listener.
            string head = message.path;
            Dictionary<string, string> body = new Dictionary<string, string>(message.args);
            OnReceivedMessage(head, body);
        }
    }

    private void OnWebViewReceivedKeyCode(UniWebView webView, int keyCode)
    {
        if (OnReceivedKeyCode != null)
        {
            // Forwards the key code unchanged, only when a listener is attached.
            OnReceivedKeyCode(keyCode);
        }
    }
    #endregion

    #region Delegate
    public delegate void BoolDelegate(bool _success,string _url);

    public delegate void IntDelegate(int _value);

    public delegate void MessageDelegate(string _head, Dictionary<string,string > _body);

    public delegate bool ShouldClose();
    #endregion
}
