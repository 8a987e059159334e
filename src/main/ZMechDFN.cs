using UnityEngine;
using SimpleJSON;

// The definition of a chassis, from the reader entry dfn_<chassis> (Mech.GetMechDFN).
//
// A ZRD tree (any reader entry: dfn_<chassis>, sounds, fonts, a world's reader data) is JSON made of
// name/value lists: an array in which a name (a string) is followed by its value, and a value is an array
// holding numbers and strings, or another name/value list. The entry's root is an array whose element 0
// is the top list. ZRDnode(list, "a/b/c") finds "a" in the list, then "b" in its value, and gives the
// value of "c" (null when a name is missing); callers index it ([0], [1]...) or enumerate it.
//
// dfn_<chassis> holds in its top list (angles in degrees, speeds as the game's units):
//   [ [ "max_mass", [75],                      tons
//       "accel_rate", [6], "decel_rate", [9],  forward acceleration and braking
//       "max_turn_rate", [2.5],                turn rate, 1.8 (slow) to 3.39 (fast)
//       "torso_limits", [120, -30, 30],        twist either side, lowest and highest pitch
//       "chicken", [1],                        1 (or true) when the legs bend backwards
//       "anim_stand", ["madcat_stand"], "anim_step", [...], "anim_walk", [...], "anim_trot", [...],
//       "anim_run", [...], "anim_fallf", [...], "anim_fallb", [...], "anim_getupf", [...],
//       "anim_getupb", [...], "anim_collapser", [...],   motion names in motion.zbd
//       "attachCamera", [ "desired_pos", [0, 2.5, 1] ] ] ]   cockpit camera, torso space
public class ZMechDFN
{
	public class AttachCamera
	{
		public Vector3 desired_pos;
	}

	public Mech.Chassis chassis;
	public JSONNode data;

	private JSONNode _read;
	private float _max_mass, _accel_rate, _decel_rate, _max_turn_rate;
	private string _anim_stand, _anim_step, _anim_walk, _anim_trot, _anim_run;
	private string _anim_fallf, _anim_fallb, _anim_getupf, _anim_getupb, _anim_collapser;
	private Vector3 _torso_limits;
	private bool _chicken;
	private AttachCamera _attachCamera;

	public ZMechDFN()
	{
	}

	public float max_mass { get { Read(); return _max_mass; } }
	public float accel_rate { get { Read(); return _accel_rate; } }
	public float decel_rate { get { Read(); return _decel_rate; } }
	public float max_turn_rate { get { Read(); return _max_turn_rate; } }
	public string anim_stand { get { Read(); return _anim_stand; } }
	public string anim_step { get { Read(); return _anim_step; } }
	public string anim_walk { get { Read(); return _anim_walk; } }
	public string anim_trot { get { Read(); return _anim_trot; } }
	public string anim_run { get { Read(); return _anim_run; } }
	public string anim_fallf { get { Read(); return _anim_fallf; } }
	public string anim_fallb { get { Read(); return _anim_fallb; } }
	public string anim_getupf { get { Read(); return _anim_getupf; } }
	public string anim_getupb { get { Read(); return _anim_getupb; } }
	public string anim_collapser { get { Read(); return _anim_collapser; } }
	public Vector3 torso_limits { get { Read(); return _torso_limits; } }
	public bool chicken { get { Read(); return _chicken; } }
	public AttachCamera attachCamera { get { Read(); return _attachCamera; } }

	//reads the values once for each data assigned
	private void Read()
	{
		if (_attachCamera != null && object.ReferenceEquals(_read, data))
		{
			return;
		}
		_read = data;
		JSONNode top = data != null ? data[0] : null;

		_max_mass = Number(top, "max_mass", 0);
		_accel_rate = Number(top, "accel_rate", 0);
		_decel_rate = Number(top, "decel_rate", 0);
		_max_turn_rate = Number(top, "max_turn_rate", 0);
		_anim_stand = Name(top, "anim_stand");
		_anim_step = Name(top, "anim_step");
		_anim_walk = Name(top, "anim_walk");
		_anim_trot = Name(top, "anim_trot");
		_anim_run = Name(top, "anim_run");
		_anim_fallf = Name(top, "anim_fallf");
		_anim_fallb = Name(top, "anim_fallb");
		_anim_getupf = Name(top, "anim_getupf");
		_anim_getupb = Name(top, "anim_getupb");
		_anim_collapser = Name(top, "anim_collapser");
		_torso_limits = new Vector3(Number(top, "torso_limits", 0), Number(top, "torso_limits", 1), Number(top, "torso_limits", 2));

		JSONNode c = ZRDnode(top, "chicken");
		_chicken = false;
		if (c != null && c.Count > 0)
		{
			string s = c[0].Value.ToLowerInvariant();
			_chicken = s == "true" || s == "1";
		}

		_attachCamera = new AttachCamera();
		_attachCamera.desired_pos = new Vector3(Number(top, "attachCamera/desired_pos", 0), Number(top, "attachCamera/desired_pos", 1), Number(top, "attachCamera/desired_pos", 2));
	}

	private static float Number(JSONNode top, string path, int index)
	{
		JSONNode n = ZRDnode(top, path);
		if (n != null && n.Count > index)
		{
			return (float)n[index];
		}
		return 0f;
	}

	private static string Name(JSONNode top, string path)
	{
		JSONNode n = ZRDnode(top, path);
		if (n != null && n.Count > 0)
		{
			return n[0].Value.Replace("\"", "");
		}
		return null;
	}

	//walks a ZRD name/value tree: "a/b/c" gives the value that follows "c" inside the value of "b" inside that of "a"
	public static JSONNode ZRDnode(JSONNode root, string path)
	{
		JSONNode node = root;
		foreach (string name in path.Split('/'))
		{
			if (node == null)
			{
				return null;
			}
			JSONNode next = null;
			int count = node.Count;
			for (int i = 0; i < count - 1; i++)
			{
				if (node[i].Count == 0 && node[i].Value == name)
				{
					next = node[i + 1];
					break;
				}
			}
			node = next;
		}
		return node;
	}
}
