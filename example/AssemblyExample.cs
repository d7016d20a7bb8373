// One short example of the assembly slot (AssemblyAnchor), which no screen uses: a root, two anchors,
// the second depending on the first, and parts put in and taken out.
using UnityEngine;

public class AssemblyExample : MonoBehaviour
{
    void Start()
    {
        var root = new GameObject("Root").transform;
        var baseAnchor = Anchor("Base", root, Vector3.zero);
        var gearAnchor = Anchor("Gear(2)", root, new Vector3(0, 1, 0));
        gearAnchor.AssemblyDepend.Add(baseAnchor);
        baseAnchor.DisassemblyDepend.Add(gearAnchor);
        var basePart = Part("Base", root, new Vector3(3, 0, 0));
        var gearPart = Part("Gear", root, new Vector3(4, 0, 0));
        var spareGear = Part("Gear", root, new Vector3(5, 0, 0));

        Debug.Log($"{gearAnchor.anchorID} takes {gearAnchor.AssemblyName}, ready: {gearAnchor.IsReadToAssembly}");
        baseAnchor.Assembly(basePart);
        Debug.Log($"Base assembled at {basePart.transform.position}, anchor collider: {baseAnchor.IsCollier}");
        Debug.Log($"{gearAnchor.anchorID} ready: {gearAnchor.IsReadToAssembly}");
        gearAnchor.Assembly(gearPart);
        gearAnchor.Assembly(spareGear);
        Debug.Log($"Gear assembled at {gearPart.transform.position}, spare stays at {spareGear.transform.position}");
        Debug.Log($"Base ready to disassemble: {baseAnchor.IsReadToDisassembly}");
        var taken = gearAnchor.Disassembly(root);
        Debug.Log($"Disassembled {taken.partName} to {taken.transform.parent.name}, anchor collider: {gearAnchor.IsCollier}");
        Debug.Log($"Base ready to disassemble: {baseAnchor.IsReadToDisassembly}");
    }

    static AssemblyAnchor Anchor(string id, Transform root, Vector3 position)
    {
        var anchor = Piece<AssemblyAnchor>(id, root, position);
        anchor.anchorID = id;
        anchor.Init();
        return anchor;
    }

    static AssemblyPart Part(string name, Transform root, Vector3 position)
    {
        var part = Piece<AssemblyPart>(name, root, position);
        part.partName = name;
        return part;
    }

    /// <summary>An anchor or a part: a collider under the root at that position.</summary>
    static T Piece<T>(string name, Transform root, Vector3 position) where T : PartItem, new()
    {
        var piece = new GameObject(name).AddComponent<T>();
        piece.gameObject.AddComponent<Collider>();
        piece.transform.parent = root;
        piece.transform.localPosition = position;
        return piece;
    }
}
