/*
 * Attached to an animation's root object to point back at its AnimDef.
 */
using UnityEngine;

public class ZAnimDefInstance : MonoBehaviour
{
	public AnimDef def;
}
