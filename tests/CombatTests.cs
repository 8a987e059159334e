// Weapons, damage, heat and destruction in a launched mission (world c1): the player's mech against enemy mechs
// set down in its line of fire. One test for each job, each with an error path.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The mission, launched once for the class: the mission's AI mechs are left uncontrolled and set aside, out of the line of fire.
public class CombatMission
{
	public GameBoot.Game game;
	public Mech player;

	public CombatMission()
	{
		game = GameBoot.Boot();
		//the critical rolls and hit locations are random: the same ones every run
		UnityEngine.Random.InitState(1);
		Main.lastMechlabVariant = JsonUtility.FromJson<VariantMini>(Resources.Load<TextAsset>("Variants/Madcat/Madcat Prime").text);
		GameBoot.ButtonLabelled("LAUNCH").onClick.Invoke();
		// After at most 1500 frames the loop stops, and the test constructor asserts that the
		// stage is InGame.
		for (int i = 0; i < 1500 && MainUI.mainUI.stage != MainUI.Stage.InGame; i++)
		{
			Engine.Frame();
		}
		player = game.main.playerMech;
		foreach (Mech m in game.main.mechs.Where(m => m != player))
		{
			m.controlMode = Mech.ControlMode.Uncontrolled;
			// Moved 50 m to the left, out of the line of fire, so shots hit only the enemy set
			// down by Enemy.
			m.mNode.TeleportToPosition(m.mNode.transform.position + Vector3.left * 50f);
		}
		// The cursor starts centred, so the player aims straight ahead until AimAt moves it.
		Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
	}

	Mech lastEnemy;

	// A new enemy mech (uncontrolled) standing dist metres ahead of the player's view, targeted by the player; the last
	// one is taken away, out of the line of fire.
	public Mech Enemy(float dist = 80f)
	{
		if (lastEnemy != null)
		{
			UnityEngine.Object.Destroy(lastEnemy.mNode.gameObject);
		}
		Transform cam = Camera.main.transform;
		// Projected on the ground plane, so the enemy stands level even when the camera is
		// pitched.
		Vector3 ahead = Vector3.ProjectOnPlane(cam.forward, Vector3.up).normalized;
		GameObject ob = new GameObject("Mech");
		ob.transform.position = player.mNode.transform.position + ahead * dist;
		Mech m = ob.AddComponent<Mech>();
		Variant v = JsonUtility.FromJson<VariantMini>(Resources.Load<TextAsset>("Variants/Madcat/Madcat Prime").text);
		m.variant = v;
		m.chassis = v.chassis;
		m.iff = IFF.teams.Values.First(t => player.iff.IsEnemy(t));
		m.controlMode = Mech.ControlMode.Uncontrolled;
		m.SetUp();
		m.mNode.transform.rotation = Quaternion.LookRotation(ahead);
		player.target = m;
		lastEnemy = m;
		// The new mech gets frames to set itself up before its hit box is projected to the screen.
		GameBoot.Frames(3);
		AimAt(m);
		return m;
	}

	// The cursor on a part of the enemy, its left arm unless said (the stand-in hit boxes are small).
	public void AimAt(Mech m, Critical.MechPart part = Critical.MechPart.ArmL)
	{
		// First throws if the mech has no collider part for that part.
		Collider box = m.unitColliderManager.parts.First(p => p.part == part).GetComponent<Collider>();
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(box.bounds.center));
		GameBoot.Frames(2);
	}

	// The player's fire of the last test over, the player cool, powered, upright, recharged and without the override
	// (frames are dear: 13 mechs on c1).
	public void ResetPlayer()
	{
		// Waits up to 600 frames for bursts from the previous test, so they don't land during this
		// one.
		for (int i = 0; i < 600 && player.weapons.Values.Any(w => w.burstFireTasks.Count > 0); i++)
		{
			Engine.Frame();
		}
		player.shutdownOverride = false;
		player.heat = 0f;
		player.power = true;
		if (player.state == Mech.State.GetUp)
		{
			player.myAnimator.state = CustomAnimator.State.Motion;
		}
		Recharge();
	}

	public void Recharge()
	{
		foreach (Weapon w in player.weapons.Values)
		{
			// With full recharge and no wait, the next Fire goes off at once.
			w.recharge = 1f;
			w.waitForFullRecharge = false;
		}
	}

	public List<string> Dock()
	{
		// Entries that are null are skipped.
		return MainUI.mainUI.HUDdock.lineEntries.Where(t => t != null).Select(t => t.text).ToList();
	}

	public static void Press(string button)
	{
		// Held for one frame and released on the next, so the button registers as pressed exactly
		// once.
		Input.SetButton(button, true);
		Engine.Frame();
		Input.SetButton(button, false);
		Engine.Frame();
	}
}

/// <summary>
/// All tests share one mission. Each one restores what it changes (hits, rounds, heat) for the
/// tests after it.
/// </summary>
public class CombatTests : IClassFixture<CombatMission>
{
	readonly CombatMission mission;
	readonly Mech player;

	public CombatTests(CombatMission mission)
	{
		this.mission = mission;
		player = mission.player;
		Assert.Equal(MainUI.Stage.InGame, MainUI.mainUI.stage);
		mission.ResetPlayer();
	}

	/// <summary>
	/// This is the sum of damage taken over every armor location except None, so it rises as the
	/// mech is hit.
	/// </summary>
	static float Armor(Mech m)
	{
		return Enum.GetValues(typeof(Critical.ArmorPointLocation)).Cast<Critical.ArmorPointLocation>()
			.Where(a => a != Critical.ArmorPointLocation.None).Sum(a => m.variant.GetDamage_Total(a));
	}

	[Fact]
	public void FireSpendsAmmoOrRechargeSwitchesWeaponsAndGroupsAndAnEmptyBinDoesNotFire()
	{
		mission.Enemy();
		Mech.FireMode mode = player.fireMode;
		CombatMission.Press("FireMode");
		Assert.NotEqual(mode, player.fireMode);
		if (player.fireMode != Mech.FireMode.Linked)
		{
			CombatMission.Press("FireMode");
		}
		Assert.Equal(Mech.FireMode.Linked, player.fireMode);

		//NextWeap walks the weapons up to the SRM launcher, which fires a salvo from its bin
		for (int i = 0; i < player.weapons.Count && player.currentWeapon.crit.blueprint.specificType != CriticalBlueprint.SpecificType.MissileLauncher; i++)
		{
			CombatMission.Press("NextWeap");
		}
		Weapon srm = player.currentWeapon;
		Assert.Equal(CriticalBlueprint.SpecificType.MissileLauncher, srm.crit.blueprint.specificType);
		Assert.NotNull(srm.def);
		Critical bin = srm.crit.usingAmmo;
		int rounds = bin.ammoRounds;
		CombatMission.Press("Fire");
		Assert.Equal(rounds - 1, bin.ammoRounds);
		Assert.True(srm.recharge < 1f);
		GameBoot.Frames(5);
		Assert.NotEmpty(srm.projectiles);
		//linked fire moves on to the next weapon once the trigger is let go
		Assert.NotSame(srm, player.currentWeapon);

		//the last round of a bin fires; an empty bin does not
		player.currentWeapon = srm;
		mission.Recharge();
		bin.ammoRounds = 1;
		CombatMission.Press("Fire");
		Assert.Equal(0, bin.ammoRounds);
		Assert.True(srm.recharge < 1f);
		player.currentWeapon = srm;
		mission.Recharge();
		CombatMission.Press("Fire");
		Assert.Equal(0, bin.ammoRounds);
		// The recharge still at 1 shows that no shot left the empty bin.
		Assert.Equal(1f, srm.recharge);

		//CMD_NEXT_AMMO reloads the current weapon from its next bin
		Weapon lrm = player.weapons.Values.First(w => w.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher && w.crit.usingAmmo != null);
		player.currentWeapon = lrm;
		CombatMission.Press("CMD_NEXT_AMMO");
		Assert.True(lrm.recharge < 1f);

		//group fire: the mouse fires the selected group, CMD_WEPGRP_1 adds group 1; the lasers recharge with their sound
		CombatMission.Press("FireMode");
		Assert.Equal(Mech.FireMode.Group, player.fireMode);
		mission.Recharge();
		CombatMission.Press("CMD_WEPGRP_1");
		GameBoot.Frames(65);
		Weapon[] lasers = player.weapons.Values.Where(w => w.def.beam != null).ToArray();
		Assert.NotEmpty(lasers);
		Assert.All(lasers, w => Assert.True(w.recharge < 1f));
		Assert.Contains(lasers, w => w.firePoint.GetComponents<AudioSource>().Any(a => a.isPlaying));
		mission.Recharge();
		Weapon ppc = player.weapons.Values.First(w => w.crit.blueprint.specificType == CriticalBlueprint.SpecificType.ParticleCannon);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
		// The PPC fires on the mouse button exactly when its group bits overlap the selected
		// weapon group.
		Assert.Equal((ppc.crit.group & player.weaponGroup) != 0, ppc.recharge < 1f);
		CombatMission.Press("FireMode");
	}

	[Fact]
	public void ProjectilesAndBeamsFlyAndHitTheEnemyByRaycastAndADestroyedWeaponDoesNotFire()
	{
		// At 120 m the shot is seen in flight for frames before it is deleted.
		Mech enemy = mission.Enemy(120f);
		Weapon ppc = player.weapons.Values.First(w => w.crit.blueprint.specificType == CriticalBlueprint.SpecificType.ParticleCannon);
		Weapon laser = player.weapons.Values.First(w => w.def.beam != null && w.firePoint.name == "firepoint_ct1");
		float own = Armor(player);

		ppc.Fire();
		Weapon.ProjectileDef shot = ppc.projectiles.Last.Value;
		Vector3 from = shot.bullet.position;
		Engine.Frame();
		Assert.NotEqual(from, shot.bullet.position);
		for (int i = 0; i < 30 && !shot.deleted; i++)
		{
			Engine.Frame();
		}
		Assert.True(shot.deleted);
		float afterPpc = Armor(enemy);
		Assert.True(afterPpc > 0f);

		//a beam fires for its fire time and hurts the enemy every frame it touches it (a new one: the hit one still reels);
		//the centre torso's beam aimed low passes in front of the firing mech's own torso
		enemy = mission.Enemy(40f);
		mission.AimAt(enemy, Critical.MechPart.LegL);
		laser.Fire();
		GameBoot.Frames(5);
		Assert.NotNull(laser.soloBeam);
		Assert.True(Armor(enemy) > 0f);
		// The fire time is in seconds, counted at 60 frames per second. A 0.5 s beam, for example,
		// needs 30 frames.
		GameBoot.Frames(Mathf.CeilToInt(laser.laserFireTime * 60f));
		Assert.Null(laser.soloBeam);
		//shot and beam leave from in front of the torso: the firing mech takes none of it
		Assert.Equal(own, Armor(player));

		//missiles home on the target
		Weapon lrm = player.weapons.Values.First(w => w.crit.blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher);
		lrm.Fire();
		GameBoot.Frames(2);
		Assert.All(lrm.projectiles, p => Assert.Same(player.targetMainBody, p.trackedTarget));

		//a destroyed weapon stays silent
		mission.Recharge();
		// Hits equal to criticalHitMultiplier make a critical non-functional. Hits are reset to 0
		// afterwards for the other tests.
		ppc.crit.hits = Critical.criticalHitMultiplier;
		Assert.False(ppc.crit.functional);
		int shots = ppc.projectiles.Count;
		ppc.Fire();
		Assert.Equal(shots, ppc.projectiles.Count);
		Assert.Equal(1f, ppc.recharge);
		ppc.crit.hits = 0;
	}

	[Fact]
	public void HitsTakeArmorThenInternalsThenCriticalsAndADestroyedComponentTakesNoMoreHits()
	{
		Mech enemy = mission.Enemy();
		UnitColliderPart arm = enemy.unitColliderManager.parts.First(p => p.part == Critical.MechPart.ArmL);
		Weapon ppc = player.weapons.Values.First(w => w.crit.blueprint.specificType == CriticalBlueprint.SpecificType.ParticleCannon);
		Critical[] armCrits = enemy.criticals.Where(c => c.mechPart == Critical.MechPart.ArmL).ToArray();
		float armor = enemy.variant.GetArmor_Total(Critical.ArmorPointLocation.ArmL);
		Assert.True(armor > 2f);
		Assert.NotEmpty(armCrits);

		//armor first, through the weapon's own collision; the hit adds instability
		float before = enemy.variant.GetDamage_Total(Critical.ArmorPointLocation.ArmL);
		Weapon.ProjectileDef.Collide(arm.gameObject, 2f, 0f, 1f, arm.transform.position, player, ppc);
		Assert.Equal(before + 2f, enemy.variant.GetDamage_Total(Critical.ArmorPointLocation.ArmL));
		Assert.Equal(0, enemy.variant.GetInternals_Damage(Critical.MechPart.ArmL));
		Assert.True(enemy.instability > 0f);
		//the centre torso's hit box takes centre torso armor
		UnitColliderPart torso = enemy.unitColliderManager.parts.First(p => p.part == Critical.MechPart.TorsoC);
		Weapon.ProjectileDef.Collide(torso.gameObject, 2f, 0f, 0f, torso.transform.position, player, ppc);
		Assert.Equal(2f, enemy.variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoC));
		//a networked mech hit by one weapon on the left and the right of its torso sends each section its own damage
		enemy.controlMode = Mech.ControlMode.Networked;
		torso.Damage(ppc, 1f, 0f, 0f, torso.part, torso.left.center);
		torso.Damage(ppc, 2f, 0f, 0f, torso.part, torso.right.center);
		enemy.controlMode = Mech.ControlMode.Uncontrolled;
		// Hits on a networked mech are kept in accumulatedHits and split by the side of the torso
		// that was struck. They are cleared so later hits start from zero.
		Assert.Equal(new[] { 1f, 2f }, new[] { Critical.ArmorPointLocation.TorsoL, Critical.ArmorPointLocation.TorsoR }
			.Select(a => torso.accumulatedHits[ppc].Values.Where(h => h.part == a).Sum(h => h.damage)));
		torso.accumulatedHits.Clear();

		//then the internal structure, then critical hits
		arm.Damage(ppc, armor, 0f, 0f, arm.part, Vector3.zero);
		// Armor damage stops at the total armor, and the rest goes into the internal structure.
		Assert.Equal(armor, enemy.variant.GetDamage_Total(Critical.ArmorPointLocation.ArmL));
		Assert.True(enemy.variant.GetInternals_Damage(Critical.MechPart.ArmL) > 0);
		// Criticals are rolled at random, so quarter-point hits are repeated, up to 200 times,
		// until one lands.
		for (int i = 0; i < 200 && armCrits.All(c => c.hits == 0); i++)
		{
			arm.Damage(ppc, 0.25f, 0f, 0f, arm.part, Vector3.zero);
		}
		Assert.Contains(armCrits, c => c.hits > 0);

		//the arm lost, every critical there is destroyed and takes no more hits
		arm.Damage(ppc, 1000f, 0f, 0f, arm.part, Vector3.zero);
		Assert.All(armCrits, c => Assert.False(c.functional));
		float[] hits = armCrits.Select(c => c.hits).ToArray();
		for (int i = 0; i < 20; i++)
		{
			enemy.variant.CriticalHit_Random(Critical.ArmorPointLocation.ArmL, 5f);
		}
		// On a lost arm, random critical hits change no critical's hits.
		Assert.Equal(hits, armCrits.Select(c => c.hits).ToArray());

		//a critical destroyed on the player's mech is reported in the dock
		Critical own = player.criticals.First(c => c.blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink);
		own.hits = Critical.criticalHitMultiplier;
		Assert.Contains(own.blueprint.name + " destroyed.", mission.Dock());
		own.hits = 0;

		//destructible scenery loses health and runs its sequences at 0
		AnimDef tower = mission.game.main.world.worldAnimation["tower_destroy"];
		GameObject towerBody = Engine.allObjects.First(o => o.name == "tower_body" && o.activeInHierarchy);
		float health = tower.health;
		Weapon.ProjectileDef.Collide(towerBody, 1f, 0f, 0f, towerBody.transform.position, player, ppc);
		Assert.Equal(health - 1f, tower.health);
		Weapon.ProjectileDef.Collide(towerBody, 1000f, 0f, 0f, towerBody.transform.position, player, ppc);
		Assert.Equal(0f, tower.health);
	}

	[Fact]
	public void FiringHeatsWarnsAndShutsDownTheOverrideKeepsItRunningAndIsRefusedWithoutPower()
	{
		Mech enemy = mission.Enemy();
		Weapon ppc = player.weapons.Values.First(w => w.crit.blueprint.specificType == CriticalBlueprint.SpecificType.ParticleCannon);
		float heat = player.heat;
		ppc.Fire();
		Assert.Equal(heat + ppc.def.heat, player.heat);

		//heat sinks cool
		heat = player.heat;
		GameBoot.Frames(10);
		Assert.True(player.heat < heat);

		//a warning, then a forced shutdown once a shot takes the heat past the limit
		player.heat = 26f * Main.heatMultiplier;
		Assert.True(player.heatLevelWarning);
		player.heat = 56f * Main.heatMultiplier;
		mission.Recharge();
		ppc.Fire();
		Assert.False(player.power);

		//no override without power
		CombatMission.Press("HeatOverride");
		Assert.False(player.shutdownOverride);

		//the coolant pod flushes heat
		player.heat = 0f;
		player.power = true;
		player.heat = 20f * Main.heatMultiplier;
		heat = player.heat;
		CombatMission.Press("CMD_COOLANTFLUSH");
		Assert.True(player.heat < heat);

		//with power the override keeps the mech running past the limit, and ammo cooks off (bins emptied first, so
		//that the cook-off leaves the player's mech whole for the other tests)
		CombatMission.Press("HeatOverride");
		Assert.True(player.shutdownOverride);
		Critical[] ammo = player.criticals.Where(c => c.blueprint.criticalType == CriticalBlueprint.CriticalType.Ammo).ToArray();
		int[] rounds = ammo.Select(c => c.ammoRounds).ToArray();
		foreach (Critical c in ammo)
		{
			c.ammoRounds = 0;
		}
		player.heat = 56f * Main.heatMultiplier;
		mission.Recharge();
		ppc.Fire();
		Assert.True(player.power);
		Assert.Contains(ammo, c => !c.functional);
		// Hits and rounds are put back for the other tests.
		for (int i = 0; i < ammo.Length; i++)
		{
			ammo[i].hits = 0;
			ammo[i].ammoRounds = rounds[i];
		}

		//kept overheated, a mech is destroyed
		enemy.heat = 56f * Main.heatMultiplier;
		// Ten points above 56 × heatMultiplier shut the enemy down. Six seconds spent overheated
		// then destroy it.
		enemy.heat += 10f;
		Assert.False(enemy.power);
		enemy.timeOverheated = 6f;
		GameBoot.Frames(2);
		Assert.Equal(Mech.State.Destroyed, enemy.state);
	}

	[Fact]
	public void InstabilityFellsAMechThatGetsUpButNotWithoutLegActuatorsAndADestroyedMechCollapsesAndBurns()
	{
		mission.Enemy();
		//a lost leg actuator shakes the mech by 3
		Critical foot = player.criticals.First(c => c.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator && (c.mechPart & Critical.MechPart.LegL) != 0);
		player.instability = 0f;
		foot.hits = Critical.criticalHitMultiplier;
		Assert.Equal(3f, player.instability);
		foot.hits = 0;
		// Instability above maxInstability fells the mech within the next frames.
		player.instability = player.maxInstability + 1f;
		GameBoot.Frames(2);
		Assert.Equal(Mech.State.Fallen, player.state);
		player.myAnimator.customTimer = 1f;

		//lost leg actuators keep it down
		Critical[] legL = player.criticals.Where(c => c.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator && (c.mechPart & Critical.MechPart.LegL) != 0).ToArray();
		Assert.NotEmpty(legL);
		foreach (Critical c in legL)
		{
			c.hits = Critical.criticalHitMultiplier;
		}
		CombatMission.Press("GetUp");
		Assert.Equal(Mech.State.Fallen, player.state);
		Assert.Contains("Leg actuator malfunction.", mission.Dock());
		foreach (Critical c in legL)
		{
			c.hits = 0;
		}
		player.myAnimator.customTimer = 1f;
		CombatMission.Press("GetUp");
		Assert.Equal(Mech.State.GetUp, player.state);

		//an enemy whose engine takes its critical hits is destroyed: it collapses and burns
		Mech enemy = mission.Enemy(150f);
		// Three times criticalHitMultiplier takes the engine out, and the mech is destroyed within
		// two frames.
		enemy.variant.engine.hits += Critical.criticalHitMultiplier * 3;
		Assert.False(enemy.variant.engine.functional);
		GameBoot.Frames(2);
		Assert.Equal(Mech.State.Destroyed, enemy.state);
		Assert.False(enemy.power);
		Assert.Equal(CustomAnimator.State.Collapsed, enemy.myAnimator.state);
		ParticleSystem fire = enemy.torsoPolygons.GetComponentsInChildren<ParticleSystem>().FirstOrDefault();
		Assert.NotNull(fire);
		Assert.True(fire.isPlaying);
	}

	[Fact]
	public void ParticleMachineBuildsItsEffectsFromThePrefabsAndTheWorldTextures()
	{
		GameObject[] effects = { ParticleMachine.QuickExplosion(true), ParticleMachine.QuickPPCHit(), ParticleMachine.QuickSizzle(),
			ParticleMachine.QuickMissileTrail(), ParticleMachine.QuickShockwave1(true), ParticleMachine.QuickShockwave2(true) };
		Assert.All(effects, e => Assert.NotNull(e));
		ParticleSystemRenderer smoke = ParticleMachine.mtrailsmoke.GetComponent<ParticleSystemRenderer>();
		Assert.NotNull(smoke.material.GetTexture("_MainTex"));

		//a fire with a life stops by itself, an endless one keeps burning
		ParticleSystem brief = ParticleMachine.QuickFire(0.1f).GetComponent<ParticleSystem>();
		ParticleSystem endless = ParticleMachine.QuickFlamer(Color.red).GetComponent<ParticleSystem>();
		Assert.True(brief.isPlaying);
		GameBoot.Frames(10);
		// A fire with a 0.1 s life stops within ten frames. The flamer has no life and keeps
		// burning.
		Assert.False(brief.isPlaying);
		Assert.True(endless.isPlaying);

		//the bullet template carries no collider that weapons or aim could hit
		Assert.Empty(ParticleMachine.bullet.GetComponentsInChildren<Collider>(true));
	}
}
