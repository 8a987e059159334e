/*
 * Packs a data type and a payload into one byte array: the type as a 4-byte int, then the payload
 * bytes, with no payload bytes when data is null.
 */
using System;

public class NBPCustomData {
	public NetWrapper.DataType dType;
	public byte[] data;

	// [int dType][data]
	public byte[] sequenced{
		get{
			int length = data == null ? 0 : data.Length;
			byte[] result = new byte[sizeof(int) + length];
			BitConverter.GetBytes((int)dType).CopyTo(result, 0);
			if(data != null){
				Buffer.BlockCopy(data, 0, result, sizeof(int), length);
			}
			return result;
		}
	}
}
