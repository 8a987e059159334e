/*
 * Turns a packet's type, sender, receiver and optional payload into bytes and back. Compress
 * writes the fields with BinaryWriter, tries Deflate, and keeps the smaller form behind a one-byte
 * format tag. Inflate reads that tag, undoes Deflate when it is set and rebuilds the fields.
 * MakeCopy returns a copy whose payload array is cloned.
 */
using System;
using System.IO;
using System.IO.Compression;

public class NetBenchPacket {
	/// <summary>
	/// Sent as its int value, so members are numbered in order from Data = 0, and inserting one
	/// shifts every later value.
	/// </summary>
	public enum MessageType {
		Data = 0,
		ConnTerminated,
		IDget,
		GiveServerVersion,
		GiveGameVersion,
		FullAuth,
		NewClient,
		ClientQuit,
		FlagSet,
		FlagUnSet,
		FlagRemove,
		SetClientName,
		SetShard,
		SetShardUnidirectional,
		AllocationRequest,
		AllocationConfirm,
		CompletePersistentData,
		PersistentDataPatch,
		PersistentDataRemove,
		PersistentDataNuke,
		RQusConvArray,
		GRarrayConvert,
		ExpireSession
	}

	public MessageType msgType;
	public int from;
	public int to;
	public byte[] data1;

	const byte Raw = 0;
	const byte Deflated = 1;

	// Wire form: [byte Raw|Deflated] then, deflated or not, [int msgType][int from][int to][int length, -1 = null][data1].
	public byte[] Compress(){
		MemoryStream body = new MemoryStream ();
		using (BinaryWriter w = new BinaryWriter (body)) {
			w.Write ((int)msgType);
			w.Write (from);
			w.Write (to);
			w.Write (data1 == null ? -1 : data1.Length);
			if (data1 != null)
				w.Write (data1);
		}
		byte[] raw = body.ToArray ();

		MemoryStream packed = new MemoryStream ();
		packed.WriteByte (Deflated);
		// leaveOpen is true, so packed can still be read after disposing flushes the Deflate
		// output.
		using (DeflateStream d = new DeflateStream (packed, CompressionLevel.Optimal, true))
			d.Write (raw, 0, raw.Length);
		// Keeps Deflate only when it is strictly shorter than the raw form of 17 + payload length
		// bytes, e.g. 20 bytes for a 3-byte payload.
		if (packed.Length < raw.Length + 1)
			return packed.ToArray ();

		byte[] plain = new byte[raw.Length + 1];
		plain [0] = Raw;
		Buffer.BlockCopy (raw, 0, plain, 1, raw.Length);
		return plain;
	}

	public static NetBenchPacket Inflate(byte[] buffer){
		if (buffer == null || buffer.Length < 1)
			throw new InvalidDataException ("Empty NetBench packet");
		// Skips the format byte. A body too short for the four ints makes ReadInt32 throw
		// EndOfStreamException.
		Stream body = new MemoryStream (buffer, 1, buffer.Length - 1);
		if (buffer [0] == Deflated)
			body = new DeflateStream (body, CompressionMode.Decompress);
		else if (buffer [0] != Raw)
			throw new InvalidDataException ("Unknown NetBench packet format");
		using (BinaryReader r = new BinaryReader (body)) {
			NetBenchPacket p = new NetBenchPacket ();
			p.msgType = (MessageType)r.ReadInt32 ();
			p.from = r.ReadInt32 ();
			p.to = r.ReadInt32 ();
			int length = r.ReadInt32 ();
			if (length >= 0) {
				// What the packet holds, not the declared length, sizes the buffer.
				MemoryStream rest = new MemoryStream ();
				r.BaseStream.CopyTo (rest);
				if (rest.Length < length)
					throw new InvalidDataException ("Truncated NetBench packet");
				p.data1 = rest.ToArray ();
				// Drops any bytes past the declared length.
				Array.Resize (ref p.data1, length);
			}
			return p;
		}
	}

	public NetBenchPacket MakeCopy(){
		return new NetBenchPacket {
			msgType = msgType,
			from = from,
			to = to,
			data1 = data1 == null ? null : (byte[])data1.Clone ()
		};
	}
}
