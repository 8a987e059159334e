// Stand-in for the Mech3DotNet library: texture archives, entry name -> {"alpha": "None"|"Simple"|"Full", "png": base64 PNG or ""}.
using System;
using System.Collections.Generic;
using Mech3DotNet.Json;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet
{
	public class TextureInfo
	{
		public string name;
		public TextureAlpha alpha;
	}

	public class Texture
	{
		public TextureInfo info;
		// PNG bytes; empty for missing art.
		public byte[] data;
	}

	public static class Textures
	{
		public static Dictionary<string, Texture> Read(string path)
		{
			Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
			foreach (JProperty entry in Archive.Read(path).Properties())
			{
				JToken t = Archive.Content(entry.Value);
				string alpha = t.Type == JTokenType.Object ? (string)t["alpha"] : null;
				string png = t.Type == JTokenType.Object ? (string)t["png"] : (string)t;
				textures[entry.Name] = new Texture
				{
					info = new TextureInfo
					{
						name = entry.Name,
						alpha = string.IsNullOrEmpty(alpha) ? TextureAlpha.None : (TextureAlpha)Enum.Parse(typeof(TextureAlpha), alpha, true)
					},
					data = string.IsNullOrEmpty(png) ? new byte[0] : Convert.FromBase64String(png)
				};
			}
			return textures;
		}
	}
}
