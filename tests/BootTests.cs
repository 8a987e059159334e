/*
 * Boots the game with GameBoot and checks the loaded install, the main menu and the settings kept
 * between starts. Boot returns a Game that holds the main and UI objects; most checks then read
 * static registries such as Main.reader, Main.classicVault, Main.vault, IFF.teams and
 * SatMap.satMaps, or find menu widgets on screen. A change made in the menu is written to the
 * game's SettingsFile after one frame. A second Boot on the same dataFolder reads that file back.
 * Every test boots anew.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests
{
	/// <summary>
	/// SingleOrDefault gives null when no blueprint has this name and tech, and throws when more
	/// than one does, so each lookup also checks that name and tech pick out at most one blueprint.
	/// </summary>
	static CriticalBlueprint Classic(string name, CriticalBlueprint.Tech tech)
	{
		return Main.classicVault.stockpile.Values.SingleOrDefault(c => c.name == name && c.tech == tech);
	}

	[Fact]
	public void BootLoadsTheInstallAndBuildsTheMainMenu()
	{
		GameBoot.Game game = GameBoot.Boot();
		Main reader = Main.reader;
		// Boot leaves the static Main.reader pointing at the very instance the returned game
		// holds, not at another Main.
		Assert.Same(game.main, reader);
		Assert.Equal(MainUI.Stage.Main, game.ui.stage);
		Assert.True(File.Exists(game.SettingsFile));

		Assert.Contains("mech_engine", reader.sounds.Keys);
		Assert.Contains("c1.gs", reader.interp.scripts.Keys);
		Assert.Contains("mech_walk", reader.motions.Keys);
		Assert.NotNull(Mech.QuickSoundLoad("snd_m7takeoff", "SETS/c4"));

		// one classic blueprint per weapon and tech of weapons.zrd, typed by beam, salvo, guidance or codename
		Assert.Equal(21, Main.classicVault.stockpile.Values.Count(c => c.tech == CriticalBlueprint.Tech.Sphere));
		Assert.Equal(11, Main.classicVault.stockpile.Values.Count(c => c.tech == CriticalBlueprint.Tech.Clan));
		Assert.Equal(CriticalBlueprint.SpecificType.Laser, Classic("ERLaser (L)", CriticalBlueprint.Tech.Clan).specificType);
		Assert.NotNull(Classic("ERLaser (L)", CriticalBlueprint.Tech.Sphere));
		// This name has no Clan entry, so the helper returns null and does not throw.
		Assert.Null(Classic("Laser (S)", CriticalBlueprint.Tech.Clan));
		Assert.Equal(CriticalBlueprint.SpecificType.ParticleCannon, Classic("ERPPC", CriticalBlueprint.Tech.Sphere).specificType);
		Assert.Equal(CriticalBlueprint.SpecificType.PlasmaCannon, Classic("Flamer", CriticalBlueprint.Tech.Clan).specificType);
		Assert.Equal(CriticalBlueprint.SpecificType.GaussCannon, Classic("GaussRifle", CriticalBlueprint.Tech.Sphere).specificType);
		Assert.Equal(CriticalBlueprint.SpecificType.BulletCannon, Classic("AC20", CriticalBlueprint.Tech.Sphere).specificType);
		Assert.Equal(CriticalBlueprint.SpecificType.MissileLauncher, Classic("LRM10", CriticalBlueprint.Tech.Clan).specificType);

		// the parts vault from defaultCriticals, its weapons bound to the classic definitions
		Assert.NotNull(Main.vault.GetFromID(602));
		// Assert.Same checks identity: part 103 shares the Sphere blueprint's own weaponDfn object
		// rather than an equal copy.
		Assert.Same(Classic("ERLaser (L)", CriticalBlueprint.Tech.Sphere).weaponDfn, Main.vault.GetFromID(103).weaponDfn);

		// a definition, with its motions, for every chassis a random pick can give
		for (Mech.Chassis c = 0; c < Mech.Chassis.Last; c++)
			if (c != Mech.Chassis.Elemental)
			{
				ZMechDFN dfn = Mech.GetMechDFN(c);
				// The chassis name is the assertion message, so a failure names the chassis whose
				// tonnage fell below 30.
				Assert.True(Mech.TonnageFromDFN(c, dfn) >= 30, c.ToString());
				Assert.Contains(dfn.anim_walk, reader.motions.Keys);
				Assert.Contains(dfn.anim_getupb, reader.motions.Keys);
			}
		Assert.True(Mech.GetMechDFN(Mech.Chassis.Shadowcat).chicken);
		Assert.Equal(new Vector3(120, -30, 30), Mech.GetMechDFN(Mech.Chassis.Madcat).torso_limits);

		// the 12 factions and their relations
		IFF Team(string demonym) => IFF.teams.Values.Single(t => t.demonym == demonym);
		// Team uses Single, so each of the 12 demonyms must belong to exactly one team.
		Assert.Equal(12, IFF.teams.Count);
		Assert.True(Team("Mercenary").IsEnemy(Team("Jaguar")));
		Assert.True(Team("Kuritan").IsAllied(Team("Leaguer")));
		Assert.True(Team("Lyran").IsAllied(Team("Federal")));
		Assert.True(Team("Federal").IsEnemy(Team("Wolf")));
		Assert.True(Team("Wolf").IsEnemy(Team("Falcon")));
		// Relations are kept per pair: Wolf and Falcon are enemies, but Jaguar and Ghost Bear are
		// not.
		Assert.False(Team("Jaguar").IsEnemy(Team("Ghost Bear")));
		Assert.True(Team("Pirate").IsEnemy(Team("Capellan")));

		// the menu
		Assert.NotNull(game.ui.fonts["main_green"].typeFace);
		Assert.Contains(GameBoot.OnScreen<Text>(), t => t.text.StartsWith("Unity Mech3 "));
		// The world list keeps this order, with c4b after c4 and t1 last; the settings test relies
		// on index 2 being c3.
		Assert.Equal(new[] { "c1", "c2", "c3", "c4", "c4b", "t1" }, GameBoot.DropdownWith("c1").options.Select(o => o.text));
		foreach (string icon in new[] { "LAUNCH", "MULTIPLAYER", "QUIT", "UPDATE", "MECHLAB" })
			Assert.NotNull(GameBoot.ButtonLabelled(icon));
		Assert.Equal(7, SatMap.satMaps.Count);
	}

	[Fact]
	public void TheChosenWorldAndMissionAreKeptInTheSettingsForTheNextStart()
	{
		GameBoot.Game first = GameBoot.Boot();
		Dropdown missions = GameBoot.DropdownWith("readerm2");
		string mission = missions.options[1].text;
		// Setting value selects the second mission. The single frame that follows lets the menu
		// write it to the settings before the next Boot.
		missions.value = 1;
		GameBoot.Frames(1);
		// Booting on the first game's data folder reads back the settings file the first boot
		// wrote.
		GameBoot.Boot(first.dataFolder);
		missions = GameBoot.DropdownWith("readerm2");
		Assert.Equal(mission, missions.options[missions.value].text);
		Assert.Equal(mission, Main.reader.cMap);

		Dropdown worlds = GameBoot.DropdownWith("c1");
		worlds.value = 2;
		GameBoot.Frames(1);
		// Index 2 is c3 in the order checked above. The settings JSON stores it under "map".
		Assert.Contains("\"map\":\"c3\"", File.ReadAllText(first.SettingsFile));

		GameBoot.Boot(first.dataFolder);
		Assert.Equal("c3", Main.reader.cWorld);
		Assert.Equal("c3", Main.reader.quickSettings.map);
		Dropdown shown = GameBoot.DropdownWith("c1");
		Assert.Equal("c3", shown.options[shown.value].text);
		// Changing the world also set the mission to readerm5, and that mission is kept with the
		// world.
		Assert.Equal("readerm5", Main.reader.quickSettings.mission);
	}

	[Fact]
	public void AWorldListsItsMissionsButNotInstantActionOrMultiplayerOnes()
	{
		GameBoot.Boot();
		Dropdown worlds = GameBoot.DropdownWith("c1");
		Dropdown missions = GameBoot.DropdownWith("readerm1");
		// The options are sorted first, so only the set of missions is checked: c1 lists its two
		// reader missions and nothing else.
		Assert.Equal(new[] { "readerm1", "readerm2" }, missions.options.Select(o => o.text).OrderBy(m => m));
		// At start the first listed mission becomes the current map.
		Assert.Equal(missions.options[0].text, Main.reader.cMap);

		// The index is looked up by text so the test doesn't depend on where c4b sits in the list.
		worlds.value = worlds.options.FindIndex(o => o.text == "c4b");
		GameBoot.Frames(1);
		Assert.Equal("c4b", Main.reader.cWorld);
		// After one frame the mission list is rebuilt for c4b, which has a single mission, and
		// that mission also becomes the current map.
		Assert.Equal(new[] { "readerm4" }, GameBoot.DropdownWith("readerm4").options.Select(o => o.text));
		Assert.Equal("readerm4", Main.reader.cMap);
	}

	[Fact]
	public void QuitEndsTheGameUpdateWithoutUpdaterShowsAMessageAndAMissingInstallQuits()
	{
		GameBoot.Boot();
		GameBoot.ButtonLabelled("UPDATE").onClick.Invoke();
		GameBoot.Frames(1);
		Assert.Contains(GameBoot.OnScreen<Text>(), t => t.text == "Updater batch file not found!");
		// The missing-updater message is shown without asking the engine to quit.
		Assert.False(Engine.quitRequested);
		GameBoot.ButtonLabelled("QUIT").onClick.Invoke();
		Assert.True(Engine.quitRequested);

		// An install path inside a fresh, empty data folder does not exist, and booting on it asks
		// the engine to quit.
		GameBoot.Game lost = GameBoot.Boot(install: Path.Combine(GameBoot.NewDataFolder(), "no install"));
		Assert.True(Engine.quitRequested);
	}
}
