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

		// A cast to VariantMini, a trip through JSON and an implicit conversion back, as when
		// saved or sent.
		VariantMini mini = JsonUtility.FromJson<VariantMini>(JsonUtility.ToJson((VariantMini)v));
		Variant back = mini;

		Assert.Equal(v.chassis, back.chassis);
		// Criticals are compared as sorted ids, so their order in the list does not matter.
		Assert.Equal(v.criticals.Select(c => c.blueprint.id).OrderBy(i => i), back.criticals.Select(c => c.blueprint.id).OrderBy(i => i));
		Assert.Contains(back.criticals, c => c.blueprint.id == 101 && c.mechPart == Critical.MechPart.ArmL);
		Assert.Equal(v.engine.engineRate, back.engine.engineRate);
		Assert.Equal(10f, back.armorTons);
		Assert.Equal(30f, back.GetArmor_Total(Critical.ArmorPointLocation.TorsoC));
		Assert.Equal(4f, back.GetDamage_Total(Critical.ArmorPointLocation.TorsoC));
		Assert.Equal(v.usedWeight, back.usedWeight);

		// The repair is made on the mini form. Its damage is read after converting it to a Variant
		// again.
		mini.FullRepair();
		Assert.Equal(0f, ((Variant)mini).GetDamage_Total(Critical.ArmorPointLocation.TorsoC));
	}

	[Fact]
	public void CriticalsInstallTakeHitsAndAreFoundOnAVariantWithOrWithoutAMechOrMainUI()
	{
		GameBoot.Boot();
		//a stock variant built with no main UI, and hits on a critical of a variant no mech uses
		MainUI ui = MainUI.mainUI;
		MainUI.mainUI = null;
		Variant v;
		try
		{
			v = new Variant(Mech.Chassis.Madcat, true);
		}
		finally
		{
			MainUI.mainUI = ui;
		}
		Critical ppc = Critical.Add(v, Main.vault.stockpile.Values.First(b => b.specificType == CriticalBlueprint.SpecificType.ParticleCannon), Critical.MechPart.ArmR);
		// At criticalHitMultiplier hits the critical stops working.
		ppc.hits = Critical.criticalHitMultiplier;
		Assert.False(ppc.functional);

		//split modular armor with a full centre torso goes to the other parts and keeps the armor tons
		Critical.Add(v, Main.vault.GetFromID(100), Critical.MechPart.TorsoC);
		Critical.Add(v, Main.vault.GetFromID(100), Critical.MechPart.TorsoC);
		// With centre-torso slots taken by the two id-100 items, 603 still installs 14 slots
		// elsewhere and armor stays at 8 tons.
		Assert.NotNull(Critical.ArmorInternalCriticalInstall(Main.vault.GetFromID(603), v));
		Assert.Equal(14, v.criticals.Count(c => c.blueprint.id == 603));
		Assert.Equal(8f, v.armorTons);

		//a semi-fixed critical (slots of its own and anywhere) is placed
		CriticalBlueprint semi = new CriticalBlueprint { name = "Semi", specificType = CriticalBlueprint.SpecificType.ECM, critsAny = 1, critsLT = 1 };
		// Slots of its own (critsLT) plus slots anywhere (critsAny) make it SemiFixed.
		Assert.Equal(CriticalBlueprint.PlacementType.SemiFixed, semi.placementType);
		Assert.NotNull(Critical.Add(v, semi, Critical.MechPart.TorsoL));

		//an active probe fitted after the mech's first look is found, lost when taken out and found again when put back
		Mech m = new GameObject("Mech").AddComponent<Mech>();
		m.variant = v;
		// The probe is looked up before one is fitted. A cached "none" would then hide the probe
		// added next.
		Assert.Null(v.activeProbe);
		Critical probe = Critical.Add(v, Main.vault.GetFromID(551), Critical.MechPart.TorsoR);
		Assert.Same(probe, v.activeProbe);
		// Without an owner the probe no longer counts for the variant.
		probe.owner = null;
		Assert.Null(v.activeProbe);
		probe.owner = v;
		Assert.Same(probe, v.activeProbe);
	}
}
