using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using System.IO;

// A weapon definition: one entry of weapons.zrd (Main builds the classic blueprints from them), or one
// made from a weapon row of the defaultCriticals sheet (fromCustomSheet).
//
// In the stand-in install the reader entry "weapons.zrd" is a JSON array of weapons:
//   [ { "codename": "ERLaser_Large",       blueprint names come from it ("ER Laser (L)")
//       "beam": {},                        present for beam weapons (lasers)
//       "salvo": {},                       present for weapons firing shell salvos (autocannons, missiles)
//       "lock_on": 0, "turn_rate": 0, "pitch_rate": 0,    non-zero for guided missiles
//       "mass": { "sphere": { "ton": 5, "crits": 2 }, "clan": { "ton": 4, "crits": 1 } },
//                                          weight and slots per tech; a tech left out has no blueprint
//       "damage": 8, "range": 570,         damage per hit, metres
//       "heat": 120,                       heat per shot, in the game's units (TT heat x Main.heatMultiplier)
//       "velocity": 0, "acceleration": 0,  projectile speed (m/s) and its gain (m/s2); 0 for beams
//       "recoil": 0.5, "impact_force": 1,
//       "recycle_time": 4,                 seconds between shots (weapons without a beam)
//       "u_fire_time": 1, "u_recharge_time": 4,   beams: seconds firing, seconds recharging
//       "fire": { "sound": "wep_ac5_fire" },      sound of a shot
//       "flyout": { "sound": "laser_loop" },      sound while a beam fires
//       "u_recharge_snd": "energy_recharge" } ]   sound while recharging
// Sounds are base names of the loaded sounds (ZSound.FromFile); each is optional. Codenames Main reads:
// "Flamer", "PPC", "ERPPC", "GaussRifle"; others are classed by beam/salvo/guidance.
public class ZBallistic
{
	public class Beam
	{
	}

	public class Salvo
	{
	}

	public class TechMass
	{
		public float ton;
		public int crits;
	}

	public class Mass
	{
		public TechMass clan;
		public TechMass sphere;
	}

	public class Fire
	{
		public string sound;
		public ZSound soundCached;
	}

	public class Flyout
	{
		public string sound;
		public ZSound soundCached;
		//beams: a root with the beam mesh as child 0, kept inactive; Weapon instantiates it
		public GameObject mainModel;
		public GameObject trail;
	}

	public string codename;
	public Beam beam;
	public Salvo salvo;
	public float lock_on;
	public float turn_rate;
	public float pitch_rate;
	public Mass mass;
	public bool fromCustomSheet;

	public float damage;
	public float range;
	public float heat;
	public float velocity;
	public float acceleration;
	public float recoil;
	public float impact_force;
	//shots per second
	public float recycleRate;
	public float u_fire_time;
	public float u_recharge_time;

	public Fire fire;
	public Flyout flyout;
	public string u_recharge_snd;
	public ZSound u_recharge_sndCached;

	//heat of one of the shells of a shot, so that a whole salvo makes the weapon's heat
	public float vHeat(int shells)
	{
		// Zero or negative shell counts count as one, so this never divides by zero. For example,
		// heat 120 over 4 shells gives 30 per shell.
		return heat / Mathf.Max(1, shells);
	}

	public static ZBallistic[] ReadFromZRD(string zrdText)
	{
		List<ZBallistic> list = new List<ZBallistic>();
		JSONNode root = JSONNode.Parse(zrdText);
		// When Parse gives null, the result is an empty array.
		if (root != null)
		{
			foreach (JSONNode w in root)
			{
				ZBallistic b = new ZBallistic();
				b.codename = Text(w, "codename");
				// Only the key's presence counts. An empty object is enough to make this a beam
				// weapon.
				if (w["beam"] != null)
				{
					b.beam = new Beam();
				}
				if (w["salvo"] != null)
				{
					b.salvo = new Salvo();
				}
				b.lock_on = Number(w, "lock_on");
				b.turn_rate = Number(w, "turn_rate");
				b.pitch_rate = Number(w, "pitch_rate");
				JSONNode m = w["mass"];
				if (m != null)
				{
					b.mass = new Mass();
					// A tech left out stays null, so that tech gets no blueprint.
					b.mass.clan = ReadTechMass(m["clan"]);
					b.mass.sphere = ReadTechMass(m["sphere"]);
				}
				b.damage = Number(w, "damage");
				b.range = Number(w, "range");
				b.heat = Number(w, "heat");
				b.velocity = Number(w, "velocity");
				b.acceleration = Number(w, "acceleration");
				b.recoil = Number(w, "recoil");
				b.impact_force = Number(w, "impact_force");
				float recycle = Number(w, "recycle_time");
				// A missing or non-positive recycle_time gives one shot per second. For example, 4
				// seconds gives 0.25 shots per second.
				b.recycleRate = recycle > 0 ? 1f / recycle : 1f;
				b.u_fire_time = Number(w, "u_fire_time");
				b.u_recharge_time = Number(w, "u_recharge_time");
				// Without its own recharge time, the weapon recharges for recycle_time seconds, or
				// 1 second when that is also missing.
				if (b.u_recharge_time <= 0)
				{
					b.u_recharge_time = recycle > 0 ? recycle : 1f;
				}
				if (w["fire"] != null)
				{
					b.fire = new Fire();
					// If "fire" has no sound, this stays null, but the Fire object still exists.
					b.fire.sound = Sound(w["fire"], "sound");
				}
				if (w["flyout"] != null)
				{
					b.flyout = new Flyout();
					b.flyout.sound = Sound(w["flyout"], "sound");
				}
				b.u_recharge_snd = Sound(w, "u_recharge_snd");
				list.Add(b);
			}
		}
		return list.ToArray();
	}

	//a definition for a weapon row of the criticals sheet: damage customFloat1, heat customFloat2, range customFloat4,
	//recycle seconds customFloat5, velocity customFloat6, acceleration customFloat7, beam seconds customFloat12
	public static ZBallistic FromBlueprint(CriticalBlueprint bp, string codename)
	{
		ZBallistic b = new ZBallistic();
		b.codename = codename;
		b.fromCustomSheet = true;
		// Any other specific type gets neither a beam nor a salvo. Guidance, mass and sounds are
		// left unset here.
		switch (bp.specificType)
		{
			case CriticalBlueprint.SpecificType.Laser:
				b.beam = new Beam();
				break;
			case CriticalBlueprint.SpecificType.BulletCannon:
			case CriticalBlueprint.SpecificType.MissileLauncher:
				b.salvo = new Salvo();
				break;
		}
		b.damage = bp.customFloat1;
		b.heat = bp.customFloat2;
		b.range = bp.customFloat4;
		b.velocity = bp.customFloat6;
		b.acceleration = bp.customFloat7;
		b.recoil = bp.recoil;
		b.impact_force = bp.impactForce;
		// A non-positive sheet value falls back to 1 second. For example, 2 seconds gives a rate
		// of 0.5, and recharging also takes 2 seconds.
		float recycle = bp.customFloat5 > 0 ? bp.customFloat5 : 1f;
		b.recycleRate = 1f / recycle;
		b.u_recharge_time = recycle;
		// A non-positive beam duration falls back to firing for 1 second.
		b.u_fire_time = bp.customFloat12 > 0 ? bp.customFloat12 : 1f;
		return b;
	}

	//resolves the sounds, and builds the beam model again if there is none (or it was destroyed)
	public void CacheGraphics()
	{
		if (fire != null)
		{
			fire.soundCached = ZSound.FromFile(fire.sound);
		}
		u_recharge_sndCached = ZSound.FromFile(u_recharge_snd);
		// Every beam needs a Flyout to hold its model, even when the entry gave no "flyout".
		if (beam != null && flyout == null)
		{
			flyout = new Flyout();
		}
		if (flyout != null)
		{
			flyout.soundCached = ZSound.FromFile(flyout.sound);
			// A destroyed Unity object compares equal to null, so a destroyed model is built again
			// here.
			if (beam != null && flyout.mainModel == null)
			{
				flyout.mainModel = BeamModel();
			}
		}
	}

	private GameObject BeamModel()
	{
		GameObject root = new GameObject("flyout_" + codename);
		// The root is deactivated before the child is added, so the template never shows or runs
		// in the scene.
		root.SetActive(false);
		GameObject ray = GameObject.CreatePrimitive(PrimitiveType.Cube);
		Collider col = ray.GetComponent<Collider>();
		if (col != null)
		{
			// This runs at once instead of waiting for the frame's end, so the template never
			// carries a collider.
			Object.DestroyImmediate(col);
		}
		ray.name = "beam";
		ray.transform.SetParent(root.transform);
		// The unit cube is moved back half its length, so it spans local z from -1 to 0, ending at
		// the root's origin.
		ray.transform.localPosition = new Vector3(0, 0, -0.5f);
		ray.transform.localRotation = Quaternion.identity;
		ray.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
		return root;
	}

	private static TechMass ReadTechMass(JSONNode n)
	{
		if (n == null)
		{
			return null;
		}
		TechMass t = new TechMass();
		t.ton = Number(n, "ton");
		// The crit count is rounded to the nearest whole slot.
		t.crits = Mathf.RoundToInt(Number(n, "crits"));
		return t;
	}

	private static float Number(JSONNode n, string key)
	{
		JSONNode v = n[key];
		// A missing key reads as 0.
		return v != null ? (float)v : 0f;
	}

	private static string Text(JSONNode n, string key)
	{
		JSONNode v = n[key];
		string s = v != null ? (string)v : null;
		// An empty string is treated the same as an absent key.
		return string.IsNullOrEmpty(s) ? null : s;
	}

	//a sound's base name, without a file extension
	private static string Sound(JSONNode n, string key)
	{
		string s = Text(n, key);
		// For example, "sfx/laser_loop.wav" becomes "laser_loop".
		return s != null ? Path.GetFileNameWithoutExtension(s) : null;
	}
}
