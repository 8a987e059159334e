// Stand-in for the Mech3DotNet library: reads every entry of a reader archive (reader.zbd) as reader data.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet.Reader
{
	public static class Readers
	{
		public static Dictionary<string, ReaderData> ReadMW(string path, ReaderDeserializer deserializer)
		{
			Dictionary<string, ReaderData> data = new Dictionary<string, ReaderData>();
			foreach (JProperty entry in Archive.Read(path).Properties())
			{
				data[entry.Name] = new ReaderData(Archive.Content(entry.Value), deserializer);
			}
			return data;
		}
	}
}
