using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Tells the scene's scripts whether the pointer is over the UI. The most recent Awake sets the
/// static current.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager current;

    public bool IsOverUI
    {
        get { return EventSystem.current && EventSystem.current.IsPointerOverGameObject(); }
    }

    void Awake()
    {
        current = this;
    }
}
