// Stand-in for the Unity engine: Material and Shader (properties kept by id, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Shader _shader;
		Props _props;

		// The property bag knows its material, so a shallow copy (Instantiate) gets its own bag on first use.
		sealed class Props
		{
			public Material owner;
			public Renderer instanceOwner;	// the renderer that made this material as its own instance (Renderer.material)
			public Dictionary<int, object> values;
			public Props(Material owner, Dictionary<int, object> values) { this.owner = owner; this.values = values; }
		}

		public int renderQueue = 2000;

		public Material(Shader shader)
		{
			_shader = shader;
			_props = new Props(this, new Dictionary<int, object>());
		}

		public Material(Material source)
		{
			if ((object)source == null)
			{
				_props = new Props(this, new Dictionary<int, object>());
				return;
			}
			_shader = source._shader;
			renderQueue = source.renderQueue;
			name = source.name;
			_props = new Props(this, new Dictionary<int, object>(source.props));
		}

		Props bag
		{
			get
			{
				if (!ReferenceEquals(_props.owner, this)) _props = new Props(this, new Dictionary<int, object>(_props.values));
				return _props;
			}
		}

		Dictionary<int, object> props { get { return bag.values; } }

		internal Renderer instanceOwner
		{
			get { return bag.instanceOwner; }
			set { bag.instanceOwner = value; }
		}

		public Shader shader
		{
			get { return _shader; }
			set { _shader = value; }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		/// <summary>
		/// This is true only for properties set on this material, while Unity answers from the
		/// shader's declared properties, so an untouched property of the shader counts there.
		/// </summary>
		public bool HasProperty(string name) { return props.ContainsKey(Shader.PropertyToID(name)); }
		public bool HasProperty(int nameID) { return props.ContainsKey(nameID); }

		public void SetFloat(string name, float value) { props[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int nameID, float value) { props[nameID] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID)
		{
			object o;
			return props.TryGetValue(nameID, out o) && o is float ? (float)o : 0f;
		}

		public void SetColor(string name, Color value) { props[Shader.PropertyToID(name)] = value; }
		public void SetColor(int nameID, Color value) { props[nameID] = value; }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int nameID)
		{
			object o;
			if (!props.TryGetValue(nameID, out o)) return new Color(0f, 0f, 0f, 0f);
			if (o is Color) return (Color)o;
			if (o is Vector4) { Vector4 v = (Vector4)o; return new Color(v.x, v.y, v.z, v.w); }
			return new Color(0f, 0f, 0f, 0f);
		}

		public void SetVector(string name, Vector4 value) { props[Shader.PropertyToID(name)] = value; }
		public void SetVector(int nameID, Vector4 value) { props[nameID] = value; }
		public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID)
		{
			object o;
			if (!props.TryGetValue(nameID, out o)) return new Vector4(0f, 0f, 0f, 0f);
			if (o is Vector4) return (Vector4)o;
			if (o is Color) { Color c = (Color)o; return new Vector4(c.r, c.g, c.b, c.a); }
			return new Vector4(0f, 0f, 0f, 0f);
		}

		public void SetTexture(string name, Texture value) { props[Shader.PropertyToID(name)] = value; }
		public void SetTexture(int nameID, Texture value) { props[nameID] = value; }
		public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID)
		{
			object o;
			return props.TryGetValue(nameID, out o) ? o as Texture : null;
		}

		// Scale and offset live in "<name>_ST" as (scale.x, scale.y, offset.x, offset.y), as in Unity.
		Vector4 GetST(string name)
		{
			object o;
			return props.TryGetValue(Shader.PropertyToID(name + "_ST"), out o) && o is Vector4 ? (Vector4)o : new Vector4(1f, 1f, 0f, 0f);
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			Vector4 st = GetST(name);
			props[Shader.PropertyToID(name + "_ST")] = new Vector4(value.x, value.y, st.z, st.w);
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			Vector4 st = GetST(name);
			props[Shader.PropertyToID(name + "_ST")] = new Vector4(st.x, st.y, value.x, value.y);
		}

		public Vector2 GetTextureScale(string name) { Vector4 st = GetST(name); return new Vector2(st.x, st.y); }
		public Vector2 GetTextureOffset(string name) { Vector4 st = GetST(name); return new Vector2(st.z, st.w); }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

		Shader() { }

		// Never null: every name gives one cached shader.
		public static Shader Find(string name)
		{
			// Unity returns null for a shader name it does not have, but here any non-null name
			// gives a shader.
			if (name == null) return null;
			Shader s;
			if (!shaders.TryGetValue(name, out s))
			{
				s = new Shader();
				s.name = name;
				shaders[name] = s;
			}
			return s;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!ids.TryGetValue(name, out id))
			{
				id = ids.Count + 1;
				ids[name] = id;
			}
			return id;
		}

		public static void SetGlobalColor(string name, Color value) { globals[PropertyToID(name)] = value; }
		public static void SetGlobalColor(int nameID, Color value) { globals[nameID] = value; }
		public static void SetGlobalFloat(string name, float value) { globals[PropertyToID(name)] = value; }
		public static void SetGlobalFloat(int nameID, float value) { globals[nameID] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { globals[PropertyToID(name)] = value; }
		public static void SetGlobalVector(int nameID, Vector4 value) { globals[nameID] = value; }

		public static Color GetGlobalColor(string name)
		{
			object o;
			return globals.TryGetValue(PropertyToID(name), out o) && o is Color ? (Color)o : new Color(0f, 0f, 0f, 0f);
		}

		public static float GetGlobalFloat(string name)
		{
			object o;
			return globals.TryGetValue(PropertyToID(name), out o) && o is float ? (float)o : 0f;
		}

		public static Vector4 GetGlobalVector(string name)
		{
			object o;
			return globals.TryGetValue(PropertyToID(name), out o) && o is Vector4 ? (Vector4)o : new Vector4(0f, 0f, 0f, 0f);
		}
	}
}
