// Stand-in for the Mech3DotNet library: reads a motion part, {"name", "frames": [{"translation", "rotation"}]}
// or {"name", "translations": [...], "rotations": [...]} (also as a [name, {...}] pair), and writes the first form.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet.Json
{
	public class MotionPartConverter<TV3, TQ> : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(MotionPart<TV3, TQ>);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JToken t = JToken.Load(reader);
			if (t.Type == JTokenType.Null)
			{
				return null;
			}
			MotionPart<TV3, TQ> part = new MotionPart<TV3, TQ> { frames = new List<MotionFrame<TV3, TQ>>() };
			JToken body = t;
			if (t.Type == JTokenType.Array)
			{
				part.name = (string)t[0];
				body = t[1];
			}
			else
			{
				part.name = (string)t["name"];
			}
			JToken frames = body["frames"];
			if (frames != null && frames.Type == JTokenType.Array)
			{
				foreach (JToken f in frames)
				{
					part.frames.Add(new MotionFrame<TV3, TQ>
					{
						translation = Item<TV3>(f["translation"], serializer),
						rotation = Item<TQ>(f["rotation"], serializer)
					});
				}
			}
			else
			{
				JArray translations = body["translations"] as JArray;
				JArray rotations = body["rotations"] as JArray;
				int tCount = translations == null ? 0 : translations.Count;
				int rCount = rotations == null ? 0 : rotations.Count;
				for (int i = 0; i < Math.Max(tCount, rCount); i++)
				{
					part.frames.Add(new MotionFrame<TV3, TQ>
					{
						translation = i < tCount ? Item<TV3>(translations[i], serializer) : default(TV3),
						rotation = i < rCount ? Item<TQ>(rotations[i], serializer) : default(TQ)
					});
				}
			}
			return part;
		}

		static T Item<T>(JToken t, JsonSerializer serializer)
		{
			return t == null || t.Type == JTokenType.Null ? default(T) : t.ToObject<T>(serializer);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			MotionPart<TV3, TQ> part = (MotionPart<TV3, TQ>)value;
			writer.WriteStartObject();
			writer.WritePropertyName("name");
			writer.WriteValue(part.name);
			writer.WritePropertyName("frames");
			writer.WriteStartArray();
			if (part.frames != null)
			{
				foreach (MotionFrame<TV3, TQ> f in part.frames)
				{
					writer.WriteStartObject();
					writer.WritePropertyName("translation");
					serializer.Serialize(writer, f.translation);
					writer.WritePropertyName("rotation");
					serializer.Serialize(writer, f.rotation);
					writer.WriteEndObject();
				}
			}
			writer.WriteEndArray();
			writer.WriteEndObject();
		}
	}
}
