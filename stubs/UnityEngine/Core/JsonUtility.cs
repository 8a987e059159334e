// Stand-in for the Unity engine: JsonUtility through Newtonsoft with Unity's serialization rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
		{
			ContractResolver = new UnityContractResolver(),
			MissingMemberHandling = MissingMemberHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			MaxDepth = 64,
		});

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			var sw = new StringWriter();
			using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
				serializer.Serialize(w, obj);
			return sw.ToString();
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		/// <summary>
		/// Newtonsoft reads a top-level array or primitive here, whereas Unity throws unless the
		/// JSON represents an object.
		/// </summary>
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
			using (var r = new JsonTextReader(new StringReader(json)))
				return serializer.Deserialize(r, type);
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			using (var r = new JsonTextReader(new StringReader(json)))
				serializer.Populate(r, objectToOverwrite);
		}

		// Public and [SerializeField] fields of serializable types; no properties; enums as numbers.
		class UnityContractResolver : DefaultContractResolver
		{
			public UnityContractResolver() { IgnoreSerializableInterface = true; IgnoreSerializableAttribute = true; }

			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var list = new List<MemberInfo>();
				var chain = new List<Type>();
				for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
				foreach (var t in chain)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
						if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
						if (!IsSerializable(f.FieldType)) continue;
						list.Add(f);
					}
				return list;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				p.Ignored = false;
				p.ShouldSerialize = null;
				Type ft = ((FieldInfo)member).FieldType;
				if (ft == typeof(string)) p.ValueProvider = new NotNullProvider(p.ValueProvider, () => "");
				else if (ft.IsArray) p.ValueProvider = new NotNullProvider(p.ValueProvider, () => Array.CreateInstance(ft.GetElementType(), 0));
				return p;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				var c = base.CreateObjectContract(objectType);
				if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
					c.DefaultCreatorNonPublic = false;
				}
				else if (!objectType.IsValueType)
				{
					var ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
					c.DefaultCreator = () => ctor.Invoke(null);
					c.DefaultCreatorNonPublic = false;
				}
				c.OverrideCreator = null;
				c.CreatorParameters.Clear();
				return c;
			}

			static bool IsSerializable(Type t)
			{
				if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return t != typeof(IntPtr) && t != typeof(UIntPtr);
				if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
				// Fields that refer to a UnityEngine.Object are left out here, whereas Unity's
				// JsonUtility writes such a reference as an object holding its instanceID.
				if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition) return false;
				if (t.IsValueType && t.Namespace == "UnityEngine") return true;
				if (t.IsGenericType) return false;
				return t.IsSerializable || t.GetCustomAttribute<SerializableAttribute>() != null;
			}
		}

		class NotNullProvider : IValueProvider
		{
			readonly IValueProvider inner;
			readonly Func<object> empty;
			public NotNullProvider(IValueProvider inner, Func<object> empty) { this.inner = inner; this.empty = empty; }
			public object GetValue(object target) { return inner.GetValue(target) ?? empty(); }
			public void SetValue(object target, object value) { inner.SetValue(target, value ?? empty()); }
		}
	}
}
