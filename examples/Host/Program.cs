// The host example: does what the Unity player and the scene would do for the game assembly.
// It builds the scene, sets the inspector values, runs frames at 1/60 s and feeds the input read from stdin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Holds its state in static fields across commands. Each stdin line runs to the end, including any
/// frames it steps, before the next line is read.
/// </summary>
public static class Program
{
	/// <summary>
	/// Filled by each screen command, in printed order. Click, type and pick index into it, so
	/// their numbers refer to the last listing, and a wrong index or control kind throws.
	/// </summary>
	static readonly List<Selectable> listed = new List<Selectable>();
	static readonly HashSet<string> held = new HashSet<string>();

	/// <summary>
	/// An exception from one command is printed after "!" and the loop goes on. The exit code is 0
	/// on every path.
	/// </summary>
	public static int Main(string[] args)
	{
		bool server = args.Contains("--server");
		// Relative defaults resolve against the current directory. The data folder defaults to
		// run/server or run/game by mode, so both can run side by side.
		string install = Path.GetFullPath(Option(args, "--install", Path.Combine("stubs", "mech3")));
		string data = Path.GetFullPath(Option(args, "--data", Path.Combine("run", server ? "server" : "game")));
		// The Data and Persistent folders are created before Application's paths point at them.
		Directory.CreateDirectory(Path.Combine(data, "Data"));
		Directory.CreateDirectory(Path.Combine(data, "Persistent"));
		Application.dataPath = Path.Combine(data, "Data");
		Application.persistentDataPath = Path.Combine(data, "Persistent");

		// Needs global:: because inside Program the name Main means this method, not the game's
		// Main type whose assembly is wanted.
		Engine.RunInitializeMethods(typeof(global::Main).Assembly);
		if (server)
			BuildServerScene();
		else
			BuildGameScene(install);

		string line;
		// quitRequested is tested before reading, so a quit ends the loop without consuming
		// another line.
		while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
		{
			try
			{
				Command(line.Trim());
			}
			catch (Exception ex)
			{
				Console.WriteLine("! " + ex.Message);
			}
		}
		Console.WriteLine(Engine.quitRequested ? "quit" : "end of input");
		Engine.Reset();
		return 0;
	}

	static string Option(string[] args, string name, string fallback)
	{
		int i = Array.IndexOf(args, name);
		// Takes the argument after the flag. A flag given last, with nothing after it, falls back
		// as if it were absent.
		return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
	}

	// The game scene: what Unity's scene and script execution order set up (also used by the tests).
	public static void BuildGameScene(string install)
	{
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		new GameObject("EventSystem").AddComponent<EventSystem>();

		GameObject mainOb = new GameObject("Main");
		// Stays inactive while the fields are set, so the components' Awake runs only on
		// activation, with these values already in place.
		mainOb.SetActive(false);
		global::Main main = mainOb.AddComponent<global::Main>();
		main.mech3GameLocation = install;
		main.cWorld = "c1";
		NetBench net = mainOb.AddComponent<NetBench>();
		net.allowHosting = false;
		net.showUI = false;
		mainOb.SetActive(true);
		// One frame runs before the Canvas and MainUI are created.
		Engine.Frame();

		// Gets a RectTransform from the start, since UI objects need one.
		GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<MainUI>();
	}

	static void BuildServerScene()
	{
		GameObject netBenchObject = new GameObject("NetBench");
		netBenchObject.SetActive(false);
		NetBench net = netBenchObject.AddComponent<NetBench>();
		net.allowHosting = true;
		net.showUI = true;
		netBenchObject.SetActive(true);
	}

	static void Frames(int n)
	{
		// Stops early once a quit is requested.
		for (int i = 0; i < n && !Engine.quitRequested; i++)
			Engine.Frame();
	}

	static void Command(string line)
	{
		// Ignores blank lines and lines starting with #, so input scripts may hold comments.
		if (line.Length == 0 || line.StartsWith("#"))
			return;
		// Splits into at most three words, so the third keeps everything after the second, spaces
		// included. rest is the whole line after the command word.
		string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		string rest = line.Length > words[0].Length ? line.Substring(words[0].Length).Trim() : "";
		switch (words[0])
		{
			case "frames":
				Frames(int.Parse(words[1]));
				break;
			case "key":
				// Parses the key name case-insensitively; an unknown name throws and Main reports
				// it. A tap takes two frames, one held and one released.
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
				Input.SetKey(key, true);
				Engine.Frame();
				Input.SetKey(key, false);
				Engine.Frame();
				break;
			case "button":
				Input.SetButton(words[1], true);
				Engine.Frame();
				Input.SetButton(words[1], false);
				Engine.Frame();
				break;
			case "hold":
				// Enum.TryParse also accepts numeric strings, so a name starting with a digit is
				// sent as a button rather than read as a key code number.
				if (Enum.TryParse(words[1], true, out KeyCode heldKey) && !char.IsDigit(words[1][0]))
					Input.SetKey(heldKey, true);
				else
					Input.SetButton(words[1], true);
				break;
			case "release":
				if (Enum.TryParse(words[1], true, out KeyCode releasedKey) && !char.IsDigit(words[1][0]))
					Input.SetKey(releasedKey, false);
				else
					Input.SetButton(words[1], false);
				break;
			case "axis":
				// the value is the last word, the name the rest ("Mouse X")
				int axisEnd = rest.LastIndexOf(' ');
				// With no space after the name, LastIndexOf gives -1 and Substring throws. The
				// value uses the invariant culture, so "0.5" parses in any locale.
				Input.SetAxis(rest.Substring(0, axisEnd), float.Parse(rest.Substring(axisEnd + 1), System.Globalization.CultureInfo.InvariantCulture));
				break;
			case "mouse":
				Input.SetMousePosition(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f));
				break;
			case "screen":
				PrintScreen();
				break;
			case "click":
				// Clicks buttons and flips toggles; any other listed kind only gets the frame.
				Selectable s = listed[int.Parse(words[1])];
				if (s is Button b)
					b.onClick.Invoke();
				else if (s is Toggle t)
					t.isOn = !t.isOn;
				Engine.Frame();
				break;
			case "type":
				InputField field = (InputField)listed[int.Parse(words[1])];
				// "type 2 hello world" gives the field "hello world", and with no text the field
				// is emptied. onEndEdit then fires as if editing had finished.
				field.text = words.Length > 2 ? words[2] : "";
				field.onEndEdit.Invoke(field.text);
				Engine.Frame();
				break;
			case "pick":
				Dropdown dropdown = (Dropdown)listed[int.Parse(words[1])];
				dropdown.value = int.Parse(words[2]);
				Engine.Frame();
				break;
			case "gui":
				// a trailing number picks the nth button with that label ("Launch 2")
				int labelEnd = rest.LastIndexOf(' ');
				// labelEnd > 0 keeps a lone number as the label: "gui 5" queues label "5", while
				// "gui Launch 2" queues "Launch" with 2.
				if (labelEnd > 0 && int.TryParse(rest.Substring(labelEnd + 1), out int nth))
					IMGUIRecorder.QueueClick(rest.Substring(0, labelEnd), nth);
				else
					IMGUIRecorder.QueueClick(rest);
				Engine.Frame();
				break;
			case "guitext":
				int fieldLabelEnd = rest.LastIndexOf(' ');
				// "guitext Name Bob" gives label "Name" the text "Bob". With a single word the
				// label is empty and that word is the text, since -1 + 1 is 0.
				IMGUIRecorder.QueueText(fieldLabelEnd < 0 ? "" : rest.Substring(0, fieldLabelEnd), rest.Substring(fieldLabelEnd + 1));
				Engine.Frame();
				break;
			case "scene":
				// Lists every active object when no filter word is given. The filter is the rest
				// of the line, so names with spaces match.
				foreach (GameObject go in Engine.allObjects.Where(o => o.activeInHierarchy && (words.Length < 2 || o.name.Contains(rest))))
					Console.WriteLine(PathOf(go.transform) + " " + go.transform.position);
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				Console.WriteLine("? " + line);
				break;
		}
	}

	static string PathOf(Transform t)
	{
		// Builds the hierarchy path from the root down, e.g. Canvas/Panel/Button.
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	static void PrintScreen()
	{
		if (MainUI.mainUI != null)
			Console.WriteLine("stage: " + MainUI.mainUI.stage);
		// what a Canvas draws: UI objects outside any Canvas (the game's prefab templates) are not on screen
		List<GameObject> live = Engine.allObjects.Where(o => o.activeInHierarchy && o.GetComponentInParent<Canvas>() != null).ToList();
		Console.WriteLine("texts:");
		foreach (GameObject go in live)
			foreach (Text text in go.GetComponents<Text>())
				if (text.enabled && !string.IsNullOrEmpty(text.text) && go.GetComponentInParent<Selectable>() == null)
					Console.WriteLine("  " + text.text.Replace("\n", " | "));
		Console.WriteLine("gui:");
		foreach (string d in IMGUIRecorder.drawn)
			Console.WriteLine("  " + d);
		Console.WriteLine("controls:");
		// Renumbering starts from 0 on each listing.
		listed.Clear();
		foreach (GameObject go in live)
			foreach (Selectable s in go.GetComponents<Selectable>())
				if (s.enabled && (s is Button || s is Toggle || s is InputField || s is Dropdown))
				{
					listed.Add(s);
					Console.WriteLine("  [" + (listed.Count - 1) + "] " + s.GetType().Name + " " + PathOf(go.transform) + " \"" + Label(s) + "\"" + SpriteOf(go));
				}
	}

	static string Label(Selectable s)
	{
		if (s is InputField f)
			return f.text;
		if (s is Dropdown d)
			return d.options.Count > d.value && d.value >= 0 ? d.value + ": " + d.options[d.value].text + " of " + string.Join(", ", d.options.Select(o => o.text)) : "";
		Text text = s.GetComponentInChildren<Text>();
		string label = text != null ? text.text : "";
		// Toggles add their state, e.g. "Sound [on]".
		return s is Toggle t ? label + (t.isOn ? " [on]" : " [off]") : label;
	}

	static string SpriteOf(GameObject go)
	{
		Image image = go.GetComponent<Image>();
		RawImage raw = go.GetComponent<RawImage>();
		// Reports a RawImage's texture in preference to an Image's sprite.
		if (raw != null && raw.texture != null)
			return " texture " + raw.texture.name;
		return image != null && image.sprite != null && image.sprite.texture != null ? " sprite " + image.sprite.texture.name : "";
	}
}
