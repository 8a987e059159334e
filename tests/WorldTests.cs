// Launching a mission on the stand-in world c1 (Main.LoadWorld through the stage machine) and going back to the menu.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldTests
{
	/// <summary>
	/// Highest fillAmount seen on the loading bar during the latest Launch. It is static, so all
	/// tests share it, and each Launch resets it first.
	/// </summary>
	static float loadingBarMax;

	// From the menu with a mech chosen: LAUNCH, then frames until InGame, noting the loading bar's highest fill.
	static void Launch(GameBoot.Game g)
	{
		// The variant JSON comes from a Resources text asset and is stored in
		// Main.lastMechlabVariant before LAUNCH is pressed.
		Main.lastMechlabVariant = JsonUtility.FromJson<VariantMini>(Resources.Load<TextAsset>("Variants/Shadowcat/Shadowcat Prime").text);
		GameBoot.ButtonLabelled("LAUNCH").onClick.Invoke();
		// The bar image lives in a non-public instance field, so it is read by reflection. It is
		// read again on every frame and null-checked, because the field may hold no image on a
		// given frame.
		FieldInfo bar = typeof(MainUI).GetField("loadingBar1", BindingFlags.NonPublic | BindingFlags.Instance);
		loadingBarMax = 0f;
		// The 900-frame cap ends the wait on a load that never reaches InGame, so the stage
		// assertions fail instead of the test hanging.
		for (int i = 0; i < 900 && MainUI.mainUI.stage != MainUI.Stage.InGame; i++)
		{
			Engine.Frame();
			Image img = (Image)bar.GetValue(g.ui);
			if (img != null)
			{
				// The maximum is kept rather than the last value, so a bar that reaches 1 and is
				// later reset still counts as full.
				loadingBarMax = Mathf.Max(loadingBarMax, img.fillAmount);
			}
		}
	}

	//a data folder of its own: other test runs may clear the shared one
	static GameBoot.Game Boot()
	{
		// The folder is the temp path plus unMech3-world-tests plus a 32-hex-digit GUID, so every
		// call gets a fresh folder.
		string data = Path.Combine(Path.GetTempPath(), "unMech3-world-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(data);
		return GameBoot.Boot(data);
	}

	static GameObject Named(string name)
	{
		// Only active objects match, and the result is null when none do. Callers that chain
		// GetComponent on that null throw rather than failing an assertion.
		return Engine.allObjects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
	}

	[Fact]
	public void LaunchLoadsTheWorldThePlayerAndTheAI()
	{
		GameBoot.Game g = Boot();
		Launch(g);

		Assert.Equal(MainUI.Stage.InGame, MainUI.mainUI.stage);
		Assert.Equal(1f, loadingBarMax);
		ZRoot world = g.main.world;
		Assert.NotNull(world);
		Assert.NotNull(Named("terrain_00").GetComponent<MeshCollider>());
		Assert.NotNull(Named("bunker").GetComponent<MeshCollider>());
		// This uses Contains rather than Named, so the partition matches even when it is inactive.
		Assert.Contains(Engine.allObjects, o => o.name == "Border partition");
		Assert.NotNull(Named("horizon").GetComponent<Horizon>());
		Assert.NotNull(Named("tower_body").GetComponent<ZAnimDefRefNode>());
		Assert.Equal(40f, world.worldAnimation["tower_destroy"].health);
		//the world script (c1.gs) ran: the beacon that tower_setup hides is shown by the animation it calls
		Assert.NotNull(Named("beacon"));
		Assert.NotNull(world.rootNodes["Light"].unityOb.GetComponent<Light>());
		Assert.True(world.waynet.sortedNodes.ContainsKey("MSG_WAYNET_START"));
		Assert.NotNull(world.reg_ionet);
		Assert.Contains(world.aiNets, n => n.name == "ainet_c1" && n.nodes.Count == 10);
		Assert.Contains(world.aiNets, n => n.name == "outNet");

		//the player at the mission start, six escorts and six enemies
		Assert.NotNull(g.main.playerMech);
		Vector3 start = world.waynet.sortedNodes["MSG_WAYNET_START"].position;
		Vector3 at = g.main.playerMech.mNode.transform.position;
		// Only the horizontal x/z distance is checked, within 1 unit, so the player's height is
		// ignored.
		Assert.True(new Vector2(at.x - start.x, at.z - start.z).magnitude < 1f);
		// The 13 mechs are the player plus 12 AI-controlled mechs, the six escorts and six
		// enemies.
		Assert.Equal(13, g.main.mechs.Count);
		Assert.Equal(12, g.main.mechs.Count(m => m.controlMode == Mech.ControlMode.AI));
	}

	[Fact]
	public void EscapeUnloadsTheWorldAndLaunchingAgainWorks()
	{
		GameBoot.Game g = Boot();
		Launch(g);
		Assert.Equal(MainUI.Stage.InGame, MainUI.mainUI.stage);

		// Escape is held for exactly one frame and then released, so it reads as a single press.
		Input.SetKey(KeyCode.Escape, true);
		Engine.Frame();
		Input.SetKey(KeyCode.Escape, false);
		for (int i = 0; i < 900 && MainUI.mainUI.stage != MainUI.Stage.Main; i++)
		{
			Engine.Frame();
		}
		Engine.Frame();

		Assert.Equal(MainUI.Stage.Main, MainUI.mainUI.stage);
		Assert.Null(g.main.world);
		Assert.Empty(g.main.mechs);
		Assert.DoesNotContain(Engine.allObjects, o => o.GetComponent<Mech>() != null || o.GetComponent<ZNodeInstance>() != null);
		Assert.DoesNotContain(Engine.allObjects, o => o.name.StartsWith("OP Point") || o.name.EndsWith("partition"));

		// A second launch on the same Game checks that unloading left Main able to load again.
		Launch(g);
		Assert.Equal(MainUI.Stage.InGame, MainUI.mainUI.stage);
		Assert.NotNull(Named("bunker"));
		Assert.Equal(13, g.main.mechs.Count);
	}

	[Fact]
	public void AMissionWithoutStartNodeSaysSoAndStillLoads()
	{
		GameBoot.Game g = Boot();
		List<string> errors = new List<string>();
		// Only Error-level messages are collected. The handler is removed in finally, so it stays
		// off later tests even if Launch throws.
		Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
		Application.logMessageReceived += log;
		try
		{
			// The test expects this map to log the missing-start error and still load with
			// waynet_mp1.
			g.main.cMap = "readermp1";
			Launch(g);
		}
		finally
		{
			Application.logMessageReceived -= log;
		}

		Assert.Contains("Start node not found in selected mission", errors);
		Assert.Equal(MainUI.Stage.InGame, MainUI.mainUI.stage);
		Assert.NotNull(g.main.playerMech);
		Assert.Equal("waynet_mp1", g.main.world.waynet.name);
	}

	[Fact]
	public void AShortMissionNameStillLoads()
	{
		GameBoot.Game g = Boot();
		g.main.cMap = "m1";
		Launch(g);

		Assert.Equal(MainUI.Stage.InGame, MainUI.mainUI.stage);
		Assert.Contains(g.main.world.aiNets, n => n.name == "outNet");
	}

	[Fact]
	public void AnExplosionOnLowGraphicsLeavesNothingBehind()
	{
		GameBoot.Game g = Boot();
		Launch(g);
		// Quality 0 applies only during the explosion. It is restored to 1 in finally, whether or
		// not the frames throw.
		QualitySettings.SetQualityLevel(0);
		try
		{
			ParticleMachine.QuickExplosion();
			for (int i = 0; i < 150; i++)
			{
				Engine.Frame();
			}
		}
		finally
		{
			QualitySettings.SetQualityLevel(1);
		}
		Assert.Null(Named("expl1"));
	}

	[Fact]
	public void AnEmptyNodeReadsItsFlags()
	{
		// The flags array holds ACTIVE, which should end up as flags.active on the node's empty
		// part.
		ZNode node = Main.GenerateNode(SimpleJSON.JSONNode.Parse("{\"Empty\": {\"name\": \"wind_sound\", \"parent\": 1, \"flags\": [\"ACTIVE\"]}}"));
		Assert.True(node.empty.flags.active);
	}

	[Fact]
	public void SmallChildrenBecomeNonWalkableUnderTheGivenVolumeLimit()
	{
		// The engine is reset first because this test builds its own objects without Boot.
		Engine.Reset();
		GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
		wall.transform.localScale = Vector3.one * 20f;
		GameObject crate = GameObject.CreatePrimitive(PrimitiveType.Cube);
		crate.transform.localScale = Vector3.one * 4f;
		crate.transform.SetParent(wall.transform);
		// The 20-unit wall stays on layer 0, while its 4-unit child crate must move to layer 8.
		Main.ConvertToNonWalkable(wall);
		Assert.Equal(0, wall.layer);
		Assert.Equal(8, crate.layer);
	}
}
