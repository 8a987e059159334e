// Stand-in for the Mech3DotNet library: sound archives ({"channels", "frequency", "samples"} entries) and loose PCM WAV files.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Mech3DotNet
{
	public static class Sounds
	{
		public delegate void ReadWaveCb(string name, int channels, int frequency, float[] samples);

		public static void ReadSoundsAsWav(string path, bool isPM, ReadWaveCb cb)
		{
			foreach (JProperty entry in Archive.Read(path).Properties())
			{
				JToken s = Archive.Content(entry.Value);
				JToken samples = s["samples"];
				cb(entry.Name, (int?)s["channels"] ?? 1, (int?)s["frequency"] ?? 11025, samples == null ? new float[0] : samples.ToObject<float[]>());
			}
		}

		public static void ReadSoundAsWav(string path, ReadWaveCb cb)
		{
			using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
			{
				if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF")
				{
					throw new InvalidDataException("Not a RIFF file: " + path);
				}
				r.ReadInt32();
				if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "WAVE")
				{
					throw new InvalidDataException("Not a WAVE file: " + path);
				}
				int format = 0, channels = 0, frequency = 0, bits = 0;
				while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
				{
					string id = Encoding.ASCII.GetString(r.ReadBytes(4));
					int size = r.ReadInt32();
					long next = r.BaseStream.Position + size + (size & 1);
					if (id == "fmt ")
					{
						format = r.ReadInt16();
						channels = r.ReadInt16();
						frequency = r.ReadInt32();
						r.ReadInt32();
						r.ReadInt16();
						bits = r.ReadInt16();
					}
					else if (id == "data")
					{
						size = (int)Math.Min(size, r.BaseStream.Length - r.BaseStream.Position);
						cb(Path.GetFileName(path), channels, frequency, Decode(r.ReadBytes(size), format, bits, path));
						return;
					}
					r.BaseStream.Position = next;
				}
				throw new InvalidDataException("No data chunk: " + path);
			}
		}

		static float[] Decode(byte[] data, int format, int bits, string path)
		{
			float[] samples;
			if (format == 1 && bits == 8)
			{
				samples = new float[data.Length];
				for (int i = 0; i < samples.Length; i++)
				{
					samples[i] = (data[i] - 128) / 128f;
				}
			}
			else if (format == 1 && bits == 16)
			{
				samples = new float[data.Length / 2];
				for (int i = 0; i < samples.Length; i++)
				{
					samples[i] = BitConverter.ToInt16(data, i * 2) / 32768f;
				}
			}
			else if (format == 3 && bits == 32)
			{
				samples = new float[data.Length / 4];
				Buffer.BlockCopy(data, 0, samples, 0, samples.Length * 4);
			}
			else
			{
				throw new NotSupportedException("Unsupported WAV format " + format + "/" + bits + " bits: " + path);
			}
			return samples;
		}
	}
}
