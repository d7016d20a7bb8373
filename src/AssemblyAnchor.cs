/*
 * A slot in an assembled model that holds at most one AssemblyPart, as its only child. The slot
 * counts as filled when that child's partName equals the anchor id without a trailing
 * parenthesized suffix. Dependency lists control the order: assembling needs every AssemblyDepend
 * slot filled, and disassembling needs every DisassemblyDepend slot empty. The slot's collider is
 * switched so that only an empty slot can be hit. Init must run before IsCollier, Assembly or
 * Disassembly are used.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssemblyAnchor : PartItem {
	Collider mCollider;
	public string anchorID = string.Empty;
	public List<AssemblyAnchor> AssemblyDepend = new List<AssemblyAnchor>();
	public List<AssemblyAnchor> DisassemblyDepend = new List<AssemblyAnchor>();

	/// <summary>
	/// "Wheel(2)" gives "Wheel", and "A(1)(2)" gives "A(1)". "Wheel(2)x" stays unchanged because
	/// ")" is not the last character.
	/// </summary>
	public string AssemblyName {
		get {
			string name = anchorID;
			if (name.Contains ("(") && name.Contains (")")) {
				int s = name.LastIndexOf ("(");
				int e = name.LastIndexOf (")");
				if (e == (name.Length - 1)) {
					return name.Substring (0, s);
				} 
			} 
			return name;
		}
	}

	/// <summary>
	/// Null when the slot has no child, has more than one child, or holds a part with a different
	/// name.
	/// </summary>
	public AssemblyPart Item {
		get {
			if(transform.childCount == 1
				&& transform.GetChild(0).GetComponent<AssemblyPart>().partName == AssemblyName) {
				return transform.GetChild(0).GetComponent<AssemblyPart>();
			}
			return null;
		}
	}

	/// <summary>
	/// False when the slot is already filled, even if all its dependencies are met.
	/// </summary>
	public bool IsReadToAssembly {
		get {
			if (Item) {
				return false;
			} 
			foreach (var item in AssemblyDepend) {
				if(item.Item == null) {
					return false;
				}
			}
			return true;
		}
	}

	public bool IsReadToDisassembly {
		get {
			foreach (var item in DisassemblyDepend) {
				if (item.Item != null) {
					return false;
				}
			}
			return true;
		}
	}

	public bool IsCollier {
		get {
			return mCollider.enabled;
		}
		set {
			mCollider.enabled = value;
		}
	}

	public void Init() {
		mCollider = GetComponent<Collider> ();
	}

	/// <summary>
	/// Does nothing when the slot is already filled. Otherwise it snaps the part to the slot's
	/// origin, turns on the part's collider and turns off the slot's.
	/// </summary>
	public void Assembly(AssemblyPart _item) {
		if (Item == null) {
			_item.transform.parent = this.transform;
			_item.transform.localPosition = Vector3.zero;
			_item.transform.localEulerAngles = Vector3.zero;
			_item.IsCollier = true;
			IsCollier = false;
		}
	}

	/// <summary>
	/// Moves the part under _root and re-enables both colliders so the part and the empty slot can
	/// be hit again.
	/// </summary>
	public AssemblyPart Disassembly(Transform _root) {
		if (Item != null) {
			AssemblyPart part = transform.GetChild (0).GetComponent<AssemblyPart>();
			part.transform.parent = _root;
			part.IsCollier = true;
			IsCollier = true;
			return part;
		}
		return null;
	}

	/// <summary>
	/// mCollider stays null until Init runs, so both handlers check it first.
	/// </summary>
	void OnDisable() {
		if (mCollider) {
			mCollider.enabled = false;
		}
	}

	void OnEnable() {
		if (mCollider) {
			// A filled slot keeps its collider off, as Assembly leaves it.
			mCollider.enabled = Item == null;
		}
	}
}
