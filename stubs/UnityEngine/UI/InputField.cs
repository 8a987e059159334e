// Stand-in for the Unity engine: UnityEngine.UI.InputField (text, validation, events; no keyboard editing).
using System;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		public Text textComponent;
		public Graphic placeholder;
		public ContentType contentType = ContentType.Standard;
		public LineType lineType = LineType.SingleLine;
		public int characterLimit;
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		[SerializeField] protected string m_Text = string.Empty;
		bool m_AllowInput;

		// Setting it validates it by contentType, cuts it to characterLimit, updates the label and invokes onValueChanged.
		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == value) return;
				var v = (value ?? string.Empty).Replace("\0", string.Empty);
				if (lineType == LineType.SingleLine) v = v.Replace("\n", string.Empty).Replace("\t", string.Empty);
				int count = characterLimit > 0 ? Math.Min(characterLimit, v.Length) : v.Length;
				var sb = new StringBuilder();
				for (int i = 0; i < count; i++)
					if (Valid(sb, v[i])) sb.Append(v[i]);
				v = sb.ToString();
				if (m_Text == v) { UpdateLabel(); return; }
				m_Text = v;
				onValueChanged.Invoke(m_Text);
				UpdateLabel();
			}
		}

		public bool isFocused { get { return m_AllowInput; } }

		public float preferredWidth { get { return textComponent != null ? textComponent.EstimateWidth(m_Text) : 0f; } }
		public float preferredHeight { get { return textComponent != null ? textComponent.EstimateHeight(m_Text) : 0f; } }

		public void ActivateInputField() { m_AllowInput = true; }

		// As Unity of the time: leaving the field ends the edit.
		public void DeactivateInputField()
		{
			if (!m_AllowInput) return;
			m_AllowInput = false;
			UpdateLabel();
			onEndEdit.Invoke(m_Text);
		}

		public void ForceLabelUpdate() { UpdateLabel(); }

		void UpdateLabel()
		{
			if (textComponent != null)
				textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
			if (placeholder != null) placeholder.enabled = m_Text.Length == 0;
		}

		bool Valid(StringBuilder sb, char c)
		{
			switch (contentType)
			{
				case ContentType.IntegerNumber:
				case ContentType.Pin:
					return char.IsDigit(c) || (c == '-' && sb.Length == 0);
				case ContentType.DecimalNumber:
					return char.IsDigit(c) || (c == '-' && sb.Length == 0) || (c == '.' && sb.ToString().IndexOf('.') < 0);
				case ContentType.Alphanumeric:
					return char.IsLetterOrDigit(c);
				// Name, EmailAddress and Custom fall through to here and accept any character.
				// Unity filters the characters allowed in EmailAddress and capitalizes words in
				// Name.
				default:
					return true;
			}
		}
	}
}
