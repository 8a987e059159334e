// Stand-in for the SimpleJSON library: the node kinds (object, array, string, number, bool, null, absent).
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
	public class JSONObject : JSONNode
	{
		JObject obj { get { return (JObject)token; } }

		public JSONObject() { token = new JObject(); }
		internal JSONObject(JObject o) { token = o; }

		public override JSONNodeType Tag { get { return JSONNodeType.Object; } }

		public override int Count { get { return obj.Count; } }

		public override JSONNode this[string aKey]
		{
			get
			{
				JToken t;
				return aKey != null && obj.TryGetValue(aKey, out t) ? Wrap(t) : new JSONLazyCreator(this, aKey);
			}
			set { Add(aKey, value); }
		}

		public override JSONNode this[int aIndex]
		{
			get
			{
				// An index past either end gives an absent-key placeholder here, where
				// SimpleJSON's object returns null.
				if (aIndex < 0 || aIndex >= obj.Count)
				{
					return new JSONLazyCreator(this, null);
				}
				int i = 0;
				foreach (JProperty p in obj.Properties())
				{
					if (i++ == aIndex)
					{
						return Wrap(p.Value);
					}
				}
				return null;
			}
			set
			{
				int i = 0;
				foreach (JProperty p in obj.Properties())
				{
					if (i++ == aIndex)
					{
						p.Value = TokenOf(value);
						return;
					}
				}
				Add(null, value);
			}
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			obj[aKey ?? Guid.NewGuid().ToString()] = TokenOf(aItem);
		}

		public override bool HasKey(string aKey)
		{
			return obj.ContainsKey(aKey);
		}

		public override IEnumerable<JSONNode> Children
		{
			get
			{
				foreach (JProperty p in obj.Properties())
				{
					yield return Wrap(p.Value);
				}
			}
		}

		public override IEnumerable<string> Keys
		{
			get
			{
				foreach (JProperty p in obj.Properties())
				{
					yield return p.Name;
				}
			}
		}
	}

	public class JSONArray : JSONNode
	{
		JArray arr { get { return (JArray)token; } }

		public JSONArray() { token = new JArray(); }
		internal JSONArray(JArray a) { token = a; }

		public override JSONNodeType Tag { get { return JSONNodeType.Array; } }

		public override int Count { get { return arr.Count; } }

		public override JSONNode this[int aIndex]
		{
			get { return aIndex >= 0 && aIndex < arr.Count ? Wrap(arr[aIndex]) : new JSONLazyCreator(this, null); }
			set
			{
				if (aIndex >= 0 && aIndex < arr.Count)
				{
					arr[aIndex] = TokenOf(value);
				}
				else
				{
					Add(null, value);
				}
			}
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { Add(null, value); }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			arr.Add(TokenOf(aItem));
		}

		public override IEnumerable<JSONNode> Children
		{
			get
			{
				foreach (JToken t in arr)
				{
					yield return Wrap(t);
				}
			}
		}
	}

	public class JSONString : JSONNode
	{
		public JSONString(string aData) { token = new JValue(aData); }
		internal JSONString(JValue v) { token = v; }

		public override JSONNodeType Tag { get { return JSONNodeType.String; } }

		public override string Value
		{
			get { return (string)((JValue)token).Value ?? ""; }
			set { ((JValue)token).Value = value; }
		}
	}

	public class JSONNumber : JSONNode
	{
		public JSONNumber(double aData) { token = new JValue(aData); }
		public JSONNumber(long aData) { token = new JValue(aData); }
		internal JSONNumber(JValue v) { token = v; }

		public override JSONNodeType Tag { get { return JSONNodeType.Number; } }

		public override string Value
		{
			get { return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture); }
			set
			{
				double v;
				if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
				{
					((JValue)token).Value = v;
				}
			}
		}

		public override double AsDouble { get { return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture); } }

		public override long AsLong
		{
			get
			{
				object v = ((JValue)token).Value;
				return token.Type == JTokenType.Integer ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : (long)AsDouble;
			}
		}

		public override bool AsBool { get { return AsDouble != 0.0; } }
	}

	public class JSONBool : JSONNode
	{
		public JSONBool(bool aData) { token = new JValue(aData); }
		internal JSONBool(JValue v) { token = v; }

		public override JSONNodeType Tag { get { return JSONNodeType.Boolean; } }

		public override string Value
		{
			get { return AsBool ? "true" : "false"; }
			set
			{
				bool v;
				if (bool.TryParse(value, out v))
				{
					((JValue)token).Value = v;
				}
			}
		}

		public override bool AsBool { get { return (bool)((JValue)token).Value; } }

		public override double AsDouble { get { return AsBool ? 1.0 : 0.0; } }
	}

	public class JSONNull : JSONNode
	{
		/// <summary>
		/// Creates a new JSONNull on every call, whereas SimpleJSON by default returns one shared
		/// instance.
		/// </summary>
		public static JSONNull CreateOrGet()
		{
			return new JSONNull(JValue.CreateNull());
		}

		internal JSONNull(JValue v) { token = v; }

		public override JSONNodeType Tag { get { return JSONNodeType.NullValue; } }

		public override string Value { get { return "null"; } set { } }

		public override bool AsBool { get { return false; } }
	}

	// An absent key or index: compares equal to null, reads as empty/zero, and setting into it creates it in its parent.
	internal class JSONLazyCreator : JSONNode
	{
		JSONNode parent;
		string key;

		internal JSONLazyCreator(JSONNode aParent, string aKey)
		{
			parent = aParent;
			key = aKey;
		}

		public override JSONNodeType Tag { get { return JSONNodeType.None; } }

		public override string Value { get { return ""; } set { Set(new JSONString(value)); } }

		/// <summary>
		/// This read and the number reads (through the empty Value) give false or 0 and leave the
		/// parent unchanged, whereas SimpleJSON's lazy creator writes that default value into its
		/// parent on such reads.
		/// </summary>
		public override bool AsBool { get { return false; } }

		public override JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this, null); }
			set { Set(new JSONArray())[aIndex] = value; }
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { Set(new JSONObject())[aKey] = value; }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			(aKey == null ? Set(new JSONArray()) : Set(new JSONObject())).Add(aKey, aItem);
		}

		JSONNode Set(JSONNode aVal)
		{
			parent.Add(key, aVal);
			return aVal;
		}
	}
}
