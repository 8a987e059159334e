// Stand-in for the Unity engine: UnityEngine.EventSystems (UIBehaviour, EventSystem).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

		GameObject m_CurrentSelected;

		public EventSystem() { s_EventSystems.Add(this); }

		// The last enabled EventSystem of an active object.
		public static EventSystem current
		{
			get
			{
				s_EventSystems.RemoveAll(e => e == null);
				for (int i = s_EventSystems.Count - 1; i >= 0; i--)
				{
					var e = s_EventSystems[i];
					if (e.enabled && e.gameObject != null && e.gameObject.activeInHierarchy) return e;
				}
				return null;
			}
			set
			{
				if (value == null) return;
				s_EventSystems.Remove(value);
				s_EventSystems.Add(value);
			}
		}

		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

		/// <summary>
		/// Unity also sends deselect and select events to the old and new objects. This stub only
		/// stores the object.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected) { m_CurrentSelected = selected; }

		protected override void OnEnable() { current = this; }
	}
}
