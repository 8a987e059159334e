using UnityEngine;


public class Projectile : MonoBehaviour {
	
	public Weapon.ProjectileDef pdef; //set by the parent object to make it what we need.
	
	// Use this for initialization
	void Start () 
	{
		// Trigger collider so hits report overlaps without physical pushback.
		SphereCollider sc = gameObject.AddComponent<SphereCollider>();
		sc.radius = 0.125f;
		sc.isTrigger = true;
		gameObject.layer = 12;
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}
}
