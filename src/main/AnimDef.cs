/*
 * Builds the world's animation definitions from its anim data and switches world objects on and
 * off through their event lists. SetupWorldAnimMachine indexes every node object by name. It makes
 * one AnimDef per data block, keyed by its name, and runs the Initial sequences of those activated
 * on startup. Each AnimDef records the objects it names and their starting active state, so ReInit
 * can restore them. CallAllEventsOfType applies the ObjectActiveState events of the matching
 * sequences.
 */
using Mech3AxInterop;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

//an animation definition of the world (anim.zbd), with its destructible state
public class AnimDef
{
	public enum AnimActivation
	{
		WeaponHit,
		CollideHit,
		WeaponOrCollideHit,
		OnCall,
		OnStartup
	}

	public enum SeqActivation
	{
		Initial,
		OnCall
	}

	//the world's animations from its anim data: ZAnimDefInstance on each anim root, ZAnimDefRefNode on each node
	//an animation names; those activated on startup run their Initial events
	public static void SetupWorldAnimMachine()
	{
		if (Main.reader == null || Main.reader.world == null)
		{
			return;
		}

		ZRoot world = Main.reader.world;
		// Replaced on each call, so definitions from an earlier setup are discarded.
		world.worldAnimation = new Dictionary<string, AnimDef>();
		Dictionary<string, GameObject> byName = new Dictionary<string, GameObject>();
		foreach (ZNode n in world.nodes.Values)
		{
			if (n.unityOb != null)
			{
				AddByName(n.unityOb.transform, byName);
			}
		}

		if (world.animData != null)
		{
			foreach (Wrapper.RawDataBlock b in world.animData)
			{
				AnimDef def = new AnimDef(b.fileName, JSONNode.Parse(b.dataAsText), byName);
				// A block whose file name repeats an earlier one replaces it in the dictionary.
				world.worldAnimation[def.name] = def;
			}
		}

		foreach (AnimDef def in world.worldAnimation.Values)
		{
			if (def.activation == AnimActivation.OnStartup)
			{
				def.CallAllEventsOfType(SeqActivation.Initial);
			}
		}
	}

	private static void AddByName(Transform t, Dictionary<string, GameObject> byName)
	{
		// The first object found with a name keeps it; later objects with the same name cannot be
		// reached by name.
		if (!byName.ContainsKey(t.name))
		{
			byName.Add(t.name, t.gameObject);
		}
		foreach (Transform child in t)
		{
			AddByName(child, byName);
		}
	}

	private class Sequence
	{
		public SeqActivation activation;
		public JSONNode events;
	}

	public string name;
	public AnimActivation activation;
	public float startHealth;
	private Dictionary<string, GameObject> _objects = new Dictionary<string, GameObject>();
	private Dictionary<GameObject, bool> _startActive = new Dictionary<GameObject, bool>();
	private List<Sequence> _sequences = new List<Sequence>();

	public float health { get; set; }

	public AnimDef(string name, JSONNode data, Dictionary<string, GameObject> worldObjects)
	{
		this.name = name;
		activation = ParseEnum(data["activation"], AnimActivation.OnCall);
		// Health starts at 0 when the data gives none.
		startHealth = data["health"] != null ? data["health"].AsFloat : 0f;
		health = startHealth;

		GameObject root = Find(data["anim_root"], worldObjects);
		if (root != null)
		{
			root.AddComponent<ZAnimDefInstance>().def = this;
		}
		if (data["nodes"] != null)
		{
			foreach (JSONNode n in data["nodes"])
			{
				GameObject ob = Find(n, worldObjects);
				if (ob != null && ob.GetComponent<ZAnimDefRefNode>() == null)
				{
					ob.AddComponent<ZAnimDefRefNode>().parentAnimDef = this;
				}
			}
		}
		if (data["sequences"] != null)
		{
			foreach (JSONNode s in data["sequences"])
			{
				_sequences.Add(new Sequence { activation = ParseEnum(s["activation"], SeqActivation.Initial), events = s["events"] });
				if (s["events"] != null)
				{
					foreach (JSONNode e in s["events"])
					{
						if (e["ObjectActiveState"] != null)
						{
							// Called only to record the event's node and its starting active
							// state, so ReInit can restore it later.
							Find(e["ObjectActiveState"]["node"], worldObjects);
						}
					}
				}
			}
		}
	}

	private GameObject Find(JSONNode nodeName, Dictionary<string, GameObject> worldObjects)
	{
		GameObject ob = null;
		// Only the first lookup of a name records the start state, so repeated references keep the
		// state seen at construction.
		if (nodeName != null && worldObjects.TryGetValue(nodeName.Value, out ob) && !_objects.ContainsKey(nodeName.Value))
		{
			_objects.Add(nodeName.Value, ob);
			_startActive[ob] = ob.activeSelf;
		}
		return ob;
	}

	/// <summary>
	/// Matching is case-insensitive. A missing or unknown value gives the fallback.
	/// </summary>
	private static T ParseEnum<T>(JSONNode n, T fallback) where T : struct
	{
		T ret;
		if (n != null && Enum.TryParse(n.Value, true, out ret))
		{
			return ret;
		}
		return fallback;
	}

	//takes a new activation; reset restores the health and the objects' first state; an OnCall activation runs the
	//OnCall events at once
	public void ReInit(AnimActivation newActivation, bool reset)
	{
		activation = newActivation;
		if (reset)
		{
			health = startHealth;
			foreach (KeyValuePair<GameObject, bool> o in _startActive)
			{
				if (o.Key != null)
				{
					o.Key.SetActive(o.Value);
				}
			}
		}
		// Runs whether or not reset is set, so passing OnCall fires the OnCall events at once.
		if (newActivation == AnimActivation.OnCall)
		{
			CallAllEventsOfType(SeqActivation.OnCall);
		}
	}

	public void CallAllEventsOfType(SeqActivation seqActivation)
	{
		foreach (Sequence s in _sequences)
		{
			if (s.activation != seqActivation || s.events == null)
			{
				continue;
			}
			foreach (JSONNode e in s.events)
			{
				JSONNode state = e["ObjectActiveState"];
				GameObject ob = null;
				// Events without an ObjectActiveState are skipped, as are events naming an object
				// not recorded at construction.
				if (state != null && state["node"] != null && _objects.TryGetValue(state["node"].Value, out ob) && ob != null)
				{
					ob.SetActive(state["state"].AsBool);
				}
			}
		}
	}
}
