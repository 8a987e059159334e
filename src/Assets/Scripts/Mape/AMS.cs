using UnityEngine;

//anti-missile system: shoots down missiles coming near its mech
public class AMS : MonoBehaviour
{
	public Critical critical;
}
