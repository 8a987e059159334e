// Stand-in for the Unity engine: the frame loop that the host (or a test) drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }

	public static class Engine
	{
		internal static HashSet<GameObject> gameObjects = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
		internal static List<Behaviour> behaviours = new List<Behaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal struct PendingInvoke { public MonoBehaviour owner; public string method; public float time; }
		internal static List<PendingInvoke> invokes = new List<PendingInvoke>();
		static readonly HashSet<MethodInfo> initialized = new HashSet<MethodInfo>();
		static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

		public static bool quitRequested;
		public static int frameCount { get { return Time.frameCount; } }
		public static IEnumerable<GameObject> allObjects { get { return gameObjects.Where(g => !g.destroyed && !g.isAsset).ToArray(); } }

		public static void RunInitializeMethods(params Assembly[] assemblies)
		{
			var found = new List<(int order, MethodInfo m)>();
			foreach (var asm in assemblies)
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in types)
					foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
						if (a == null || m.GetParameters().Length != 0 || initialized.Contains(m)) continue;
						found.Add((LoadOrder(a.loadType), m));
					}
			}
			foreach (var (order, m) in found.OrderBy(f => f.order))
			{
				initialized.Add(m);
				try { m.Invoke(null, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
		}
		static int LoadOrder(RuntimeInitializeLoadType t)
		{
			switch (t)
			{
				case RuntimeInitializeLoadType.SubsystemRegistration: return 0;
				case RuntimeInitializeLoadType.AfterAssembliesLoaded: return 1;
				case RuntimeInitializeLoadType.BeforeSplashScreen: return 2;
				case RuntimeInitializeLoadType.BeforeSceneLoad: return 3;
				default: return 4;
			}
		}

		public static void Frame(float deltaTime = 1f / 60f)
		{
			Time.BeginFrame(deltaTime);
			RunStarts();
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				Time.inFixedStep = true;
				try { CallAll("FixedUpdate"); }
				finally { Time.inFixedStep = false; }
			}
			CallAll("Update");
			foreach (var c in coroutines.ToArray()) c.Step();
			coroutines.RemoveAll(c => c.done);
			RunInvokes();
			CallAll("LateUpdate");
			IMGUIRecorder.BeginFrame();
			// OnGUI is called once per frame here, whereas Unity calls it several times a frame,
			// once for each layout, repaint and input event.
			CallAll("OnGUI");
			Object.ProcessPendingDestroys(false);
			Input.EndFrame();
		}

		static void RunStarts()
		{
			for (int guard = 0; guard < 10; guard++)
			{
				var todo = behaviours.Where(b => !b.started && b.isActiveAndEnabled).ToArray();
				if (todo.Length == 0) return;
				foreach (var b in todo)
				{
					if (b.started || !b.isActiveAndEnabled) continue;
					b.started = true;
					SendMessage(b, "Start");
				}
			}
		}

		static void CallAll(string message)
		{
			foreach (var b in behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled) SendMessage(b, message);
		}

		static void RunInvokes()
		{
			var due = invokes.Where(i => i.time <= Time.time).ToArray();
			if (due.Length == 0) return;
			invokes.RemoveAll(i => i.time <= Time.time);
			foreach (var i in due)
			{
				if (i.owner == null) continue;
				if (FindMessage(i.owner.GetType(), i.method) == null)
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				else SendMessage(i.owner, i.method);
			}
		}

		// Calls a message method (any access, no parameters) if the behaviour has one; errors are logged.
		internal static void SendMessage(Behaviour b, string message)
		{
			var m = FindMessage(b.GetType(), message);
			if (m == null) return;
			try
			{
				object r = m.Invoke(b, null);
				// Any message that returns an IEnumerator is started as a coroutine here, Update
				// included, whereas Unity lets only some messages, such as Start, be coroutines
				// and reports an error for Update.
				if (r is System.Collections.IEnumerator e && b is MonoBehaviour mb && !b.destroyed) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
		}

		static MethodInfo FindMessage(Type type, string name)
		{
			if (messageCache.TryGetValue((type, name), out var m)) return m;
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) break;
			}
			return messageCache[(type, name)] = m;
		}

		public static void Reset()
		{
			foreach (var g in gameObjects.ToArray())
				if ((object)g.transform.parent == null) Object.DestroyNow(g);
			Resources.ClearCache();
			gameObjects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			Object.pendingDestroys.Clear();
			quitRequested = false;
			Time.Reset();
			Input.Reset();
		}
	}
}
