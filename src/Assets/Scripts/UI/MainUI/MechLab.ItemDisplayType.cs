/*
 * Lists the kinds of item display the mech lab can switch between.
 */
using UnityEngine;

public partial class MainUI : MonoBehaviour
{
	public partial class MechLab
	{
		public enum ItemDisplayType
		{
			Generic,
			Weapon,
			Ammo,
			Equipment,
			Armor
		}
	}
}
