// Stand-in for the Mech3DotNet library: a reader file value; "/ key" finds a key (object member, or the value after
// the key in a [key, value, ...] list), "/ index" picks a list item; "/ map" (on Map<T>) converts every item of a list.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet.Reader
{
	public class ReaderData
	{
		internal readonly JToken token;
		internal readonly ReaderDeserializer deserializer;

		internal ReaderData(JToken token, ReaderDeserializer deserializer)
		{
			this.token = token;
			this.deserializer = deserializer;
		}

		public override string ToString()
		{
			return token.ToString(Newtonsoft.Json.Formatting.None);
		}

		public static ReaderData operator /(ReaderData data, string key)
		{
			JToken found = Find(data.token, key);
			if (found == null)
			{
				throw new KeyNotFoundException("Reader key not found: " + key);
			}
			return new ReaderData(found, data.deserializer);
		}

		public static ReaderData operator /(ReaderData data, int index)
		{
			JArray list = data.token as JArray;
			if (list == null || index < 0 || index >= list.Count)
			{
				throw new KeyNotFoundException("Reader index out of range: " + index);
			}
			return new ReaderData(list[index], data.deserializer);
		}

		internal static JToken Find(JToken token, string key)
		{
			if (token.Type == JTokenType.Object)
			{
				JToken v;
				return ((JObject)token).TryGetValue(key, out v) ? v : null;
			}
			if (token.Type == JTokenType.Array)
			{
				JArray list = (JArray)token;
				for (int i = 0; i + 1 < list.Count; i++)
				{
					if (list[i].Type == JTokenType.String && (string)list[i] == key)
					{
						return list[i + 1];
					}
				}
			}
			return null;
		}
	}
}
