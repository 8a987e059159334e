// Helpers of the client tests: the game in this process joining a server (the host example with --server, see
// ServerPeer.cs) through its multiplayer page, and a second game client in a child process driven through its stdin.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

static class Client {
	// Boots the game, opens MULTIPLAYER, fills name, address and port and presses the page's launch icon.
	public static GameBoot.Game Join(ServerProcess srv, string name, string address = "127.0.0.1"){
		// A fresh data folder for each client, so settings from one run are not read by the next.
		GameBoot.Game g = GameBoot.Boot (Directory.CreateTempSubdirectory ("unmech3-client").FullName);
		GameBoot.ButtonLabelled ("MULTIPLAYER").onClick.Invoke ();
		GameBoot.Frames (30);
		Assert.Equal (MainUI.Stage.MultiplayerSetup, g.ui.stage);
		Field ("Player name").text = name;
		Field ("IP Address").text = address;
		Field ("Port").text = srv.port.ToString ();
		// Other buttons share the launch texture but carry a Text child; the page's launch icon
		// has none.
		Icon ("icon_launch_yellow", b => b.GetComponentInChildren<Text> () == null).onClick.Invoke ();
		return g;
	}

	public static void ToLobby(ServerProcess srv, GameProcess other = null){
		Until (srv, other, () => MainUI.mainUI.stage == MainUI.Stage.MultiplayerLobby);
	}

	public static InputField Field(string placeholder){
		return GameBoot.OnScreen<InputField> ().First (f => f.placeholder.GetComponent<Text> ().text == placeholder);
	}

	public static Button Icon(string texture, Func<Button, bool> which){
		return GameBoot.OnScreen<Button> ().First (b => b.GetComponent<RawImage> () != null && b.GetComponent<RawImage> ().texture.name == texture && which (b));
	}

	// The lobby's abort icon (on the multiplayer page, pivot at its right).
	public static Button Abort { get { return Icon ("icon_replay_red", b => b.GetComponent<RectTransform> ().pivot.x == 1f); } }

	// Runs this game's frames, the server's and the other client's until ok holds (seconds at most).
	public static void Until(ServerProcess srv, GameProcess other, Func<bool> ok, int seconds = 15){
		DateTime end = DateTime.Now.AddSeconds (seconds);
		while (!ok ()) {
			// On timeout the message gives the stage and what the server drew last, to show where
			// the join stopped.
			Assert.True (DateTime.Now < end, "timed out; stage " + MainUI.mainUI.stage + (Main.reader.networked ? " (networked)" : "") + "; server drew:\n" + string.Join ("\n", srv.gui));
			if (!srv.exited)
				srv.Screen ();
			if (other != null)
				other.Screen ();
			GameBoot.Frames (3);
		}
	}

	public static void Settle(ServerProcess srv, int rounds = 10){
		for (int i = 0; i < rounds; i++) {
			srv.Screen ();
			GameBoot.Frames (3);
		}
	}

	// The texts of the message boxes shown.
	public static List<string> Messages(){
		return Engine.allObjects.SelectMany (o => o.GetComponents<MessageBox> ()).Where (m => m != null).Select (m => m.messageText).ToList ();
	}

	// A console command: F12 opens the field, the text is entered and submitted.
	public static void Console(string command){
		// The key is held for one frame only, so the console opens once.
		Input.SetKey (KeyCode.F12, true);
		Engine.Frame ();
		Input.SetKey (KeyCode.F12, false);
		InputField field = GameBoot.OnScreen<InputField> ().Last (f => f.transform.parent == MainUI.mainUI.transform);
		field.text = command;
		// Setting text does not submit an InputField, so onEndEdit is raised by hand.
		field.onEndEdit.Invoke (field.text);
		GameBoot.Frames (2);
	}

	/// <summary>
	/// One frame with the button down and one with it up, so both the press and the release are
	/// seen.
	/// </summary>
	public static void Press(string button){
		Input.SetButton (button, true);
		Engine.Frame ();
		Input.SetButton (button, false);
		Engine.Frame ();
	}

	// Queues clicks on the IMGUI Launch buttons, in the lobby's order (stock areas 1-6, then the custom ones): the last one counts.
	public static void LaunchNth(int n){
		// A click queued with nth 1 goes to the next Launch button drawn, so n clicks press the
		// first n of one pass, e.g. n = 3 presses areas 1, 2 and 3.
		for (int i = 0; i < n; i++)
			IMGUIRecorder.QueueClick ("Launch");
		GameBoot.Frames (2);
	}

	public static Variant Stock(){
		return JsonUtility.FromJson<VariantMini> (Resources.Load<TextAsset> ("Variants/Shadowcat/Shadowcat Prime").text);
	}

	public static byte[] Serialize(object o){
		return Peer.Serialize (o);
	}
}

// The game (host example, game scene) in a child process, read through `screen` and `scene`.
sealed class GameProcess : IDisposable {
	public readonly string data = Directory.CreateTempSubdirectory ("unmech3-client").FullName;
	public string stage;
	public List<string> texts = new List<string> (), gui = new List<string> (), controls = new List<string> (), scene = new List<string> ();
	readonly Process proc;
	readonly BlockingCollection<string> lines = new BlockingCollection<string> ();
	int marks;

	public GameProcess(){
		// AppContext.BaseDirectory is bin/<config>/<tfm>/ of the tests; the host is looked up
		// under the same config and tfm.
		DirectoryInfo tfm = new DirectoryInfo (AppContext.BaseDirectory), config = tfm.Parent;
		string root = GameBoot.RepoRoot;
		string host = Path.Combine (root, "examples", "Host", "bin", config.Name, tfm.Name, "Host.dll");
		Assert.True (File.Exists (host), "build the host example first: " + host);
		ProcessStartInfo info = new ProcessStartInfo ("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = root };
		foreach (string a in new[] { host, "--data", data })
			info.ArgumentList.Add (a);
		proc = Process.Start (info);
		// Output lines are queued for Screen to read; stderr is read and dropped so its pipe never
		// fills and stalls the child.
		proc.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add (e.Data); };
		proc.ErrorDataReceived += (s, e) => { };
		proc.BeginOutputReadLine ();
		proc.BeginErrorReadLine ();
	}

	public void Cmd(params string[] commands){
		foreach (string c in commands)
			proc.StandardInput.WriteLine (c);
		proc.StandardInput.Flush ();
	}

	// Runs two frames and reads the screen (and the scene objects named like `objects`) up to a marker.
	public void Screen(string objects = "Online Mech"){
		// A new marker per call, so lines left from an earlier read are not taken as the end of
		// this one.
		string mark = "mark" + (++marks);
		Cmd ("frames 2", "screen", "scene " + objects, mark);
		List<string> section = null, t = new List<string> (), g = new List<string> (), c = new List<string> (), sc = new List<string> ();
		// Each line is awaited up to 60 s; a missing line ends the loop and throws below.
		for (string l; lines.TryTake (out l, 60000);) {
			// The child answers the marker with "? " and the marker; the lists are replaced only
			// once this complete read arrives.
			if (l == "? " + mark) {
				texts = t; gui = g; controls = c; scene = sc;
				return;
			}
			if (l.StartsWith ("stage: "))
				stage = l.Substring (7);
			else if (l == "texts:")
				section = t;
			else if (l == "gui:")
				section = g;
			else if (l == "controls:")
				section = c;
			else if (!l.StartsWith (" ") && l.Contains (objects) && l.EndsWith (")"))
				sc.Add (l);
			else if (section != null && l.StartsWith ("  ") && !l.StartsWith ("   "))
				section.Add (l.Trim ());
		}
		throw new TimeoutException ("no screen from the game client" + (proc.HasExited ? " (exited)" : ""));
	}

	public bool Shows(string part){
		return texts.Concat (gui).Concat (controls).Any (l => l.Contains (part));
	}

	// The number of the first control listed whose line matches.
	public int Control(Func<string, bool> match){
		string line = controls.FirstOrDefault (match);
		Assert.True (line != null, "no such control; stage " + stage + ":\n" + string.Join ("\n", controls));
		// A control line starts with its number in brackets: "[12] ..." gives 12.
		return int.Parse (line.Substring (1, line.IndexOf (']') - 1));
	}

	public void Click(Func<string, bool> match, bool last = false){
		// Up to 30 screens of two frames each, waiting for the control to appear.
		for (int i = 0; i < 30; i++) {
			Screen ();
			if (controls.Any (match))
				break;
		}
		Cmd ("click " + (last ? Control (controls.Last (match).Equals) : Control (match)));
	}

	// Boots, chooses the stock Shadowcat in the Mech Lab and joins the server as name.
	public void Join(int port, string name){
		DateTime end = DateTime.Now.AddSeconds (60);
		do {
			Assert.True (DateTime.Now < end, "the game client did not reach the menu");
			Screen ();
		} while (stage != "Main");
		Click (l => l.Contains ("\"MECHLAB\""));
		Click (l => l.Contains ("\"Shadowcat Prime\""));
		Click (l => l.Contains ("sprite lab_accept_green"));
		Click (l => l.Contains ("\"MULTIPLAYER\""));
		Cmd ("frames 30");
		Screen ();
		// fields[0] takes the name and fields[2] the port; fields[1], the address, is left as
		// shown.
		List<int> fields = controls.Where (l => l.Contains ("InputField(Clone)")).Select (l => Control (x => x == l)).ToList ();
		Cmd ("type " + fields [0] + " " + name, "type " + fields [2] + " " + port);
		// The launch icon is the one listed with empty text.
		Click (l => l.Contains ("\"\" texture icon_launch_yellow"));
	}

	public void Dispose(){
		// Kill(true) ends the whole process tree, not only the dotnet process.
		if (!proc.HasExited)
			proc.Kill (true);
		proc.WaitForExit (5000);
		proc.Dispose ();
		// The folder may still be in use right after exit, so a failed delete is ignored.
		try { Directory.Delete (data, true); } catch (IOException) { }
	}
}
