// Stand-in for the Unity engine: IMGUI styles (GUISkin, GUIStyle, GUIStyleState) and the text enums.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	[Serializable]
	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	[Serializable]
	public class GUIStyle
	{
		public string name = string.Empty;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public RectOffset padding = new RectOffset();
		public RectOffset margin = new RectOffset();
		public bool wordWrap;
		public bool richText = true;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal = Copy(other.normal);
			hover = Copy(other.hover);
			active = Copy(other.active);
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			wordWrap = other.wordWrap;
			richText = other.richText;
		}

		public override string ToString() { return name; }

		static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { background = s.background, textColor = s.textColor }; }
	}

	/// <summary>
	/// This skin has only these seven named styles plus customStyles. Unity's GUISkin also has
	/// slider, scrollbar and scroll view styles, along with GetStyle and FindStyle.
	/// </summary>
	public sealed class GUISkin : Object
	{
		public Font font;
		public GUIStyle box = new GUIStyle { name = "box" };
		public GUIStyle label = new GUIStyle { name = "label" };
		public GUIStyle button = new GUIStyle { name = "button" };
		public GUIStyle textField = new GUIStyle { name = "textfield" };
		public GUIStyle textArea = new GUIStyle { name = "textarea" };
		public GUIStyle toggle = new GUIStyle { name = "toggle" };
		public GUIStyle window = new GUIStyle { name = "window" };
		public GUIStyle[] customStyles = new GUIStyle[0];

		// Resources: a .guiskin.json file, {"font": "Fonts/x" or null, "customStyles": [{"name": ...}], "box": {...}}.
		// A style may give name, font, fontSize, fontStyle, alignment, wordWrap, richText, padding/margin ([l, r, t, b])
		// and normal/hover/active ({"textColor": "#rrggbbaa" or [r, g, b, a], "background": "resource path"}).
		internal static GUISkin FromJson(string json)
		{
			var o = JObject.Parse(json);
			var skin = new GUISkin();
			var font = (string)o["font"];
			if (!string.IsNullOrEmpty(font)) skin.font = Resources.Load<Font>(font);
			if (o["customStyles"] is JArray styles) skin.customStyles = styles.Select(t => ReadStyle(t, string.Empty)).ToArray();
			skin.box = ReadStyle(o["box"], "box");
			skin.label = ReadStyle(o["label"], "label");
			skin.button = ReadStyle(o["button"], "button");
			skin.textField = ReadStyle(o["textField"], "textfield");
			skin.textArea = ReadStyle(o["textArea"], "textarea");
			skin.toggle = ReadStyle(o["toggle"], "toggle");
			skin.window = ReadStyle(o["window"], "window");
			return skin;
		}

		static GUIStyle ReadStyle(JToken t, string defaultName)
		{
			var s = new GUIStyle { name = defaultName };
			if (!(t is JObject o)) return s;
			if (o["name"] != null) s.name = (string)o["name"];
			if (o["font"] != null && o["font"].Type == JTokenType.String) s.font = Resources.Load<Font>((string)o["font"]);
			if (o["fontSize"] != null) s.fontSize = (int)o["fontSize"];
			if (o["fontStyle"] != null) s.fontStyle = ReadEnum<FontStyle>(o["fontStyle"]);
			if (o["alignment"] != null) s.alignment = ReadEnum<TextAnchor>(o["alignment"]);
			if (o["wordWrap"] != null) s.wordWrap = (bool)o["wordWrap"];
			if (o["richText"] != null) s.richText = (bool)o["richText"];
			if (o["padding"] is JArray p && p.Count == 4) s.padding = new RectOffset((int)p[0], (int)p[1], (int)p[2], (int)p[3]);
			if (o["margin"] is JArray m && m.Count == 4) s.margin = new RectOffset((int)m[0], (int)m[1], (int)m[2], (int)m[3]);
			ReadState(o["normal"], s.normal);
			ReadState(o["hover"], s.hover);
			ReadState(o["active"], s.active);
			return s;
		}

		static void ReadState(JToken t, GUIStyleState state)
		{
			if (!(t is JObject o)) return;
			var c = o["textColor"];
			if (c is JArray a) state.textColor = new Color((float)a[0], (float)a[1], (float)a[2], a.Count > 3 ? (float)a[3] : 1f);
			else if (c != null && c.Type == JTokenType.String && ColorUtility.TryParseHtmlString((string)c, out var color)) state.textColor = color;
			if (o["background"] != null && o["background"].Type == JTokenType.String) state.background = Resources.Load<Texture2D>((string)o["background"]);
		}

		static T ReadEnum<T>(JToken t) where T : struct
		{
			return t.Type == JTokenType.String ? (T)Enum.Parse(typeof(T), (string)t, true) : (T)Enum.ToObject(typeof(T), (int)t);
		}
	}
}
