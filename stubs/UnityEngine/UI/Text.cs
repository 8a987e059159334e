// Stand-in for the Unity engine: UnityEngine.UI.Text (fields and a plain size estimate, no font rendering).
using System;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;

		public Font font;
		public int fontSize = 14;
		public FontStyle fontStyle = FontStyle.Normal;
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public bool supportRichText = true;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize = 10;
		public int resizeTextMaxSize = 40;
		public float lineSpacing = 1f;
		public HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Wrap;
		public VerticalWrapMode verticalOverflow = VerticalWrapMode.Truncate;
		public bool alignByGeometry;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }

		public virtual float preferredWidth { get { return EstimateWidth(m_Text); } }
		public virtual float preferredHeight { get { return EstimateHeight(m_Text); } }

		// Plain estimates: half the font size a character, 1.15 font sizes a line.
		internal float EstimateWidth(string s)
		{
			float longest = 0f;
			foreach (var line in Lines(s)) longest = Math.Max(longest, line.Length);
			return longest * fontSize * 0.5f;
		}

		internal float EstimateHeight(string s)
		{
			// Counts only the lines split at newlines. Unity's preferredHeight also wraps the text
			// at the rect's width when horizontalOverflow is Wrap.
			return Lines(s).Length * fontSize * 1.15f * lineSpacing;
		}

		string[] Lines(string s)
		{
			s = s ?? string.Empty;
			if (supportRichText) s = Regex.Replace(s, @"</?(b|i|size|color|material|quad)(=[^>]*)?>", string.Empty);
			return s.Split('\n');
		}
	}
}
