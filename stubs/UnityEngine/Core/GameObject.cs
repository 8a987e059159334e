// Stand-in for the Unity engine: GameObject, PrimitiveType and the primitive meshes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		Transform m_Transform;
		bool m_ActiveSelf = true;
		internal bool isAsset; // a loaded prefab (or a copy under construction): no frame calls, never active
		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (var t in components)
			{
				if (t == typeof(RectTransform)) MakeRectTransform();
				else if (t != typeof(Transform)) AddComponent(t);
			}
		}
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			m_Transform = new Transform();
			m_Transform.gameObject = this;
			components.Add(m_Transform);
			if (!asset) Engine.gameObjects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_Transform; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; (object)t != null; t = t.parentRaw)
				{
					var g = t.gameObject;
					if (g.isAsset || !g.m_ActiveSelf || g.destroyed) return false;
				}
				return true;
			}
		}
		/// <summary>
		/// A tag that is not defined gives false in this stub, unlike Unity, which reports an error
		/// for a tag missing from the Tag Manager.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			UpdateActiveState();
		}
		internal void SetActiveRaw(bool value) { m_ActiveSelf = value; }

		// Brings every behaviour of this object and its children in line with the active state.
		internal void UpdateActiveState()
		{
			if (destroyed) return;
			bool active = activeInHierarchy;
			foreach (var c in components.ToArray())
				if (c is Behaviour b) b.Sync(active);
			foreach (var child in m_Transform.children.ToArray())
				child.gameObject.UpdateActiveState();
		}

		// A copy or a prefab joins the scene.
		internal void RegisterTree()
		{
			isAsset = false;
			Engine.gameObjects.Add(this);
			foreach (var c in components)
				if (c is Behaviour b && !b.registered) { b.registered = true; Engine.behaviours.Add(b); }
			foreach (var child in m_Transform.children) child.gameObject.RegisterTree();
		}

		internal void MakeRectTransform()
		{
			if (m_Transform is RectTransform) return;
			var old = m_Transform;
			var rt = new RectTransform();
			rt.gameObject = this;
			rt.TakeOver(old);
			components[0] = rt;
			m_Transform = rt;
			old.destroyed = true;
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		/// <summary>
		/// Unlike Unity, this stub does not refuse a second component whose type carries
		/// DisallowMultipleComponent.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			if (destroyed) return null;
			if (componentType == typeof(RectTransform)) { MakeRectTransform(); return m_Transform; }
			if (typeof(Transform).IsAssignableFrom(componentType)) return null;
			var c = AddComponentRaw(componentType);
			if (c is Behaviour b) b.Sync(activeInHierarchy);
			return c;
		}

		// Creates the component (and the ones it requires) without running its messages.
		internal Component AddComponentRaw(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (rt == null) continue;
					if (rt == typeof(RectTransform)) MakeRectTransform();
					else if (rt != type && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
				}
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (c is Behaviour b && !isAsset) { b.registered = true; Engine.behaviours.Add(b); }
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (var c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() { return ComponentsOf(typeof(T)).ConvertAll(c => (T)(object)c).ToArray(); }
		public Component[] GetComponents(Type type) { return ComponentsOf(type).ToArray(); }
		List<Component> ComponentsOf(Type type)
		{
			var list = new List<Component>();
			foreach (var c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
			return list;
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			CollectInChildren(type, includeInactive, list, true);
			return list.Count > 0 ? list[0] : null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list, false);
			return list.ConvertAll(c => (T)(object)c).ToArray();
		}
		void CollectInChildren(Type type, bool includeInactive, List<Component> list, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) { list.Add(c); if (firstOnly) return; }
			foreach (var child in m_Transform.children)
			{
				child.gameObject.CollectInChildren(type, includeInactive, list, firstOnly);
				if (firstOnly && list.Count > 0) return;
			}
		}
		/// <summary>
		/// This stub also searches inactive parents, whereas Unity's overload without
		/// includeInactive returns only components on active GameObjects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; (object)t != null; t = t.parentRaw)
			{
				var c = t.gameObject.GetComponent(typeof(T));
				if ((object)c != null) return (T)(object)c;
			}
			return default(T);
		}

		/// <summary>
		/// Only an exact match on the whole name is tried here; Unity also accepts a path with '/'
		/// and walks the hierarchy along it.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (var g in Engine.gameObjects)
				if (g.name == name && !g.destroyed && g.activeInHierarchy) return g;
			return null;
		}

		// ---- destruction ----
		internal void DestroyTree()
		{
			if (destroyed) return;
			foreach (var child in m_Transform.children.ToArray()) child.gameObject.DestroyTree();
			foreach (var c in components.ToArray())
				if (!(c is Transform)) c.DestroyComponent();
			m_Transform.SetParentRaw(null);
			m_Transform.destroyed = true;
			destroyed = true;
			Engine.gameObjects.Remove(this);
		}

		// ---- primitives ----
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			var mf = go.AddComponent<MeshFilter>();
			mf.sharedMesh = type == PrimitiveType.Sphere ? SphereMesh() : CubeMesh();
			var mr = go.AddComponent<MeshRenderer>();
			mr.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
			if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
			else go.AddComponent<BoxCollider>();
			return go;
		}

		static Mesh CubeMesh()
		{
			var verts = new List<Vector3>();
			var norms = new List<Vector3>();
			var uvs = new List<Vector2>();
			var tris = new List<int>();
			Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
			foreach (var n in dirs)
			{
				Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
				Vector3 v = Vector3.Cross(n, u);
				int b = verts.Count;
				verts.Add((n - u - v) * 0.5f); verts.Add((n + u - v) * 0.5f); verts.Add((n + u + v) * 0.5f); verts.Add((n - u + v) * 0.5f);
				for (int i = 0; i < 4; i++) norms.Add(n);
				uvs.Add(new Vector2(0, 0)); uvs.Add(new Vector2(1, 0)); uvs.Add(new Vector2(1, 1)); uvs.Add(new Vector2(0, 1));
				tris.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
			}
			var m = new Mesh { name = "Cube" };
			m.vertices = verts.ToArray();
			m.normals = norms.ToArray();
			m.uv = uvs.ToArray();
			m.triangles = tris.ToArray();
			m.RecalculateBounds();
			return m;
		}

		static Mesh SphereMesh()
		{
			const int lon = 24, lat = 16;
			var verts = new List<Vector3>();
			var norms = new List<Vector3>();
			var uvs = new List<Vector2>();
			var tris = new List<int>();
			for (int i = 0; i <= lat; i++)
			{
				float a = Mathf.PI * i / lat;
				for (int j = 0; j <= lon; j++)
				{
					float b = 2f * Mathf.PI * j / lon;
					var n = new Vector3(Mathf.Sin(a) * Mathf.Cos(b), Mathf.Cos(a), Mathf.Sin(a) * Mathf.Sin(b));
					verts.Add(n * 0.5f);
					norms.Add(n);
					uvs.Add(new Vector2((float)j / lon, 1f - (float)i / lat));
				}
			}
			for (int i = 0; i < lat; i++)
				for (int j = 0; j < lon; j++)
				{
					int p = i * (lon + 1) + j, q = p + lon + 1;
					tris.AddRange(new[] { p, p + 1, q, p + 1, q + 1, q });
				}
			var m = new Mesh { name = "Sphere" };
			m.vertices = verts.ToArray();
			m.normals = norms.ToArray();
			m.uv = uvs.ToArray();
			m.triangles = tris.ToArray();
			m.RecalculateBounds();
			return m;
		}
	}
}
