/*
 * Shows a mech variant's armor and damage for each body location on a UI panel, and labels it with
 * faction, chassis, pilot name and camera distance. Start gives each body-part Image its own copy
 * of its material. Update then writes armor and damage fractions into those copies every frame
 * through MaterialUpdate, and OnDestroy destroys the copies. The subject property fills the text
 * labels, and the panel falls back to the player's mech variant whenever no subject is assigned.
 * Shader property IDs are looked up once and cached in static fields that all panels share.
 */
using UnityEngine;
using UnityEngine.UI;

public class HTALPanel : MonoBehaviour {
	public Image head;
	public Image torsoL;
	public Image torsoC;
	public Image torsoR;
	public Image torsoL_R;
	public Image torsoC_R;
	public Image torsoR_R;
	public Image armL;
	public Image armR;
	public Image legL;
	public Image legR;

	/// <summary>
	/// Material copies for this panel, made in Start. Each stays null when its Image is unassigned,
	/// and MaterialUpdate and DestroyBarMaterial skip nulls.
	/// </summary>
	Material headM;

	Material torsoLM;
	Material torsoCM;
	Material torsoRM;

	Material torsoL_RM;
	Material torsoC_RM;
	Material torsoR_RM;

	Material armLM;
	Material armRM;
	Material legLM;
	Material legRM;

	Variant _subject;
	[Space (10)]
	public Text extras1;
	public Text extras2;
	public Text extras3;

	/// <summary>
	/// Instantiates the panel prefab from a Resources path and returns its HTALPanel component.
	/// </summary>
	public static HTALPanel Create () {
		var go = GameObject.Instantiate(Resources.Load("UIPrefabs/HTALPanelPrefab") as GameObject);
		return go.GetComponent<HTALPanel>();
	}

	public RectTransform rectTransform {
		get {
			return transform as RectTransform;
		}
	}
	public Variant subject {
		get {
			return _subject;
		}
		// The labels are rebuilt only when the subject actually changes. For a new subject,
		// extras2 gets the demonym and chassis, and extras1 gets the pilot's client name only in a
		// networked game. An uncontrolled mech or a null subject leaves both labels empty.
		set {
			if (value != _subject) {
				if (value != null) {
					ExtrasClear();
					if (value.mechUser != null && value.mechUser.controlMode != Mech.ControlMode.Uncontrolled) {
						if (extras2 != null) {
							extras2.text = value.mechUser.iff.demonym + " " + value.mechUser.chassis.ToString();
						}
						if (extras1 != null && reader.networked) {
							extras1.text = value.mechUser.myNetworkController.myClientData.clientName;
						}
					}

				} else {
					ExtrasClear();
				}
			}
			_subject = value;
		}
	}
	void ExtrasClear () {
		if (extras1 != null) { extras1.text = string.Empty; }
		if (extras2 != null) { extras2.text = string.Empty; }
	}

	/// <summary>
	/// -1 marks an ID that has not been looked up yet. Each getter calls Shader.PropertyToID once
	/// and reuses the cached ID after that.
	/// </summary>
	private static int _shaderParam_float_damage = -1;
	public static int shaderParam_float_damage {
		get {
			if (_shaderParam_float_damage == -1) {
				_shaderParam_float_damage = Shader.PropertyToID("_Damage");
			}
			return _shaderParam_float_damage;
		}
	}
	private static int _shaderParam_float_armor = -1;
	public static int shaderParam_float_armor {
		get {
			if (_shaderParam_float_armor == -1) {
				_shaderParam_float_armor = Shader.PropertyToID("_Armor");
			}
			return _shaderParam_float_armor;
		}
	}
	private static int _shaderParam_float_damageR = -1;
	public static int shaderParam_float_damageR {
		get {
			if (_shaderParam_float_damageR == -1) {
				_shaderParam_float_damageR = Shader.PropertyToID("_DamageRear");
			}
			return _shaderParam_float_damageR;
		}
	}
	private static int _shaderParam_float_armorR = -1;
	public static int shaderParam_float_armorR {
		get {
			if (_shaderParam_float_armorR == -1) {
				_shaderParam_float_armorR = Shader.PropertyToID("_ArmorRear");
			}
			return _shaderParam_float_armorR;
		}
	}

	// Use this for initialization
	void Start () {
		// Falls back to the player mech's variant if no subject was assigned before Start.
		if (subject == null && reader != null && reader.playerMech != null) { subject = reader.playerMech.variant; }
		if (head != null) {
			// Each Image gets its own material copy, so the SetFloat calls made every frame change
			// only this panel's bar and not a material shared with other UI.
			headM = Object.Instantiate<Material>(head.material);
			head.material = headM;
		}
		if (torsoC != null) {
			torsoCM = Object.Instantiate<Material>(torsoC.material);
			torsoC.material = torsoCM;
		}
		if (torsoL != null) {
			torsoLM = Object.Instantiate<Material>(torsoL.material);
			torsoL.material = torsoLM;
		}
		if (torsoR != null) {
			torsoRM = Object.Instantiate<Material>(torsoR.material);
			torsoR.material = torsoRM;
		}
		if (torsoC_R != null) {
			torsoC_RM = Object.Instantiate<Material>(torsoC_R.material);
			torsoC_R.material = torsoC_RM;
		}
		if (torsoL_R != null) {
			torsoL_RM = Object.Instantiate<Material>(torsoL_R.material);
			torsoL_R.material = torsoL_RM;
		}
		if (torsoR_R != null) {
			torsoR_RM = Object.Instantiate<Material>(torsoR_R.material);
			torsoR_R.material = torsoR_RM;
		}
		if (legL != null) {
			legLM = Object.Instantiate<Material>(legL.material);
			legL.material = legLM;
		}
		if (legR != null) {
			legRM = Object.Instantiate<Material>(legR.material);
			legR.material = legRM;
		}
		if (armL != null) {
			armLM = Object.Instantiate<Material>(armL.material);
			armL.material = armLM;
		}
		if (armR != null) {
			armRM = Object.Instantiate<Material>(armR.material);
			armR.material = armRM;
		}
	}

	/// <summary>
	/// Releases the material copies made in Start.
	/// </summary>
	void OnDestroy () {
		DestroyBarMaterial(headM);

		DestroyBarMaterial(torsoCM);
		DestroyBarMaterial(torsoC_RM);

		DestroyBarMaterial(torsoLM);
		DestroyBarMaterial(torsoL_RM);

		DestroyBarMaterial(torsoRM);
		DestroyBarMaterial(torsoR_RM);

		DestroyBarMaterial(armLM);
		DestroyBarMaterial(legLM);
		DestroyBarMaterial(armRM);
		DestroyBarMaterial(legRM);
	}

	static void DestroyBarMaterial (Material m) {
		if (m != null) {
			Object.Destroy(m);
		}
	}

	// Update is called once per frame
	void Update () {
		// While there is no subject, it tries the player mech again each frame and blanks the
		// distance label.
		if (subject == null) {
			if (reader != null && reader.playerMech != null) {
				subject = reader.playerMech.variant;
			}
			extras3.text = null;
		} else {
			// Front and rear torso locations need separate calls because MaterialUpdate writes
			// rear locations to different shader properties.
			MaterialUpdate(Critical.ArmorPointLocation.Head, headM, subject);

			MaterialUpdate(Critical.ArmorPointLocation.TorsoC, torsoCM, subject);
			MaterialUpdate(Critical.ArmorPointLocation.TorsoC_B, torsoC_RM, subject);

			MaterialUpdate(Critical.ArmorPointLocation.TorsoL, torsoLM, subject);
			MaterialUpdate(Critical.ArmorPointLocation.TorsoL_B, torsoL_RM, subject);

			MaterialUpdate(Critical.ArmorPointLocation.TorsoR, torsoRM, subject);
			MaterialUpdate(Critical.ArmorPointLocation.TorsoR_B, torsoR_RM, subject);

			MaterialUpdate(Critical.ArmorPointLocation.ArmL, armLM, subject);
			MaterialUpdate(Critical.ArmorPointLocation.ArmR, armRM, subject);

			MaterialUpdate(Critical.ArmorPointLocation.LegL, legLM, subject);
			MaterialUpdate(Critical.ArmorPointLocation.LegR, legRM, subject);

			// Distance from the subject mech to the main camera, rounded to a whole number and
			// followed by "m".
			if (subject.mechUser != null && reader != null && reader.playerMech != null) {
				extras3.text = Mathf.RoundToInt(Vector3.Distance(subject.mechUser.transform.position, Camera.main.gameObject.transform.position)) + "m";
			}
		}
	}

	/// <summary>
	/// Writes two fractions of the location's maximum allowed armor into mat: remaining armor,
	/// scaled by the share of internals still intact, and accumulated damage.
	/// </summary>
	static void MaterialUpdate (Critical.ArmorPointLocation part, Material mat, Variant subject) {
		int armorParam = shaderParam_float_armor;
		int damageParam = shaderParam_float_damage;

		// The three rear torso locations use the _ArmorRear and _DamageRear properties. Every
		// other location uses _Armor and _Damage.
		switch (part) {
		case Critical.ArmorPointLocation.TorsoC_B:
		case Critical.ArmorPointLocation.TorsoL_B:
		case Critical.ArmorPointLocation.TorsoR_B:
			armorParam = shaderParam_float_armorR;
			damageParam = shaderParam_float_damageR;
			break;
		}

		if (mat != null) {
			// Internals are looked up by mech part, so a front and a rear torso location get the
			// same weight. Example: 3 of 12 internal points damaged gives 1 - 3/12 = 0.75. With 20
			// armor out of a 40 maximum, the armor value is then 20/40 * 0.75 = 0.375, and 10
			// damage gives 10/40 = 0.25 for the damage property.
			float weightInternalsDamage = 1 - (((float) subject.GetInternals_Damage(Variant.ArmorPointToMechpart(part))) * 1) / (((float) subject.GetInternals_Total(Variant.ArmorPointToMechpart(part))) * 1);

			mat.SetFloat(armorParam, ((subject.GetArmor_Total(part)) * 1) / (((float) subject.MaxAllowedArmorPoints(part)) * 1) * weightInternalsDamage);
			mat.SetFloat(damageParam, ((subject.GetDamage_Total(part)) * 1) / (((float) subject.MaxAllowedArmorPoints(part)) * 1));
		}
	}

	public MainUI mainUI { get { return MainUI.mainUI; } }
	public Main reader { get { return Main.reader; } }
}
