// Stand-in for the Unity engine: Object (null semantics, Destroy, Instantiate) and HideFlags.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int nextId;
		int instanceId = ++nextId;
		string m_Name = "";
		internal bool destroyed;
		public HideFlags hideFlags;

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value; }
		public int GetInstanceID() { return instanceId; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other)
		{
			if (other == null) return destroyed;
			return other is Object o && this == o;
		}
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		public static T FindObjectOfType<T>() where T : Object { var all = FindObjectsOfType<T>(); return all.Length > 0 ? all[0] : null; }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (var g in Engine.allObjects)
			{
				if (!g.activeInHierarchy) continue;
				if (g is T tg) list.Add(tg);
				foreach (var c in g.components) if (c is T tc && !c.destroyed) list.Add(tc);
			}
			return list.ToArray();
		}

		// ---- Destroy ----
		internal struct PendingDestroy { public Object obj; public float time; }
		internal static List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			pendingDestroys.Add(new PendingDestroy { obj = obj, time = Time.time + t });
		}
		public static void DestroyImmediate(Object obj) { DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored, so an asset is destroyed like any other
		/// object. Unity refuses to destroy an asset unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyNow(obj); }
		/// <summary>
		/// This stub does nothing here. In Unity, the target is kept alive when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		internal static void DestroyNow(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is GameObject go) go.DestroyTree();
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c) c.DestroyComponent();
			else obj.destroyed = true;
		}

		// Destroys the due objects at the end of a frame.
		internal static void ProcessPendingDestroys(bool all)
		{
			for (int guard = 0; guard < 100 && pendingDestroys.Count > 0; guard++)
			{
				var due = new List<Object>();
				for (int i = pendingDestroys.Count - 1; i >= 0; i--)
				{
					if (all || pendingDestroys[i].time <= Time.time)
					{
						due.Add(pendingDestroys[i].obj);
						pendingDestroys.RemoveAt(i);
					}
				}
				if (due.Count == 0) return;
				due.Reverse();
				foreach (var o in due) DestroyNow(o);
			}
		}

		// ---- Instantiate ----
		public static Object Instantiate(Object original) { return CloneObject(original, null, false, null); }
		public static Object Instantiate(Object original, Transform parent) { return CloneObject(original, parent, false, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return CloneObject(original, parent, instantiateInWorldSpace, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return CloneObject(original, null, true, new Pose(position, rotation)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return CloneObject(original, parent, true, new Pose(position, rotation)); }
		public static T Instantiate<T>(T original) where T : Object { return (T)CloneObject(original, null, false, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)CloneObject(original, parent, false, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)CloneObject(original, parent, worldPositionStays, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)CloneObject(original, null, true, new Pose(position, rotation)); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)CloneObject(original, parent, true, new Pose(position, rotation)); }

		internal class Pose { public Vector3 position; public Quaternion rotation; public Pose(Vector3 p, Quaternion r) { position = p; rotation = r; } }

		static Object CloneObject(Object original, Transform parent, bool worldSpace, Pose pose)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if ((object)srcGo == null)
			{
				var copy = (Object)original.MemberwiseClone();
				copy.instanceId = ++nextId;
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				CopyCollections(copy);
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcGo, map, pairs);
			root.name = srcGo.name + "(Clone)";
			// fields are set before the copy joins the scene, then it wakes up
			Func<Object, Object> remap = o => (object)o != null && map.TryGetValue(o, out var m) ? m : o;
			foreach (var p in pairs) CopyFields(p.Key, p.Value, remap);
			Transform t = root.transform, st = srcGo.transform;
			if ((object)parent != null) t.SetParent(parent, false);
			if (pose != null) { t.position = pose.position; t.rotation = pose.rotation; }
			else if ((object)parent == null || worldSpace) { t.position = st.position; t.rotation = st.rotation; }
			root.isAsset = false;
			root.RegisterTree();
			root.UpdateActiveState();
			return original is GameObject ? root : map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(src.name, true);
			go.isAsset = true; // kept out of the loop until the whole tree is ready
			go.layer = src.layer;
			go.tag = src.tag;
			go.hideFlags = src.hideFlags;
			go.SetActiveRaw(src.activeSelf);
			map[src] = go;
			if (src.transform is RectTransform) go.MakeRectTransform();
			go.transform.CopyFrom(src.transform);
			map[src.transform] = go.transform;
			foreach (var c in src.components)
			{
				if (c is Transform) continue;
				var nc = go.AddComponentRaw(c.GetType());
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
			}
			foreach (var child in src.transform.children)
			{
				var cgo = CloneTree(child.gameObject, map, pairs);
				cgo.transform.SetParentRaw(go.transform);
			}
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] CopyableFields(Type type)
		{
			if (copyFields.TryGetValue(type, out var fs)) return fs;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					list.Add(f);
			return copyFields[type] = list.ToArray();
		}

		static void CopyFields(Component src, Component dst, Func<Object, Object> remap)
		{
			dst.hideFlags = src.hideFlags;
			if (src is Behaviour sb) ((Behaviour)dst).SetEnabledRaw(sb.enabled);
			// This copies every instance field declared below MonoBehaviour, public or private,
			// serialized or not. A field holding a non-Object class value gets the same reference.
			// Unity's Instantiate carries over only serialized fields and gives serializable class
			// fields their own copies.
			foreach (var f in CopyableFields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), remap));
		}

		static object CopyValue(object v, Func<Object, Object> remap)
		{
			if (v == null) return null;
			if (v is Object o) return remap(o);
			if (v is UnityEngine.Events.UnityEventBase evt) return evt.ClonePersistent(remap);
			// arrays and lists get their own copy (elements re-pointed), as Unity's serialized copy does
			if (v is Array arr)
			{
				var na = (Array)arr.Clone();
				if (typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
					for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(na.GetValue(i), remap), i);
				return na;
			}
			Type vt = v.GetType();
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(vt);
				foreach (var e in (IList)v) nl.Add(e is Object ? CopyValue(e, remap) : e);
				return nl;
			}
			return v;
		}

		// A memberwise copy keeps its own collections (material properties and the like).
		static void CopyCollections(Object copy)
		{
			for (Type t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(copy);
					if (v == null) continue;
					if (v is Array a) { f.SetValue(copy, a.Clone()); continue; }
					Type vt = v.GetType();
					if (vt.IsGenericType && vt.Namespace == "System.Collections.Generic")
					{
						try { f.SetValue(copy, Activator.CreateInstance(vt, v)); } catch (Exception) { }
					}
				}
		}
	}
}
