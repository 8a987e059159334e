/*
 * Holds a flat color for a material together with one more integer field.
 */
using UnityEngine;

public class ZColored
{
	public Color32 color;
	public int unk00;
}
