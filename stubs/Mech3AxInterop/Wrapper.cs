// Stand-in for the Mech3AxInterop library: reads an archive of the stand-in install (a JSON object of entry name -> content) into raw data blocks.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mech3AxInterop
{
	public static class Wrapper
	{
		public class RawDataBlock
		{
			public string fileName;
			public string onlyFileName;
			public string dataAsText;
		}

		// The blocks of the archive read last; null when it could not be read.
		public static List<RawDataBlock> dataBlock;

		public static void MechlibMain(string[] args, string zbdPath)
		{
			ReadArchive(zbdPath);
		}

		public static void ReaderMain(string[] args, string zbdPath)
		{
			ReadArchive(zbdPath);
		}

		public static RawDataBlock GetBlockEntry(RawDataBlock[] blocks, string name)
		{
			if (blocks == null || name == null)
			{
				return null;
			}
			foreach (RawDataBlock b in blocks)
			{
				if (b.fileName == name)
				{
					return b;
				}
			}
			foreach (RawDataBlock b in blocks)
			{
				if (string.Equals(b.onlyFileName, name, StringComparison.OrdinalIgnoreCase))
				{
					return b;
				}
			}
			return null;
		}

		static void ReadArchive(string zbdPath)
		{
			dataBlock = null;
			if (!File.Exists(zbdPath))
			{
				Console.Error.WriteLine("Mech3AxInterop: archive not found: " + zbdPath);
				return;
			}
			JObject archive;
			using (JsonTextReader reader = new JsonTextReader(new StreamReader(zbdPath)) { DateParseHandling = DateParseHandling.None })
			{
				archive = JObject.Load(reader);
			}
			List<RawDataBlock> blocks = new List<RawDataBlock>(archive.Count);
			foreach (JProperty entry in archive.Properties())
			{
				string name = entry.Name;
				blocks.Add(new RawDataBlock
				{
					fileName = name,
					onlyFileName = Path.GetFileNameWithoutExtension(name.Substring(name.LastIndexOf('/') + 1)),
					dataAsText = entry.Value.Type == JTokenType.String ? (string)entry.Value : entry.Value.ToString(Formatting.None)
				});
			}
			dataBlock = blocks;
		}
	}
}
