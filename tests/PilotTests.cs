// Piloting the player's mech in a launched mission, with its HUD: one launch for the class, input set as the host sets it.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Launches one mission and pilots the player's mech in it. PilotGame boots the game, reads Madcat
/// Prime, adds two 540s and a 546, makes it the launch variant and runs frames until the stage is
/// InGame. xUnit builds this fixture once and passes it to every PilotTests instance, so all tests
/// share one mission, one mech and the static Input state. The PilotTests constructor therefore
/// releases buttons and axes, powers the mech up and zeroes the throttle before each test, and
/// tests that move the mech or the mouse put them back.
/// </summary>
public class PilotGame
{
	public GameBoot.Game game;
	public Mech mech;

	public PilotGame()
	{
		game = GameBoot.Boot(Path.Combine(Path.GetTempPath(), "unMech3-pilot-" + Guid.NewGuid().ToString("N")));
		// JsonUtility gives a new Variant, so the added criticals change only this copy.
		Variant v = JsonUtility.FromJson<VariantMini>(Resources.Load<TextAsset>("Variants/Madcat/Madcat Prime").text);
		//jump jets and MASC, which no stock variant carries
		Critical.Add(v, Main.vault.GetFromID(540), Critical.MechPart.LegL, false);
		Critical.Add(v, Main.vault.GetFromID(540), Critical.MechPart.LegR, false);
		Critical.Add(v, Main.vault.GetFromID(546), Critical.MechPart.TorsoR, false);
		Main.lastMechlabVariant = v;
		//U held through the loading leaves the escorts out: the player against the enemies
		Input.SetKey(KeyCode.U, true);
		GameBoot.ButtonLabelled("LAUNCH").onClick.Invoke();
		// Waits up to 1500 frames for the loading; U is released afterwards whether or not InGame
		// came, and the PilotTests constructor then asserts the stage.
		for (int i = 0; i < 1500 && MainUI.mainUI.stage != MainUI.Stage.InGame; i++)
			Engine.Frame();
		Input.SetKey(KeyCode.U, false);
		mech = game.main.playerMech;
		//the enemies stand still: piloting is tested without being shot at
		foreach (Mech other in UnityEngine.Object.FindObjectsOfType<Mech>())
			if (other != mech)
				other.controlMode = Mech.ControlMode.Uncontrolled;
		// 130 frames let the mission run before the first test.
		GameBoot.Frames(130);
	}
}

public class PilotTests : IClassFixture<PilotGame>
{
	readonly PilotGame g;
	Mech m { get { return g.mech; } }
	MainUI ui { get { return MainUI.mainUI; } }

	public PilotTests(PilotGame game)
	{
		g = game;
		Assert.Equal(MainUI.Stage.InGame, ui.stage);
		Assert.NotNull(m);
		// A button or axis left set by an earlier test, a failed one for instance, would keep
		// acting on the shared mech.
		foreach (string b in new[] { "CMD_THROTTLE_UP", "CMD_THROTTLE_DN", "CMD_TURN_LEFT", "CMD_TURN_RIGHT", "Jump" })
			Input.SetButton(b, false);
		Input.SetAxis("Twist", 0f);
		Input.SetAxis("Pitch", 0f);
		// StartShut toggles power, so it is pressed only when the mech is off.
		if (!m.power)
			Button("StartShut");
		// CMD_THROTTLE1 is the zero setting, which the HUD test relies on when it reads a speed of
		// 0; 20 frames let the mech slow down.
		Button("CMD_THROTTLE1");
		GameBoot.Frames(20);
	}

	/// <summary>
	/// One frame down and one frame up, so the game sees both edges and the change is done when
	/// this returns.
	/// </summary>
	static void Button(string name)
	{
		Input.SetButton(name, true);
		Engine.Frame();
		Input.SetButton(name, false);
		Engine.Frame();
	}

	static float Number(Text t)
	{
		// Invariant culture, so the readout parses the same whatever the machine's locale.
		return float.Parse(t.text, System.Globalization.CultureInfo.InvariantCulture);
	}

	Text SpeedText()
	{
		// The readout is a private field of SpeedMeter, reached by reflection; GetField returns
		// null if that field is not there.
		return (Text)typeof(MainUI.SpeedMeter).GetField("speed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ui.speedMeter);
	}

	[Fact]
	public void SetUpBuildsTheMechAndPowersUp()
	{
		Assert.Same(m, m.mNode.user);
		Assert.Same(m.mNode.transform, m.transform.parent);
		Assert.NotNull(Main.FindByName(m.transform, "madcat"));
		Assert.Equal("torso", m.torso.name);
		Assert.Equal("lfoot", m.lFoot.name);
		Assert.Equal(10, m.myAnimator.animComp.Cast<AnimationState>().Count());
		Assert.Same(m.torso.gameObject, m.torsoCollider.gameObject);
		Assert.Equal(LayerMask.NameToLayer("Mech"), m.torsoCollider.gameObject.layer);
		Assert.True(m.unitColliderManager.parts.Count >= 9);
		Assert.All(m.unitColliderManager.parts, p => Assert.Equal(10, p.gameObject.layer));
		Assert.NotEmpty(m.weapons);
		foreach (Weapon w in m.weapons.Values)
		{
			Assert.Same(m, w.firePoint.owner);
			Assert.Contains("firepoint", w.firePoint.name);
			//the barrel points at the aim point, or as far as its mount lets it
			Vector3 toAim = m.aimPoint.position - w.firePoint.gun.position;
			// Either the barrel's negative forward axis lies within 1 degree of the aim point, or
			// the barrel is turned more than 44 degrees from its mount.
			Assert.True(Vector3.Angle(-w.firePoint.gun.forward, toAim) < 1f || Vector3.Angle(w.firePoint.transform.forward, w.firePoint.gun.forward) > 44f);
		}
		Assert.Same(m, m.betty.owner);
		Assert.NotNull(m.betty.snd_shuttingDown);
		Assert.NotNull(Main.FindByName(m.torso, "cockpit"));
		Assert.True(m.power);
	}

	[Fact]
	public void ThrottleTurnJumpAndMascMoveTheMech()
	{
		Transform node = m.mNode.transform;
		Vector3 start = node.position;
		Vector3 forward = node.forward;
		float top = m.mNode.topForwardSpeed;
		Input.SetButton("CMD_THROTTLE_UP", true);
		GameBoot.Frames(15);
		float early = Number(SpeedText());
		GameBoot.Frames(105);
		float full = Number(SpeedText());
		Input.SetButton("CMD_THROTTLE_UP", false);
		// Over the 120 frames the mech must cover more than 1.2 times its top forward speed along
		// its starting facing.
		Assert.True(Vector3.Dot(node.position - start, forward) > top * 1.2f);
		Assert.True(early > 0f && full > early);
		// The readout shows the top speed times 3.6, compared to one decimal place.
		Assert.Equal(top * 3.6f, full, 1);
		//the legs run
		Assert.True(m.myAnimator.isMoving && m.myAnimator.speedMult > 0.66f);
		float step = m.myAnimator.normalizedTime;
		GameBoot.Frames(3);
		Assert.NotEqual(step, m.myAnimator.normalizedTime);
		//following the ground
		Assert.False(float.IsNaN(m.torso.position.y));
		// Casts down 10 units from 5 above the node with layer 2's bit removed from the mask; the
		// node must sit on the hit point to two decimals.
		Assert.True(Physics.Raycast(node.position + Vector3.up * 5f, Vector3.down, out RaycastHit hit, 10f, Main.layer_noWalknoDamage & ~(1 << 2)));
		Assert.Equal(hit.point.y, node.position.y, 2);
		//released: back to the set throttle, none
		GameBoot.Frames(60);
		Assert.Equal(0f, m.mNode.speed);
		//a set throttle holds; reverse turns it backwards
		Button("CMD_THROTTLE6");
		// CMD_THROTTLE6 sets half the top forward speed and reverse keeps the half but backwards;
		// CMD_THROTTLE1 then stops the mech again.
		Assert.Equal(top / 2f, m.mNode.speedTarget, 2);
		Button("CMD_THROTTLE_REV");
		Assert.Equal(m.mNode.topBackwardSpeed / 2f, m.mNode.speedTarget, 2);
		Button("CMD_THROTTLE1");
		//turning
		float heading = m.mNode.nodeDirection;
		Input.SetButton("CMD_TURN_RIGHT", true);
		GameBoot.Frames(30);
		Input.SetButton("CMD_TURN_RIGHT", false);
		// DeltaAngle keeps the heading change right across the 0/360 wrap; 30 frames of right turn
		// must give 5 to 90 degrees.
		Assert.InRange(Mathf.DeltaAngle(heading, m.mNode.nodeDirection), 5f, 90f);
		//jump jets lift the mech and it lands again
		float ground = node.position.y;
		Input.SetButton("Jump", true);
		GameBoot.Frames(30);
		Input.SetButton("Jump", false);
		Assert.True(m.mNode.airborne && node.position.y > ground + 1f);
		GameBoot.Frames(150);
		Assert.False(m.mNode.airborne);
		//MASC doubles the walking speed
		float run = Mech.RunSpeed(m.variant.engine.engineRate, m.tonnage) * 0.277778f;
		Button("MASC");
		Assert.True(m.mascEngaged);
		GameBoot.Frames(60);
		// With MASC on the top forward speed is twice the walk speed; switching it off brings back
		// the run speed taken before.
		Assert.Equal(Mech.WalkSpeed(m.variant.engine.engineRate, m.tonnage) * 2f * 0.277778f, m.mNode.topForwardSpeed, 1);
		Button("MASC");
		GameBoot.Frames(60);
		Assert.Equal(run, m.mNode.topForwardSpeed, 1);
	}

	[Fact]
	public void TorsoTwistsToItsLimitsAndTheViewChanges()
	{
		float limit = Mech.GetMechDFN(m.chassis).torso_limits.x;
		Input.SetAxis("Twist", 1f);
		GameBoot.Frames(20);
		Assert.True(m.torsoTwist.x > 0f);
		GameBoot.Frames(60);
		Input.SetAxis("Twist", 0f);
		// 80 frames at full axis reach torso_limits.x exactly; the other way gives its negative.
		Assert.Equal(limit, m.torsoTwist.x);
		Input.SetAxis("Twist", -1f);
		GameBoot.Frames(80);
		Input.SetAxis("Twist", 0f);
		Assert.Equal(-limit, m.torsoTwist.x);
		//free look locks the reticle to the centre
		bool locked = m.torsoTwistLock;
		Button("CMD_FREELOOK");
		// Two presses leave the lock as it was for later tests.
		Assert.NotEqual(locked, m.torsoTwistLock);
		Button("CMD_FREELOOK");
		Assert.Equal(locked, m.torsoTwistLock);
		//cameras: first person, third side, third high
		Mech.CameraMode first = m.cameraMode;
		Button("XCam");
		Assert.NotEqual(first, m.cameraMode);
		Button("XCam");
		Button("XCam");
		// After one press the mode differs, and three presses return to the first, so the cycle
		// has three modes.
		Assert.Equal(first, m.cameraMode);
		//the zoom opens while held, and stays with the lock
		Input.SetButton("CMD_RETICULE_ZOOM", true);
		GameBoot.Frames(2);
		Assert.Equal(ReticleZoom.Mode.Open, ui.retZoom.mode);
		Assert.True(ui.retZoom.zoomCamera.enabled);
		Input.SetButton("CMD_RETICULE_ZOOM", false);
		GameBoot.Frames(2);
		Assert.Equal(ReticleZoom.Mode.Closed, ui.retZoom.mode);
		// The lock keeps the zoom open without the button; the second press closes it and disables
		// the zoom camera.
		Button("CMD_ZOOM_LOCK");
		GameBoot.Frames(2);
		Assert.Equal(ReticleZoom.Mode.Open, ui.retZoom.mode);
		Button("CMD_ZOOM_LOCK");
		Assert.Equal(ReticleZoom.Mode.Closed, ui.retZoom.mode);
		Assert.False(ui.retZoom.zoomCamera.enabled);
	}

	[Fact]
	public void TargetingCyclesEnemiesAndTakesWhatIsAimedAt()
	{
		Button("CMD_TARGET_NEXT_E");
		Mech first = m.targetMech;
		Assert.NotNull(first);
		Assert.True(first.iff.IsEnemy(m.iff));
		GameBoot.Frames(2);
		Assert.NotNull(ui.htalOther);
		Assert.Same(first.variant, ui.htalOther.subject);
		Assert.Same(first, ui.targeting.targetedMech);
		Assert.Equal(Color.red, ui.targeting.triangle.color);
		Assert.True(ui.targeting.triangle.gameObject.activeInHierarchy);
		// The target is marked either on screen or by the out-of-view arrow.
		Assert.True(ui.targeting.onScreen || ui.targeting.outOfViewArrow.gameObject.activeInHierarchy);
		Button("CMD_TARGET_NEXT_E");
		Assert.NotNull(m.targetMech);
		Assert.NotSame(first, m.targetMech);
		//from near the enemies, the cursor on one in sight
		Vector3 home = m.mNode.transform.position;
		Mech enemy = Main.reader.mechs.First(x => x.iff.IsEnemy(m.iff));
		// Places the player 40 units behind the enemy along the player's own facing, so the
		// enemies are ahead of the camera.
		m.mNode.TeleportToPosition(enemy.mNode.transform.position - m.mNode.transform.forward * 40f);
		GameBoot.Frames(2);
		Mech aimed = null;
		Vector3 part = Vector3.zero;
		foreach (Mech x in Main.reader.mechs.Where(x => x.iff.IsEnemy(m.iff)))
			foreach (UnitColliderPart p in x.unitColliderManager.parts)
				if (aimed == null && Physics.Linecast(Camera.main.transform.position, p.transform.position + (p.transform.position - Camera.main.transform.position).normalized, out RaycastHit hit, Main.layer_WeaponCollidees) && hit.collider.GetComponent<UnitColliderPart>() != null && hit.collider.GetComponent<UnitColliderPart>().mechOwner == x)
				{
					aimed = x;
					part = hit.point;
				}
		Assert.NotNull(aimed);
		Vector3 onScreen = Camera.main.WorldToScreenPoint(part);
		Input.SetMousePosition(new Vector3(onScreen.x, onScreen.y, 0f));
		Button("CMD_TARGET_CURSOR");
		Assert.Same(aimed, m.targetMech);
		// Mouse and position go back for the tests that share this mech.
		Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
		m.mNode.TeleportToPosition(home);
		GameBoot.Frames(2);
	}

	[Fact]
	public void StartShutPowersDownAndUpAndGetUpRaisesAFallenMech()
	{
		Vector3 on = ui.weapons.rack.transform.localPosition;
		Button("StartShut");
		Assert.False(m.power);
		GameBoot.Frames(30);
		// Powered down, the weapon rack slides right of its powered position, and returns exactly
		// there after power-up.
		Assert.True(ui.weapons.rack.transform.localPosition.x > on.x);
		Button("StartShut");
		Assert.True(m.power);
		GameBoot.Frames(30);
		Assert.Equal(on, ui.weapons.rack.transform.localPosition);
		//a fall, then GetUp
		m.myAnimator.state = CustomAnimator.State.FallenForward;
		Assert.Equal(Mech.State.Fallen, m.state);
		GameBoot.Frames(90);
		Button("GetUp");
		Assert.Equal(Mech.State.GetUp, m.state);
		for (int i = 0; i < 400 && m.state != Mech.State.Motion; i++)
			Engine.Frame();
		Assert.Equal(Mech.State.Motion, m.state);
	}

	[Fact]
	public void HudShowsTheMechAndTheRadarAndDockToggle()
	{
		Assert.Same(m, ui.reticle.owner);
		Assert.Same(m, ui.speedMeter.owner);
		// The constructor's zero throttle shows as 0 on the readout.
		Assert.Equal(0f, Number(SpeedText()));
		Assert.Contains(GameBoot.OnScreen<Text>(), t => t.text.StartsWith("Heat:"));
		Assert.Equal(m.weapons.Count, ui.weapons.weapons.Count);
		Assert.NotNull(ui.htalPlayer);
		Assert.Same(m.variant, ui.htalPlayer.subject);
		GameBoot.Frames(2);
		Assert.NotNull(ui.htalPlayer);
		//a blip per other mech on the radar
		foreach (Mech other in Main.reader.mechs.Where(x => x != m))
			Assert.Same(ui.radarUI.maskedArea.rectTransform, other.radarIcon.main.parent);
		Assert.Equal(MainUI.RadarUI.DisplayMode.Compact, ui.radarUI.displayMode);
		float small = ui.radarUI.diameter;
		// Each press switches between Compact and Large; 30 frames allow the resize, and the
		// second press restores the compact diameter.
		Button("CMD_RADAR_TOGGLE");
		GameBoot.Frames(30);
		Assert.Equal(MainUI.RadarUI.DisplayMode.Large, ui.radarUI.displayMode);
		Assert.True(ui.radarUI.diameter > small);
		Button("CMD_RADAR_TOGGLE");
		GameBoot.Frames(30);
		Assert.Equal(small, ui.radarUI.diameter);
		//the message dock comes up
		Transform dock = ui.HUDdock.main.transform;
		Button("CMD_MESSAGE_TOGGLE");
		GameBoot.Frames(40);
		// After 40 frames the dock's local y is minus half the screen height; the second press
		// toggles it back for later tests.
		Assert.Equal(-Screen.height / 2f, dock.localPosition.y);
		Button("CMD_MESSAGE_TOGGLE");
	}

	[Fact]
	public void ThePlayersStatusPanelKeepsItsMechAndShowsTheRearTorso()
	{
		//made while the HUD is hidden, as during the loading, the panel is not made again every frame
		UnityEngine.Object.Destroy(ui.htalPlayer.gameObject);
		ui.stage = MainUI.Stage.LoadWorld;
		GameBoot.Frames(2);
		HTALPanel panel = ui.htalPlayer;
		GameBoot.Frames(2);
		ui.stage = MainUI.Stage.InGame;
		Assert.True(panel != null && panel == ui.htalPlayer);
		Assert.Same(m.variant, panel.subject);
		//the rear torso shows its armor
		m.variant.armor[Critical.ArmorPointLocation.TorsoC_B].total = 8f;
		GameBoot.Frames(2);
		m.variant.armor[Critical.ArmorPointLocation.TorsoC_B].total = 0f;
		Assert.True(panel.torsoC_R.material.GetFloat(HTALPanel.shaderParam_float_armorR) > 0f);
	}
}
