using System;

// A player-made area, sent inside a persistent data unit (data0) through BinaryFormatter.
[Serializable]
public class CustomAreaData {
	public int ID;
	public int basedOnWorldID = 1;
	public string name;
	public float tonnage;
	public float fogStart;
	public float fogEnd;
	public float fogHeightStart;
	public float fogHeightEnd;
	public float temperature;
	public SerVector3[] spawnPoints;
	public bool customFog;
	public bool customSun;
	public bool customAmbient;
	public SerVector3 cFog;
	public SerVector3 cSun;
	public SerVector3 cAmb;
	[NonSerialized]
	public NetBenchPersistentData pdu;
}
