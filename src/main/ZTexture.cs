using UnityEngine;
using System.Collections.Generic;

public class ZTexture
{
	public enum AlphaMode
	{
		None,
		Full
	}

	public string name;
	public AlphaMode alpha;
	public Texture2D texture;

	private static Texture2D _blank;

	//the texture of that name (keys are lower case); never null: missing ones give the bogus texture
	public static Texture2D GetTexture(Dictionary<string, ZTexture> textures, string name)
	{
		ZTexture z = null;
		if (textures != null && name != null)
		{
			textures.TryGetValue(name.ToLowerInvariant(), out z);
		}
		if (z != null && z.texture != null)
		{
			return z.texture;
		}

		if (MainUI.bogus != null)
		{
			return MainUI.bogus;
		}
		if (_blank == null)
		{
			_blank = new Texture2D(2, 2);
			_blank.name = "blank";
		}
		return _blank;
	}
}
