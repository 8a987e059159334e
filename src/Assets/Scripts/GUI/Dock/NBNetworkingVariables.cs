using UnityEngine;

// Last values sent by the local player's mech, so only changes go out.
public class NBNetworkingVariables {
	public Mech owner;
	public float oldNodeDirection;
	public float oldTorsoX;
	public float oldTorsoY;
	public float oldYSpeed;
	public float oldHeat;
	public float oldPosX;
	public float oldPosY;
	public float oldPosZ;
	public Vector3 oldAimPoint;
}
