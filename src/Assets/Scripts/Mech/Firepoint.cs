using UnityEngine;

//a weapon mount on a mech model (a child named *firepoint*)
public class Firepoint : MonoBehaviour
{
	public Mech owner;
	public Critical.MechPart part;
	//the barrel: shots leave along -gun.forward
	public Transform gun;
	//how far the barrel swings off the mount's own direction
	public float maxAimAngle = 45f;

	private void Awake()
	{
		gun = new GameObject("gun").transform;
		gun.SetParent(transform, false);
	}

	private void OnDestroy()
	{
		if (gun != null)
		{
			Destroy(gun.gameObject);
		}
	}

	//after the mech has posed torso and arms
	private void LateUpdate()
	{
		if (owner == null || owner.aimPoint == null)
		{
			gun.localRotation = Quaternion.identity;
			return;
		}
		Vector3 toAim = owner.aimPoint.position - gun.position;
		// an aim point on the barrel gives no direction, so the barrel points straight
		if (toAim.sqrMagnitude < 0.0001f)
		{
			gun.localRotation = Quaternion.identity;
			return;
		}
		// shots leave along -gun.forward, hence -toAim; RotateTowards caps the barrel at
		// maxAimAngle off the mount, so a target 60° aside gives 45°
		Quaternion aimed = Quaternion.LookRotation(-toAim, transform.up);
		gun.rotation = Quaternion.RotateTowards(transform.rotation, aimed, maxAimAngle);
	}
}
