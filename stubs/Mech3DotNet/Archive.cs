// Stand-in for the Mech3DotNet library: reads an archive of the stand-in install, a JSON object of entry name -> content.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet
{
	internal static class Archive
	{
		internal static JObject Read(string path)
		{
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("Archive not found: " + path, path);
			}
			JObject archive;
			using (JsonTextReader reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
			{
				archive = JObject.Load(reader);
			}
			// an entry given as "=<other entry>" holds a copy of that entry's content (the install repeats placeholder data so)
			foreach (JProperty entry in archive.Properties())
			{
				string text = entry.Value.Type == JTokenType.String ? (string)entry.Value : null;
				if (text != null && text.StartsWith("=") && archive[text.Substring(1)] != null)
				{
					entry.Value = archive[text.Substring(1)].DeepClone();
				}
			}
			return archive;
		}

		// An entry given as a string holding JSON text is read as that JSON; any other string stays a string.
		internal static JToken Content(JToken entry)
		{
			if (entry.Type == JTokenType.String)
			{
				string text = ((string)entry).Trim();
				if (text.StartsWith("{") || text.StartsWith("["))
				{
					try
					{
						using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
						{
							return JToken.Load(reader);
						}
					}
					catch (JsonException)
					{
					}
				}
			}
			return entry;
		}
	}
}
