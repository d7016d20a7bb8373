// Stand-in for the ARToolKit plug-in, camera tracking that can't be had here: a marker is visible
// while the console's `see TAG` names its Tag, and `code TEXT` is a book code read by the camera.
using System;
using System.Linq;
using UnityEngine;

public enum MarkerType { NFT, SquareBarcode }

public class ARMarker
{
    public string Tag;
    public MarkerType MarkerType;
    public string NFTDataName;
    public int BarcodeID;
    public float PatternWidth;
    public bool UseContPoseEstimation;
    public string BookFile;
    public string BookFileId;
    public string BookFileName;
    bool unloaded;

    public bool Visible => !unloaded && Tag == ARController.seenTag;

    /// <summary>Stops tracking; the marker is no longer seen.</summary>
    public void Unload() => unloaded = true;
}

public class AROrigin : MonoBehaviour
{
}

public class ARController : MonoBehaviour
{
    internal static string seenTag;

    public static bool currentUseVideoBackground;

    /// <summary>Raised with each book code the camera reads.</summary>
    public Action<string> scanBookCode;

    public static void Log(string message) => Debug.Log(message);

    /// <summary>The marker the camera now sees; null for none.</summary>
    internal static void See(string tag) => seenTag = tag;

    internal static void ReadCode(string code)
    {
        foreach (var controller in Player.SceneComponents<ARController>().ToList())
            controller.scanBookCode?.Invoke(code);
    }
}
