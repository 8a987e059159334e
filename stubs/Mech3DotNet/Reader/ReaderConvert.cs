// Stand-in for the Mech3DotNet library: conversions of reader items into classes.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet.Reader
{
	public class Map<T>
	{
		internal readonly Func<JToken, ReaderDeserializer, T> convert;

		internal Map(Func<JToken, ReaderDeserializer, T> convert)
		{
			this.convert = convert;
		}

		public static List<T> operator /(ReaderData data, Map<T> map)
		{
			List<T> result = new List<T>();
			if (data.token.Type == JTokenType.Array)
			{
				foreach (JToken item in data.token)
				{
					result.Add(map.convert(item, data.deserializer));
				}
			}
			else
			{
				result.Add(map.convert(data.token, data.deserializer));
			}
			return result;
		}
	}

	public static class ReaderConvert
	{
		// Fills the public fields of a new T from the item's keys of the same names; absent keys are left as they are.
		public static Map<T> MapClass<T>() where T : new()
		{
			return new Map<T>((item, rd) =>
			{
				T obj = new T();
				foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					JToken v = ReaderData.Find(item, f.Name);
					if (v != null)
					{
						f.SetValue(obj, rd.Deserialize(v, f.FieldType));
					}
				}
				return obj;
			});
		}
	}
}
