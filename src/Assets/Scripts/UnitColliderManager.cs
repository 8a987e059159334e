/*
 * Builds a separate hit-collider object for each body section of an owning mech, copying the mesh
 * of the matching model transform, and keeps those objects aligned with the model. Start creates
 * the pieces through PreparePiece, which registers each one in parts. LateUpdate copies each
 * referenced transform's world position and rotation onto its piece every frame, and RemovePart
 * and OnDestroy destroy pieces. Nothing is built unless owner is a Mech.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitColliderManager : MonoBehaviour {
	List<UnitColliderPart> _parts;
	public List<UnitColliderPart> parts {
		get {
			if (_parts == null) {
				_parts = new List<UnitColliderPart>();
			}
			return _parts;
		}
	}
	public object owner;
	static Material[] _defaultMatArray;
	/// <summary>
	/// A single shared one-element array, built lazily from Main.dummyMaterial and assigned to
	/// every piece's renderer.
	/// </summary>
	public static Material[] defaultMatArray {
		get {
			if (_defaultMatArray == null) {
				_defaultMatArray = new Material[] {
					Main.dummyMaterial
				};
			}
			return _defaultMatArray;
		}
	}

	/// <summary>
	/// Matches pieces by bitwise overlap with the given part mask, so one call can remove several
	/// sections. Matches are collected first and removed afterward, because a List cannot be
	/// changed while it is being enumerated.
	/// </summary>
	public void RemovePart (Critical.MechPart part) {
		List<UnitColliderPart> removed = null;
		foreach (var piece in parts) {
			if ((piece.part & part) != 0) {
				if (removed == null) {
					removed = new List<UnitColliderPart>();
				}
				removed.Add(piece);
			}
		}
		if (removed != null) {
			foreach (UnitColliderPart piece in removed) {
				Object.Destroy(piece.gameObject);
				parts.Remove(piece);
			}
		}
	}

	/// <summary>
	/// Returns owner only when it is a Mech. The setter accepts any Mech, including null.
	/// </summary>
	public Mech mechOwner {
		get {
			if (owner != null) {
				if (owner is Mech) { return owner as Mech; }
				return null;
			} else {
				return null;
			}
		}
		set { owner = value; }
	}

	// Use this for initialization
	void Start () {
		if (mechOwner != null) {
			GameObject torso = new GameObject("Torso collider");
			// The torso piece is split into three boxes, each a third of the torso collider's
			// width. Bounds is a struct, so center and right start as copies of left; left is then
			// moved to x = +offset and right to x = -offset. Example: a width of 6 gives 2-wide
			// boxes centered at x = 2, at the collider's own center, and at x = -2.
			UnitColliderPart part = PreparePiece(torso, mechActualTorso);
			part.left.center = mechOwner.torsoCollider.center;
			part.left.size = new Vector3(mechOwner.torsoCollider.size.x / 3, mechOwner.torsoCollider.size.y, mechOwner.torsoCollider.size.z);
			part.center = part.left;
			part.right = part.left;
			float offset = mechOwner.torsoCollider.size.x / 3;
			part.left.center = new Vector3(offset, part.left.center.y, part.left.center.z);
			part.right.center = new Vector3(-offset, part.left.center.y, part.left.center.z);
			part.part = Critical.MechPart.TorsoC;

			GameObject lthigh = new GameObject("Left thigh collider");
			PreparePiece(lthigh, mechOwner.lThigh).part = Critical.MechPart.LegL;
			GameObject lcalf = new GameObject("Left calf collider");
			PreparePiece(lcalf, mechOwner.lCalf).part = Critical.MechPart.LegL;

			GameObject rthigh = new GameObject("Right thigh collider");
			PreparePiece(rthigh, mechOwner.rThigh).part = Critical.MechPart.LegR;
			GameObject rcalf = new GameObject("Right calf collider");
			PreparePiece(rcalf, mechOwner.rCalf).part = Critical.MechPart.LegR;

			GameObject larm = new GameObject("Left arm collider");
			PreparePiece(larm, mechOwner.larm).part = Critical.MechPart.ArmL;
			// A lower arm piece is added only when the hand has a MeshFilter, because PreparePiece
			// reads its mesh from there.
			if (mechOwner.lhand.GetComponent<MeshFilter>() != null) {
				larm = new GameObject("Left lower arm collider");
				PreparePiece(larm, mechOwner.lhand).part = Critical.MechPart.ArmL;
			}

			GameObject rarm = new GameObject("Right arm collider");
			PreparePiece(rarm, mechOwner.rarm).part = Critical.MechPart.ArmR;
			if (mechOwner.rhand.GetComponent<MeshFilter>() != null) {
				rarm = new GameObject("Right lower arm collider");
				PreparePiece(rarm, mechOwner.rhand).part = Critical.MechPart.ArmR;
			}
		}
	}

	void OnDestroy () {
		foreach (UnitColliderPart part in parts) {
			if (part != null) {
				Destroy(part.gameObject);
			}
		}
	}

	/// <summary>
	/// Turns the empty object into a mesh collider piece on layer 10, links it to this manager and
	/// to the source transform, and adds it to parts.
	/// </summary>
	UnitColliderPart PreparePiece (GameObject onEmpty, Transform fromMeshedTransform) {
		MeshFilter meshFilter = onEmpty.AddComponent<MeshFilter>();
		meshFilter.mesh = fromMeshedTransform.GetComponent<MeshFilter>().mesh;
		var meshRenderer = onEmpty.AddComponent<MeshRenderer>();
		meshRenderer.materials = defaultMatArray;
		onEmpty.AddComponent<MeshCollider>();
		onEmpty.layer = 10;
		UnitColliderPart piece = onEmpty.AddComponent<UnitColliderPart>();
		piece.owner = this;
		piece.referencedTransform = fromMeshedTransform;
		parts.Add(piece);
		return piece;
	}

	// Update is called once per frame
	void LateUpdate () {
		// Runs in LateUpdate so the pieces follow the model's pose after it has been updated for
		// the frame.
		if (mechOwner != null) {
			foreach (UnitColliderPart part in parts) {
				part.transform.position = part.referencedTransform.position;
				part.transform.rotation = part.referencedTransform.rotation;
			}
		}
	}

	public Transform mechActualTorso {
		get {
			if (mechOwner != null) {
				return mechOwner.torsoPolygons;
			}
			return null;
		}
	}
}
