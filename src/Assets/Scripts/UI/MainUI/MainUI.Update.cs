/*
 * Drives the main menu and in-game interface each frame through a stage machine. Update moves the
 * drawn cursor and shows either the HUD or the retained GUI. It advances a shared timer that
 * animates page slides and the swipe material between stages, then refreshes the in-game panels,
 * the mechlab and the F12 console. OnGUI draws the multiplayer lobby, where a Launch button checks
 * the selected 'Mech against server flags, sets the reader's world fields and enters
 * PrepareLaunch; Update then carries the launch through LoadWorld_GoTo, LoadWorld and WorldReady
 * into InGame. ConsoleExecute parses console lines into a command and an argument for admin login,
 * server control and area editing, and static helpers map area ids and build sized UI rects.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

public partial class MainUI : MonoBehaviour
{
	/// <summary>
	/// Stages with a GoTo or Goto suffix are transitions: each frame they advance timer toward 1
	/// and then move on. Main_GoTo ends in Main, or in MultiplayerLobby_Goto when networked.
	/// </summary>
	public enum Stage
	{
		Splash, Main_GoTo, Main, PrepareLaunch, LoadWorld_GoTo, LoadWorld, WorldReady, InGame, BackToMain, MultiplayerSetup_Goto, MultiplayerSetup, MultiplayerJoining, MultiplayerLobby_Goto, MultiplayerLobby
	}

	void Update ()
	{
		// Mouse coordinates start at the bottom-left of the screen, so subtracting half the screen
		// size makes them relative to the centre. For example, on a 1920×1080 screen a mouse at
		// (960,540) puts the cursor at (0,0).
		cursorUI.transform.localPosition = new Vector3(Input.mousePosition.x - (Screen.width / 2f), Input.mousePosition.y - (Screen.height / 2f), 0f);
		// Moving the cursor to the last sibling every frame keeps it drawn above any UI created
		// since the previous frame.
		cursorUI.transform.SetAsLastSibling();
		// The system cursor is visible only while a mechlab exists; otherwise the drawn cursorUI
		// stands in for it.
		if (mechLab == null) UnityEngine.Cursor.visible = false;
		else UnityEngine.Cursor.visible = true;
		// The HUD and the retained GUI are never active together. The HUD shows in InGame and also
		// in BackToMain, so the game HUD stays visible during the fade back to the menu.
		switch (stage)
		{
		case Stage.BackToMain:
		case Stage.InGame:
			HUD.gameObject.SetActive(true);
			rGUI.gameObject.SetActive(false);
			break;
		default:
			HUD.gameObject.SetActive(false);
			rGUI.gameObject.SetActive(true);
			break;
		}

		switch (stage)
		{
		case Stage.MultiplayerSetup_Goto:
			// Timer rises at 4 per second, so a slide that starts at 0 takes 0.25 s. The page is
			// reset to the origin and then shifted left by timer × screen width, ending one full
			// screen to the left.
			timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
			page_Main.localPosition = Vector3.zero;
			page_Main.Translate(-Screen.width * timer, 0, 0, Space.Self);
			if (timer >= 1f)
			{
				stage = Stage.MultiplayerSetup;
			}
			break;
		case Stage.MultiplayerJoining:
			break;
		case Stage.MultiplayerLobby_Goto:
			timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
			// This slide starts where the setup slide ended, one screen to the left, and moves
			// another screen left, finishing at -2 × Screen.width.
			page_Main.localPosition = new Vector3(-Screen.width, 0, 0);
			page_Main.Translate(-Screen.width * timer, 0, 0, Space.Self);
			if (timer >= 1f)
			{
				stage = Stage.MultiplayerLobby;
			}
			break;
		case Stage.Splash:
			// At a rate of 2 per second, the splash lasts half a second from timer 0. Timer is
			// then reset so that Main_GoTo's one-second animation starts from zero.
			timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 2f);
			if (timer >= 1f)
			{
				timer = 0f;
				stage = Stage.Main_GoTo;
				SwipeReset();
			}
			break;
		case Stage.Main_GoTo:
			timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime);
			// While Main_GoTo runs for one second, the swipe close value eases toward 0 at 2 per
			// second, so a fully closed value of 1 opens within the first half second.
			swipeMat.SetFloat(mat_swipeClose, Mathf.MoveTowards(swipeMat.GetFloat(mat_swipeClose), 0f, Time.deltaTime * 2f));
			if (timer >= 1f)
			{
				timer = 0f;
				if (!networked) stage = Stage.Main;
				else stage = Stage.MultiplayerLobby_Goto;

				// On each return to the menu, the last mechlab variant is fully repaired. It is
				// cast to VariantMini to call FullRepair and then stored back as a Variant.
				if (Main.lastMechlabVariant != null)
				{
					VariantMini v = (VariantMini)Main.lastMechlabVariant;
					v.FullRepair();
					Main.lastMechlabVariant = (Variant)v;
				}
			}
			break;
		case Stage.PrepareLaunch:
			timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
			swipeMat.SetFloat(mat_swipeClose, 1f);
			swipeMat.SetFloat(mat_swipeOpen, timer);
			if (timer >= 1f)
			{
				stage = Stage.LoadWorld_GoTo;
				// Starting timer at -0.5 makes LoadWorld_GoTo last 1.5 / 4 = 0.375 s. Its
				// letter-open value (timer × 0.5) therefore runs from -0.25 up to 0.5.
				timer = -0.5f;

				RectTransform rectMapParent = null;
				// The satellite map is looked up by the chosen world's id. If no map is registered
				// for that id, rectMapParent stays null and the map steps are skipped.
				SatMap.satmapParents.TryGetValue(Main.NameToWorldID(reader.cWorld),out rectMapParent);
				if (rectMapParent != null)
				{
					rectMapParent.gameObject.SetActive(true);
					// The same 0.5 scale factor is applied to the centroid below, so the offset
					// matches the scaled map.
					rectMapParent.localScale = Vector3.one * 0.5f;

					// Keeps the swipe drawn above the map that was just activated.
					swipe.rectTransform.SetAsLastSibling();
					if(reader.cCustomArea != null)
					{
						// Centre the map on the centroid of the area's spawn points.
						Vector3 centroid = Vector3.zero;
						if(reader.cCustomArea.spawnPoints != null)
						{
							int spawnCount = 0;
							foreach(SerVector3 spawnPoint in reader.cCustomArea.spawnPoints)
							{
								centroid += (Vector3)spawnPoint;
								spawnCount++;
							}
							// For example, spawn points (0,0,10) and (20,5,30) average to
							// (10,2.5,20). Dropping y and scaling by 0.5 gives (5,0,10), and the
							// map is moved to (-5,-10,0): world z becomes the map's vertical axis.
							// With no spawn points the division is skipped and the map keeps its
							// position.
							if(spawnCount > 0)
							{
								centroid /= spawnCount;
								centroid.y = 0;
								centroid *= rectMapParent.localScale.x;
								rectMapParent.localPosition = new Vector3(-centroid.x,-centroid.z,0);
							}
						}
					}
				}
			}
			break;
		case Stage.LoadWorld_GoTo:
			timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
			swipeMat.SetFloat(mat_swipeClose, 1f);
			swipeMat.SetFloat(mat_swipeOpen, 1f);
			swipeMat.SetFloat(mat_swipeLetterOpen, timer * 0.5f);
			if (timer >= 1f)
			{
				// Changing the stage before starting the coroutine stops this branch from starting
				// the world load again on the next frame.
				stage = Stage.LoadWorld;
				StartCoroutine(reader.LoadWorld());
			}
			break;
		case Stage.WorldReady:
			timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 4f);
			swipeMat.SetFloat(mat_swipeClose, 1f);
			swipeMat.SetFloat(mat_swipeOpen, 1f);
			swipeMat.SetFloat(mat_swipeLetterOpen, (1f - timer) * 0.5f);
			loadingBar1Parent.gameObject.SetActive(false);
			// The switch to InGame waits for Main.loadingWorld to be cleared. Until then, the
			// letter-open value keeps closing from timer.
			if (!Main.loadingWorld)
			{
				stage = Stage.InGame;
				timer = 1f;
				// Disable satmaps in game.
				foreach(RectTransform t in SatMap.satmapParents.Values)
				{
					t.gameObject.SetActive(false);
				}
			}
			break;
		case Stage.InGame:
			Color inGameColor = swipeMat.GetColor(mat_swipeColor);
			// The colour is moved as a 4D vector toward transparent black, covering at most 2
			// units of distance per second, which fades the swipe off the game view.
			inGameColor = Vector4.MoveTowards(inGameColor, new Vector4(0, 0, 0, 0), Time.deltaTime * 2f);
			swipeMat.SetColor(mat_swipeColor, inGameColor);
			// Escape is ignored here while a mechlab is open.
			if (Input.GetKeyDown(KeyCode.Escape) && mechLab == null)
			{
				stage = Stage.BackToMain;
			}
			break;
		case Stage.BackToMain:
			timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime * 2f);
			Color backToMainColor = swipeMat.GetColor(mat_swipeColor);
			// Timer is remapped from 0–0.75 onto 0–1 and clamped. The screen therefore reaches
			// full black at timer 0.75 and stays black until timer reaches 1.
			backToMainColor = Color.Lerp(Color.clear, Color.black, Mathf.Clamp01(Main.Remap(timer, 0f, 0.75f, 0f, 1f)));
			swipeMat.SetColor(mat_swipeColor, backToMainColor);
			if (timer >= 1f)
			{
				timer = 0f;
				stage = Stage.Main_GoTo;
				SwipeReset();
				// Once the screen is black, the world is deleted and the main page is put back at
				// the origin, so Main_GoTo reopens the swipe onto the menu.
				reader.DeleteWorld();
				page_Main.localPosition = Vector3.zero;
			}
			break;
		case Stage.Main:
			// On the main page, Escape first closes an open mechlab by destroying its root object.
			// It quits the application only when no mechlab exists.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (mechLab == null) Application.Quit();
				else
				{
					Destroy(mechLab.main.gameObject);
					mechLab = null;
				}
			}
			break;
		}

		#region In-Game UI Panels
			// Panels are created lazily. Each one is built on the first frame a player mech exists
			// and only updated on later frames, so a panel's creation and its first Update happen
			// on different frames.
			if (weapons != null) weapons.Update();
			else if (Main.reader.playerMech != null) weapons = new WeaponRackUI(Main.reader.playerMech);

			if (reticle != null) reticle.Update();
			else if (Main.reader.playerMech != null) 
			{
				reticle = new Reticle(Main.reader.playerMech);
			}

			if (radarUI != null) radarUI.Update();
			else if (Main.reader.playerMech != null) radarUI = new RadarUI(Main.reader.playerMech);

			// The player panel sits at the bottom-right corner, half the screen width right of
			// centre and half the height down, and shows the player's variant. Its game object is
			// destroyed when the variant no longer matches or when the player mech is gone.
			if (htalPlayer == null)
			{
				if (Main.reader.playerMech != null) 
				{
					htalPlayer = HTALPanel.Create();
					htalPlayer.transform.SetParent(HUD.transform, false);
					// Pivot values outside 0–1 offset the panel from its position. An x of 1.25
					// puts its right edge a quarter width left of the corner point, and a y of
					// -0.25 puts its bottom a quarter height above it.
					htalPlayer.rectTransform.pivot = new Vector2(1.25f, -0.25f);
					htalPlayer.transform.localPosition = new Vector3(Screen.width/2f, -Screen.height/2f,0f);
					htalPlayer.subject = Main.reader.playerMech.variant;
				}
			}
			else
			{
				if (Main.reader.playerMech != null)
				{
					if (htalPlayer.subject != Main.reader.playerMech.variant)
					{
						GameObject.Destroy(htalPlayer.gameObject);
					}
				}
				else
				{
					GameObject.Destroy(htalPlayer.gameObject);
				}
			}

			// The target panel is handled only while targeting exists; while it is null, any
			// existing target panel is left as it is.
			if (targeting != null)
			{
				targeting.Update();

				if (targeting.targetedMech != null)
				{
					if (htalOther == null)
					{
						htalOther = HTALPanel.Create();
						htalOther.transform.SetParent(HUD.transform, false);
						// Mirrors the player panel at the bottom-left corner: an x pivot of -0.25
						// puts the panel's left edge a quarter width right of the corner point.
						htalOther.rectTransform.pivot = new Vector2(-0.25f, -0.25f);
						htalOther.transform.localPosition = new Vector3(-Screen.width/2f, -Screen.height/2f,0f);
						htalOther.subject = targeting.targetedMech.variant;
					}
					else
					{
						if (htalOther.subject != targeting.targetedMech.variant)
						{
							GameObject.Destroy(htalOther.gameObject);
						}
					}
				}
				else
				{
					if (htalOther != null)
					{
						GameObject.Destroy(htalOther.gameObject);
					}
				}
			}

			if (heatBar != null) heatBar.Update();
		#endregion
		#region Mechlab UI
		if (mechLab != null) mechLab.Update();
		#endregion

		if (speedMeter != null) speedMeter.Update();

		// Console input
		if (console != true)
		{
			if (Input.GetKeyDown(KeyCode.F12)) 
			{
				console = true;

				InputField cmdInput = MainUI.CreateInputField(ZFont.GetByName(fonts, "wepstring_green"),gameCanvas.transform);
				SetRectSize(cmdInput.gameObject.transform as RectTransform,512,32);
				cmdInput.onEndEdit.AddListener((string a)=>
				{
					ConsoleExecute(cmdInput.text);
					Destroy(cmdInput.gameObject);
					console = false;
				});
			}
		}
	}

	void ConsoleExecute(string command)
	{
		string commandName = command;
		string argument = string.Empty;
		{
				if(command != null && command != string.Empty)
				{
					// The text splits only at the first space. "areafog 200,180,150" gives the
					// command "areafog" with the argument "200,180,150", and "newareadata Big
					// Valley" keeps "Big Valley" as one argument. A null or empty command leaves
					// the argument empty.
					string[] components = command.Split(new char[]{' '},2);
					if(components.Length <= 2 && components.Length > 0)
					{
						commandName = components[0];
						if (components.Length > 1)
						{
							argument = components[1];
						}
					}
				}
		}

		// Commands depend on admin state. Before admin is granted, only adminlogin is handled;
		// once granted, only the second switch runs. Neither switch runs when the client is not
		// networked.
		if (networked && !reader.netBenchWrapper.admin)
		switch (commandName)
		{
		case "adminlogin":
			{
				NetBenchPacket p;
				p = new NetBenchPacket();
				p.msgType = NetBenchPacket.MessageType.RQusConvArray;
				// The whole argument, spaces included, is serialized into data1. Every send in
				// this method passes 1 as the second argument.
				p.data1 = reader.network.SerializeData(argument).ToArray();
				reader.network.SendReliable(p,1);
			}
			break;
		}

		if (networked && reader.netBenchWrapper.admin)
		switch (commandName)
		{
		case "killsrv":
			NetBenchPacket p;
			p = new NetBenchPacket();
			p.msgType = NetBenchPacket.MessageType.ExpireSession;
			// Tags the packet with this client's id as the sender.
			p.@from = reader.network.myClientID;
			reader.network.SendReliable(p,1);
			break;
		case "readbatch":
			// Each line of a file in the persistent data folder is run through ConsoleExecute in
			// order, so a batch file can draft and submit an area in one step. An empty argument
			// or a missing file does nothing, and a line that is itself readbatch runs its own
			// file in turn.
			if (argument != null && argument != string.Empty)
			{
				string fullpath = Application.persistentDataPath + "/" + argument;

				if (File.Exists(fullpath))
				{
					var lines = File.ReadAllLines(fullpath);
					foreach (string line in lines)
					{
						ConsoleExecute(line);
					}
				}
			}
			break;
		case "newareadata":
			// Starts a new area draft in the static NetWrapper.newAreaData, replacing any draft
			// not yet submitted. The area commands below change this draft and do nothing while it
			// is null.
			NetWrapper.newAreaData = new CustomAreaData();
			NetWrapper.newAreaData.name = argument;
			break;
		case "areaton":
			{
				var f = NetWrapper.newAreaData;
				if (f != null)
				{
					// On failure, float.TryParse writes 0 to its out field, so an unparsable
					// argument sets the value to 0 rather than keeping the old one. The same holds
					// for the other parsed fields.
					float.TryParse(argument, out f.tonnage);
				}
			}
			break;
		case "areafogstart":
			{
				var f = NetWrapper.newAreaData;
				if (f != null)
				{
					float.TryParse(argument, out f.fogStart);
				}
			}
			break;
		case "areafogend":
			{
				var f = NetWrapper.newAreaData;
				if (f != null)
				{
					float.TryParse(argument, out f.fogEnd);
				}
			}
			break;
		case "areafoghstart":
			{
				var f = NetWrapper.newAreaData;
				if (f != null)
				{
					float.TryParse(argument, out f.fogHeightStart);
				}
			}
			break;
		case "areafoghend":
			{
				var f = NetWrapper.newAreaData;
				if (f != null)
				{
					float.TryParse(argument, out f.fogHeightEnd);
				}
			}
			break;
		case "areaspawnpoint":
			{
				var f = NetWrapper.newAreaData;
				if (f != null)
				{
					// For example, "areaspawnpoint 10,0,-25" appends the point (10,0,-25), and any
					// other number of comma parts is ignored. The array is regrown by one element
					// per point, and earlier points keep their order.
					char[] delim = new char[] {','};
					string[] strcomponents = argument.Split(delim);
					if (strcomponents.Length == 3)
					{
						var pt = new SerVector3();
						float.TryParse(strcomponents[0], out pt.x);
						float.TryParse(strcomponents[1], out pt.y);
						float.TryParse(strcomponents[2], out pt.z);

						SerVector3[] newPts;
						if (f.spawnPoints != null)
						{
							newPts = new SerVector3[f.spawnPoints.Length + 1];
							f.spawnPoints.CopyTo(newPts, 0);
						}
						else newPts = new SerVector3[1];
						newPts[newPts.Length-1] = pt;
						f.spawnPoints = newPts;
					}
				}
			}
			break;
		case "areageo":
			{
				var f = NetWrapper.newAreaData;
				if (f != null)
				{
					// Only ids 1 to 6 are stored. An unparsable argument makes TryParse overwrite
					// the default 1 with 0, which matches no case, so basedOnWorldID stays
					// unchanged.
					int worldID = 1;
					int.TryParse(argument, out worldID);
					switch(worldID)
					{
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 6:
						f.basedOnWorldID = worldID;
						break;
					}
				}
			}
			break;
		case "areadel":
			{
				// An unparsable id becomes 0, not -1, because TryParse overwrites the default.
				// Areas are looked up among those received from the server, and for a match a
				// removal request carrying the area's persistent-data id is sent.
				int areaID = -1;
				int.TryParse(argument, out areaID);
				CustomAreaData d = null;
				reader.netBenchWrapper.customAreas.TryGetValue(areaID, out d);
				if (d != null)
				{
					NetBenchPacket deletePacket = new NetBenchPacket
					{
						msgType = NetBenchPacket.MessageType.PersistentDataRemove,
						data1 = reader.network.SerializeData(d.pdu.id).ToArray(),
						@from = reader.network.myClientID
					};
					reader.netBenchWrapper.netBench.SendReliable(deletePacket,1);
					MessageBox.QuickMessageBox("Attempted to delete " + d.name);
				}
			}
			break;
		case "areatemp":
			{
				var f = NetWrapper.newAreaData;
				if (f != null)
				{
					float.TryParse(argument, out f.temperature);
				}
			}
			break;
		case "areaforceid":
			{
				var f = NetWrapper.newAreaData;
				if (f != null)
				{
					// This sets the draft's own ID, which the lobby compares with client shard
					// channels.
					int.TryParse(argument, out f.ID);
				}
			}
			break;
		case "areafog":
			{
				var f = NetWrapper.newAreaData;
				if(f != null)
				{
					char[] delim = new char[] {','};
					string[] strcomponents = argument.Split(delim);
					if(strcomponents.Length == 3)
					{
						var col = new SerVector3();
						float.TryParse(strcomponents[0], out col.x);
						float.TryParse(strcomponents[1], out col.y);
						float.TryParse(strcomponents[2], out col.z);
						// Components are read on a 0–255 scale and divided by 255. For example,
						// "255,128,0" is stored as (1, about 0.502, 0), and customFog is set along
						// with it.
						col.x /= 255f;
						col.y /= 255f;
						col.z /= 255f;
						f.customFog = true;
						f.cFog = col;
					}
				}
			}
			break;
		case "areasun":
			{
				var f = NetWrapper.newAreaData;
				if(f != null)
				{
					char[] delim = new char[] {','};
					string[] strcomponents = argument.Split(delim);
					if(strcomponents.Length == 3)
					{
						var col = new SerVector3();
						float.TryParse(strcomponents[0], out col.x);
						float.TryParse(strcomponents[1], out col.y);
						float.TryParse(strcomponents[2], out col.z);
						col.x /= 255f;
						col.y /= 255f;
						col.z /= 255f;
						// Uses the same 0–255 parsing as areafog, but for the sun colour and its
						// flag.
						f.customSun = true;
						f.cSun = col;
					}
				}
			}
			break;
		case "areaamb":
			{
				var f = NetWrapper.newAreaData;
				if(f != null)
				{
					char[] delim = new char[] {','};
					string[] strcomponents = argument.Split(delim);
					if(strcomponents.Length == 3)
					{
						var col = new SerVector3();
						float.TryParse(strcomponents[0], out col.x);
						float.TryParse(strcomponents[1], out col.y);
						float.TryParse(strcomponents[2], out col.z);
						col.x /= 255f;
						col.y /= 255f;
						col.z /= 255f;
						// Uses the same 0–255 parsing again, for the ambient colour and its flag.
						f.customAmbient = true;
						f.cAmb = col;
					}
				}
			}
			break;
		case "areasubmit":
			{
				var f = NetWrapper.newAreaData;
				if(f != null)
				{
					// The draft is serialized into a persistent-data wrapper on shard channel 0,
					// and that wrapper is serialized again into an allocation request. The draft
					// is then cleared, so area commands do nothing until the next newareadata.
					NetBenchPersistentData submissionPacket = new NetBenchPersistentData
					{
						shardChannel = 0,
						data0 = reader.network.SerializeData(f).ToArray()
					};
					reader.netBenchWrapper.netBench.SendReliable(new NetBenchPacket{ msgType = NetBenchPacket.MessageType.AllocationRequest, data1 = reader.network.SerializeData(submissionPacket).ToArray() },1);
					NetWrapper.newAreaData = null;
				}
			}
			break;
		}
		command = null;
	}

	void OnGUI()
	{
		// Unity calls OnGUI several times per frame, once for each GUI event. The lobby list is
		// drawn only in MultiplayerLobby while no mechlab is open.
		if (stage == Stage.MultiplayerLobby && mechLab == null)
		{
			GUI.skin = default2DSkin;
			GUI.backgroundColor = Color.white;
			GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.BeginVertical(GUI.skin.box, GUILayout.MinWidth(512));
			GUILayout.Label("Area status:", GUI.skin.customStyles[1]);
			GUIscrollPos = GUILayout.BeginScrollView(GUIscrollPos);
			// The fixed areas 0 to 6 are listed first. Area 0 has no Launch button; its row only
			// lists the clients on shard channel 0.
			for (int i = 0; i < 7; i++)
			{
				GUILayout.Space(8);
				GUILayout.BeginVertical(GUI.skin.customStyles[0]);
				GUILayout.BeginHorizontal();
				GUILayout.Label(AreaName(i), GUI.skin.customStyles[1]);
				GUILayout.FlexibleSpace();
					if (i > 0 && GUILayout.Button("Launch"))
					{
						if (Main.lastMechlabVariant != null)
						{
							bool free = false;
							bool freeCriticals = false;
							reader.network.serverFlags.TryGetValue("freetonnage", out free);
							reader.network.serverFlags.TryGetValue("freecriticals", out freeCriticals);
							// By operator precedence this reads (!irregular && !freeCriticals) ||
							// freeCriticals, which equals !irregular || freeCriticals, so the
							// server flag waives the check. Tonnage works the same way:
							// availWeight -2 fails unless freetonnage is set. A missing flag
							// leaves its value false.
							bool passedIrregular = !Main.lastMechlabVariant.irregularCriticals && !freeCriticals || freeCriticals;
							bool passedTonnage = Main.lastMechlabVariant.availWeight >= 0f && !free || free;
							if (passedTonnage && passedIrregular)
							{
								reader.cWorld = AreaIDtoCodename(i);
								reader.quickSettings.map = reader.cWorld;
								reader.cCustomArea = null; // world and area highly independent, don't set our satmap info here.

								// Each codename that AreaIDtoCodename returns for ids 1 to 6 has a
								// case here. c1 and c4b share one map, as do c2 and c4.
								switch (reader.cWorld)
								{
								case "c4b":
								case "c1":
									reader.cMap = "readerm4";
									break;
								case "c2":
									reader.cMap = "readerm3";
									break;
								case "c3":
									reader.cMap = "readerm5";
									break;
								case "c4":
									reader.cMap = "readerm3";
									break;
								case "t1":
									reader.cMap = "readerm1";
									break;
								}
								reader.quickSettings.mission = reader.cMap;
								reader.SaveSettings();

								stage = Stage.PrepareLaunch;
							}
							else
							{
								MessageBox mb = CreateImageRect(this.transform).gameObject.AddComponent<MessageBox>();
								mb.messageText = "Selected 'Mech errors:";
								if (!passedTonnage)
								{
									mb.messageText += "\n" + "'Mech is overweight.";
								}
								if (!passedIrregular)
								{
									mb.messageText += "\n" + "Irregular item placement.";
								}
							}
						}
						else
						{
							MessageBox.QuickMessageBox("A 'Mech must be selected on the Mechlab.");
						}
					}
				GUILayout.EndHorizontal();
				// Clients are grouped under the area whose number equals their shardChannel. The
				// local client is shown with its configured player name instead of its network
				// name.
				foreach (var client in reader.network.clients.Values)
				{
					if (client.shardChannel == i)
					{
						GUILayout.BeginHorizontal();
						GUILayout.Space(48);
						if (client.id == reader.network.myClientID) GUILayout.Label(reader.quickSettings.playerName);
						else GUILayout.Label(client.clientName);
						GUILayout.EndHorizontal();
					}
				}
				GUILayout.EndVertical();
			}
			// Custom areas received from the server come next. Each lists the clients whose
			// shardChannel equals the area's ID, so a custom ID that matches a fixed area number
			// lists the same clients as that area.
			foreach (var area in reader.netBenchWrapper.customAreas.Values)
			{
					GUILayout.Space(8);
					GUILayout.BeginVertical(GUI.skin.customStyles[0]);
					GUILayout.BeginHorizontal();
					GUILayout.Label(area.name, GUI.skin.customStyles[1]);
					GUILayout.FlexibleSpace();
					if (GUILayout.Button("Launch"))
					{
						if (Main.lastMechlabVariant != null)
						{
							bool free = false;
							bool freeCriticals = false;
							reader.network.serverFlags.TryGetValue("freetonnage", out free);
							reader.network.serverFlags.TryGetValue("freecriticals", out freeCriticals);
							bool passedIrregular = !Main.lastMechlabVariant.irregularCriticals && !freeCriticals || freeCriticals;
							bool passedTonnage = Main.lastMechlabVariant.availWeight >= 0f && !free || free;
							if (passedTonnage && passedIrregular)
							{
				                // The base world id set by areageo picks the codename. Unlike the
				                // fixed-area path, quickSettings.mission is left unchanged.
				                reader.cWorld = AreaIDtoCodename(area.basedOnWorldID);
								reader.cMap = null; // reset cMap, in favor of cCustomArea-based resolution.
								reader.quickSettings.map = reader.cWorld;
								reader.cCustomArea = area;
					            reader.SaveSettings();
				                stage = Stage.PrepareLaunch;
				            }
							else
							{
								MessageBox mb = CreateImageRect(this.transform).gameObject.AddComponent<MessageBox>();
								mb.messageText = "Selected 'Mech errors:";
								if (!passedTonnage)
								{
									mb.messageText += "\n" + "'Mech is overweight.";
								}
								if (!passedIrregular)
								{
									mb.messageText += "\n" + "Irregular item placement.";
								}
							}
						}
						else
						{
							MessageBox.QuickMessageBox("A 'Mech must be selected on the Mechlab.");
						}
					}
					GUILayout.EndHorizontal();
					foreach (var client in reader.network.clients.Values)
					{
						if (client.shardChannel == area.ID)
						{
							GUILayout.BeginHorizontal();
							GUILayout.Space(48);
							if (client.id == reader.network.myClientID) GUILayout.Label(reader.quickSettings.playerName);
							else GUILayout.Label(client.clientName);
							GUILayout.EndHorizontal();
						}
					}
					GUILayout.EndVertical();
			}
			GUILayout.EndScrollView();
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
		}
	}

	/// <summary>
	/// Id 0 is the dropship and ids 1 to 6 match AreaIDtoCodename. Any other id, custom area ids
	/// included, gives "Unknown".
	/// </summary>
	public static string AreaName(int id)
	{
		switch (id)
		{
		case 0: return "Aboard dropship";
		case 1: return "Desert Bay";
		case 2: return "Western Peninsula";
		case 3: return "Durgan Lowlands";
		case 4: return "Highlands";
		case 5: return "Jaguar HQ";
		case 6: return "Damocles training area";
		default: return "Unknown";
		}
	}

	/// <summary>
	/// Id 0 and any id outside 1 to 6 give an empty string. PrepareLaunch passes this codename to
	/// Main.NameToWorldID.
	/// </summary>
	public static string AreaIDtoCodename(int id)
	{
		switch (id)
		{
		case 1: return "c1";
		case 2: return "c2";
		case 3: return "c3";
		case 4: return "c4";
		case 5: return "c4b";
		case 6: return "t1";
		default: return string.Empty;
		}
	}

	public static void SetRectSizeToSprite(Image i)
	{
		if (i != null)
		{
			// i.sprite must be assigned, because its pixel rect supplies the width and height.
			SetRectSize(i.rectTransform, i.sprite.rect.width, i.sprite.rect.height);
		}
	}

	public static void SetRectSize(RectTransform t, float x, float y)
	{
		if (t != null)
		{
			// SetSizeWithCurrentAnchors keeps the anchors and adjusts sizeDelta so the rect
			// reaches the requested size on each axis.
			t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
			t.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
		}
	}

	public static void SetRectSizeFull(RectTransform t, float mult = 1f)
	{
		if (t != null)
		{
			// Native size comes from an Image's main texture, else from a RawImage's texture, else
			// from the rect's current size, and is then scaled by mult. For example, a 256×128
			// texture with mult 0.5 gives 128×64.
			float x = t.rect.width;
			float y = t.rect.height;

			Image i = t.gameObject.GetComponent<Image>();
			if (i != null) { x = i.mainTexture.width; y = i.mainTexture.height; }
			else
			{
				RawImage r = t.gameObject.GetComponent<RawImage>();
				if (r != null) { x = r.texture.width; y = r.texture.height; }
			}

			t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x * mult);
			t.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y * mult);
		}
	}

	public static RectTransform CreateEmptyRect(Transform parent = null)
	{
		// Passing RectTransform at construction makes the new object's transform a RectTransform
		// from the start.
		GameObject go = new GameObject("Rect", new System.Type[] { typeof(RectTransform) });
		if (parent != null)
		{
			// SetParent keeps the world position by default, so local position, rotation and scale
			// are reset afterwards to place the rect at the parent's origin without scaling.
			go.transform.SetParent(parent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
		}
		return (go.transform as RectTransform);
	}

	public static Image CreateImageRect(Transform parent = null)
	{
		Image i = null;
		GameObject go = new GameObject("Rect", new System.Type[] { typeof(RectTransform) });
		i = go.AddComponent<Image>();
		if (parent != null)
		{
			go.transform.SetParent(parent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
		}
		return i;
	}

	public static RawImage CreateRawImageRect(Transform parent = null)
	{
		RawImage i = null;
		GameObject go = new GameObject("Rect", new System.Type[] { typeof(RectTransform) });
		i = go.AddComponent<RawImage>();
		if (parent != null)
		{
			go.transform.SetParent(parent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
		}
		return i;
	}

	public static Text CreateTextRect(ZFont font, Transform parent = null)
	{
		Text i = null;
		GameObject go = new GameObject("Text", new System.Type[] { typeof(RectTransform) });
		i = go.AddComponent<Text>();
		i.font = font.typeFace;
		// The placeholder "Test" gives preferredWidth and preferredHeight a non-zero size based on
		// the font. Overflow lets longer text extend past the rect, and font must be non-null
		// because its fields are read.
		i.text = "Test";
		i.fontSize = font.height;
		i.color = font.color;
		if (font.shadow)
		{
			Shadow s = go.AddComponent<Shadow>();
			s.effectColor = Color.black;
		}
		i.horizontalOverflow = HorizontalWrapMode.Overflow;
		if (parent != null)
		{
			go.transform.SetParent(parent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
		}
		// The size is set once, after parenting, so text changed later keeps this initial rect
		// size.
		SetRectSize(go.transform as RectTransform, i.preferredWidth, i.preferredHeight);
		return i;
	}
}
