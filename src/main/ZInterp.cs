/*
 * Runs world interpreter scripts by name, splitting each line on spaces. A load_world of the
 * current world is skipped. A call_animation of a known animation re-arms it as OnCall, which
 * fires its OnCall events. Any other line is logged as an error.
 */
using UnityEngine;
using System.Collections.Generic;
using Mech3DotNet.Json;

//the world interpreter scripts of interp.zbd; Process carries out the lines of one
public class ZInterp
{
	public Dictionary<string, InterpreterScript> scripts;

	public ZInterp(Dictionary<string, InterpreterScript> s)
	{
		scripts = s ?? new Dictionary<string, InterpreterScript>();
	}

	public void Process(string name)
	{
		if (name == null || !scripts.ContainsKey(name))
		{
			// An unknown or null name throws instead of being logged.
			throw new KeyNotFoundException("Interp script not found: " + name);
		}
		foreach (string line in scripts[name].lines)
		{
			string[] words = line.Split(' ');
			AnimDef anim = null;
			if (words.Length == 2 && words[0] == "load_world" && words[1] == Main.reader.cWorld)
			{
				continue;
			}
			if (words.Length == 2 && words[0] == "call_animation" && Main.reader.world.worldAnimation.TryGetValue(words[1], out anim))
			{
				anim.ReInit(AnimDef.AnimActivation.OnCall, false);
				continue;
			}
			Debug.LogError("Interp: could not carry out \"" + line + "\" in " + name);
		}
		Debug.Log("Interp: processed " + name);
	}
}
