using System;
using System.Linq;
using UnityEngine;
using System.Text.RegularExpressions;

[Serializable]
public class CriticalMini{
	public int sheet; // Index of the weapon sheet it came from. Only used to keep track of where this CriticalMini was loaded from (0-> Stock, 1-> Custom, 2-> User sheet)
	public int id; // ID from the blueprint this Critical represents
	public int mechPart; // Stored as an int, converted to Critical.MechPart
	public bool customFlag1 = false; // Varies -> ECM: if the ecm is CCM compatible | L2DP:  If a bap is upgraded to an AHPS | Other:  If this is a lost location (can't contain criticals)
	public bool customFlag2 = false; // Varies -> L2DP:  If a bap is upgraded to an ATPS | Other: None
	public bool customFlag3 = false; // Varies -> L2DP:  If a bap is upgraded to an AEPS | Other: None
	public int customInt1 = 0; // Varies -> Pwer amplifier: If it has 2 weapons connected | Life support: The id of the head it is connected to (if any)
	public float customFloat1 = 0f; // Varies -> Only used lifesupports
	public float customFloat2 = 0f;
    public Critical.Group group; // Group category if defined 
	
	public CriticalMini(){} 
	
	/// <summary>
	/// The blueprint is looked up by id in the vault at conversion time. The sheet index is not
	/// carried over.
	/// </summary>
	public static implicit operator Critical(CriticalMini cMini){
		if(cMini==null)return null;
		else return new Critical {blueprint = Main.vault.GetFromID(cMini.id), mechPart = (Critical.MechPart)cMini.mechPart, customFlag1 = cMini.customFlag1, customFlag2=cMini.customFlag2, customFlag3=cMini.customFlag3, customInt1=cMini.customInt1, customFloat1=cMini.customFloat1, customFloat2=cMini.customFloat2, group=cMini.group};
	}
	
}
