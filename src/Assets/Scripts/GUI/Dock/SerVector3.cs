using System;
using UnityEngine;

// A Vector3 that BinaryFormatter may carry (colours use it too, components 0..1).
[Serializable]
public struct SerVector3 {
	public float x;
	public float y;
	public float z;

	public static implicit operator Vector3(SerVector3 v){
		return new Vector3(v.x, v.y, v.z);
	}
}
