// Stand-in for the Mech3DotNet library: reads a JSON array of numbers into a struct through its constructor taking those types, and back.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet.Json
{
	public class StructTupleConverter : JsonConverter
	{
		readonly Type structType;
		readonly Type[] itemTypes;
		readonly ConstructorInfo ctor;

		public StructTupleConverter(Type structType, Type[] itemTypes)
		{
			this.structType = structType;
			this.itemTypes = itemTypes;
			ctor = structType.GetConstructor(itemTypes);
			if (ctor == null)
			{
				throw new ArgumentException(structType + " has no constructor taking " + itemTypes.Length + " items");
			}
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == structType || Nullable.GetUnderlyingType(objectType) == structType;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JToken t = JToken.Load(reader);
			if (t.Type == JTokenType.Null)
			{
				return objectType == structType ? Activator.CreateInstance(structType) : null;
			}
			List<JToken> items = new List<JToken>();
			if (t.Type == JTokenType.Object)
			{
				foreach (JProperty p in ((JObject)t).Properties())
				{
					items.Add(p.Value);
				}
			}
			else
			{
				items.AddRange(t.Children());
			}
			if (items.Count != itemTypes.Length)
			{
				throw new JsonSerializationException("Expected " + itemTypes.Length + " items for " + structType.Name + ", got " + t.ToString(Formatting.None));
			}
			object[] args = new object[itemTypes.Length];
			for (int i = 0; i < args.Length; i++)
			{
				args[i] = items[i].ToObject(itemTypes[i], serializer);
			}
			return ctor.Invoke(args);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			FieldInfo[] fields = structType.GetFields(BindingFlags.Public | BindingFlags.Instance);
			writer.WriteStartArray();
			for (int i = 0; i < itemTypes.Length && i < fields.Length; i++)
			{
				serializer.Serialize(writer, fields[i].GetValue(value));
			}
			writer.WriteEndArray();
		}
	}
}
