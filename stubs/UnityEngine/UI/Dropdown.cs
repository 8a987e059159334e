// Stand-in for the Unity engine: UnityEngine.UI.Dropdown (options, value, caption; no popup).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text;
			public Sprite image;

			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public OptionData(Sprite image) { this.image = image; }
			public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		public RectTransform template;
		public Text captionText;
		public Image captionImage;
		public Text itemText;
		public Image itemImage;
		public DropdownEvent onValueChanged = new DropdownEvent();
		[SerializeField] int m_Value;
		// Replaced, never changed in place: Instantiate shares the list with the original.
		[SerializeField] List<OptionData> m_Options = new List<OptionData>();

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; RefreshShownValue(); }
		}

		// Setting it invokes onValueChanged when the value changes, as Unity.
		public int value
		{
			get { return m_Value; }
			set
			{
				if (value == m_Value || m_Options.Count == 0) return;
				m_Value = Math.Clamp(value, 0, m_Options.Count - 1);
				RefreshShownValue();
				onValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue()
		{
			OptionData data = m_Options.Count > 0 ? m_Options[Math.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
			if (captionText != null) captionText.text = data != null && data.text != null ? data.text : string.Empty;
			if (captionImage != null)
			{
				captionImage.sprite = data != null ? data.image : null;
				captionImage.enabled = captionImage.sprite != null;
			}
		}

		public void AddOptions(List<OptionData> options)
		{
			// A list read from options before this call does not see the added entries, unlike
			// Unity, which adds to the list in place.
			m_Options = new List<OptionData>(m_Options);
			m_Options.AddRange(options);
			RefreshShownValue();
		}

		public void AddOptions(List<string> options)
		{
			var list = new List<OptionData>();
			foreach (var s in options) list.Add(new OptionData(s));
			AddOptions(list);
		}

		public void ClearOptions()
		{
			m_Options = new List<OptionData>();
			m_Value = 0;
			RefreshShownValue();
		}
	}
}
