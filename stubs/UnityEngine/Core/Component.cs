// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour and the coroutine types.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;
		public GameObject gameObject { get { return m_GameObject; } internal set { m_GameObject = value; } }
		public Transform transform { get { return (object)m_GameObject == null ? this as Transform : m_GameObject.transform; } }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		internal override string GetName() { return (object)m_GameObject == null ? base.GetName() : m_GameObject.name; }
		internal override void SetName(string value) { if ((object)m_GameObject == null) base.SetName(value); else m_GameObject.name = value; }
		public bool CompareTag(string tag) { return m_GameObject.tag == tag; }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

		internal virtual void DestroyComponent()
		{
			if (destroyed) return;
			destroyed = true;
			m_GameObject?.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		internal bool awoken, started, enabledCalled, registered;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if ((object)gameObject != null) Sync(gameObject.activeInHierarchy);
			}
		}
		internal void SetEnabledRaw(bool value) { m_Enabled = value; }
		public bool isActiveAndEnabled { get { return !destroyed && m_Enabled && (object)gameObject != null && gameObject.activeInHierarchy; } }

		// Awake the first time the object is active, then OnEnable / OnDisable as the state changes.
		internal void Sync(bool goActive)
		{
			if (destroyed) return;
			if (goActive && !awoken)
			{
				awoken = true;
				Engine.SendMessage(this, "Awake");
				if (destroyed) return;
				goActive = gameObject.activeInHierarchy;
			}
			bool want = goActive && m_Enabled;
			if (want && !enabledCalled)
			{
				enabledCalled = true;
				Engine.SendMessage(this, "OnEnable");
			}
			else if (!want && enabledCalled)
			{
				enabledCalled = false;
				Engine.SendMessage(this, "OnDisable");
				if (!goActive && this is MonoBehaviour mb) mb.StopAllCoroutines();
			}
		}

		internal override void DestroyComponent()
		{
			if (destroyed) return;
			if (enabledCalled) { enabledCalled = false; Engine.SendMessage(this, "OnDisable"); }
			if (awoken) Engine.SendMessage(this, "OnDestroy");
			if (this is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
			Engine.behaviours.Remove(this);
			base.DestroyComponent();
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout = true;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in Engine.coroutines)
				if (c.owner == this && c.routine == routine) c.done = true;
		}
		public void StopAllCoroutines()
		{
			foreach (var c in Engine.coroutines)
				if (c.owner == (object)this) c.done = true;
		}

		public void Invoke(string methodName, float time) { Engine.invokes.Add(new Engine.PendingInvoke { owner = this, method = methodName, time = Time.time + time }); }
		public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == (object)this); }
		public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName); }
		public bool IsInvoking(string methodName) { return Engine.invokes.Exists(i => i.owner == (object)this && i.method == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public class WaitForEndOfFrame : YieldInstruction { }
	public class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		float waitUntil = float.MinValue;
		Coroutine waitFor;
		int lastStepFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		// Runs the routine to its next yield (once a frame), unless it is still waiting.
		internal void Step()
		{
			if (done) return;
			if (owner == null) { done = true; return; }
			if (lastStepFrame == Time.frameCount) return;
			if (Time.time < waitUntil) return;
			if (waitFor != null && !waitFor.done) return;
			waitFor = null;
			lastStepFrame = Time.frameCount;
			while (!done)
			{
				var top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); done = true; return; }
				if (done) return;
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0) { done = true; return; }
					continue;
				}
				object y = top.Current;
				if (y is WaitForSeconds w) { waitUntil = Time.time + w.m_Seconds; return; }
				if (y is Coroutine c) { if (!c.done) { waitFor = c; return; } continue; }
				if (y is IEnumerator e) { stack.Push(e); continue; }
				// WaitForEndOfFrame and WaitForFixedUpdate also land here and resume on a later
				// frame, whereas Unity resumes the first at the end of the current frame and the
				// second after the next fixed step.
				return; // null and the other instructions resume next frame
			}
		}
	}
}
