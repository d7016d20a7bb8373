/*
 * Runs the model viewing screen. It downloads the current asset's bundle, instantiates its main
 * object, and records what the tool toggles need: the original materials of each renderer, the
 * structure entries, the explosion start and end positions, and the animation clip names. Init
 * connects every toggle and list to a handler and then starts LoadModel and PostLogQuest. Until
 * loading ends the handlers find these collections empty, so they behave as if the model had no
 * structure, explosion or animation. Back either loads the previous scene directly or goes through
 * the base class, and BackMakeSure opens a question page whose messages can later load a scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ARBookStore;
using UnityEngine;
using UnityEngine.UI;

public class ModelUIController : UIController
{
    [SerializeField]
    private SceneData scene_Home;
    [SerializeField]
    private SceneData scene_ScanLoading;
    [SerializeField]
    private Text txt_Title;
    [SerializeField]
    private Button btn_Reset;
    [SerializeField]
    private ToggleGroup functionGroup;
    [SerializeField]
    private Toggle toggle_Structure;
    [SerializeField]
    private CanvasGroup panel_Structure;
    [SerializeField]
    private UIScrollViewBox sv_Structure;
    /// <summary>
    /// Placed in every material slot of a part that the structure view hides.
    /// </summary>
    [SerializeField]
    private Material mat_Transparent;
    [SerializeField]
    private Toggle toggle_View;
    [SerializeField]
    private CanvasGroup panel_View;
    [SerializeField]
    private ViewJsonData view_Init;
    [SerializeField]
    private Toggle toggle_Left;
    [SerializeField]
    private ViewJsonData view_Left;
    [SerializeField]
    private Toggle toggle_Front;
    [SerializeField]
    private ViewJsonData view_Front;
    [SerializeField]
    private Toggle toggle_Top;
    [SerializeField]
    private ViewJsonData view_Top;
    [SerializeField]
    private Toggle toggle_Boom;
    [SerializeField]
    private CanvasGroup panel_Boom;
    [SerializeField]
    private Slider slider_Boom;
    /// <summary>
    /// Scales each part's offset from the model origin. With 10, a part 1 unit from the origin ends
    /// 11 units away when the slider is at 1.
    /// </summary>
    [SerializeField]
    private float boomSize = 10;
    [SerializeField]
    private Toggle toggle_VR;
    [SerializeField]
    private ViewJsonData view_VR;
    [SerializeField]
    private Toggle toggle_Animation;
    [SerializeField]
    private CanvasGroup panel_Animation;
    [SerializeField]
    private UIScrollViewBox sv_Animation;
    [SerializeField]
    private Toggle toggle_Help;
    [SerializeField]
    private CanvasGroup panel_Help;
    [SerializeField]
    private WebContainer webContainer;

    [SerializeField]
    private GameObject panel_Loading;
    [SerializeField]
    private GameObject image_Loading;

    /// <summary>
    /// Stays null when the bundle download fails, and every later step of LoadModel checks it
    /// first.
    /// </summary>
    private GameObject model = null;
    private Animation myAnimation = null;

    private List<ModelHighlightData> list_HighlightData = new List<ModelHighlightData>();
    /// <summary>
    /// Keyed by renderer GameObject name; of two renderers with the same name, LoadModel keeps the
    /// last.
    /// </summary>
    private Dictionary<string, Renderer> dic_Renderer = new Dictionary<string, Renderer>();
    /// <summary>
    /// Original materials keyed by renderer name, always stored as an array (length 1 for a single
    /// material), so hidden parts can be restored.
    /// </summary>
    private Dictionary<string, Material[]> dic_Material = new Dictionary<string, Material[]>();

    /// <summary>
    /// These four lists run in parallel: index i of each refers to the same renderer. The names let
    /// LoadServerBoomData find an index.
    /// </summary>
    private List<string> list_BoomName = new List<string>();
    private List<Transform> list_BoomObject = new List<Transform>();
    private List<Vector3> list_BoomFrom = new List<Vector3>();
    private List<Vector3> list_BoomTo = new List<Vector3>();

    /// <summary>
    /// Filled from the clip list text file and shown in sv_Animation; names are matched against
    /// AnimationState names when played.
    /// </summary>
    private List<string> list_AnimClipName = new List<string>();

    private void Start()
    {
        Init();
    }

    private void Update()
    {
        // Spins the loading icon 10 degrees around z on each frame while it is shown.
        if (image_Loading.activeSelf == true)
        {
            image_Loading.transform.Rotate(new Vector3(0, 0, 90), 10f);
        }
    }

    protected override void Init()
    {
        base.Init();

        Screen.orientation = ScreenOrientation.LandscapeLeft;

        // Returns to the start view and turns off every tool toggle. This fires each toggle's
        // handler with false, so the open panel closes and its effect is undone.
        btn_Reset.onClick.AddListener(() =>
        {
            ViewController.current.SetView(view_Init, 0.5f);
            functionGroup.SetAllTogglesOff();
        });

        toggle_Structure.onValueChanged.AddListener((_isOn) =>
        {
            StructurePanelSwitch(_isOn);
        });
        sv_Structure.onElementSelect += StructureElementSelect;

        toggle_View.onValueChanged.AddListener((_isOn) =>
        {
            ViewPanelSwitch(_isOn);
        });
        toggle_Left.onValueChanged.AddListener((_isOn) =>
        {
            if (_isOn == true)
            {
                ViewController.current.SetView(view_Left, 0.3f);
            }
        });
        toggle_Front.onValueChanged.AddListener((_isOn) =>
        {
            if (_isOn == true)
            {
                ViewController.current.SetView(view_Front, 0.3f);
            }
        });
        toggle_Top.onValueChanged.AddListener((_isOn) =>
        {
            if (_isOn == true)
            {
                ViewController.current.SetView(view_Top, 0.3f);
            }
        });

        toggle_Boom.onValueChanged.AddListener((_isOn) =>
        {
            BoomPanelSwitch(_isOn);
        });
        slider_Boom.onValueChanged.AddListener((_value) =>
        {
            BoomValueChange(_value);
        });

        toggle_VR.onValueChanged.AddListener((_isOn) =>
        {
            VRSwitch(_isOn);
        });

        toggle_Animation.onValueChanged.AddListener((_isOn) =>
        {
            AnimationPanelSwitch(_isOn);
        });
        sv_Animation.onElementSelect += AnimationElementSelect;

        toggle_Help.onValueChanged.AddListener((_isOn) =>
        {
            HelpPanelSwitch(_isOn);
        });

        // The listeners are in place before loading starts, so a toggle pressed during the
        // download reaches a handler that sees empty data.
        txt_Title.text = LogicManager.CurrentAssetData.Name;

        // Both coroutines are started by name and run side by side; the log post does not wait for
        // the model.
        StartCoroutine("LoadModel");
        StartCoroutine("PostLogQuest");
    }

    protected override void Back()
    {
        // The base flow is used only when some file of the current book is marked HasQuestion and
        // has the same file name as the current asset; otherwise the screen leaves at once.
        if (LogicManager.CurrentBookData.Files.Any(o => o.HasQuestion == true && o.File.Name == LogicManager.CurrentAssetData.File.Name) == true)
        {
            base.Back();
        }
        else
        {
            BackCancel();
        }
    }

    protected override void BackMakeSure()
    {
        // The local question page URL gets the token and then the marker ID before loading. The
        // web container is initialised first so its events reach the handlers below.
        string _url = LogicManager.LocalHtmlURL.Asset_Question;
        _url = LogicManager.URLAddToken(_url);
        _url = LogicManager.URLAddMarkerID(_url);

        InitWebContainer();
        webContainer.CleanCache();
        webContainer.URL = _url;
    }

    protected override void BackCancel()
    {
        // A scanned asset returns to the scan loading scene, book list and ebook assets return
        // home, and any other source stays here.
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
    }

    private void StructurePanelSwitch(bool _isOn)
    {
        // A model without structure entries cannot open the panel; the toggle is switched back and
        // the message is shown.
        if (list_HighlightData.Count == 0)
        {
            if (_isOn == true)
            {
                ShowMessage("当前模型无结构展示");
                // Turning the toggle off calls this method again with false, which returns at the
                // check above.
                toggle_Structure.isOn = false;
            }
            return;
        }

        panel_Structure.alpha = _isOn == true ? 1 : 0;
        panel_Structure.interactable = _isOn;
        panel_Structure.blocksRaycasts = _isOn;

        sv_Structure.UnSelectAll();

        // Opening the panel calls this with false for every part, making the whole model
        // transparent; closing it restores all original materials. Selecting a list entry
        // afterwards restores only that part.
        foreach (var item in dic_Renderer)
        {
            StructureElementSelect(item.Key, string.Empty, !_isOn);
        }
    }

    /// <summary>
    /// Handles list selection as well as StructurePanelSwitch's sweep: true puts back a part's
    /// stored materials, false fills every slot under it with mat_Transparent.
    /// </summary>
    private void StructureElementSelect(string _name, string _type, bool _isOn)
    {
        // Names not in dic_Renderer are looked up as a child path under the model, else by name at
        // any depth; an unknown name gives null.
        Renderer[] _renderers;
        if (dic_Renderer.ContainsKey(_name))
        {
            _renderers = dic_Renderer[_name].GetComponentsInChildren<Renderer>();
        }
        else
        {
            _renderers = (model.transform.Find(_name) ?? model.GetComponentsInChildren<Transform>().FirstOrDefault(o => o.name == _name)).GetComponentsInChildren<Renderer>();
        }

        foreach (var _item in _renderers)
        {
            // The new array must match the slot count. A renderer with three materials gets three
            // transparent slots, or its three originals, assigned as a whole array.
            if (dic_Material[_item.name].Length == 1)
            {
                dic_Renderer[_item.name].material = _isOn == true ? dic_Material[_item.name][0] : mat_Transparent;
            }
            else
            {
                var _matList = new Material[dic_Material[_item.name].Length];
                for (int i = 0; i < _matList.Length; i++)
                {
                    _matList[i] = _isOn == true ? dic_Material[_item.name][i] : mat_Transparent;
                }
                dic_Renderer[_item.name].materials = _matList;
            }
        }
    }

    private void ViewPanelSwitch(bool _isOn)
    {
        panel_View.alpha = _isOn == true ? 1 : 0;
        panel_View.interactable = _isOn;
        panel_View.blocksRaycasts = _isOn;

        // Opening the panel also selects Left, whose own handler moves the view; closing returns
        // to the start view over 0.5 seconds.
        if (_isOn == true)
        {
            toggle_Left.isOn = _isOn;
            ViewController.current.SetView(view_Left, 0.3f);
        }
        else
        {
            ViewController.current.SetView(view_Init, 0.5f);
        }
    }

    private void BoomPanelSwitch(bool _isOn)
    {
        panel_Boom.alpha = _isOn == true ? 1 : 0;
        panel_Boom.interactable = _isOn;
        panel_Boom.blocksRaycasts = _isOn;

        // If the slider was above 0, resetting it fires BoomValueChange and puts every part back
        // at its start position.
        slider_Boom.value = 0;
    }

    private void BoomValueChange(float _value)
    {
        // Moves each part between its start and end world positions. From (1,0,0) to (11,0,0) at
        // slider 0.5 gives (6,0,0).
        for (int i = 0; i < list_BoomObject.Count; i++)
        {
            list_BoomObject[i].position = Vector3.Lerp(list_BoomFrom[i], list_BoomTo[i], _value);
        }
    }

    private void VRSwitch(bool _isOn)
    {
        // The camera mode is switched through ViewController; off means perspective.
        ViewController.current.Type = _isOn == true ? ViewType.VR : ViewType.Perspective;
    }

    private void AnimationPanelSwitch(bool _isOn)
    {
        // Unity's bool conversion makes this true when no Animation component was found or when
        // the clip list is empty.
        if (myAnimation == false || list_AnimClipName.Count == 0)
        {
            if (_isOn == true)
            {
                ShowMessage("当前模型无动画");
                toggle_Animation.isOn = false;
            }
            return;
        }

        panel_Animation.alpha = _isOn == true ? 1 : 0;
        panel_Animation.interactable = _isOn;
        panel_Animation.blocksRaycasts = _isOn;

        sv_Animation.UnSelectAll();

        // Opening or closing clears the selection and puts the model back in the first-frame pose
        // of every clip.
        ResetAllAnimationClips();
    }

    private void AnimationElementSelect(string _name, string _type, bool _isOn)
    {
        if (_isOn == true)
        {
            // Deselecting an entry stops playback by resetting every clip.
            PlayAnimationClip(_name);
        }
        else
        {
            ResetAllAnimationClips();
        }
    }

    private void HelpPanelSwitch(bool _isOn)
    {
        panel_Help.alpha = _isOn == true ? 1 : 0;
        panel_Help.interactable = _isOn;
        panel_Help.blocksRaycasts = _isOn;
    }

    private void InitWebContainer()
    {
        // Handlers are added on every call. BackMakeSure calls this each time, so a second call
        // adds a second handler for each event.
        webContainer.Init();
        webContainer.OnLoadComplete += WebLoadComplete;
        webContainer.OnReceivedKeyCode += WebReceivedKeyCode;
        webContainer.OnReceivedMessage += WebReceivedMessage;
    }

    private void WebLoadComplete(bool _success, string _url)
    {
        if (_success)
        {
            webContainer.Show();
        }
        else
        {
            // A failed load goes to the local error page, and that page's own load result comes
            // back here.
            webContainer.URL = LogicManager.LocalHtmlURL.Error;
        }
    }

    private void WebReceivedKeyCode(int _keyCode)
    {
        // For key code 4 the page's returnback() is called, except on the error page.
        if (_keyCode == 4 && webContainer.URL.Contains("error.html") == false)
        {
            webContainer.EvaluatingJavaScript("returnback()");
        }
    }

    private void WebReceivedMessage(string _head, Dictionary<string, string> _body)
    {
        switch (_head)
        {
            case "back":
                // Mirrors BackCancel, but an unknown source tells the page to stop() and the
                // screen stays put.
                switch (LogicManager.CurrentAssetSource)
                {
                    case AssetSource.Scan:
                        LoadScene(scene_ScanLoading);
                        break;
                    case AssetSource.BookFileList:
                    case AssetSource.Ebook:
                        LoadScene(scene_Home);
                        break;
                    default:
                        webContainer.EvaluatingJavaScript("stop()");
                        break;
                }
                break;
            case "callback":
                // The page names a JavaScript function in the "function" entry of the message
                // body, and it is called with no arguments.
                webContainer.EvaluatingJavaScript(string.Format(_body["function"] + "()"));
                break;
        }
    }

    IEnumerator LoadModel()
    {
        // The loading panel stays up until the final line of this coroutine, including the wait
        // for the clip list.
        panel_Loading.SetActive(true);

        string _url = LogicManager.GetFileURL(LogicManager.CurrentAssetData.File.Name);
        string _name = LogicManager.CurrentAssetData.File.Name;
        // The model's name is the file name without its folder or its last extension:
        // "models/engine.unity3d" and "engine.unity3d" both give "engine".
        _name = _name.Contains("/") ? _name.Substring(_name.LastIndexOf('/') + 1, _name.LastIndexOf('.') - _name.LastIndexOf('/') - 1) : _name.Substring(0, _name.LastIndexOf('.'));
        // Version 3 is passed to Unity's bundle cache, so a bundle already cached for this URL at
        // that version is not downloaded again.
        WWW _request = WWW.LoadFromCacheOrDownload(_url, 3);
        yield return _request;
        if (string.IsNullOrEmpty(_request.error))
        {
            model = Instantiate(_request.assetBundle.mainAsset) as GameObject;
            model.name = _name;
        }
        else
        {
            ShowMessage("模型加载失败");
            panel_Loading.SetActive(false);
        }
        if (_request.assetBundle != null)
        {
            // Unloading with false releases the bundle while the instantiated model stays in the
            // scene.
            _request.assetBundle.Unload(false);
        }

        if (model)
        {
            Renderer[] _renderers = model.GetComponentsInChildren<Renderer>();
            foreach (var _item in _renderers)
            {
                // A repeated name keeps the last renderer and its materials.
                dic_Renderer[_item.name] = _item;

                // Renderers with zero or several materials keep the materials array; a
                // single-material renderer is stored as a one-element array of its material.
                if (_item.materials != null && _item.materials.Length != 1)
                {
                    dic_Material[_item.name] = _item.materials;
                }
                else
                {
                    dic_Material[_item.name] = new Material[] { _item.material };
                }
            }
        }

        if (model)
        {
            Transform[] _transforms = model.GetComponentsInChildren<Transform>();
            foreach (var _item in _transforms)
            {
                _item.gameObject.SetActive(true);
                // An object named with the "hl_" prefix becomes a structure entry: "hl_Gear" shows
                // the button "Gear" and refers to the object "hl_Gear".
                if (_item.name.StartsWith("hl_"))
                {
                    list_HighlightData.Add(new ModelHighlightData()
                    {
                        ButtonName = _item.name.Substring(3),
                        ModelItemName = _item.name,
                    });
                }
            }

            // Only when no prefixed object exists are the entries read from the asset's Script
            // JSON; an empty Script leaves the structure list empty.
            if (list_HighlightData.Count == 0)
            {
                string _highlightJson = LogicManager.CurrentAssetData.Script;
                if (string.IsNullOrEmpty(_highlightJson) == false)
                {
                    ButtonsResponse _response = JsonUtility.FromJson<ButtonsResponse>(_highlightJson);
                    list_HighlightData = _response.Buttons.ToList();
                }
            }

            // Each entry's name is the model object name that StructureElementSelect receives back
            // on selection.
            foreach (var _item in list_HighlightData)
            {
                UIElementInfor _inforUI = new UIElementInfor();
                _inforUI.name = _item.ModelItemName;
                _inforUI.textParameters.Add("Text", _item.ButtonName);
                sv_Structure.Add(_inforUI);
            }
        }

        if (model)
        {
            Renderer[] _renderers = model.GetComponentsInChildren<Renderer>();
            // Explosion data is built only when there are two or more renderers; with one, the
            // lists stay empty and the slider does nothing.
            if (_renderers != null && _renderers.Length > 1)
            {
                foreach (var _item in _renderers)
                {
                    list_BoomName.Add(_item.name);
                    list_BoomObject.Add(_item.transform);
                    list_BoomFrom.Add(_item.transform.position);
                    // The end position pushes the part away from the model origin by boomSize
                    // times its offset, using world positions at load time.
                    list_BoomTo.Add(_item.transform.position + (_item.transform.position - model.transform.position) * boomSize);
                }
            }
        }

        if (model)
        {
            myAnimation = model.GetComponentInChildren<Animation>();
            if (myAnimation)
            {
                // Unity's download cache is cleared before the clip list is requested.
                Caching.CleanCache();
                // The clip list sits next to the bundle with its extension replaced:
                // ".../engine.unity3d" becomes ".../engine.txt".
                _url = _url.Substring(0, _url.LastIndexOf('.')) + ".txt";
                _request = new WWW(_url);
                yield return _request;
                if (string.IsNullOrEmpty(_request.error))
                {
                    string _text = _request.text;
                    string[] _animations = _text.Split(',');
                    // The text is split on commas and the first field is skipped, so
                    // "x,Open,Close:a&b" yields the clips Open and Close.
                    for (int i = 1; i < _animations.Length; i++)
                    {
                        if (string.IsNullOrEmpty(_animations[i]) == false)
                        {
                            if (_animations[i].Contains(':'))
                            {
                                string[] _parameters = _animations[i].Split(':');
                                list_AnimClipName.Add(_parameters[0]);
                                // Only the text after the first colon is used. It must run after
                                // the explosion lists are filled above, since it looks names up in
                                // them.
                                LoadServerBoomData(_parameters[1]);
                            }
                            else
                            {
                                list_AnimClipName.Add(_animations[i]);
                            }
                        }
                    }
                }

                // The list is filled even if the text download failed, in which case it stays
                // empty and the panel cannot open.
                foreach (var _item in list_AnimClipName)
                {
                    UIElementInfor _inforUI = new UIElementInfor();
                    _inforUI.name = _item;
                    _inforUI.textParameters.Add("Text", _item);
                    sv_Animation.Add(_inforUI);
                }
            }
        }

        panel_Loading.SetActive(false);
    }

    private void LoadServerBoomData(string _data)
    {
        // The data is split into groups by ';' and names by '&'. In each group every later part
        // takes the first part's displacement.
        string[] _parameters = _data.Split(';');
        foreach (var _item in _parameters)
        {
            string[] _names = _item.Split('&');
            // A group with fewer than two names, or any name not among the explosion parts, ends
            // the whole method, so later groups are skipped.
            if (_names.Length < 2) return;
            foreach (var _name in _names)
            {
                if (list_BoomName.Contains(_name) == false) return;
            }
            int _fromIndex = list_BoomName.IndexOf(_names[0]);
            for (int i = 1; i < _names.Length; i++)
            {
                int _toIndex = list_BoomName.IndexOf(_names[i]);
                // If part a moves from (0,0,0) to (5,0,0) and part b starts at (1,1,0), then b's
                // end becomes (6,1,0).
                list_BoomTo[_toIndex] = list_BoomFrom[_toIndex] + (list_BoomTo[_fromIndex] - list_BoomFrom[_fromIndex]);
            }
        }
    }

    IEnumerator PostLogQuest()
    {
        // No request is made when no log URL is set. A failure is only logged and changes nothing
        // on screen.
        string _postLogURL = LogicManager.ServerURL.PostLog;
        if (string.IsNullOrEmpty(_postLogURL) == false)
        {
            Dictionary<string, string> _dic_PostLogData = LogicManager.GetPostLogData();
            WWWForm _form = new WWWForm();
            foreach (var _item in _dic_PostLogData)
            {
                _form.AddField(_item.Key, _item.Value);
            }
            WWW _request = new WWW(_postLogURL, _form);
            yield return _request;
            if (string.IsNullOrEmpty(_request.error) == false)
            {
                Debug.Log("PostLog::" + _request.error);
            }
        }
    }

    private void PlayAnimationClip(string _clip)
    {
        ResetAllAnimationClips();
        // Every clip is reset to its first frame before the clip with the matching name plays, and
        // StopAll stops the others.
        foreach (AnimationState state in myAnimation)
        {
            if (state.name.Equals(_clip) == true)
            {
                myAnimation.Play(state.name, PlayMode.StopAll);
            }
        }
    }

    private void ResetAllAnimationClips()
    {
        // Each state is briefly enabled at time 0 and sampled, then disabled, which poses the
        // model at the start of every clip and leaves them all stopped.
        foreach (AnimationState state in myAnimation)
        {
            state.time = 0;
            state.enabled = true;
            myAnimation.Sample();
            state.enabled = false;
        }
    }
}
