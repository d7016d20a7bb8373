using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scroll list of toggles made from elementPrefab (a Toggle with a child Text) under content.
/// </summary>
public class UIScrollViewBox : MonoBehaviour
{
    public delegate void ElementSelectDelegate(string _name, string _type, bool _isOn);
    public ElementSelectDelegate onElementSelect;

    [SerializeField]
    private GameObject elementPrefab;
    [SerializeField]
    private Transform content;
    [SerializeField]
    private ToggleGroup group;

    /// <summary>
    /// The element is named after the infor; each text parameter sets the child Text of that name.
    /// </summary>
    public void Add(UIElementInfor _infor)
    {
        GameObject _element = Instantiate(elementPrefab);
        _element.name = _infor.name;
        _element.transform.parent = content;

        foreach (var _item in _infor.textParameters)
        {
            _element.transform.Find(_item.Key).GetComponent<Text>().text = _item.Value;
        }

        Toggle _toggle = _element.GetComponent<Toggle>();
        _toggle.group = group;
        _toggle.onValueChanged.AddListener((_isOn) =>
        {
            if (onElementSelect != null)
            {
                onElementSelect(_element.name, string.Empty, _isOn);
            }
        });
    }

    public void UnSelectAll()
    {
        foreach (var _toggle in content.GetComponentsInChildren<Toggle>())
        {
            _toggle.isOn = false;
        }
    }
}
