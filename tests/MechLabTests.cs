// The Mech Lab through its own classes: chassis and variant choice, equipment rules, armor allocation, variant library.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the Mech Lab as a player would. Each test boots a fresh game through GameBoot, opens the
/// lab from the main menu, then clicks buttons, icons and stockpile items or edits input fields,
/// and reads back the Variant held by the lab's diagram. Each simulated click is followed by two
/// engine frames, so the UI has handled it before the assertions run. Saved variants are written
/// under the persistent folder of the boot's new data folder.
/// </summary>
public class MechLabTests
{
	/// <summary>
	/// Fails at once if MECHLAB did not open the lab, so callers can rely on a live lab.
	/// </summary>
	static MainUI.MechLab OpenLab()
	{
		GameBoot.Boot();
		GameBoot.ButtonLabelled("MECHLAB").onClick.Invoke();
		GameBoot.Frames(2);
		Assert.NotNull(MainUI.mainUI.mechLab);
		return MainUI.mainUI.mechLab;
	}

	/// <summary>
	/// Finds the on-screen Image showing that sprite and presses the Button on the same object;
	/// First throws if no shown image has that sprite.
	/// </summary>
	static void ClickIcon(Sprite sprite)
	{
		GameBoot.OnScreen<Image>().First(i => i.sprite == sprite).GetComponent<Button>().onClick.Invoke();
		GameBoot.Frames(2);
	}

	/// <summary>
	/// Labels shared by several buttons resolve to whichever comes first in the engine's object
	/// list.
	/// </summary>
	static void Click(string label)
	{
		GameBoot.ButtonLabelled(label).onClick.Invoke();
		GameBoot.Frames(2);
	}

	/// <summary>
	/// For a stockpile item this installs it into the viewed part; for an installed one it takes it
	/// off or relocates it, as the tests below check.
	/// </summary>
	static void Click(MainUI.CriticalLabItem item)
	{
		item.main.GetComponent<Button>().onClick.Invoke();
		GameBoot.Frames(2);
	}

	/// <summary>
	/// Substring match over every active text under a Canvas, so a distinctive fragment of a
	/// message is enough.
	/// </summary>
	static bool Shown(string text)
	{
		return GameBoot.OnScreen<Text>().Any(t => t.text != null && t.text.Contains(text));
	}

	/// <summary>
	/// Reads the stockpile list rather than the screen, so an entry is found even while a filter
	/// hides it; First throws if the id is absent.
	/// </summary>
	static MainUI.CriticalLabItem Stockpiled(MainUI.MechLab lab, int id)
	{
		return lab.stockpileUI.items.First(i => i.blueprint.id == id);
	}

	/// <summary>
	/// Stays true until another clip replaces the error clip, so a false result also shows that the
	/// last action set some other clip.
	/// </summary>
	static bool ErrorSounded { get { return MainUI.UIaudio.clip == MainUI.mechlab_error.clip; } }

	[Fact]
	public void LaunchWithoutAChosenMechIsRefused()
	{
		GameBoot.Boot();
		Click("LAUNCH");
		Assert.True(Shown("A 'Mech must be selected on the Mechlab."));
		Assert.Equal(MainUI.Stage.Main, MainUI.mainUI.stage);
	}

	[Fact]
	public void ChoosingAChassisShowsItsStockVariantAndAcceptKeepsIt()
	{
		MainUI.MechLab lab = OpenLab();
		Assert.Contains(GameBoot.ButtonLabelled("Thor").GetComponentsInChildren<Text>(), t => t.text == "70");
		Click("Thor");
		Variant v = lab.diagram.subject;
		Assert.Equal(Mech.Chassis.Thor, v.chassis);
		Assert.Equal("Thor Prime", v.name);
		// The stock variant is read-only, which is why Save and Delete refuse it in the library
		// test below.
		Assert.True(v.readOnly);
		Assert.True(v.availWeight >= 0f && !v.irregularCriticals);
		Assert.Contains("Mech tonnage: 70 Tons", lab.mainStats.text);
		Assert.Contains("Medium Laser", lab.loadoutStats.text);
		Assert.NotNull(Main.FindByName(MainUI.mainUI.transform, "mech_thor"));
		Assert.Contains(lab.diagram.items, i => i.critical != null && i.critical.blueprint.id == 101 && i.panel.part == Critical.MechPart.ArmL);

		// Accepting closes the lab and records the shown variant in Main.lastMechlabVariant.
		ClickIcon(MainUI.mainUI.sprite_Mechlab_AcceptGreen);
		Assert.Null(MainUI.mainUI.mechLab);
		Assert.Same(v, Main.lastMechlabVariant);
	}

	[Fact]
	public void EscapeClosesTheLabAndStaysOnTheMainMenu()
	{
		OpenLab();
		Input.SetKey(KeyCode.Escape, true);
		GameBoot.Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		GameBoot.Frames(2);
		Assert.Null(MainUI.mainUI.mechLab);
		Assert.Equal(MainUI.Stage.Main, MainUI.mainUI.stage);
	}

	[Fact]
	public void StockpileItemsInstallWhereAllowedAndInstalledOnesComeOff()
	{
		MainUI.MechLab lab = OpenLab();
		Click("Thor");
		Variant v = lab.diagram.subject;
		int free = v.freeCriticalSpace;

		// The viewed part decides where a clicked stockpile item is installed.
		lab.diagram.mechPart = Critical.MechPart.ArmL;
		Click(Stockpiled(lab, 100));
		Critical laser = v.criticals.Single(c => c.blueprint.id == 100);
		Assert.Equal(Critical.MechPart.ArmL, laser.mechPart);
		// Blueprint 100 takes one critical slot: free space drops from free to free − 1 and
		// returns to free when it comes off.
		Assert.Equal(free - 1, v.freeCriticalSpace);
		MainUI.CriticalLabItem item = lab.diagram.items.Single(i => i.critical == laser);
		Assert.Equal(Critical.MechPart.ArmL, item.panel.part);

		// a weapon does not go in a leg
		lab.diagram.mechPart = Critical.MechPart.LegL;
		Click(Stockpiled(lab, 100));
		Assert.Single(v.criticals, c => c.blueprint.id == 100);
		Assert.True(ErrorSounded);

		Click(item);
		Assert.DoesNotContain(v.criticals, c => c.blueprint.id == 100);
		Assert.DoesNotContain(lab.diagram.items, i => i.critical == laser);
		Assert.Equal(free, v.freeCriticalSpace);
	}

	[Fact]
	public void SplitStructureRelocatesToTheViewedPartOrOutwardToFreeSpace()
	{
		MainUI.MechLab lab = OpenLab();
		Click("Thor");
		ClickIcon(MainUI.mainUI.sprite_Mechlab_mainEdit);
		Variant v = lab.diagram.subject;
		Click("Structure");
		// One click installs 14 structure criticals and leaves the center torso with no free slot,
		// which the outward move below depends on.
		Click(Stockpiled(lab, 601));
		Assert.Equal(14, v.criticals.Count(c => c.blueprint.id == 601));
		Assert.Equal(0, Critical.AvailableCriticalSpaceOnPart(v, Critical.MechPart.TorsoC));

		// viewed part with room: moves there, no error sound after it
		lab.diagram.mechPart = Critical.MechPart.ArmL;
		Critical fromArmR = v.criticals.First(c => c.blueprint.id == 601 && c.mechPart == Critical.MechPart.ArmR);
		Click(lab.diagram.items.First(i => i.critical == fromArmR));
		Assert.Equal(Critical.MechPart.ArmL, fromArmR.mechPart);
		Assert.False(ErrorSounded);

		// own part viewed: the next part outward with room (the full center torso gives to the left torso)
		lab.diagram.mechPart = Critical.MechPart.TorsoC;
		// Clicking a piece while its own part is viewed cannot move it there, so it goes outward,
		// and the layout stays regular.
		Critical fromCT = v.criticals.First(c => c.blueprint.id == 601 && c.mechPart == Critical.MechPart.TorsoC);
		Click(lab.diagram.items.First(i => i.critical == fromCT));
		Assert.Equal(Critical.MechPart.TorsoL, fromCT.mechPart);
		Assert.False(v.irregularCriticals);
	}

	[Fact]
	public void EngineRateGroupsFiltersAndJumpJetRules()
	{
		MainUI.MechLab lab = OpenLab();
		Click("Thor");
		ClickIcon(MainUI.mainUI.sprite_Mechlab_mainEdit);
		Variant v = lab.diagram.subject;
		int rate = v.engine.engineRate;
		// The engine has entries in several panels; this takes the center torso one, whose green
		// toggler raises the rating by 5, from r to r + 5.
		MainUI.CriticalLabItem engine = lab.diagram.items.First(i => i.critical == v.engine && i.panel.part == Critical.MechPart.TorsoC);
		Image more = engine.main.GetComponentsInChildren<Image>().First(i => i.sprite == MainUI.mainUI.sprite_lab_toggler_green);
		more.GetComponent<Button>().onClick.Invoke();
		Assert.Equal(rate + 5, v.engine.engineRate);

		Click("Ballistic");
		// The filter only deactivates the hidden entries' objects; they stay in the stockpile
		// list.
		Assert.True(Stockpiled(lab, 143).main.gameObject.activeInHierarchy);
		Assert.False(Stockpiled(lab, 101).main.gameObject.activeInHierarchy);

		// 70 tons: the 60-85 ton jump jet fits, the 10-55 one does not
		Click("Equipment");
		lab.diagram.mechPart = Critical.MechPart.TorsoL;
		// 540 is refused on this 70-ton chassis and adds nothing, while 541 goes into the viewed
		// left torso.
		Click(Stockpiled(lab, 540));
		Assert.DoesNotContain(v.criticals, c => c.blueprint.id == 540);
		Click(Stockpiled(lab, 541));
		Assert.Contains(v.criticals, c => c.blueprint.id == 541 && c.mechPart == Critical.MechPart.TorsoL);

		ClickIcon(MainUI.mainUI.sprite_Mechlab_Groups);
		MainUI.CriticalLabItem weapon = lab.diagram.items.First(i => i.critical != null && i.critical.blueprint.id == 101);
		Assert.True(weapon.group1.gameObject.activeInHierarchy && weapon.group5.gameObject.activeInHierarchy);
		weapon.group2.isOn = true;
		// The weapon starts in Group1, and turning group2 on adds its flag rather than replacing
		// the first.
		Assert.Equal(Critical.Group.Group1 | Critical.Group.Group2, weapon.critical.group);
	}

	[Fact]
	public void ArmorPointsStayWithinEachLocationsMaximumAndThePool()
	{
		MainUI.MechLab lab = OpenLab();
		Click("Thor");
		ClickIcon(MainUI.mainUI.sprite_Mechlab_mainEdit);
		Variant v = lab.diagram.subject;
		Click("Armor");
		MechlabArmorUI armor = lab.armorUI;
		Assert.True(armor.gameObject.activeInHierarchy);

		InputField head = armor.head.valueLabel;
		head.text = "99";
		head.onEndEdit.Invoke(head.text);
		// 99 is clamped to the head's maximum and the field is rewritten with that value, here 9.
		Assert.Equal(v.MaxAllowedArmorPoints(Critical.ArmorPointLocation.Head), (int)v.GetArmor_Total(Critical.ArmorPointLocation.Head));
		Assert.Equal("9", head.text);

		// front and rear torso share the maximum, and the pool (empty here) bounds any raise
		int front = (int)v.GetArmor_Total(Critical.ArmorPointLocation.TorsoL);
		InputField rear = armor.torsoLeftB.valueLabel;
		rear.text = "20";
		rear.onEndEdit.Invoke(rear.text);
		// With no unassigned points the rear stays at 0 and the front keeps its value.
		Assert.Equal(0f, v.GetArmor_Total(Critical.ArmorPointLocation.TorsoL_B));
		Assert.Equal(front, (int)v.GetArmor_Total(Critical.ArmorPointLocation.TorsoL));

		Click("+0.5 Tons");
		Assert.Equal(13.5f, v.armorTons);
		Assert.Equal("8 Pts", armor.unassignedPoints.text);
		InputField frontField = armor.torsoLeft.valueLabel;
		frontField.text = "20";
		frontField.onEndEdit.Invoke(frontField.text);
		// The front's raise to 20 is drawn from the pool: it holds 8 + front − 20, e.g. 4 if the
		// front had 16.
		Assert.Equal(8f + front - 20f, v.GetArmor_Total(Critical.ArmorPointLocation.None));
		rear.text = "99";
		rear.onEndEdit.Invoke(rear.text);
		// The rear asks for 99 but gets only what the shared maximum leaves after the front's 20.
		Assert.Equal(v.MaxAllowedArmorPoints(Critical.ArmorPointLocation.TorsoL) - 20f, v.GetArmor_Total(Critical.ArmorPointLocation.TorsoL_B));

		Click("-0.5 Tons");
		Click("Auto distribute");
		Assert.Equal("13 Tons", armor.armorTonsLabel.text);
		// At 8 points per half ton, 13 tons give 13 × 16 = 208 points, all assigned by the auto
		// distribution.
		Assert.Equal("208 Pts", armor.armorPointsLabel.text);
	}

	[Fact]
	public void VariantsAreClonedSavedAndDeletedButStockOnesRefuse()
	{
		MainUI.MechLab lab = OpenLab();
		Click("Thor");
		string dir = Path.Combine(Application.persistentDataPath, "variants", "Thor");

		Click("Save");
		Assert.True(Shown("Stock variants must be cloned before"));
		Click("Delete");
		Assert.True(Shown("Thor Prime is a stock variant"));
		// Neither refusal writes a file; GetFiles also throws if the Thor folder does not exist by
		// now.
		Assert.Empty(Directory.GetFiles(dir));

		Click("Clone");
		// Clone presets the name field to "Thor cloned variant"; ending the edit saves the clone
		// under the typed name as a writable variant.
		InputField name = GameBoot.OnScreen<InputField>().First(f => f.text == "Thor cloned variant");
		name.text = "My Thor";
		name.onEndEdit.Invoke(name.text);
		GameBoot.Frames(2);
		string file = Path.Combine(dir, "My Thor.json");
		Assert.True(File.Exists(file));
		Variant mine = lab.diagram.subject;
		Assert.False(mine.readOnly);

		Critical arm = mine.criticals.First(c => c.blueprint.id == 101 && c.mechPart == Critical.MechPart.ArmL);
		Click(lab.diagram.items.First(i => i.critical == arm));
		Assert.DoesNotContain(arm, mine.criticals);
		Click("Save");
		Assert.True(Shown("Variant My Thor saved"));
		// The file is read back through VariantMini and checked on chassis, critical count and
		// available weight, after a weapon was taken off.
		Variant read = JsonUtility.FromJson<VariantMini>(File.ReadAllText(file));
		Assert.Equal(Mech.Chassis.Thor, read.chassis);
		Assert.Equal(mine.criticals.Count, read.criticals.Count);
		Assert.Equal(mine.availWeight, read.availWeight);

		Click("Delete");
		Assert.False(File.Exists(file));
		Assert.True(Shown("Variant My Thor deleted."));
		// After the delete the lab falls back to the stock variant.
		Assert.Equal("Thor Prime", lab.diagram.subject.name);
	}

	[Fact]
	public void AChassisWithoutVariantsOffersAnUnsavedEmptyOne()
	{
		MainUI.MechLab lab = OpenLab();
		// An empty variant dictionary makes the chassis look variantless, so the lab offers an
		// Empty one that it does not write to disk.
		MainUI.MechLab.allVariants[Mech.Chassis.Thor] = new System.Collections.Generic.Dictionary<string, Variant>();
		Click("Thor");
		Assert.Equal("Empty", lab.diagram.subject.name);
		Assert.Equal(Mech.Chassis.Thor, lab.diagram.subject.chassis);
		Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "variants", "Thor", "Empty.json")));
	}

	[Fact]
	public void ANewVariantNamedAsASavedOneLeavesTheSavedOne()
	{
		MainUI.MechLab lab = OpenLab();
		Click("Thor");
		Click("Clone");
		InputField name = GameBoot.OnScreen<InputField>().First(f => f.text == "Thor cloned variant");
		name.onEndEdit.Invoke(name.text);
		GameBoot.Frames(2);
		Variant clone = lab.diagram.subject;
		string file = Path.Combine(Application.persistentDataPath, "variants", "Thor", "Thor cloned variant.json");
		string saved = File.ReadAllText(file);

		// The saved file is read before, so the refused rename can be shown to leave it byte for
		// byte unchanged and the clone still shown.
		Click("New");
		name = GameBoot.OnScreen<InputField>().First(f => f.text == "Thor variant");
		name.text = "Thor cloned variant";
		name.onEndEdit.Invoke(name.text);
		GameBoot.Frames(2);
		Assert.Equal(saved, File.ReadAllText(file));
		Assert.True(Shown("Variant Thor cloned variant already exists."));
		Assert.Same(clone, lab.diagram.subject);
	}

	[Fact]
	public void ATypedNumberStaysWithinTheSlidersMaximum()
	{
		GameBoot.Boot();
		// A bare slider using the main UI's input field checks the clamp outside the lab; one
		// frame runs before the edit.
		NumericSlider slider = new GameObject("Slider").AddComponent<NumericSlider>();
		slider.valueLabel = MainUI.mainUI.inputField1;
		slider.maxValue = 20;
		GameBoot.Frames(1);
		slider.valueLabel.text = "50";
		slider.valueLabel.onEndEdit.Invoke(slider.valueLabel.text);
		// 50 against a maximum of 20 becomes 20 in both the value and the text.
		Assert.Equal(20, slider.numValue);
		Assert.Equal("20", slider.valueLabel.text);
	}
}
