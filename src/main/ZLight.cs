/*
 * Holds a light's ambient and diffuse strengths, color, direction, range and data pointers.
 */
using UnityEngine;

public class ZLight
{
	public float ambient;
	public float diffuse;
	public Vector3 color;
	public Vector3 direction;
	public Vector2 range;
	public int data_ptr;
	public int parent_ptr;
}
