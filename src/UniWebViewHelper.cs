/*
 * Static helpers for the screen size in pixels and for building file URLs into the Android asset
 * folder.
 */
using UnityEngine;

public class UniWebViewHelper
{
    public static int screenHeight {
        get {
            return Screen.height;
        }
    }
    
    public static int screenWidth {
        get {
            return Screen.width;
        }
    }
    
    /// <summary>
    /// Fixed at 1 regardless of device.
    /// </summary>
    public static int screenScale {
        get {
            return 1;
        }
    }

    public static string streamingAssetURLForPath(string path)
    {
        return "file:///android_asset/" + path;
    }
    
    public static string streamingAssetURLForPath()
    {
        return "file:///android_asset/";
    }
}
