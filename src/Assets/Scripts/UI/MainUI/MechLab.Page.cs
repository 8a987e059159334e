/*
 * Pages of the mech lab; the layout diagram hides on Overview and shows weapon group toggles on
 * Groups.
 */
using UnityEngine;

public partial class MainUI : MonoBehaviour
{
	public partial class MechLab
	{
		public enum Page
		{
			Overview,
			Weapons,
			Ammo,
			Equipment,
			Groups
		}
	}
}
