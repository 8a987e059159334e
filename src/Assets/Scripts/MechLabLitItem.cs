/*
 * Highlights a mech lab list entry with a half-transparent white tint while its chassis is the
 * lab's working chassis or its variant is the one shown in the lab diagram, and clears the tint
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class MechLabLitItem : MonoBehaviour {
	public enum LitItemType {
		Chassis,
		Variant
	}

	public object myRef;
	public Image myImage;

	public LitItemType litItemType;

	/// <summary>
	/// Only Variant-type items that hold a Variant return a result. Chassis items and any other
	/// reference return null.
	/// </summary>
	public Variant refVariant {
		get {
			switch (litItemType) {
			case LitItemType.Variant:
				if (myRef != null) {
					if (myRef is Variant) {
						return myRef as Variant;
					} else {
						return null;
					}
				} else {
					return null;
				}
			default:
				return null;
			}
		}
	}

	// Use this for initialization
	void Start () {
		// Replaces any Image set in the inspector with the one on this GameObject.
		myImage = GetComponent<Image>();
	}

	// Update is called once per frame
	void Update () {
		if (myImage != null) {
			bool lit = false;
			if (mechLab != null) {
				switch (litItemType) {
				case LitItemType.Chassis:
					if (mechLab != null) {
						lit = mechLab.workingChassis == (Mech.Chassis) myRef;
					}
					break;
				case LitItemType.Variant:
					if (mechLab.diagram != null) {
						lit = mechLab.diagram.subject == refVariant;
					}
					break;
				}
			}
			if (lit) {
				myImage.color = new Color(1, 1, 1, 0.5f);
			} else {
				myImage.color = Color.clear;
			}
		}
	}

	public MainUI.MechLab mechLab {
		get {
			if (ui != null) {
				return ui.mechLab;
			}
			return null;
		}
	}
	public MainUI ui { get { return MainUI.mainUI; } }
	public Main reader { get { return Main.reader; } }
}
