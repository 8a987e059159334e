// A variant saved as VariantMini (the form the game writes to disk and sends over the network) and read back.
using System.Linq;
using UnityEngine;
using Xunit;

public class VariantTests
{
	[Fact]
	public void AVariantThroughVariantMiniAndJsonKeepsItsCriticalsArmorAndTonnage()
	{
		GameBoot.Boot();
		Variant v = new Variant(Mech.Chassis.Madcat, true);
		Critical.Add(v, Main.vault.GetFromID(101), Critical.MechPart.ArmL);
		v.armorTons = 10f;
		v.SetArmor_Total(Critical.ArmorPointLocation.TorsoC, 30f);
		v.SetArmor_Damage(Critical.ArmorPointLocation.TorsoC, 4f);

		VariantMini mini = JsonUtility.FromJson<VariantMini>(JsonUtility.ToJson((VariantMini)v));
		Variant back = mini;

		Assert.Equal(v.chassis, back.chassis);
		Assert.Equal(v.criticals.Select(c => c.blueprint.id).OrderBy(i => i), back.criticals.Select(c => c.blueprint.id).OrderBy(i => i));
		Assert.Contains(back.criticals, c => c.blueprint.id == 101 && c.mechPart == Critical.MechPart.ArmL);
		Assert.Equal(v.engine.engineRate, back.engine.engineRate);
		Assert.Equal(10f, back.armorTons);
		Assert.Equal(30f, back.GetArmor_Total(Critical.ArmorPointLocation.TorsoC));
		Assert.Equal(4f, back.GetDamage_Total(Critical.ArmorPointLocation.TorsoC));
		Assert.Equal(v.usedWeight, back.usedWeight);

		mini.FullRepair();
		Assert.Equal(0f, ((Variant)mini).GetDamage_Total(Critical.ArmorPointLocation.TorsoC));
	}
}
