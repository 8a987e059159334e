/*
 * A serializable record of ids, a shard channel and three byte arrays.
 */
using System;

[Serializable]
public class NetBenchPersistentData {
	public int id;
	public int destinedId;
	public int shardChannel;
	public byte[] data0;
	public byte[] data1;
	public byte[] data2;
}
