// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEventBase, UnityEvent, UnityEvent<T0>).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		/// <summary>
		/// Each call holds only a target and a method name. Unity's persistent calls may also carry
		/// a fixed argument set in the Inspector (int, float, string, bool or object).
		/// </summary>
		class PersistentCall { public Object target; public string methodName; }

		readonly List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		protected readonly List<Delegate> m_Calls = new List<Delegate>();

		public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
		public Object GetPersistentTarget(int index) { return m_PersistentCalls[index].target; }
		public string GetPersistentMethodName(int index) { return m_PersistentCalls[index].methodName; }

		// Runtime listeners only, as Unity.
		public void RemoveAllListeners() { m_Calls.Clear(); }

		// Prefab builder: a call to target's method (no argument, or the event's argument) by name.
		internal void AddPersistentCall(Object target, string methodName)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
		}

		// Instantiate: same event type, persistent calls re-targeted, no runtime listeners.
		internal UnityEventBase ClonePersistent(Func<Object, Object> remap)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (var c in m_PersistentCalls)
				copy.m_PersistentCalls.Add(new PersistentCall { target = c.target == null ? c.target : remap(c.target), methodName = c.methodName });
			return copy;
		}

		protected void AddCall(Delegate call) { if (call != null) m_Calls.Add(call); }
		protected void RemoveCall(Delegate call) { m_Calls.RemoveAll(d => d.Equals(call)); }

		// Invoke runs these first, then a snapshot of the runtime listeners (so listeners may change the list).
		protected void InvokePersistent(object[] args)
		{
			foreach (var c in m_PersistentCalls.ToArray())
			{
				if (c.target == null) continue;
				var m = FindMethod(c.target.GetType(), c.methodName, args);
				if (m == null) { Debug.LogError("UnityEvent: no method " + c.methodName + " on " + c.target.GetType().Name); continue; }
				m.Invoke(m.IsStatic ? null : c.target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
			}
		}

		static MethodInfo FindMethod(Type type, string name, object[] args)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
			MethodInfo noArg = null;
			for (var t = type; t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					var ps = m.GetParameters();
					if (ps.Length == 1 && args.Length == 1 && (args[0] == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(args[0])))
						return m;
					if (ps.Length == 0 && noArg == null) noArg = m;
				}
			return noArg;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke()
		{
			InvokePersistent(Array.Empty<object>());
			foreach (UnityAction d in m_Calls.ToArray()) d();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			foreach (UnityAction<T0> d in m_Calls.ToArray()) d(arg0);
		}
	}
}
