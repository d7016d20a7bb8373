using UnityEngine;

/// <summary>
/// Base of the assembly pieces: anchors and the parts that fill them.
/// </summary>
public class PartItem : MonoBehaviour
{
}

/// <summary>
/// A part that fills the AssemblyAnchor whose AssemblyName equals its partName.
/// </summary>
public class AssemblyPart : PartItem
{
    public string partName = string.Empty;

    public bool IsCollier
    {
        get { return GetComponent<Collider>().enabled; }
        set { GetComponent<Collider>().enabled = value; }
    }
}
