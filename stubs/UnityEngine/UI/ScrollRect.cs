// Stand-in for the Unity engine: UnityEngine.UI ScrollRect, Scrollbar, Slider (values kept, no dragging or layout).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

		public RectTransform content;
		public RectTransform viewport;
		public bool horizontal = true;
		public bool vertical = true;
		public MovementType movementType = MovementType.Elastic;
		public float elasticity = 0.1f;
		public bool inertia = true;
		public float decelerationRate = 0.135f;
		public float scrollSensitivity = 1f;
		public Scrollbar horizontalScrollbar;
		public Scrollbar verticalScrollbar;
		public ScrollbarVisibility horizontalScrollbarVisibility;
		public ScrollbarVisibility verticalScrollbarVisibility;
		[SerializeField] Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

		public Vector2 normalizedPosition { get { return m_NormalizedPosition; } set { m_NormalizedPosition = value; } }
		public float horizontalNormalizedPosition
		{
			// Unity works this out from where content sits inside the viewport, and moves content
			// when it is set. Here it is only a stored number.
			get { return m_NormalizedPosition.x; }
			set { m_NormalizedPosition = new Vector2(Mathf.Clamp01(value), m_NormalizedPosition.y); }
		}
		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, Mathf.Clamp01(value)); }
		}
	}

	public class Scrollbar : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

		[Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		public RectTransform handleRect;
		public Direction direction = Direction.LeftToRight;
		public int numberOfSteps;
		public ScrollEvent onValueChanged = new ScrollEvent();
		[SerializeField] float m_Value;
		[SerializeField] float m_Size = 0.2f;

		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
		public float value
		{
			get { return m_Value; }
			set
			{
				// numberOfSteps is ignored here. Unity snaps the value to that many even steps
				// when it is above 1; with 5 steps, 0.3 × 4 = 1.2 rounds to 1, giving 0.25.
				var v = Mathf.Clamp01(value);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(m_Value);
			}
		}
	}

	public class Slider : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		public RectTransform fillRect;
		public RectTransform handleRect;
		public Direction direction = Direction.LeftToRight;
		public SliderEvent onValueChanged = new SliderEvent();
		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers;
		[SerializeField] float m_Value;

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }

		// Clamped to min/max (rounded with wholeNumbers); invokes onValueChanged when it changes, as Unity.
		public float value { get { return m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value; } set { Set(value); } }

		void Set(float input)
		{
			var v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) v = (float)Math.Round(v);
			if (v == m_Value) return;
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}
}
