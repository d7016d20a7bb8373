/*
 * Base screen controller for the app's UI scenes. Init sets the sleep timeout, wires the optional
 * message, back, confirm and cancel buttons to virtual handlers that subclasses override, and
 * starts with both panels hidden. Most serialized references are checked before use, but
 * BackPanelActive and BackCancel read panel_Back directly and need it set. LoadScene applies a
 * scene's orientation before loading it asynchronously. SceneData pairs a scene name with an
 * orientation for the inspector, and UIElementInfor holds a name plus per-key colour, text and
 * sprite tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{
    [SerializeField]
    private GameObject panel_Message;
    [SerializeField]
    private Text txt_Message;
    [SerializeField]
    private Button btn_MessageMakeSure;

    [SerializeField]
    private Button btn_Back;
    [SerializeField]
    private GameObject panel_Back;
    [SerializeField]
    private Button btn_BackMakeSure;
    [SerializeField]
    private Button btn_BackCancel;
    [SerializeField]
    private bool isNeverSleep;

    protected virtual void Init()
    {
        // With isNeverSleep set the screen stays on in this scene; otherwise the device setting
        // applies.
        Screen.sleepTimeout = (isNeverSleep ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting);

        if(btn_MessageMakeSure)
        {
            btn_MessageMakeSure.onClick.AddListener(() => { MessageMakeSure(); });
        }

        if (btn_Back)
        {
            btn_Back.onClick.AddListener(() => { Back(); });
        }

        if (btn_BackMakeSure)
        {
            btn_BackMakeSure.onClick.AddListener(() => { BackMakeSure(); });
        }

        if (btn_BackCancel)
        {
            btn_BackCancel.onClick.AddListener(() => { BackCancel(); });
        }

        if(panel_Message)
        {
            // An empty string hides the message panel, since ShowMessage ties visibility to the
            // text.
            ShowMessage(string.Empty);
        }

        if(panel_Back)
        {
            BackPanelActive = false;
        }
    }

    protected virtual void ShowMessage(string _infor)
    {
        if(txt_Message)
        {
            txt_Message.text = _infor;
        }

        if(panel_Message)
        {
            // Null or empty text hides the panel; any other text shows it.
            panel_Message.SetActive(!string.IsNullOrEmpty(_infor));
        }
    }

    protected virtual void MessageMakeSure()
    {
        if(panel_Message)
        {
            panel_Message.SetActive(false);
        }
    }

    protected bool BackPanelActive
    {
        get
        {
            return panel_Back.activeSelf;
        }
        set
        {
            panel_Back.SetActive(value);
        }
    }

    /// <summary>
    /// Without a back panel there is no confirmation step, and BackMakeSure runs at once.
    /// </summary>
    protected virtual void Back()
    {
        if(panel_Back)
        {
            panel_Back.SetActive(true);
        }
        else
        {
            BackMakeSure();
        }
    }

    /// <summary>
    /// Empty here; subclasses decide where confirming back leads.
    /// </summary>
    protected virtual void BackMakeSure()
    {
        
    }

    protected virtual void BackCancel()
    {
        panel_Back.SetActive(false);
    }

    protected void LoadScene(SceneData _sceneData)
    {
        // The orientation is set before the asynchronous load begins.
        Screen.orientation = _sceneData.SceneOrientation;
        SceneManager.LoadSceneAsync(_sceneData.SceneName);
    }
}

[Serializable]
public class SceneData
{
    public string SceneName;
    public ScreenOrientation SceneOrientation;
}

public class UIElementInfor
{
    public string name = string.Empty;
    public Dictionary<string, Color> colorParameters = new Dictionary<string, Color>();
    public Dictionary<string, string> textParameters = new Dictionary<string, string>();
    public Dictionary<string, Sprite> imageParameters = new Dictionary<string, Sprite>();
}
