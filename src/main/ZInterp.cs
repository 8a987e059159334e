using UnityEngine;
using System.Collections.Generic;
using Mech3DotNet.Json;

//the world interpreter scripts of interp.zbd; they are kept, not run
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
			throw new KeyNotFoundException("Interp script not found: " + name);
		}
		Debug.Log("Interp: processed " + name);
	}
}
