// Stand-in for the Unity engine: UnityEngine.UI Selectable, ColorBlock, Button, Toggle.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color selectedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = new Color(1f, 1f, 1f, 1f),
					highlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
					pressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
					selectedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
					disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f),
					colorMultiplier = 1f,
					fadeDuration = 0.1f
				};
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		public Transition transition = Transition.ColorTint;
		public ColorBlock colors = ColorBlock.defaultColorBlock;
		public Graphic targetGraphic;
		public bool interactable = true;

		public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

		/// <summary>
		/// Returns only the interactable field, while Unity's version also gives false when a
		/// parent CanvasGroup disallows interaction.
		/// </summary>
		public virtual bool IsInteractable() { return interactable; }

		// As Unity: with no target graphic, the Graphic on the same object.
		protected override void Awake()
		{
			if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
		}
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public enum ToggleTransition { None, Fade }

		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleTransition toggleTransition = ToggleTransition.Fade;
		public Graphic graphic;
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;

		// Setting it invokes onValueChanged when the value changes, as Unity.
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				// Unlike Unity, this stub neither shows or hides the graphic nor notifies a toggle
				// group before invoking the event.
				m_IsOn = value;
				onValueChanged.Invoke(m_IsOn);
			}
		}
	}
}
