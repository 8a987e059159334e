/*
 * Holds display data: a clear color as a vector, a resolution and a data pointer.
 */
using UnityEngine;

public class ZDisplay
{
	public Vector3 clear_color;
	public int data_ptr;
	public Vector2 resolution;
}
