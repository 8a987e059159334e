/*
 * Turns an array of byte arrays into one length-prefixed byte array and back. sequenced writes the
 * count, then each segment's length and bytes. A null segment is written as length 0, so it comes
 * back as an empty array. Unsequence checks every count and length against the bytes left before
 * copying.
 */
using System;
using System.IO;

public class SerializedBundle {
	public byte[][] bundle;

	// [int count]{[int length][bytes]}
	public byte[] sequenced{
		get{
			MemoryStream stream = new MemoryStream();
			using(BinaryWriter writer = new BinaryWriter(stream)){
				writer.Write(bundle == null ? 0 : bundle.Length);
				if(bundle != null){
					foreach(byte[] segment in bundle){
						writer.Write(segment == null ? 0 : segment.Length);
						if(segment != null){
							writer.Write(segment);
						}
					}
				}
			}
			return stream.ToArray();
		}
	}

	// The byte[][] written by sequenced, or null when the input is null, short or malformed.
	public static object Unsequence(byte[] sequenced){
		if(sequenced == null || sequenced.Length < sizeof(int)){
			return null;
		}
		int offset = 0;
		int count = BitConverter.ToInt32(sequenced, offset); offset += sizeof(int);
		// Each segment needs at least its own 4-byte length, so a count above the remaining bytes
		// divided by 4 cannot fit.
		if(count < 0 || count > (sequenced.Length - offset) / sizeof(int)){
			return null;
		}
		byte[][] result = new byte[count][];
		for(int i = 0; i < count; i++){
			if(sequenced.Length - offset < sizeof(int)){
				return null;
			}
			int length = BitConverter.ToInt32(sequenced, offset); offset += sizeof(int);
			if(length < 0 || length > sequenced.Length - offset){
				return null;
			}
			result[i] = new byte[length];
			Array.Copy(sequenced, offset, result[i], 0, length);
			offset += length;
		}
		if(offset != sequenced.Length){
			return null;
		}
		return result;
	}
}
