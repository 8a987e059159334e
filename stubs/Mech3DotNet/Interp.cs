// Stand-in for the Mech3DotNet library: the interpreter script archive (interp.zbd), entry name -> script.
using System.Collections.Generic;
using Mech3DotNet.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet
{
	public static class Interp
	{
		// An entry is {"name", "lines": ["command args", ...]} or just the array of lines.
		public static Dictionary<string, InterpreterScript> ReadAsDict(string path)
		{
			JsonSerializer serializer = JsonSerializer.Create(Settings.Serialization);
			Dictionary<string, InterpreterScript> scripts = new Dictionary<string, InterpreterScript>();
			foreach (JProperty entry in Archive.Read(path).Properties())
			{
				JToken content = Archive.Content(entry.Value);
				InterpreterScript script = content.Type == JTokenType.Array
					? new InterpreterScript { lines = content.ToObject<List<string>>(serializer) }
					: content.ToObject<InterpreterScript>(serializer);
				if (script.name == null)
				{
					script.name = entry.Name;
				}
				if (script.lines == null)
				{
					script.lines = new List<string>();
				}
				scripts[entry.Name] = script;
			}
			return scripts;
		}
	}
}
