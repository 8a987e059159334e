// Stand-in for the Unity engine: lights, render and quality settings, GL, ColorUtility and Font.
using System.Globalization;

namespace UnityEngine.Rendering
{
	public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
}

namespace UnityEngine
{
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Disc = 4 }

	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public float range = 10f;
		public Color color = new Color(1f, 1f, 1f, 1f);
		public float intensity = 1f;
		public LightShadows shadows = LightShadows.None;
		public UnityEngine.Rendering.LightShadowResolution shadowResolution = UnityEngine.Rendering.LightShadowResolution.FromQualitySettings;
		public float shadowStrength = 1f;
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
	}

	public static class QualitySettings
	{
		static int level = 1;

		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = index; }
	}

	public static class GL
	{
		/// <summary>
		/// This body is empty, so nothing is cleared, while Unity clears the active render target.
		/// </summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
	}

	public static class ColorUtility
	{
		// #RGB, #RGBA, #RRGGBB and #RRGGBBAA.
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 0f);
			// Only '#' forms are parsed here, while Unity also accepts named colors such as "red".
			if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
			string h = htmlString.Substring(1);
			if (h.Length == 3 || h.Length == 4)
			{
				string wide = "";
				foreach (char c in h) wide += new string(c, 2);
				h = wide;
			}
			if (h.Length == 6) h += "FF";
			uint v;
			if (h.Length != 8 || !uint.TryParse(h, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out v)) return false;
			color = new Color(((v >> 24) & 0xFF) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
			return true;
		}
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
	}
}
