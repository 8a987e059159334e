// The multiplayer client: the game (this process, and a second one as a child process) joining the dedicated server
// (a child process, ServerPeer.cs) over loopback, through NetWrapper and NetBench.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test owns its server process through using and calls Engine.Reset in finally, so a failed
/// assertion does not leave this process's game state to the next test.
/// </summary>
public class ClientTests {
	/// <summary>
	/// Client.Messages returns whole message texts and Assert.Contains on that list compares whole
	/// strings, so this must match the shown message exactly, line break included.
	/// </summary>
	const string FlagMessage = "Mission control has just stablished\nnew global parameters.";

	// A saved session holding the flags and a custom area "Arena" (shard 100, on c1) as the server's first PDU.
	static ServerProcess Restored(params SavedServerFlag[] flags){
		string data = ServerProcess.TempDir ();
		int port = ServerProcess.FreePort ();
		// These values are traced later: ID 100 becomes Main.worldID, temperature 40 becomes
		// Main.temperature, and the spawn point x 10, z 20 becomes the player's position in the
		// area.
		CustomAreaData arena = new CustomAreaData { ID = 100, name = "Arena", basedOnWorldID = 1, temperature = 40, customFog = true,
			cFog = new SerVector3 { x = 1 }, spawnPoints = new[] { new SerVector3 { x = 10, z = 20 } } };
		SessionInfo s = new SessionInfo {
			serverInfo = new NetBenchServerInfo { sessionName = "Restored", adminPassword = "pw", port = port },
			pduInfo = new[] { new NetBenchPersistentData { id = 1, data0 = Client.Serialize (arena) } },
			flags = flags
		};
		Directory.CreateDirectory (Path.Combine (data, "Data"));
		// The session goes to Data/lastsession.json inside the server's data folder, where the
		// server process reads it.
		File.WriteAllText (Path.Combine (data, "Data", "lastsession.json"), JsonUtility.ToJson (s));
		ServerProcess srv = new ServerProcess (data, "-ar") { port = port };
		// Waiting for the hosting line with this port shows that the server took its port from the
		// saved session.
		srv.Until (() => srv.Shows ("Hosting on port " + port));
		return srv;
	}

	[Fact]
	public void Join_ReachesLobby_SavesFields_AbortAndLostConnectionGoBackToMenu(){
		using (ServerProcess srv = new ServerProcess ()) {
			srv.Host ();
			try {
				GameBoot.Game g = Client.Join (srv, "Alice");
				Client.ToLobby (srv);
				int id = g.main.network.myClientID;
				// Each poll of the server also runs one frame of this game, so the client keeps
				// exchanging data while the server's GUI is awaited. The label joins id, name and
				// address.
				srv.Until (() => srv.Shows ("Label: " + id + " Alice 127.0.0.1"), () => Engine.Frame ());
				Assert.Contains ("Label: Alice", IMGUIRecorder.drawn);
				string settings = File.ReadAllText (g.SettingsFile);
				Assert.Contains ("Alice", settings);
				// The port appears in quotes, so the settings keep it as a JSON string.
				Assert.Contains ("\"" + srv.port + "\"", settings);

				Client.Abort.onClick.Invoke ();
				Client.Until (srv, null, () => g.ui.stage == MainUI.Stage.Main);
				Assert.False (g.main.networked);
				// The server's Kick button disappears once no client is left in its list.
				srv.Until (() => !srv.Shows ("Button: Kick"), () => Engine.Frame ());

				GameBoot.ButtonLabelled ("MULTIPLAYER").onClick.Invoke ();
				GameBoot.Frames (30);
				// The multiplayer page fills its fields again from the saved settings.
				Assert.Equal ("Alice", Client.Field ("Player name").text);
				Assert.Equal (srv.port.ToString (), Client.Field ("Port").text);
				Client.Icon ("icon_launch_yellow", b => b.GetComponentInChildren<UnityEngine.UI.Text> () == null).onClick.Invoke ();
				Client.ToLobby (srv);
				srv.Cmd ("gui Disconnect");
				Client.Until (srv, null, () => g.ui.stage == MainUI.Stage.Main);
				Assert.False (g.main.networked);
				Assert.Contains ("Connection to the server lost.", Client.Messages ());
			} finally {
				// Engine.Reset runs even when an assertion fails.
				Engine.Reset ();
			}
		}
	}

	[Fact]
	public void Join_RefusedVersion_BackToMenuWithItsMessage(){
		using (ServerProcess srv = new ServerProcess ()) {
			srv.Host ();
			// These server GUI commands set the allowed application versions to 2.0, which this
			// client's Application.version is expected not to match.
			srv.Cmd ("gui +", "gui +", "gui -", "guitext Allowed application versions: 2.0", "gui Done");
			try {
				GameBoot.Game g = Client.Join (srv, "Alice");
				Client.Until (srv, null, () => g.ui.stage == MainUI.Stage.Main && !g.main.networked);
				Assert.Contains ("The server refused this client.", Client.Messages ());
				Assert.True (srv.Shows ("app version mismatch! (" + Application.version + ")"));
			} finally {
				Engine.Reset ();
			}
		}
	}

	[Fact]
	public void Lobby_ListsAreasAndClients_TeamDropdown_LaunchRefusedUntilFreeTonnage_FlagChangeSendsBack(){
		using (ServerProcess srv = Restored (new SavedServerFlag ("freetonnage", false)))
		using (GameProcess bob = new GameProcess ()) {
			try {
				bob.Join (srv.port, "Bob");
				GameBoot.Game g = Client.Join (srv, "Alice");
				Client.Until (srv, bob, () => g.ui.stage == MainUI.Stage.MultiplayerLobby && bob.stage == "MultiplayerLobby"
					&& IMGUIRecorder.drawn.Contains ("Label: Bob") && bob.Shows ("Label: Alice"));
				foreach (string area in new[] { "Aboard dropship", "Desert Bay", "Western Peninsula", "Durgan Lowlands", "Highlands", "Jaguar HQ", "Damocles training area", "Arena" })
					Assert.Contains ("Label: " + area, IMGUIRecorder.drawn);
				Assert.Contains ("Label: Arena", bob.gui);
				// There are eight area labels but seven Launch buttons: one for each of the six
				// stock areas, then one for the custom Arena.
				Assert.Equal (7, IMGUIRecorder.drawn.Count (l => l == "Button: Launch"));

				GameBoot.DropdownWith ("Jaguar").value = 1;
				// Picking dropdown entry 1 sets team 1, and later the player's mech takes
				// IFF.teams[1].
				Assert.Equal (1, g.main.quickSettings.team);

				Main.lastMechlabVariant = Client.Stock ();
				// Adding 40 tons of armor pushes availWeight below zero, so the launch is refused
				// with the overweight error and the client stays in the lobby.
				Main.lastMechlabVariant.armorTons += 40f;
				Assert.True (Main.lastMechlabVariant.availWeight < 0f);
				Client.LaunchNth (1);
				Assert.Contains ("Selected 'Mech errors:\n'Mech is overweight.", Client.Messages ());
				Assert.Equal (MainUI.Stage.MultiplayerLobby, g.ui.stage);

				srv.Cmd ("gui +", "gui freetonnage = False");
				// Waiting for the flag to reach the client before relaunching means the overweight
				// mech is now accepted.
				Client.Until (srv, null, () => g.main.network.serverFlags ["freetonnage"]);
				// The seventh queued click is the Arena's Launch button, the first one after the
				// six stock areas.
				Client.LaunchNth (7);
				Client.Until (srv, null, () => g.ui.stage == MainUI.Stage.InGame, 120);
				Assert.Equal ("Arena", g.main.cCustomArea.name);
				Assert.Equal (100, Main.worldID);
				Assert.Equal (40f, Main.temperature);
				Vector3 at = g.main.playerMech.mNode.transform.position;
				Assert.Equal (new Vector2 (10, 20), new Vector2 (at.x, at.z));
				Assert.Equal (g.main.playerMech.iff, IFF.teams [1]);

				srv.Cmd ("gui freetonnage = True");
				// Changing a flag during the mission sends the client back to the lobby and shows
				// FlagMessage.
				Client.Until (srv, null, () => g.ui.stage == MainUI.Stage.MultiplayerLobby, 30);
				Assert.Contains (FlagMessage, Client.Messages ());

				// the server's Clear takes the custom area off the lobby
				srv.Cmd ("gui Clear");
				Client.Until (srv, null, () => g.main.netBenchWrapper.customAreas.Count == 0);
				// Two frames let the IMGUI lobby draw again before IMGUIRecorder.drawn is checked.
				GameBoot.Frames (2);
				Assert.DoesNotContain ("Label: Arena", IMGUIRecorder.drawn);
				Assert.Equal (6, IMGUIRecorder.drawn.Count (l => l == "Button: Launch"));
			} finally {
				Engine.Reset ();
			}
		}
	}

	[Fact]
	public void Console_AdminLogin_AreaBatchSubmitted_Deleted_KillServer(){
		using (ServerProcess srv = new ServerProcess ()) {
			srv.Host ("Bench", "pw");
			try {
				GameBoot.Game g = Client.Join (srv, "Alice");
				Client.ToLobby (srv);
				Client.Console ("adminlogin wrong");
				Client.Console ("killsrv");
				// Settle runs several server and client rounds, so a killsrv that wrongly took
				// effect would have had time to stop the server.
				Client.Settle (srv);
				Assert.False (g.main.netBenchWrapper.admin);
				Assert.False (srv.exited);

				Client.Console ("adminlogin pw");
				Client.Until (srv, null, () => g.main.netBenchWrapper.admin);
				Assert.Contains ("Logged in as admin.", Client.Messages ());

				// readbatch runs each line of this file as a console command. For example, areaamb
				// 0,0,51 gives cAmb (0, 0, 0.2), because 51/255 = 0.2. areageo 3 becomes
				// basedOnWorldID and areaton 50 becomes the tonnage.
				File.WriteAllLines (Path.Combine (Application.persistentDataPath, "arena.txt"), new[] {
					"newareadata Arena", "areaforceid 100", "areageo 3", "areaton 50", "areaspawnpoint 1,2,3", "areaspawnpoint 4,5,6",
					"areafog 255,0,0", "areasun 0,255,0", "areaamb 0,0,51", "areatemp 40", "areafogstart 10", "areafogend 500", "areasubmit" });
				Client.Console ("readbatch arena.txt");
				Client.Until (srv, null, () => g.main.netBenchWrapper.customAreas.ContainsKey (100) && srv.Shows ("(PDU) : 1"));
				// Once areasubmit has run, the area under construction is cleared.
				Assert.Null (NetWrapper.newAreaData);
				CustomAreaData a = g.main.netBenchWrapper.customAreas [100];
				Assert.Equal ("Arena", a.name);
				Assert.Equal (3, a.basedOnWorldID);
				Assert.Equal (50f, a.tonnage);
				Assert.Equal (40f, a.temperature);
				Assert.Equal (new Vector3 (4, 5, 6), (Vector3)a.spawnPoints [1]);
				Assert.True (a.customFog && a.customSun && a.customAmbient);
				// A tolerance is used because 51/255 is not exact in float.
				Assert.True (Vector3.Distance (new Vector3 (0, 0, 0.2f), a.cAmb) < 1e-4f);
				Assert.Equal (500f, a.fogEnd);
				GameBoot.Frames (2);
				Assert.Contains ("Label: Arena", IMGUIRecorder.drawn);

				Client.Console ("areadel 100");
				Client.Until (srv, null, () => srv.Shows ("(PDU) : 0") && !g.main.netBenchWrapper.customAreas.ContainsKey (100));
				Assert.Contains ("Attempted to delete Arena", Client.Messages ());

				// kicked and joined again: admin goes with the connection, and is logged in anew
				srv.Cmd ("gui Kick");
				Client.Until (srv, null, () => g.ui.stage == MainUI.Stage.Main);
				Assert.False (g.main.GetComponent<NetWrapper> ().admin);
				GameBoot.ButtonLabelled ("MULTIPLAYER").onClick.Invoke ();
				GameBoot.Frames (30);
				Client.Icon ("icon_launch_yellow", b => b.GetComponentInChildren<UnityEngine.UI.Text> () == null).onClick.Invoke ();
				Client.ToLobby (srv);
				Client.Console ("adminlogin pw");
				Client.Until (srv, null, () => g.main.netBenchWrapper.admin);

				// As admin, killsrv stops the server. The server is given ten frames to handle it
				// and must then exit.
				Client.Console ("killsrv");
				srv.Cmd ("frames 10");
				Assert.True (srv.WaitExit ());
				Client.Until (srv, null, () => srv.exited && g.ui.stage == MainUI.Stage.Main);
				Assert.Contains ("Connection to the server lost.", Client.Messages ());
			} finally {
				Engine.Reset ();
			}
		}
	}

	// Both clients in the custom area: the chat line goes both ways, each sees the other's mech and its moves, fall and death.
	[Fact]
	public void InArea_Chat_RemoteMechsMoveDieAndLeave(){
		using (ServerProcess srv = Restored ())
		using (GameProcess bob = new GameProcess ()) {
			try {
				bob.Join (srv.port, "Bob");
				GameBoot.Game g = Client.Join (srv, "Alice");
				// Alice's stock variant is set before launch, while Bob picks his in his own Mech
				// Lab.
				Main.lastMechlabVariant = Client.Stock ();
				Client.Until (srv, bob, () => g.ui.stage == MainUI.Stage.MultiplayerLobby && bob.stage == "MultiplayerLobby");
				bob.Click (l => l.Contains ("\"MECHLAB\""), true);
				// Seven queued Launch clicks make Bob's seventh button count, the Arena's,
				// matching Alice's LaunchNth(7).
				bob.Cmd (Enumerable.Repeat ("gui Launch", 7).ToArray ());
				bob.Click (l => l.Contains ("sprite lab_accept_green"));
				Client.LaunchNth (7);
				Client.Until (srv, bob, () => g.ui.stage == MainUI.Stage.InGame && bob.stage == "InGame", 180);

				int aliceId = g.main.network.myClientID;
				// Both sides must see each other: Bob's scene lists Alice's online mech by her
				// client id, and Alice has a mech under Networked control.
				Client.Until (srv, bob, () => bob.scene.Any (l => l.Contains ("Online Mech " + aliceId + " ")) && Remote (g) != null, 30);
				Mech other = Remote (g);
				Assert.Equal (Mech.Chassis.Shadowcat, other.variant.chassis);
				Assert.Equal ("Bob", other.myNetworkController.myClientData.clientName);
				// the player's own panel shows its mech and name
				Assert.Same (g.main.playerMech.variant, g.ui.htalPlayer.subject);
				Assert.Equal ("Alice", g.ui.htalPlayer.extras1.text);

				// Alice's mech moves on Bob's screen
				Mech mine = g.main.playerMech;
				// Bob's scene prints positions with one decimal, so x 30 and z 40 show as "(30.0,"
				// and ", 40.0)".
				mine.mNode.TeleportToPosition (new Vector3 (30, mine.mNode.transform.position.y, 40));
				Client.Until (srv, bob, () => bob.scene.Any (l => l.Contains ("Online Mech " + aliceId + " (30.0,") && l.Contains (", 40.0)")));
				// each drives ahead with the throttle and the other's copy goes the same way
				Vector3 from = Seen (bob, aliceId), ahead = mine.mNode.transform.forward;
				Input.SetButton ("CMD_THROTTLE_UP", true);
				// The dot product with the mech's forward vector measures the distance covered
				// straight ahead, which must go over 5 metres.
				Client.Until (srv, bob, () => Vector3.Dot (Seen (bob, aliceId) - from, ahead) > 5f, 30);
				Input.SetButton ("CMD_THROTTLE_UP", false);
				from = other.mNode.transform.position;
				ahead = other.mNode.transform.forward;
				bob.Cmd ("hold CMD_THROTTLE_UP");
				Client.Until (srv, bob, () => Vector3.Dot (other.mNode.transform.position - from, ahead) > 5f, 30);
				// a set throttle walks the copy too, at its speed
				bob.Cmd ("release CMD_THROTTLE_UP");
				Client.Until (srv, bob, () => other.mNode.speed == 0f);
				bob.Cmd ("button CMD_THROTTLE6");
				// Throttle step 6 must drive the copy faster than 40% of its top forward speed.
				Client.Until (srv, bob, () => other.mNode.speed > other.mNode.topForwardSpeed * 0.4f, 30);
				bob.Cmd ("button CMD_THROTTLE1");

				// Bob fires and stops, then his mech self-destructs
				bob.Cmd ("hold Fire");
				Client.Until (srv, bob, () => other.fireNeed != Critical.Group.None);
				bob.Cmd ("release Fire");
				Client.Until (srv, bob, () => other.fireNeed == Critical.Group.None);
				bob.Cmd ("key F11");
				Client.Until (srv, bob, () => other.state == Mech.State.Destroyed, 30);
				// chat (the host's `type` leaves Bob's field focused, which holds his mech's input: last)
				Client.Press ("CMD_CHAT_ALL");
				// CMD_CHAT_ALL focuses the chat field. Ending the edit sends the line, which then
				// shows on both screens.
				Assert.True (g.ui.HUDdock.chatInputField.isFocused);
				g.ui.HUDdock.chatInputField.text = "hello Bob";
				g.ui.HUDdock.chatInputField.DeactivateInputField ();
				Client.Until (srv, bob, () => bob.Shows ("Alice to all > hello Bob"));
				Assert.Contains (g.ui.HUDdock.lineEntries, t => t.text == "Alice to all > hello Bob");
				bob.Cmd ("button CMD_CHAT_ALL", "type " + bob.Control (l => l.Contains ("InputField")) + " hi Alice");
				Client.Until (srv, bob, () => g.ui.HUDdock.lineEntries.Any (t => t.text == "Bob to all > hi Alice"));

				// Bob leaves the area
				bob.Cmd ("key Escape");
				// A destroyed Unity object compares equal to null, so this waits for Bob's mech
				// copy to be removed.
				Client.Until (srv, bob, () => other == null && bob.stage == "MultiplayerLobby", 30);
			} finally {
				Engine.Reset ();
			}
		}
	}

	// Where the other client shows the mech of client id.
	static Vector3 Seen(GameProcess p, int id){
		string l = p.scene.First (x => x.Contains ("Online Mech " + id + " ("));
		// The text after the last "(" is split on ", "; for example "(30.0, 1.5, 40.0)" gives (30,
		// 1.5, 40). The invariant culture keeps the decimal point valid in any locale.
		float[] v = l.Substring (l.LastIndexOf ('(') + 1).TrimEnd (')').Split (", ").Select (f => float.Parse (f, System.Globalization.CultureInfo.InvariantCulture)).ToArray ();
		return new Vector3 (v [0], v [1], v [2]);
	}

	static Mech Remote(GameBoot.Game g){
		// The null check skips destroyed entries. FirstOrDefault returns null once no networked
		// mech remains.
		return g.main.mechs.FirstOrDefault (m => m != null && m.controlMode == Mech.ControlMode.Networked);
	}
}
