// Stand-in for the Unity engine: Resources, reading the Resources folder beside the build output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			foreach (var file in Candidates(path))
			{
				var o = Fit(LoadFile(file), systemTypeInstance);
				if (o != null) return o;
			}
			return null;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var list = new List<Object>();
			string dir = Path.Combine(Root, path);
			if (Directory.Exists(dir))
			{
				foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				{
					var o = Fit(LoadFile(file), systemTypeInstance);
					if (o != null) list.Add(o);
				}
			}
			else
			{
				foreach (var file in Candidates(path))
				{
					var o = Fit(LoadFile(file), systemTypeInstance);
					if (o != null) list.Add(o);
				}
			}
			return list.ToArray();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var key in cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToArray())
				cache.Remove(key);
		}
		/// <summary>
		/// This stub does nothing and returns no AsyncOperation. Unity's version unloads assets
		/// that nothing references.
		/// </summary>
		public static void UnloadUnusedAssets() { }

		internal static void ClearCache()
		{
			foreach (var o in cache.Values) Object.DestroyNow(o);
			cache.Clear();
		}

		// An asset of the wanted type, or the component of that type on a prefab's root.
		static Object Fit(Object o, Type type)
		{
			if (o == null) return null;
			if (type.IsInstanceOfType(o)) return o;
			if (typeof(Component).IsAssignableFrom(type) && o is GameObject go) return go.GetComponent(type);
			return null;
		}

		static string StripExtension(string fileName)
		{
			string lower = fileName.ToLowerInvariant();
			if (lower.EndsWith(".prefab.json")) return fileName.Substring(0, fileName.Length - ".prefab.json".Length);
			if (lower.EndsWith(".guiskin.json")) return fileName.Substring(0, fileName.Length - ".guiskin.json".Length);
			return Path.GetFileNameWithoutExtension(fileName);
		}

		// Files whose path without extension is the given path (exact case first).
		static IEnumerable<string> Candidates(string path)
		{
			path = path.Replace('\\', '/').Trim('/');
			string dirPart = Path.GetDirectoryName(path) ?? "";
			string baseName = Path.GetFileName(path);
			string dir = Path.Combine(Root, dirPart);
			if (!Directory.Exists(dir)) yield break;
			var files = Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal).ToArray();
			foreach (var f in files) if (StripExtension(Path.GetFileName(f)) == baseName) yield return f;
			foreach (var f in files)
			{
				string s = StripExtension(Path.GetFileName(f));
				if (s != baseName && string.Equals(s, baseName, StringComparison.OrdinalIgnoreCase)) yield return f;
			}
		}

		static Object LoadFile(string file)
		{
			if (cache.TryGetValue(file, out var cached) && cached != null) return cached;
			Object o = null;
			try { o = Read(file); }
			catch (Exception e) { Debug.LogException(e); }
			if (o != null) cache[file] = o;
			return o;
		}

		static Object Read(string file)
		{
			string fileName = Path.GetFileName(file);
			string name = StripExtension(fileName);
			string lower = fileName.ToLowerInvariant();
			string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
			if (rel.StartsWith("Fonts/", StringComparison.OrdinalIgnoreCase)) return new Font(name);
			if (lower.EndsWith(".prefab.json")) return PrefabBuilder.Build(File.ReadAllText(file), name);
			if (lower.EndsWith(".guiskin.json")) { var skin = GUISkin.FromJson(File.ReadAllText(file)); skin.name = name; return skin; }
			switch (Path.GetExtension(lower))
			{
				case ".png":
				{
					var t = new Texture2D(2, 2);
					t.LoadImage(File.ReadAllBytes(file));
					t.name = name;
					return t;
				}
				case ".mat":
					return new Material(Shader.Find(File.ReadAllText(file).Trim())) { name = name };
				case ".txt": case ".json": case ".bytes": case ".csv":
					return new TextAsset(File.ReadAllBytes(file)) { name = name };
			}
			// Any other kind of file reads as null, so Load and LoadAll skip it. Unity's Resources
			// loads every imported asset type.
			return null;
		}
	}
}
