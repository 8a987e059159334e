// Stand-in for the Mech3DotNet library: the Newtonsoft settings every archive read goes through.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mech3DotNet.Json
{
	public static class Settings
	{
		static JsonSerializerSettings _serialization;

		public static List<JsonConverter> GetDefaultConverters()
		{
			return new List<JsonConverter> { new StringEnumConverter() };
		}

		public static JsonSerializerSettings GetSerializerSettings(List<JsonConverter> converters)
		{
			return new JsonSerializerSettings
			{
				Converters = converters,
				DateParseHandling = DateParseHandling.None,
				MissingMemberHandling = MissingMemberHandling.Ignore,
			};
		}

		public static JsonSerializerSettings Serialization
		{
			get
			{
				if (_serialization == null)
				{
					_serialization = GetSerializerSettings(GetDefaultConverters());
				}
				return _serialization;
			}
			set { _serialization = value; }
		}
	}
}
