// Stand-in for the Unity engine: IMGUIRecorder, what OnGUI drew and the answers the host queued for IMGUI controls.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class IMGUIRecorder
	{
		// What OnGUI drew in the last OnGUI pass, one entry a control ("Label: text", "Button: text", ...).
		public static List<string> drawn = new List<string>();

		// each queued click: the label, and which of the buttons drawn with that label it presses (1 the first)
		static readonly List<KeyValuePair<string, int>> s_Clicks = new List<KeyValuePair<string, int>>();
		static readonly List<KeyValuePair<string, string>> s_Texts = new List<KeyValuePair<string, string>>();
		static string s_LastLabel;

		// The next Button (or Toggle) whose text equals label returns true (flips) once; with nth, the nth one of those
		// drawn in one OnGUI pass.
		public static void QueueClick(string label, int nth = 1) { s_Clicks.Add(new KeyValuePair<string, int>(label, nth)); }

		// how many buttons with each label this OnGUI pass drew so far
		static readonly Dictionary<string, int> s_Seen = new Dictionary<string, int>();

		static bool TakeClick(string label)
		{
			s_Seen[label] = s_Seen.TryGetValue(label, out int seen) ? seen + 1 : 1;
			int i = s_Clicks.FindIndex(c => c.Key == label && (c.Value == 1 || c.Value == s_Seen[label]));
			if (i < 0)
				return false;
			s_Clicks.RemoveAt(i);
			return true;
		}

		// The next TextField / PasswordField / TextArea drawn right after a Label whose text equals label (or, with no Label
		// before it, showing that text) returns text once.
		public static void QueueText(string label, string text) { s_Texts.Add(new KeyValuePair<string, string>(label, text)); }

		internal static void BeginFrame()
		{
			drawn.Clear();
			s_Seen.Clear();
			s_LastLabel = null;
		}

		internal static void Label(string kind, string text)
		{
			drawn.Add(kind + ": " + text);
			s_LastLabel = kind == "Label" ? text : null;
		}

		internal static bool Button(string text)
		{
			drawn.Add("Button: " + text);
			s_LastLabel = null;
			// Unlike Unity's GUI.Button, which answers real mouse input, a button here returns
			// true only for a click queued with QueueClick.
			return GUI.enabled && TakeClick(text);
		}

		// A toggle without text goes by the label drawn just before it.
		internal static bool Toggle(bool value, string text)
		{
			var name = string.IsNullOrEmpty(text) ? s_LastLabel ?? string.Empty : text;
			if (GUI.enabled && TakeClick(name)) value = !value;
			drawn.Add("Toggle: " + name + " = " + (value ? "on" : "off"));
			s_LastLabel = null;
			return value;
		}

		internal static string Field(string kind, string text, int maxLength, char mask = '\0')
		{
			var label = s_LastLabel;
			s_LastLabel = null;
			text = text ?? string.Empty;
			// a field with no label before it goes by the text it shows
			string key = label ?? text;
			if (GUI.enabled)
			{
				int i = s_Texts.FindIndex(p => p.Key == key);
				if (i >= 0)
				{
					text = s_Texts[i].Value ?? string.Empty;
					s_Texts.RemoveAt(i);
					if (maxLength > 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
				}
			}
			var shown = mask != '\0' ? new string(mask, text.Length) : text;
			drawn.Add(kind + ": " + (label != null ? label + " " : string.Empty) + shown);
			return text;
		}
	}
}
