/*
 * Holds a material's index, its textured and colored data, and the final Unity Material.
 */
using UnityEngine;

public class ZMaterial
{
	public int realIndex;
	public ZTextured textured;
	public ZColored colored;
	public Material finalMaterial;
}
