/*
 * Drives the AR scan screen. Recognised markers are matched against the current book's files: one
 * match is selected directly, while several are listed as buttons. The selected file's name
 * decides whether a video or a model play button appears. Scans are ignored while the list, the
 * back panel or either play button is showing, and Back closes those before falling back to the
 * base confirm flow. Scanned book codes are sent to the server in a coroutine and the reply's
 * message is shown. Destroying the screen clears the asset cache and deletes the marker cache
 * file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ARBookStore;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScanUIController : UIController
{
    [SerializeField]
    private SceneData scene_Home;
    [SerializeField]
    private SceneData scene_Vedio;
    [SerializeField]
    private SceneData scene_Model;

    [SerializeField]
    private GameObject markerItem;
    [SerializeField]
    private GameObject markerArea;

    [SerializeField]
    private Button btn_VideoPlay;
    [SerializeField]
    private Button btn_ModelPlay;

    [SerializeField]
    private MultiARTrackedObjectManager scanManager;
    [SerializeField]
    private AudioSource audioSource;

    /// <summary>
    /// Files matched by the latest accepted scan; cleared and refilled on each one, and read again
    /// by OnSelectMarker to map a tapped button back to its file.
    /// </summary>
    List<MarkerFileDto> list_ScanFiles = new List<MarkerFileDto>();

    private void Start()
    {
        Init();
    }

    private void OnDestroy()
    {
        Caching.CleanCache();
        File.Delete(LogicManager.MarkerCachePath);
    }

    protected override void Init()
    {
        base.Init();

        Screen.orientation = ScreenOrientation.LandscapeLeft;

        scanManager.OnScanARMarker += OnScan;
        // The coroutine is started by its name, so OnAddBook must keep that exact name; the
        // scanned code is passed as its single argument.
        scanManager.OnScanBookCode += (string _code) => { StartCoroutine("OnAddBook", _code); };

        btn_VideoPlay.onClick.AddListener(() => { OnVideoPlayClick(); });
        btn_ModelPlay.onClick.AddListener(() => { OnModelPlayClick(); });

        ARController.currentUseVideoBackground = true;

        // Nothing starts visible, so OnScan's guard lets the first scan through.
        markerArea.SetActive(false);
        btn_VideoPlay.gameObject.SetActive(false);
        btn_ModelPlay.gameObject.SetActive(false);
    }

    private void OnScan(List<ARMarker> _markers)
    {
        // A scan arriving while a choice, a back confirmation or a play button is pending is
        // dropped, so the current selection cannot change under the user.
        if(markerArea.activeSelf || BackPanelActive || btn_VideoPlay.gameObject.activeSelf || btn_ModelPlay.gameObject.activeSelf)
        {
            return;
        }

        list_ScanFiles.Clear();

        // Every marker is compared with every file by NFT name and duplicates are kept; two
        // markers reporting the same NFT name add the matching file twice.
        foreach(ARMarker marker in _markers)
        {
            foreach(MarkerFileDto file in LogicManager.CurrentBookData.Files)
            {
                if (file.NFT.Equals(marker.NFTDataName))
                {
                    list_ScanFiles.Add(file);
                }
            }
        }

        if(list_ScanFiles == null || list_ScanFiles.Count == 0)
        {
            return;
        }

        // Example: one match becomes the current asset and goes straight to the play button; three
        // matches build three buttons and wait for a tap.
        if(list_ScanFiles.Count == 1)
        {
            LogicManager.CurrentAssetData = list_ScanFiles[0];
            SelectMarker();
        }
        else
        {
            ShowMarkerList();
        }

        // The sound only plays when at least one file matched, because the empty case returned
        // above.
        audioSource.Play();
    }

    private IEnumerator OnAddBook(string _code)
    {
        audioSource.Play();

        string url = LogicManager.ServerURL.BookActive;
        // The scanned code goes in as the hash parameter after the token has been added.
        url = LogicManager.URLAddToken(url) + "&hash=" + _code;
        WWW _request = new WWW(url);
        // Yielding the WWW suspends the coroutine until the request completes.
        yield return _request;

        // Without a transport error the reply is parsed as ActiveBookResponse and its Message
        // shown; otherwise a fixed failure message is shown.
        if (string.IsNullOrEmpty(_request.error))
        {
            ActiveBookResponse _response = JsonUtility.FromJson<ActiveBookResponse>(_request.text);
            ShowMessage(_response.Message);
        }
        else
        {
            ShowMessage("操作失败");
        }
    }

    private void ShowMarkerList()
    {
        // Buttons from an earlier scan are removed first, so the list mirrors list_ScanFiles.
        ClearMarkerList();

        foreach (MarkerFileDto file in list_ScanFiles)
        {
            GameObject _marker = Instantiate(markerItem);
            // The button's name carries the file's MarkerId; OnSelectMarker looks the file up by
            // it, so files sharing a MarkerId resolve to the first.
            _marker.name = file.MarkerId;
            _marker.transform.parent = markerArea.transform;

            // Setting parent keeps the world position, so local z is zeroed and scale reset to sit
            // the item flat in the list at normal size.
            Vector3 localPosition = _marker.transform.localPosition;
            localPosition.z = 0;
            _marker.transform.localPosition = localPosition;
            _marker.transform.localScale = Vector3.one;

            _marker.GetComponentInChildren<Text>().text = file.Name;

            Button _btn = _marker.GetComponent<Button>();
            // The lambda captures this iteration's _marker, so each button reports its own object.
            _btn.onClick.AddListener(() => { OnSelectMarker(_marker); });
        }

        markerArea.gameObject.SetActive(true);
    }

    private void ClearMarkerList()
    {
        // DestroyImmediate detaches the child at once, so childCount drops each pass; a deferred
        // Destroy would leave the count unchanged within this loop.
        while (markerArea.transform.childCount != 0)
        {
            DestroyImmediate(markerArea.transform.GetChild(0).gameObject);
        }
    }

    private void OnSelectMarker(GameObject _marker)
    {
        // If no file has the button's name, CurrentAssetData keeps its previous value.
        if (list_ScanFiles != null && list_ScanFiles.Count != 0)
        {
            foreach (MarkerFileDto file in list_ScanFiles)
            {
                if (file.MarkerId == _marker.name)
                {
                    LogicManager.CurrentAssetData = file;
                    break;
                }
            }
        }

        // The list is hidden first; if SelectMarker then only shows a message, no guarded overlay
        // remains and the next scan is accepted.
        markerArea.SetActive(false);
        SelectMarker();
    }

    private void SelectMarker()
    {
        if (LogicManager.CurrentAssetData.Disabled)
        {
            ShowMessage("资源制作未完成");
            return;
        }

        if (LogicManager.CurrentAssetData.Premium && !LogicManager.CurrentBookData.EnabledPremium)
        {
            ShowMessage("该资源是付费资源");
            return;
        }

        // A name ending exactly in android, ios or windows (case-sensitive) gets the model button,
        // e.g. robot_android; any other, e.g. clip.mp4, gets the video button.
        if (Regex.IsMatch(LogicManager.CurrentAssetData.File.Name, @"(android|ios|windows)$"))
        {
            btn_VideoPlay.gameObject.SetActive(false);
            btn_ModelPlay.gameObject.SetActive(true);
        }
        else
        {
            btn_VideoPlay.gameObject.SetActive(true);
            btn_ModelPlay.gameObject.SetActive(false);
        }
    }

    private void OnVideoPlayClick()
    {
        // Recording Scan as the source makes the video scene return to the scan loading scene
        // instead of home.
        LogicManager.CurrentAssetSource = AssetSource.Scan;
        LoadScene(scene_Vedio);
    }

    private void OnModelPlayClick()
    {
        LogicManager.CurrentAssetSource = AssetSource.Scan;
        LoadScene(scene_Model);
    }

    protected override void Back()
    {
        // Back first dismisses whatever overlay is open, the back panel included; only with none
        // open does it defer to the base confirm behaviour.
        if (markerArea.activeSelf || BackPanelActive || btn_VideoPlay.gameObject.activeSelf || btn_ModelPlay.gameObject.activeSelf)
        {
            BackPanelActive = false;
            btn_VideoPlay.gameObject.SetActive(false);
            btn_ModelPlay.gameObject.SetActive(false);
            markerArea.SetActive(false);
        }
        else
        {
            base.Back();
        }
    }

    protected override void BackMakeSure()
    {
        base.BackMakeSure();
        LoadScene(scene_Home);
    }

    /// <summary>
    /// Acknowledging any message returns home, so a disabled or premium notice or a book activation
    /// reply also leaves the scan screen.
    /// </summary>
    protected override void MessageMakeSure()
    {
        base.MessageMakeSure();
        LoadScene(scene_Home);
    }
}
