// Stand-in for the SimpleJSON library: JSONNode, the JSON entry point and the node type tag, over Newtonsoft's JToken.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SimpleJSON
{
	public enum JSONNodeType
	{
		Array = 1,
		Object = 2,
		String = 3,
		Number = 4,
		NullValue = 5,
		Boolean = 6,
		None = 7,
		Custom = 0xFF,
	}

	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return JSONNode.Parse(aJSON);
		}
	}

	public abstract class JSONNode
	{
		// The wrapped token; null for a node standing for an absent key or index.
		internal JToken token;

		public abstract JSONNodeType Tag { get; }

		public bool IsArray { get { return Tag == JSONNodeType.Array; } }
		public bool IsObject { get { return Tag == JSONNodeType.Object; } }
		public bool IsString { get { return Tag == JSONNodeType.String; } }
		public bool IsNumber { get { return Tag == JSONNodeType.Number; } }
		public bool IsBoolean { get { return Tag == JSONNodeType.Boolean; } }
		public bool IsNull { get { return Tag == JSONNodeType.NullValue || Tag == JSONNodeType.None; } }

		public virtual int Count { get { return 0; } }

		/// <summary>
		/// On a string, number, bool or null node, indexing here gives an absent-key placeholder
		/// that compares equal to null, whereas SimpleJSON's base indexers return an actual null.
		/// </summary>
		public virtual JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this, null); }
			set { }
		}

		public virtual JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { }
		}

		/// <summary>
		/// For objects and arrays this returns their JSON text, so their AsBool reads true, whereas
		/// SimpleJSON's base Value is an empty string, which makes AsBool false.
		/// </summary>
		public virtual string Value
		{
			get { return token == null ? "" : token.ToString(Formatting.None); }
			set { }
		}

		public virtual IEnumerable<JSONNode> Children { get { yield break; } }

		public virtual IEnumerable<string> Keys { get { yield break; } }

		public virtual bool HasKey(string aKey)
		{
			return false;
		}

		public virtual void Add(string aKey, JSONNode aItem) { }

		public void Add(JSONNode aItem)
		{
			Add(null, aItem);
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return Children.GetEnumerator();
		}

		public virtual double AsDouble
		{
			get
			{
				double v;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
			}
		}

		public virtual long AsLong
		{
			get
			{
				long v;
				return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (long)AsDouble;
			}
		}

		public virtual int AsInt { get { return (int)AsLong; } }

		public virtual float AsFloat { get { return (float)AsDouble; } }

		public virtual bool AsBool
		{
			get
			{
				bool v;
				return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value);
			}
		}

		public JSONArray AsArray { get { return this as JSONArray; } }

		public JSONObject AsObject { get { return this as JSONObject; } }

		public override string ToString()
		{
			return token == null ? "null" : token.ToString(Formatting.None);
		}

		public string ToString(int aIndent)
		{
			return token == null ? "null" : token.ToString(aIndent > 0 ? Formatting.Indented : Formatting.None);
		}

		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrWhiteSpace(aJSON))
			{
				return null;
			}
			using (JsonTextReader reader = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None })
			{
				return Wrap(JToken.Load(reader));
			}
		}

		internal static JSONNode Wrap(JToken t)
		{
			if (t == null)
			{
				return JSONNull.CreateOrGet();
			}
			switch (t.Type)
			{
				case JTokenType.Object:
					return new JSONObject((JObject)t);
				case JTokenType.Array:
					return new JSONArray((JArray)t);
				case JTokenType.Integer:
				case JTokenType.Float:
					return new JSONNumber((JValue)t);
				case JTokenType.Boolean:
					return new JSONBool((JValue)t);
				case JTokenType.Null:
				case JTokenType.Undefined:
					return new JSONNull((JValue)t);
				case JTokenType.String:
					return new JSONString((JValue)t);
				default:
					return new JSONString(t.ToString());
			}
		}

		// The token to store inside a container for a node (a fresh null for an absent one).
		internal static JToken TokenOf(JSONNode n)
		{
			return ReferenceEquals(n, null) || n.token == null ? JValue.CreateNull() : n.token;
		}

		#region operators

		public static implicit operator JSONNode(string s)
		{
			return s == null ? (JSONNode)JSONNull.CreateOrGet() : new JSONString(s);
		}

		public static implicit operator string(JSONNode d)
		{
			return d == null ? null : d.Value;
		}

		public static implicit operator JSONNode(double n)
		{
			return new JSONNumber(n);
		}

		public static implicit operator double(JSONNode d)
		{
			return d == null ? 0.0 : d.AsDouble;
		}

		public static implicit operator JSONNode(float n)
		{
			return new JSONNumber(n);
		}

		public static implicit operator float(JSONNode d)
		{
			return d == null ? 0f : d.AsFloat;
		}

		public static implicit operator JSONNode(int n)
		{
			return new JSONNumber(n);
		}

		public static implicit operator int(JSONNode d)
		{
			return d == null ? 0 : d.AsInt;
		}

		public static implicit operator JSONNode(long n)
		{
			return new JSONNumber(n);
		}

		public static implicit operator long(JSONNode d)
		{
			return d == null ? 0L : d.AsLong;
		}

		public static implicit operator JSONNode(bool b)
		{
			return new JSONBool(b);
		}

		public static implicit operator bool(JSONNode d)
		{
			return d == null ? false : d.AsBool;
		}

		// Unity extension: vectors read from number arrays [x, y(, z)] or objects {"x", "y"(, "z")}.
		public static implicit operator Vector2(JSONNode d)
		{
			if (d == null)
			{
				return Vector2.zero;
			}
			if (d.IsObject)
			{
				return new Vector2(d["x"].AsFloat, d["y"].AsFloat);
			}
			return new Vector2(d[0].AsFloat, d[1].AsFloat);
		}

		public static implicit operator JSONNode(Vector2 v)
		{
			JSONArray a = new JSONArray();
			a.Add(v.x);
			a.Add(v.y);
			return a;
		}

		public static implicit operator Vector3(JSONNode d)
		{
			if (d == null)
			{
				return Vector3.zero;
			}
			if (d.IsObject)
			{
				return new Vector3(d["x"].AsFloat, d["y"].AsFloat, d["z"].AsFloat);
			}
			return new Vector3(d[0].AsFloat, d[1].AsFloat, d[2].AsFloat);
		}

		public static implicit operator JSONNode(Vector3 v)
		{
			JSONArray a = new JSONArray();
			a.Add(v.x);
			a.Add(v.y);
			a.Add(v.z);
			return a;
		}

		// An absent key or index, and a JSON null, compare equal to null.
		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			bool aIsNull = ReferenceEquals(a, null) || a.IsNull;
			bool bIsNull = b == null || (b is JSONNode && ((JSONNode)b).IsNull);
			if (aIsNull || bIsNull)
			{
				return aIsNull && bIsNull;
			}
			return a.Equals(b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Compares by value: two nodes by deep token equality, or a node against a string, bool or
		/// number of the same kind, with GetHashCode hashing the token to match, whereas
		/// SimpleJSON's Equals compares references only.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			JSONNode n = obj as JSONNode;
			if (!ReferenceEquals(n, null))
			{
				return token != null && n.token != null && JToken.DeepEquals(token, n.token);
			}
			if (obj is string)
			{
				return IsString && Value == (string)obj;
			}
			if (obj is bool)
			{
				return IsBoolean && AsBool == (bool)obj;
			}
			if (obj is int || obj is long || obj is float || obj is double)
			{
				return IsNumber && AsDouble == Convert.ToDouble(obj, CultureInfo.InvariantCulture);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return token == null ? 0 : JToken.EqualityComparer.GetHashCode(token);
		}

		#endregion
	}
}
