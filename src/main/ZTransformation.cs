/*
 * Pairs a rotation in radians with a translation, both held as Vector3.
 */
using UnityEngine;

public class ZTransformation
{
	//radians
	public Vector3 rotation;
	public Vector3 translation;
}
