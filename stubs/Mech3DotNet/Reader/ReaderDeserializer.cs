// Stand-in for the Mech3DotNet library: turns reader values (JSON) into .NET values, with registered converters first.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet.Reader
{
	public interface IReaderConverter
	{
		bool CanConvert(Type type);
		object Convert(JToken value, Type type, ReaderDeserializer deserializer);
	}

	public class ReaderDeserializer
	{
		readonly List<IReaderConverter> converters = new List<IReaderConverter>();

		public void AddConverter(IReaderConverter converter)
		{
			converters.Add(converter);
		}

		public object Deserialize(JToken value, Type type)
		{
			foreach (IReaderConverter c in converters)
			{
				if (c.CanConvert(type))
				{
					return c.Convert(value, type, this);
				}
			}
			// a single value may come wrapped in a one-item list
			if (!typeof(IEnumerable).IsAssignableFrom(type) || type == typeof(string))
			{
				value = Unwrap(value);
			}
			return value.ToObject(type);
		}

		internal static JToken Unwrap(JToken value)
		{
			while (value.Type == JTokenType.Array && ((JArray)value).Count == 1)
			{
				value = value[0];
			}
			return value;
		}
	}

	// Builds T through its constructor taking the given types from a list of that many values.
	public class ToStruct<T> : IReaderConverter
	{
		readonly Type[] types;

		public ToStruct(params Type[] types)
		{
			this.types = types;
		}

		public bool CanConvert(Type type)
		{
			return type == typeof(T);
		}

		public object Convert(JToken value, Type type, ReaderDeserializer deserializer)
		{
			if (types.Length != 1)
			{
				value = ReaderDeserializer.Unwrap(value);
			}
			JArray items = value as JArray ?? new JArray(value);
			if (items.Count != types.Length)
			{
				throw new FormatException("Expected " + types.Length + " values for " + typeof(T).Name + ", got " + value);
			}
			object[] args = new object[types.Length];
			for (int i = 0; i < args.Length; i++)
			{
				args[i] = deserializer.Deserialize(items[i], types[i]);
			}
			return typeof(T).GetConstructor(types).Invoke(args);
		}
	}
}
