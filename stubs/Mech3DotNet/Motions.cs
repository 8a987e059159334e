// Stand-in for the Mech3DotNet library: the motion archive (motion.zbd), entry name -> Motion, read through Settings.Serialization.
using System.Collections.Generic;
using Mech3DotNet.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet
{
	public static class Motions<TV3, TQ>
	{
		// An entry is {"parts": [{"name": "hip", "frames": [{"translation": [x, y, z], "rotation": [w, x, y, z]}, ...]}, ...]}.
		public static Dictionary<string, Motion<TV3, TQ>> ReadMW(string path)
		{
			JsonSerializer serializer = JsonSerializer.Create(Settings.Serialization);
			Dictionary<string, Motion<TV3, TQ>> motions = new Dictionary<string, Motion<TV3, TQ>>();
			foreach (JProperty entry in Archive.Read(path).Properties())
			{
				Motion<TV3, TQ> m = Archive.Content(entry.Value).ToObject<Motion<TV3, TQ>>(serializer);
				if (m.parts == null)
				{
					m.parts = new List<MotionPart<TV3, TQ>>();
				}
				motions[entry.Name] = m;
			}
			return motions;
		}
	}
}
