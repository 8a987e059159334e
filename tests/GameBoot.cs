// Boots the game as the host example does (through its own scene set-up): a fresh engine, the game scene on the stand-in install, frames until the main menu.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Boots the game scene in-process and collects the screen lookups used by the Mech Lab and
/// piloting tests.
/// </summary>
public static class GameBoot
{
	public class Game
	{
		public Main main;
		public MainUI ui;
		public string dataFolder;
		public string SettingsFile { get { return Path.Combine(dataFolder, "unMech3Settings.json"); } }
	}

	static List<KeyValuePair<FieldInfo, object>> initialStatics;
	static string tempRoot;

	// The folder holding unMech3.sln.
	public static string RepoRoot
	{
		get
		{
			DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
			while (d != null && !File.Exists(Path.Combine(d.FullName, "unMech3.sln")))
				d = d.Parent;
			return d != null ? d.FullName : throw new DirectoryNotFoundException("unMech3.sln not found above " + AppContext.BaseDirectory);
		}
	}

	public static string Install { get { return Path.Combine(RepoRoot, "stubs", "mech3"); } }

	// A new empty folder for Application.dataPath/persistentDataPath (Data/ and Persistent/ inside it).
	public static string NewDataFolder()
	{
		// Only the first call in a process wipes the shared root, clearing folders left by earlier
		// runs. Later calls keep the folders of earlier boots.
		if (tempRoot == null)
		{
			tempRoot = Path.Combine(Path.GetTempPath(), "unMech3-tests");
			if (Directory.Exists(tempRoot))
				Directory.Delete(tempRoot, true);
		}
		string dir = Path.Combine(tempRoot, Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	// Resets the engine and the game's statics (as a new process would have them), builds the game scene and runs
	// frames until MainUI reaches stage Main (or the game quits, or maxFrames pass). dataFolder null: a new one.
	public static Game Boot(string dataFolder = null, string install = null, int maxFrames = 600)
	{
		// Statics are recorded or restored before RunInitializeMethods. The record thus holds
		// values from before any initialize method ran, and each boot starts from them.
		Engine.Reset();
		ResetStatics();
		dataFolder = dataFolder ?? NewDataFolder();
		// Both folders exist before the paths point at them, so the game starts on empty but
		// existing folders.
		Directory.CreateDirectory(Path.Combine(dataFolder, "Data"));
		Directory.CreateDirectory(Path.Combine(dataFolder, "Persistent"));
		Application.dataPath = Path.Combine(dataFolder, "Data");
		Application.persistentDataPath = Path.Combine(dataFolder, "Persistent");
		Engine.RunInitializeMethods(typeof(Main).Assembly);

		Program.BuildGameScene(install ?? Install);
		// First throws if the built scene holds no Main (or, below, no MainUI).
		Main main = Engine.allObjects.Select(o => o.GetComponent<Main>()).First(m => m != null);
		MainUI ui = Engine.allObjects.Select(o => o.GetComponent<MainUI>()).First(m => m != null);
		// Stops at whichever comes first. Boot returns even when stage Main was never reached, so
		// callers check the stage.
		for (int i = 0; i < maxFrames && !Engine.quitRequested && !(MainUI.mainUI != null && MainUI.mainUI.stage == MainUI.Stage.Main); i++)
			Engine.Frame();
		return new Game { main = main, ui = ui, dataFolder = dataFolder };
	}

	public static void Frames(int n)
	{
		// A quit stops the frames early.
		for (int i = 0; i < n && !Engine.quitRequested; i++)
			Engine.Frame();
	}

	// Active components of that type under a Canvas (what the UI shows).
	public static List<T> OnScreen<T>() where T : Component
	{
		return Engine.allObjects.Where(o => o.activeInHierarchy && o.GetComponentInParent<Canvas>() != null)
			.SelectMany(o => o.GetComponents<T>()).ToList();
	}

	// The button on screen whose text (its own or a child's) is label.
	public static Button ButtonLabelled(string label)
	{
		// Throws when no button carries the label. With several, the first in Engine.allObjects
		// order wins.
		return OnScreen<Button>().First(b => b.GetComponentsInChildren<Text>().Any(t => t.text == label));
	}

	// The dropdown on screen offering that option.
	public static Dropdown DropdownWith(string option)
	{
		return OnScreen<Dropdown>().First(d => d.options.Any(o => o.text == option));
	}

	// The game keeps catalogues and singletons in statics: the first boot records them, later boots put them back.
	static void ResetStatics()
	{
		if (initialStatics == null)
		{
			initialStatics = new List<KeyValuePair<FieldInfo, object>>();
			// Open generic types are skipped: their statics cannot be read. Literal fields have no
			// storage to restore.
			foreach (Type t in typeof(Main).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral)
						initialStatics.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
			// The first call only records; the statics still hold what the process started with.
			return;
		}
		foreach (KeyValuePair<FieldInfo, object> s in initialStatics)
		{
			if (!s.Key.IsInitOnly)
				s.Key.SetValue(null, s.Value);
			// The recorded object is the one the game filled later. Restoring the reference alone
			// would bring its later contents back, so collections are emptied in place. Strings
			// and arrays are left as they are, as are types with no parameterless Clear.
			if (s.Value is IEnumerable && !(s.Value is string) && !(s.Value is Array))
				s.Value.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(s.Value, null);
		}
	}
}
