using UnityEngine;

public class ZSound
{
	public string name;
	public AudioClip clip;
	public bool looped;

	//a sound of the loaded archives by its file's base name, null when there is none
	public static ZSound FromFile(string baseName)
	{
		ZSound ret = null;
		if (baseName != null && Main.reader != null && Main.reader.sounds != null)
		{
			Main.reader.sounds.TryGetValue(baseName, out ret);
		}
		return ret;
	}
}
