/// <summary>
/// Camera modes of ViewController.Type.
/// </summary>
public enum ViewType
{
    Perspective,
    Orthographic,
    VR,
}
