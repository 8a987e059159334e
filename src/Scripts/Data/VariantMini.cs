/*
 * Restores a Variant from its saved criticals and armor. The implicit conversion builds a fresh
 * Variant of the saved chassis and attaches each critical. Only after that does it set up the
 * engine heat sinks and the gyro weight. It then copies each location's armor and resets the
 * actuators. FullRepair zeroes the damage of the saved armor pairs in place.
 */
using System;
using UnityEngine;

//a Variant as saved data (JsonUtility): its criticals and armor
[Serializable]
public class VariantMini
{
	public CriticalMini[] criticals;
	public Mech.Chassis chassis;
	public float armorTons;
	public FloatPair armorNone;
	public FloatPair armorHead;
	public FloatPair armorTorsoC;
	public FloatPair armorTorsoC_B;
	public FloatPair armorTorsoL;
	public FloatPair armorTorsoL_B;
	public FloatPair armorTorsoR;
	public FloatPair armorTorsoR_B;
	public FloatPair armorArmL;
	public FloatPair armorLegL;
	public FloatPair armorArmR;
	public FloatPair armorLegR;

	//clears the armor damage
	public void FullRepair()
	{
		foreach (FloatPair p in new FloatPair[] { armorNone, armorHead, armorTorsoC, armorTorsoC_B, armorTorsoL, armorTorsoL_B, armorTorsoR, armorTorsoR_B, armorArmL, armorLegL, armorArmR, armorLegR })
		{
			if (p != null)
			{
				p.damage = 0f;
			}
		}
	}

	public static implicit operator Variant(VariantMini mini)
	{
		if (mini == null)
		{
			return null;
		}
		Variant v = new Variant(mini.chassis, false);

		if (mini.criticals != null)
		{
			foreach (CriticalMini cMini in mini.criticals)
			{
				Critical c = cMini;
				// A saved entry is dropped when it converts to null or to a critical without a
				// blueprint.
				if (c == null || c.blueprint == null)
				{
					continue;
				}
				if (c.blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
				{
					//weighs the engine at its saved rate; without an owner yet this sets nothing else up
					int rate = c.customInt1;
					// customInt1 carries the saved rating; it is zeroed before engineRate is
					// assigned from it.
					c.customInt1 = 0;
					c.engineRate = rate;
				}
				//as the owner setter does, but without its engine set-up, which would reset the rate and redo the heat sinks
				c.ownerForced = v;
				c.SpecificItemSetup_OnAddToVariant(v);
			}
		}
		// Heat sinks are set up once, after all criticals are attached, and only when there is an
		// engine and no heat sink type is found yet.
		if (v.engine != null && Critical.CurrentHeatsinkType(v) == null)
		{
			Critical.EngineHeatsinks_Setup(v);
		}
		if (v.gyro != null)
		{
			v.gyro.UpdateGyroWeight();
		}

		v.armorTons = mini.armorTons;
		Restore(v, Critical.ArmorPointLocation.None, mini.armorNone);
		Restore(v, Critical.ArmorPointLocation.Head, mini.armorHead);
		Restore(v, Critical.ArmorPointLocation.TorsoC, mini.armorTorsoC);
		Restore(v, Critical.ArmorPointLocation.TorsoC_B, mini.armorTorsoC_B);
		Restore(v, Critical.ArmorPointLocation.TorsoL, mini.armorTorsoL);
		Restore(v, Critical.ArmorPointLocation.TorsoL_B, mini.armorTorsoL_B);
		Restore(v, Critical.ArmorPointLocation.TorsoR, mini.armorTorsoR);
		Restore(v, Critical.ArmorPointLocation.TorsoR_B, mini.armorTorsoR_B);
		Restore(v, Critical.ArmorPointLocation.ArmL, mini.armorArmL);
		Restore(v, Critical.ArmorPointLocation.LegL, mini.armorLegL);
		Restore(v, Critical.ArmorPointLocation.ArmR, mini.armorArmR);
		Restore(v, Critical.ArmorPointLocation.LegR, mini.armorLegR);

		v.ActuatorsReset();
		return v;
	}

	private static void Restore(Variant v, Critical.ArmorPointLocation location, FloatPair pair)
	{
		if (pair != null)
		{
			// A location with no saved pair keeps whatever the new Variant gave it.
			v.armor[location] = pair.Copy();
		}
	}
}
