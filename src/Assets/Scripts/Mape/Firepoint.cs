using UnityEngine;

//a weapon mount on a mech model (a child named *firepoint*)
public class Firepoint : MonoBehaviour
{
	public Mech owner;
	public Critical.MechPart part;
	//the barrel: shots leave along -gun.forward
	public Transform gun;

	private void Awake()
	{
		gun = transform;
	}
}
