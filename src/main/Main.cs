/*
 * Main is a Unity component that acts as the hub for reading the game's data files and building a
 * playable level from them. Start loads a settings JSON, makes the first instance the static
 * reader, loads sounds, interpreter scripts, mech textures and motions, fills the weapon vaults
 * and sets team relations. The LoadWorld coroutine then turns a cached ZRoot into node
 * GameObjects, meshes, materials, border tiles, AI nets and fog, and spawns the player and AI
 * mechs while reporting progress to MainUI. The static helpers turn parsed JSON nodes and meshes
 * into GameObjects, Meshes and Materials, and when mirrorData is set they negate X in a consistent
 * way. Start must run before any of the builders, because the default materials and layer masks
 * they use are assigned there.
 */
using Mech3AxInterop;
using Mech3DotNet;
using Mech3DotNet.Json;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class Main : MonoBehaviour
{
	#region Quick Settings
	public static float damageMultiplier = 1f;
	public static float appliedTorsoTwist = 10f;
	public static float torsoTwistMouseSens = 1f;
	public static float throttleAcc = 1.75f;
	public static float heatMultiplier = 10f;
	/// <summary>
	/// When true, loading reflects data across the plane X = 0. Motion translations, node
	/// translations, partition centres, vertices and normals have X negated, rotation axes are
	/// reflected, and triangle lists are reversed to keep faces outward. Vector3.Reflect(v,
	/// Vector3.right) turns (3, 1, 2) into (-3, 1, 2).
	/// </summary>
	public static bool mirrorData = true;
	#endregion

	#region Static
	/// <summary>
	/// Set to true for the whole of LoadWorld and DeleteWorld; worldID reports 0 while it is set.
	/// </summary>
	private static bool _loadingWorld = false;
	private NetBench _network = null;
	private NetWrapper _netBenchWrapper = null;

	private static LinkedList<JsonZmesh> _jsonMeshes;
	/// <summary>
	/// Start fills these through LayerMask.GetMask, so they hold bit masks rather than layer
	/// numbers. Until Start runs they are zero.
	/// </summary>
	public static LayerMask layer_noWalk;
	public static LayerMask layer_damageCollider;
	public static LayerMask layer_mech;

	/// <summary>
	/// Start creates these as instantiated copies of Resources materials. Node and mesh builders
	/// assign them, so they are null if those builders run before Start.
	/// </summary>
	public static Material defaultColored;
	public static Material defaultMaterial;
	public static Material defaultMaterialAlpha;
	public static Material dummyMaterial;

	private bool showNets;

	public static float temperature
	{
		// Returns the custom area's temperature, or 16 when there is none. cCustomArea is only
		// non-null while networked, so offline play always gets 16.
		get
		{
			if (reader.cCustomArea != null)
			{
				return reader.cCustomArea.temperature;
			}

			return 16f;
		}
	}

	public static bool loadingWorld
	{
		get { return _loadingWorld; }
	}

	public static int worldID
	{
		// Returns -1 when no reader is registered and 0 while loading or when no world is built.
		// Otherwise it returns the custom area's ID if one is set, and the number NameToWorldID
		// gives for cWorld if not.
		get
		{
			if (!loadingWorld)
			{
				if (reader != null)
				{
					if (reader.world != null)
					{
						if (reader.cCustomArea == null)
						{
							return NameToWorldID(reader.cWorld);
						}
						else
						{
							return reader.cCustomArea.ID;
						}
					}

					return 0;
				}

				return -1;
			}

			return 0;
		}
	}

	/// <summary>
	/// Fixed mapping of six world names to 1 through 6. Any other name, including null (which
	/// matches no case), gives 0.
	/// </summary>
	public static int NameToWorldID(string name)
	{
		switch (name)
		{
			case "c1":
				return 1;
			case "c2":
				return 2;
			case "c3":
				return 3;
			case "c4":
				return 4;
			case "c4b":
				return 5;
			case "t1":
				return 6;
		}

		return 0;
	}

	public NetBench network
	{
		// Looks up NetBench on this GameObject only while the cache is empty. If the component is
		// absent, the lookup repeats on every call.
		get
		{
			if (_network == null)
			{
				_network = gameObject.GetComponent<NetBench>();
			}

			return _network;
		}
	}

	public NetWrapper netBenchWrapper
	{
		// Returns null while not networked. The first networked call looks for a NetWrapper and
		// adds one to this GameObject if none exists.
		get
		{
			if (networked)
			{
				if (_netBenchWrapper == null)
				{
					_netBenchWrapper = gameObject.GetComponent<NetWrapper>();

					if (_netBenchWrapper == null)
					{
						_netBenchWrapper = gameObject.AddComponent<NetWrapper>();
					}
				}
				return _netBenchWrapper;
			}

			return null;
		}
	}

	public bool networked
	{
		// True only when a NetBench component is present and reports running.
		get
		{
			if (network != null)
			{
				return network.running;
			}

			return false;
		}
	}

	//quickly hack togglable invert Y
	public static bool invertY
	{
		// Falls back to false when no reader or settings are loaded. The setter below drops the
		// value in those cases, so a toggle before Start has no effect.
		get
		{
			if (reader != null)
			{
				if (reader.quickSettings != null)
				{
					return reader.quickSettings.invertY;
				}

				return false;
			}

			return false;
		}
		set
		{
			if (reader != null)
			{
				if (reader.quickSettings != null)
				{
					reader.quickSettings.invertY = value;
				}
			}
		}
	}

	public static LinkedList<JsonZmesh> jsonMeshes
	{
		// Created on first access so callers can always append without a null check.
		get
		{
			if (_jsonMeshes == null)
			{
				_jsonMeshes = new LinkedList<JsonZmesh>();
			}

			return _jsonMeshes;
		}
	}

	public static LayerMask layer_noWalknoDamage
	{
		get
		{
			// The three terms are combined with OR. Inverting twice undoes itself, so the value
			// returned is exactly that combined mask.
			int layerPot = (1 << (int)layer_noWalk);
			int layerDamage = (11 << (int)layer_damageCollider);
			int layerUI = (44);
			int mask = layerPot | layerUI | layerDamage;
			int flip = ~mask;

			return ~flip;
		}
	}

	public static LayerMask layer_WeaponCollidees
	{
		// Adds bit 0, Unity's Default layer, to the damage-collider mask.
		get { return (LayerMask)((int)layer_damageCollider | 1); }
	}

	private static EnginesReader _engines;
	public static EnginesReader engines
	{
		// Built once from the EngineWeightGyro text asset in Resources and then reused for the
		// rest of the session.
		get
		{
			if (_engines == null)
			{
				_engines = new EnginesReader();
				_engines.Load(Resources.Load("EngineWeightGyro") as TextAsset);
			}

			return _engines;
		}
	}

	private static CriticalsReader _rawBlueprints;
	public static CriticalsReader rawBlueprints
	{
		// Built once from the defaultCriticals text asset. Start copies its contents into vault
		// through AddToVault.
		get
		{
			if (_rawBlueprints == null)
			{
				_rawBlueprints = new CriticalsReader();
				_rawBlueprints.Load(Resources.Load("defaultCriticals") as TextAsset);
			}

			return _rawBlueprints;
		}
	}

	private LinkedList<Mech> _mechs;
	public LinkedList<Mech> mechs
	{
		get
		{
			if (_mechs == null)
			{
				_mechs = new LinkedList<Mech>();
			}

			return _mechs;
		}
	}

	private Mech _playerMech;
	public Mech playerMech
	{
		// The cached mech is kept only while it is still in Player control mode. Otherwise the
		// cache is cleared and the getter runs again, and that call scans mechs for the first
		// Player-mode entry. The result is null if none is found.
		get
		{
			if (_playerMech == null)
			{
				foreach (Mech m in mechs)
				{
					if (m.controlMode == Mech.ControlMode.Player)
					{
						_playerMech = m;
						break;
					}
				}
			}
			else
			{
				if (_playerMech.controlMode != Mech.ControlMode.Player)
				{
					_playerMech = null;
					_playerMech = playerMech;
				}
			}

			return _playerMech;
		}
		// Only a mech in Player control mode is accepted. Null clears the cache, and any other
		// value is ignored.
		set
		{
			if (value != null)
			{
				if (value.controlMode == Mech.ControlMode.Player)
				{
					_playerMech = value;
				}
			}
			else
			{
				_playerMech = null;
			}
		}
	}

	private static Main _reader;
	public static Main reader
	{
		get { return _reader; }
		// Write-once. After the first assignment, further sets are ignored, which is how Start
		// keeps a single active Main.
		set
		{
			if (_reader == null)
			{
				_reader = value;
			}
		}
	}
	private static Variant _lastMechlabVariant;
	/// <summary>
	/// LoadWorld reads the chassis and the variant for the player from this value, so it must be
	/// set before a world is loaded.
	/// </summary>
	public static Variant lastMechlabVariant
	{
		get { return _lastMechlabVariant; }
		set { _lastMechlabVariant = value; }
	}
	private LinkedList<TransformOperator> _tOperators;
	public LinkedList<TransformOperator> tOperators
	{
		get
		{
			if (_tOperators == null)
			{
				_tOperators = new LinkedList<TransformOperator>();
			}

			return _tOperators;
		}
	}

	/// <summary>
	/// Filled from the settings file in Start. cMap is the mission name, and LoadWorld reads its
	/// characters from index 6 onward to pick a waynet and an inout wall.
	/// </summary>
	public string mech3GameLocation;
	public string mech3ZbdLocation;
	public string cWorld;
	public string cMap;

	private CustomAreaData _cCustomArea;
	public CustomAreaData cCustomArea
	{
		// The area is only kept while networked. Offline, the getter clears the field and returns
		// null, and the setter ignores the value, so every custom-area branch is skipped.
		get
		{
			if (networked)
			{
				return _cCustomArea;
			}
			_cCustomArea = null;
			return _cCustomArea;
		}
		set
		{
			if (networked)
			{
				_cCustomArea = value;
			}
		}
	}

	public JSONNode mainReaderSoundDefs;
	public Wrapper.RawDataBlock[] _rawMechModelData;
	public Wrapper.RawDataBlock rawMechMaterialData;
	public Wrapper.RawDataBlock[] _rawMainReaderData;
	public Wrapper.RawDataBlock[] rawMechModelData
	{
		// On first use this loads mechlib.zbd through Wrapper, which leaves its blocks in the
		// static Wrapper.dataBlock. They are copied into this array so that later Wrapper reads do
		// not replace them. The block named "materials" is kept for MechMaterialDataSetup. If
		// Wrapper yields nothing, the field stays null and the load is tried again on the next
		// access.
		get
		{
			if (_rawMechModelData == null)
			{
				Wrapper.MechlibMain(null, mech3GameLocation + "/zbd/mechlib.zbd");
				if (Wrapper.dataBlock != null)
				{
					_rawMechModelData = new Wrapper.RawDataBlock[Wrapper.dataBlock.Count];
					Wrapper.dataBlock.CopyTo(_rawMechModelData, 0);
					foreach (Wrapper.RawDataBlock rd in _rawMechModelData)
					{
						if (rd.fileName == "materials")
						{
							rawMechMaterialData = rd;
							break;
						}
					}
				}
			}

			return _rawMechModelData;
		}
	}

	public Wrapper.RawDataBlock[] rawMainReaderData
	{
		// Loads reader.zbd in the same way on first use. It also parses the "sounds" entry into
		// mainReaderSoundDefs, so those definitions exist only after this getter has run once.
		get
		{
			if (_rawMainReaderData == null)
			{
				Wrapper.ReaderMain(null, mech3GameLocation + "/zbd/reader.zbd");
				if (Wrapper.dataBlock != null)
				{
					_rawMainReaderData = new Wrapper.RawDataBlock[Wrapper.dataBlock.Count];
					Wrapper.dataBlock.CopyTo(_rawMainReaderData, 0);

					mainReaderSoundDefs = JSONNode.Parse(Wrapper.GetBlockEntry(_rawMainReaderData, "sounds").dataAsText);
				}
			}

			return _rawMainReaderData;
		}
	}

	private static Vault _classicVault;
	private static Vault _vault;
	/// <summary>
	/// Filled in Start from weapons.zrd, with one blueprint per weapon and tech level. Both vaults
	/// are created on first access.
	/// </summary>
	public static Vault classicVault
	{
		get
		{
			if (_classicVault == null)
			{
				_classicVault = new Vault();
			}
			return _classicVault;
		}
	}

	public static Vault vault
	{
		get
		{
			if (_vault == null)
			{
				_vault = new Vault();
			}
			return _vault;
		}
	}

	/// <summary>
	/// Filled once by Start from the zbd folder and shared by every world that is loaded later.
	/// </summary>
	public Dictionary<string, ZSound> sounds;
	public ZInterp interp;
	public Dictionary<string, Motion<Vector3, Quaternion>> motions;

	#endregion
	private ZRoot _world;
	public ZRoot world { get { return _world; } set { if (value != _world) { _world = value; } } }

	#region Load Assets
	/// <summary>
	/// Builds a name-keyed dictionary of AudioClips. Each decoded wave goes through the callback,
	/// which keys it by file name without extension, so a later clip with the same name replaces an
	/// earlier one. Loose .wav files are read after the archive and therefore override archive
	/// sounds with matching names. maxSounds is only the starting capacity, not a limit.
	/// </summary>
	private static Dictionary<string, ZSound> LoadSounds(string zbdPath)
	{
		const int maxSounds = 1000;

		Dictionary<string, ZSound> sounds = new Dictionary<string, ZSound>(maxSounds);

		Sounds.ReadWaveCb callback = (filename, channels, frequency, samples) =>
			{
				string name = Path.GetFileNameWithoutExtension(filename);
				// The samples arrive interleaved, so the clip length in frames is samples divided
				// by channels. For example, 88200 stereo samples give 44100 frames.
				int length = samples.Length / channels;
				var clip = AudioClip.Create(name, length, channels, frequency, false);
				clip.SetData(samples, 0);
				sounds[name] = new ZSound
				{
					name = name,
					clip = clip,
					looped = false
				};
			};

		// soundsH.zbd is tried first. Any exception switches to soundsL.zbd, and if that also
		// throws, the exception reaches Start's catch.
		try
		{
			Sounds.ReadSoundsAsWav(Path.Combine(zbdPath, "soundsH.zbd"), false, callback);
		}
		catch
		{
			Sounds.ReadSoundsAsWav(Path.Combine(zbdPath, "soundsL.zbd"), false, callback);
		}

		string[] allFiles = Directory.GetFiles(zbdPath);
		foreach (string file in allFiles)
		{
			if (file.EndsWith(".wav"))
			{
				Sounds.ReadSoundAsWav(file, callback);
			}
		}

		return sounds;
	}

	/// <summary>
	/// Reads every script in interp.zbd into a dictionary wrapped by ZInterp. LoadWorld later runs
	/// "&lt;cWorld&gt;.gs" from it.
	/// </summary>
	private static ZInterp LoadInterp(string zbdPath)
	{
		Dictionary<string, InterpreterScript> scripts = Interp.ReadAsDict(Path.Combine(zbdPath, "interp.zbd"));
		return new ZInterp(scripts);
	}

	/// <summary>
	/// The path is zbdPath, then the mission folder when one is given, then fileName. For example,
	/// LoadWorld's call with "c1" reads zbd/c1/rtexture.zbd. Keys and ZTexture names are lowercased
	/// so that MaterialsFromJSON's lowercase lookups match. Two archive names that differ only in
	/// case make Add throw.
	/// </summary>
	public static Dictionary<string, ZTexture> LoadTextures(string zbdPath, string mission, string fileName)
	{
		string rtexture = zbdPath;
		if (mission != null)
		{
			rtexture = Path.Combine(rtexture, mission);
		}
		rtexture = Path.Combine(rtexture, fileName);

		Dictionary<string, Mech3DotNet.Texture> ts = Textures.Read(rtexture);

		Dictionary<string, ZTexture> outTexs = new Dictionary<string, ZTexture>(ts.Count);
		foreach (KeyValuePair<string, Mech3DotNet.Texture> x in ts)
		{
			ZTexture.AlphaMode alpha = ZTexture.AlphaMode.None;
			// Full and Simple alpha both map to AlphaMode.Full, which GetMaterial uses to choose
			// the transparent base material. Every other alpha mode maps to None.
			switch (x.Value.info.alpha)
			{
				case TextureAlpha.Full:
				case TextureAlpha.Simple:
					alpha = ZTexture.AlphaMode.Full;
					break;
				default:
					break;
			}
			// The 2x2 size is only a starting value, because LoadImage replaces the size and
			// pixels with those of the decoded image. Texture2D.name keeps the original case,
			// which GetMaterial's name switch depends on.
			Texture2D t2D = new Texture2D(2, 2);
			t2D.LoadImage(x.Value.data);
			t2D.name = x.Key;

			outTexs.Add(x.Key.ToLowerInvariant(), new ZTexture
			{
				name = x.Key.ToLowerInvariant(),
				alpha = alpha,
				texture = t2D
			});
		}

		return outTexs;
	}

	public Dictionary<string, Motion<Vector3, Quaternion>> LoadMotions(string zbdPath)
	{
		// The frames are changed in place. Every rotation is reordered by HackRotation, and when
		// mirrorData is set each translation has its X negated, matching how node and mesh data
		// are mirrored.
		Dictionary<string, Motion<Vector3, Quaternion>> ms = Motions<Vector3, Quaternion>.ReadMW(Path.Combine(zbdPath, "motion.zbd"));
		foreach (Motion<Vector3, Quaternion> m in ms.Values)
		{
			foreach (MotionPart<Vector3, Quaternion> p in m.parts)
			{
				foreach (MotionFrame<Vector3, Quaternion> f in p.frames)
				{
					f.rotation = HackRotation(f.rotation);
					if (mirrorData)
					{
						f.translation = Vector3.Reflect(f.translation, Vector3.right);
					}
				}
			}
		}

		return ms;
	}

	/// <summary>
	/// Logs the exception, then pauses play in the editor or quits a built player. Start relies on
	/// this to stop when assets fail to load.
	/// </summary>
	private static void DebugOrDie(Exception ex)
	{
		Debug.LogException(ex);
		if (Application.isEditor)
		{
			Debug.Break();
		}
		else
		{
			Application.Quit();
		}
	}
	#endregion

	#region Quick Data

	public QuickSettings quickSettings
	{
		get;
		set;
	}

	public void SaveSettings()
	{
		// Defaults are created only when no settings are loaded yet. They take the current game
		// path, the current world and the Shadowcat chassis.
		if (quickSettings == null)
		{
			quickSettings = new QuickSettings();

			quickSettings.mech3GameLocation = mech3GameLocation;
			quickSettings.map = cWorld;
			quickSettings.chassis = Mech.Chassis.Shadowcat;
		}

		string json = UnityEngine.JsonUtility.ToJson(quickSettings);

		// The file sits one folder above Application.dataPath, where Start looks for it.
		File.WriteAllText(Application.dataPath + "/../unMech3Settings.json", json);
	}
	#endregion

	private void Start()
	{
		// On first run a default file is written, so the read below always has something to parse.
		if (!File.Exists(Application.dataPath + "/../unMech3Settings.json"))
		{
			SaveSettings();
		}
		if (File.Exists(Application.dataPath + "/../unMech3Settings.json"))
		{
			quickSettings = JsonUtility.FromJson<QuickSettings>(File.ReadAllText(Application.dataPath + "/../unMech3Settings.json"));
			if (quickSettings != null)
			{
				mech3GameLocation = quickSettings.mech3GameLocation;
				mech3ZbdLocation = Path.Combine(mech3GameLocation, "zbd");
				cWorld = quickSettings.map;

				// The first Main becomes the reader and runs all of the setup. Any later Main
				// destroys its own GameObject.
				if (reader == null)
				{
					reader = this;
					// All four loads share one try block. The first failure skips the remaining
					// loads and calls DebugOrDie, but setup below this block still runs.
					try
					{
						reader.sounds = LoadSounds(mech3ZbdLocation);
						reader.interp = LoadInterp(mech3ZbdLocation);
						reader.mechTextures = LoadTextures(mech3ZbdLocation, null, "rmechtex.zbd");
						reader.motions = LoadMotions(mech3ZbdLocation);
					}
					catch (Exception ex)
					{
						DebugOrDie(ex);
					}
					layer_noWalk = LayerMask.GetMask(new string[] { "NonWalkable" });
					layer_damageCollider = LayerMask.GetMask(new string[] { "DamageCollider" });
					layer_mech = LayerMask.GetMask(new string[] { "Mech" });

					// Instantiate gives independent copies, so changes made at runtime do not
					// alter the project assets.
					defaultMaterial = Instantiate(Resources.Load("Materials/DefaultZ") as Material);
					defaultColored = Instantiate(Resources.Load("Materials/DefaultZ") as Material);
					defaultMaterialAlpha = Instantiate(Resources.Load("Materials/DefaultZ_Trans") as Material);
					dummyMaterial = Instantiate(Resources.Load("Materials/Dummy") as Material);

					// Reading rawMainReaderData here is what first loads reader.zbd.
					foreach (Wrapper.RawDataBlock block in rawMainReaderData)
					{
						if (block.fileName == "weapons.zrd")
						{
							// Each weapon is classified. A beam makes it a Laser. A salvo with any
							// lock-on or turn or pitch rate makes it a MissileLauncher, and a
							// salvo without them makes it a BulletCannon. Anything else is matched
							// by codename: Flamer, PPC or ERPPC, and GaussRifle. All other weapons
							// stay None and produce no blueprint.
							ZBallistic[] weapons = ZBallistic.ReadFromZRD(block.dataAsText);

							// IDs are handed out in order from 1. A weapon with both Clan and
							// Sphere mass entries uses two consecutive IDs. If the first weapon
							// has both, it gets 1 (Clan) and 2 (Sphere), and the next weapon
							// starts at 3.
							int nextId = 1;
							foreach (ZBallistic b in weapons)
							{
								CriticalBlueprint.SpecificType cType = CriticalBlueprint.SpecificType.None;

								if(b.beam != null)
								{
									cType = CriticalBlueprint.SpecificType.Laser;
								}

								else if(b.salvo != null)
								{
									if(b.lock_on != 0 || b.turn_rate != 0 || b.pitch_rate != 0)
									{
										cType = CriticalBlueprint.SpecificType.MissileLauncher;
									}
									else
									{
										cType = CriticalBlueprint.SpecificType.BulletCannon;
									}
								}

								else
								{
									switch(b.codename)
									{
										case "Flamer":
											cType = CriticalBlueprint.SpecificType.PlasmaCannon;
											break;

										case "ERPPC":
										case "PPC":
											cType = CriticalBlueprint.SpecificType.ParticleCannon;
											break;

										case "GaussRifle":
											cType = CriticalBlueprint.SpecificType.GaussCannon;
											break;
									}
								}

								// A weapon without mass data is skipped even if its type was
								// recognised.
								if(cType != CriticalBlueprint.SpecificType.None && b.mass != null)
								{
									if (b.mass.clan != null)
									{
										CriticalBlueprint c = new CriticalBlueprint();
										c.specificType = cType;
										c.weaponDfn = b;
										c.tech = CriticalBlueprint.Tech.Clan;
										c.id = nextId;
										c.NameFromWeaponDefCodename();

										classicVault.stockpile.Add(c.id, c);

										nextId++;
									}
									if (b.mass.sphere != null)
									{
										CriticalBlueprint c = new CriticalBlueprint();
										c.specificType = cType;
										c.weaponDfn = b;
										c.tech = CriticalBlueprint.Tech.Sphere;
										c.id = nextId;
										c.NameFromWeaponDefCodename();

										classicVault.stockpile.Add(c.id, c);

										nextId++;
									}
								}
							}

							// Only the first block named weapons.zrd is read.
							break;
						}
					}
					IFF blue = new IFF("Eridani Light Horse", "Mercenary", IFF.TeamType.Mercenary);
					IFF jag = new IFF("Smoke Jaguar", "Jaguar", IFF.TeamType.Clan);
					IFF falc = new IFF("Jade Falcon", "Falcon", IFF.TeamType.Clan);
					IFF wolf = new IFF("Wolf", "Wolf", IFF.TeamType.Clan);
					IFF gb = new IFF("Ghost Bear", "Ghost Bear", IFF.TeamType.Clan);
					IFF fed = new IFF("Federated Suns", "Federal", IFF.TeamType.InnerSphere);
					IFF lyra = new IFF("Lyran Commonwealth", "Lyran", IFF.TeamType.InnerSphere);
					IFF draco = new IFF("Draconis Combine", "Kuritan", IFF.TeamType.InnerSphere);
					IFF cape = new IFF("Capellan Confederation", "Capellan", IFF.TeamType.InnerSphere);
					IFF leag = new IFF("Free Worlds League", "Leaguer", IFF.TeamType.InnerSphere);
					IFF cstar = new IFF("Comstar", "Phone Operator", IFF.TeamType.InnerSphere);
					IFF pi = new IFF("Pirate", "Pirate", IFF.TeamType.Pirate);

					// Explicit pairings come first. The loops below then mark every InnerSphere
					// team as an enemy of each Clan team and make every team an enemy of each
					// Pirate team, and the line after the loops sets Wolf against Falcon.
					blue.SetBelligerance(jag, IFF.Belligerance.Enemy, true);
					draco.SetBelligerance(leag, IFF.Belligerance.Allied, true);
					draco.SetBelligerance(cape, IFF.Belligerance.Allied, true);
					draco.SetBelligerance(cstar, IFF.Belligerance.Allied, true);
					lyra.SetBelligerance(fed, IFF.Belligerance.Allied, true);
					lyra.SetBelligerance(cstar, IFF.Belligerance.Allied, true);
					cstar.SetBelligerance(blue, IFF.Belligerance.Allied, true);
					// The loops go over IFF.teams rather than the locals above, so the rules apply
					// to every team registered there at this point.
					foreach (IFF t in IFF.teams.Values)
					{
						if (t.teamType == IFF.TeamType.Clan)
						{
							foreach (IFF tt in IFF.teams.Values)
							{
								if (tt != t)
								{
									if (tt.teamType == IFF.TeamType.InnerSphere)
									{
										tt.SetBelligerance(t, IFF.Belligerance.Enemy, true);
									}
								}
							}
						}
						else if (t.teamType == IFF.TeamType.Pirate)
						{
							foreach (IFF tt in IFF.teams.Values)
							{
								tt.SetBelligerance(t, IFF.Belligerance.Enemy, true);
							}
						}
					}
					wolf.SetBelligerance(falc, IFF.Belligerance.Enemy, true);

					// The defaultCriticals blueprints go into vault, which is kept separate from
					// classicVault.
					rawBlueprints.AddToVault(vault);
				}
				else
				{
					Destroy(gameObject);
				}
			}
		}
	}

	#region Mech Material Data
	public ZMaterial[] mechMaterials;
	[Space]
	public Dictionary<string, ZTexture> mechTextures;

	/// <summary>
	/// Reading rawMechModelData loads mechlib.zbd on first use and sets rawMechMaterialData.
	/// Materials left over from an earlier call are destroyed before the array is rebuilt, so
	/// repeated world loads do not pile up Material objects. Textures are resolved against
	/// mechTextures, which Start loaded.
	/// </summary>
	public void MechMaterialDataSetup()
	{
		if (rawMechModelData != null)
		{
			if (mechMaterials != null)
			{
				foreach (ZMaterial zmat in mechMaterials)
				{
					if (zmat.finalMaterial != null)
					{
						Destroy(zmat.finalMaterial);
					}
				}
			}

			mechMaterials = MaterialsFromJSON(rawMechMaterialData.dataAsText, mechTextures);
		}
	}

	public void MoveToFirstAvailNavNode(GameObject t)
	{
		if (t != null)
		{
			// With a custom area, the first spawn point is used. If the area has no spawn points,
			// the position is left unchanged and the method still returns without looking at the
			// waynet.
			if (cCustomArea != null)
			{
				if (cCustomArea.spawnPoints != null && cCustomArea.spawnPoints.Length > 0)
				{
					Vector3 spawnPoint = cCustomArea.spawnPoints[0];

					t.transform.position = spawnPoint;
				}

				return;
			}

			else if (world.waynet != null)
			{
				AStar.Node startNode = null;
				// MSG_WAYNET_START is preferred, with MSG_MISSION_START as the fallback. If
				// neither exists, an error is logged and the object stays where it is.
				world.waynet.sortedNodes.TryGetValue("MSG_WAYNET_START", out startNode);
				if (startNode == null)
				{
					world.waynet.sortedNodes.TryGetValue("MSG_MISSION_START", out startNode);
				}

				if (startNode != null)
				{
					t.transform.position = startNode.position;
				}
				else
				{
					Debug.LogError("Start node not found in selected mission");
				}
			}

		}
	}

	public void MoveToRandomNode(GameObject t)
	{
		if (t != null)
		{
			if (cCustomArea != null)
			{
				if (cCustomArea.spawnPoints != null && cCustomArea.spawnPoints.Length > 0)
				{
					// Random.Range with int arguments excludes the upper bound, so the index
					// always falls within the array.
					Vector3 spawnPoint = cCustomArea.spawnPoints[UnityEngine.Random.Range(0, cCustomArea.spawnPoints.Length)];

					t.transform.position = spawnPoint;
				}

				return;
			}

			else if (world.waynet != null)
			{
				AStar.Node node = null;
				if (world.waynet.sortedNodes.Values.Count > 0)
				{
					// Picks any waynet node at random. ElementAt walks the dictionary, so the cost
					// grows with the node count. MSG_MISSION_START is tried only when the
					// dictionary is empty.
					node = world.waynet.sortedNodes.ElementAt(UnityEngine.Random.Range(0, world.waynet.sortedNodes.Count)).Value;
				}

				if (node == null)
				{
					world.waynet.sortedNodes.TryGetValue("MSG_MISSION_START", out node);
				}

				if (node != null)
				{
					t.transform.position = node.position;
				}
				else
				{
					Debug.LogError("Start node not found in selected mission");
				}
			}

		}
	}
	#endregion

	public MainUI ui
	{
		get { return MainUI.mainUI; }
	}

	public IEnumerator LoadWorld()
	{
		// This is a coroutine. Each yield return null lets a frame render so the progress bar,
		// which advances in eighths, is shown between the heavy steps.
		_loadingWorld = true;

		ui.ProgressLoadingBar(0f);
		yield return null;

		// Worlds are cached by name. Textures, materials, meshes and reg_ionet are loaded only
		// when missing, so loading the same world again reuses them.
		world = ZRoot.GetCachedOrNew(cWorld);

		if (cCustomArea == null)
		{
			world.missionName = cMap;
		}
		else
		{
			// A custom area drops the mission, which makes the waynet branch below skip because
			// readerMFile is null.
			world.missionName = null;
			world.readerMFile = null;
		}

		if (world.manifestTextures == null)
		{
			world.manifestTextures = LoadTextures(reader.mech3ZbdLocation, cWorld, "rtexture.zbd");
		}

		if (world.materials == null)
		{
			// Materials resolve texture names against this world's manifest textures, so the
			// manifest has to be loaded first.
			world.materials = MaterialsFromJSON(world.materialsJS, world.manifestTextures);
		}

		//loads all autogenerated gameobjects
		//also creates ZNodes
		GenerateWorldNodes();
		ui.ProgressLoadingBar(0.125f);
		yield return null;

		GenerateWorldMeshes();
		ui.ProgressLoadingBar(0.25f);
		yield return null;

		// QuickWorldSeams copies the partition centres that node generation created and parented
		// under the World node.
		QuickWorldSeams();
		ui.ProgressLoadingBar(0.375f);
		yield return null;

		AnimDef.SetupWorldAnimMachine();
		vault.RecacheWeaponGraphics();
		ui.ProgressLoadingBar(0.5f);
		yield return null;

		try
		{
			// The region net is loaded once per cached world. Missing data is logged and loading
			// continues.
			if (world.reg_ionet == null)
			{
				world.reg_ionet = ZRoot.LoadNetPath(world.rawWorldReaderData, "reg_ionet_" + cWorld);
				world.reg_ionet.netType = AStar.Net.NetType.Region;
			}
		}
		catch
		{
			Debug.LogError("Expected reg_ionet data not found in this mission.");
		}

		world.ReloadAINets(AStar.Net.NetType.AINet);
		world.ReloadAINets(AStar.Net.NetType.Region);

		if (world.readerMFile != null && cMap != null)
		{
			//m1  m2  mia1  m4  mb1  x_data  x_data2  x_data3  x_auto

			string wayNetNumber = null;
			// The characters from index 6 onward decide which waynet is used. For example, "m4"
			// gives waynet_4, "ia2" gives waynet_ia2 and "mp3" gives waynet_mp3. "mb1" starts with
			// "m", but "b1" does not parse as a number, so it falls to the default net below.
			if (cMap.Length > 6)
			{
				string suffix = cMap.Substring(6);

				if (suffix.Length >= 2)
				{
					string missionType = suffix.Substring(0, 2);
					switch (missionType)
					{
						case "ia":
						case "mp":
							int miaNum = -1;
							// TryParse leaves 0 on failure, so the value is reset to -1 to mark
							// the failure. A parsed value of -1 is treated as a failure as well.
							if (!Int32.TryParse(suffix.Substring(2), out miaNum)) miaNum = -1;
							if (miaNum != -1)
							{
								wayNetNumber = missionType + miaNum.ToString();
							}
							break;

						default:
							if (suffix.Substring(0, 1) == "m")
							{
								int mNum = -1;
								if (!Int32.TryParse(suffix.Substring(1), out mNum)) mNum = -1;
								if (mNum != -1)
								{
									wayNetNumber = mNum.ToString();
								}
							}
							break;
					}
				}
			}

			if (wayNetNumber != null)
			{
				world.waynet = ZRoot.LoadNetPath(world.rawWorldReaderData, "waynet_" + wayNetNumber);
				if (world.waynet != null)
				{
					world.waynet.netType = AStar.Net.NetType.WayNet;
					foreach (AStar.Node node in world.waynet.nodes)
					{
						// A marker GameObject, scaled by 5, is placed at each waynet node. When
						// node 0 exists, the markers are parented to it with their world positions
						// kept.
						GameObject pointOb = new GameObject("OP Point "+node.name);
						pointOb.transform.localScale = Vector3.one * 5;
						pointOb.transform.position = node.position;
						if (world.nodes.ContainsKey(0)) pointOb.transform.SetParent(world.nodes[0].unityOb.transform, true);
					}
				}
				else
				{
					Debug.LogError("Expected waynet data not found in this mission.");
				}
			}
			else
			{
				// Without a waynet number, a two-node net is built at the origin. The first node
				// is named MSG_WAYNET_START, so both the spawn lookups and the enemy placement,
				// which uses the last node, end up at the origin.
				world.waynet = new AStar.Net();
				world.waynet.netType = AStar.Net.NetType.WayNet;
				world.waynet.nodes.AddLast(new AStar.Node(world.waynet, Vector3.zero) { name = "MSG_WAYNET_START" });
				world.waynet.nodes.AddLast(new AStar.Node(world.waynet, Vector3.zero));
			}

		}

		try
		{
			JSONNode JSONworld = JSONNode.Parse(Wrapper.GetBlockEntry(world.rawWorldReaderData, "world").dataAsText);
			if (JSONworld != null)
			{
				string basicMissionAnimCallName = "start_single_player";
				string truncatedMissionName = string.Empty;
				// c4b reads fog under "m4" and t1 under an empty prefix (paths such as
				// "/fog/color"), with the training start animation. Every other world uses "m1".
				// The animations tried are the base name, and the base name with "_" and the
				// prefix appended, such as "start_single_player_m1".
				switch (cWorld)
				{
					case "c4b":
						truncatedMissionName = "m4";
						break;

					case "t1":
						basicMissionAnimCallName = "start_training";
						break;

					default:
						truncatedMissionName = "m1";
						break;

				}

				AnimDef generic = null;
				AnimDef specific = null;

				world.worldAnimation.TryGetValue(basicMissionAnimCallName, out generic);
				world.worldAnimation.TryGetValue(basicMissionAnimCallName + "_" + truncatedMissionName, out specific);

				if (generic != null)
				{
					generic.ReInit(AnimDef.AnimActivation.OnCall, false);
				}

				if (specific != null)
				{
					specific.ReInit(AnimDef.AnimActivation.OnCall, false);
				}

				// ZRDnode looks these paths up under the first child of the world block. If any
				// lookup or the parse fails, the catch below logs it, and the fog settings after
				// the failing line are not applied.
				JSONNode fogCol = ZMechDFN.ZRDnode(JSONworld[0], truncatedMissionName + "/fog/color");
				JSONNode fogRange = ZMechDFN.ZRDnode(JSONworld[0], truncatedMissionName + "/fog/range");
				JSONNode fogHeight = ZMechDFN.ZRDnode(JSONworld[0], truncatedMissionName + "/fog/altitude");

				Shader.SetGlobalColor("_FogColorOriginal", new Color(fogCol[0], fogCol[1], fogCol[2], 1));
				Shader.SetGlobalColor("_FogColor", new Color(fogCol[0], fogCol[1], fogCol[2], 1));
				// Mission fog always starts at 0 and ends at the second value of the range, and
				// the fog colour also becomes the camera's background colour.
				Shader.SetGlobalFloat("_FogStart", 0f);
				Shader.SetGlobalFloat("_FogEnd", fogRange[1]);
				Shader.SetGlobalVector("_FogAltitude", new Vector2(fogHeight[0], fogHeight[1]));

				if (Camera.main != null)
				{
					Camera.main.backgroundColor = new Color(fogCol[0], fogCol[1], fogCol[2], 1);
				}
			}
		}
		catch
		{
			Debug.LogError("Expected fog data not found in this mission.");
		}

		if (cCustomArea != null)
		{
			// Custom area values replace the mission fog that was just set. The colour is replaced
			// only when customFog is on.
			Shader.SetGlobalFloat("_FogStart", cCustomArea.fogStart);
			Shader.SetGlobalFloat("_FogEnd", cCustomArea.fogEnd);
			Shader.SetGlobalVector("_FogAltitude", new Vector2(cCustomArea.fogHeightStart, cCustomArea.fogHeightEnd));
			if (cCustomArea.customFog)
			{
				Shader.SetGlobalColor("_FogColor", new Color(cCustomArea.cFog.x, cCustomArea.cFog.y, cCustomArea.cFog.z, 1f));
			}

			if (cCustomArea.customAmbient)
			{
				RenderSettings.ambientLight = new Color(cCustomArea.cAmb.x, cCustomArea.cAmb.y, cCustomArea.cAmb.z, 1);
			}

			if (cCustomArea.customSun)
			{
				Debug.Break();

				ZNode sunnode = null;
				world.rootNodes.TryGetValue("Light", out sunnode);

				if (sunnode != null)
				{
					sunnode.light.color = cCustomArea.cSun;
					sunnode.unityOb.GetComponent<Light>().color = new Color(sunnode.light.color.x, sunnode.light.color.y, sunnode.light.color.z, 1f);
				}
			}
		}

		// Only the first node named "horizon" that has a GameObject gets the Horizon component.
		foreach (ZNode node in world.nodes.Values)
		{
			if (node.unityOb != null && node.name == "horizon")
			{
				node.unityOb.AddComponent<Horizon>();
				break;
			}
		}

		//Hide inout gameObject
		foreach (ZNode node in world.nodes.Values)
		{
			if (node.unityOb != null && node.name == cWorld)
			{
				// The "inout" child of the node named after the world is always deactivated.
				// Before that, the mission's own wall (found by a case-insensitive search) is
				// passed to InOut.Compute.
				Transform walls = FindByName(node.unityOb.transform, "inout");
				if (walls != null)
				{
					Transform wall = null;
					if (cMap != null)
					{
						switch (cWorld)
						{
							case "t1":
								wall = FindByName(node.unityOb.transform, "inoutt");
								break;

							default:
								// Uses the characters from index 6 onward, or an empty string when
								// cMap is shorter. For example, a suffix of "m4" looks for
								// "inoutm4".
								wall = FindByName(node.unityOb.transform, "inout" + cMap.Substring(Mathf.Min(6, cMap.Length)));
								break;
						}
					}

					if (wall != null) InOut.Compute(wall);
					walls.gameObject.SetActive(false);
				}

				break;
			}
		}

		try
		{
			// Runs the script named after the world, such as "c1.gs". Any failure is logged and
			// loading carries on.
			interp.Process(string.Format("{0}.gs", cWorld));
		}
		catch
		{
			Debug.LogError("Could not process Interp.");
		}

		ui.ProgressLoadingBar(0.625f);
		yield return null;

		// Mech materials are rebuilt here so they exist before any mech is spawned.
		MechMaterialDataSetup();

		ui.ProgressLoadingBar(0.75f);
		yield return null;
		{
			//spawn player
			GameObject playerOb = new GameObject("Mech");
			// The player is positioned before the Mech component is added, and quickSettings
			// records the chassis so the file name written at the end of loading matches it.
			MoveToFirstAvailNavNode(playerOb);
			Mech player = playerOb.AddComponent<Mech>();
			quickSettings.chassis = lastMechlabVariant.chassis;
			player.variant = lastMechlabVariant;
			player.chassis = lastMechlabVariant.chassis;

			// Offline, the player uses team key 0. Networked, the team comes from
			// quickSettings.team.
			if (!networked)
			{
				player.iff = IFF.teams[0];
			}
			else
			{
				player.iff = IFF.teams[quickSettings.team];
			}

			player.SetUp();
		}

		ui.ProgressLoadingBar(1f);

		if (!networked)
		{
			MainUI.MechLab.ReadAllVariants();

			// Offline skirmish: six rounds, each adding an AI escort next to the start node,
			// unless U is held, and one enemy by the last waynet node. Each pair is set to target
			// the other. With U held, the enemies start with a null target.
			for (int j = 1; j < 7; j++)
			{
				Mech host = null;
				if (!Input.GetKey(KeyCode.U))
				{
					GameObject allyOb = new GameObject("Mech");

					if (world.waynet != null)
					{
						AStar.Node startNode = null;
						world.waynet.sortedNodes.TryGetValue("MSG_WAYNET_START", out startNode);
						if (startNode == null)
						{
							world.waynet.sortedNodes.TryGetValue("MSG_MISSION_START", out startNode);
						}

						if (startNode != null)
						{
							allyOb.transform.position = startNode.position;
						}
						else
						{
							Debug.LogError("Start node not found in selected mission");
						}
					}

					// The offset is random within 20 units in X and Z and 10 units up, measured in
					// the object's local space.
					allyOb.transform.Translate(new Vector3(UnityEngine.Random.Range(-20f, 20f), 10, UnityEngine.Random.Range(-20f, 20f)), Space.Self);
					Mech ally = allyOb.AddComponent<Mech>();
					Dictionary<string, Variant> variants = MainUI.MechLab.allVariants[Mech.randomValidChassis];
					// Chooses a random variant of Mech.randomValidChassis. The cast requires each
					// stored Variant to be a VariantMini.
					VariantMini variant = (VariantMini)variants.ElementAt(UnityEngine.Random.Range(0, variants.Values.Count)).Value;
					ally.variant = variant;
					ally.controlMode = Mech.ControlMode.AI;
					ally.iff = playerMech.iff;
					ally.task.taskType = Mech.Task.TaskType.Escort;

					ally.SetUp();

					host = ally;
				}

				for (int i = 0; i < 1; i++)
				{
					GameObject enemyOb = new GameObject("Mech");

					if (world.waynet != null)
					{
						try
						{
							// If the net has no nodes, Last is null and the exception is
							// swallowed, so the enemy stays at the origin before its random
							// offset.
							enemyOb.transform.position = world.waynet.nodes.Last.Value.position;
						}
						catch
						{

						}
					}

					enemyOb.transform.Translate(new Vector3(UnityEngine.Random.Range(-20f, 20f), 10, UnityEngine.Random.Range(-20f, 20f)), Space.Self);
					Mech enemy = enemyOb.AddComponent<Mech>();
					Dictionary<string, Variant> variants = MainUI.MechLab.allVariants[Mech.randomValidChassis];
					VariantMini variant = (VariantMini)variants.ElementAt(UnityEngine.Random.Range(0, variants.Values.Count)).Value;
					enemy.variant = variant;
					enemy.controlMode = Mech.ControlMode.AI;
					enemy.iff = IFF.teams[1];
					enemy.task.taskType = Mech.Task.TaskType.EngageAtWill;

					enemy.target = host;

					enemy.SetUp();

					if (host != null)
					{
						host.target = enemy;
						host.task.taskType = Mech.Task.TaskType.EngageAtWill;
					}
				}
			}
		}

		// Saves the player's variant as JSON under persistentDataPath, for example
		// "LastShadowcat.json" for that chassis.
		File.WriteAllText(Application.persistentDataPath + "/Last" + quickSettings.chassis.ToString() + ".json", JsonUtility.ToJson((VariantMini)playerMech.variant, true));

		// The UI moves on only if it is still waiting in the LoadWorld stage.
		if (ui != null && ui.stage == MainUI.Stage.LoadWorld)
		{
			ui.stage = MainUI.Stage.WorldReady;
		}

		// loadingWorld stays true for one more second after the world is ready, so worldID keeps
		// reporting 0 until then.
		yield return new WaitForSeconds(1f);
		_loadingWorld = false;

		yield return null;
	}

	public void DeleteWorld()
	{
		// Every mech is deleted and the list cleared before the world's node data and animations
		// are dropped, and loadingWorld is set for the duration.
		_loadingWorld = true;
		foreach (Mech m in mechs)
		{
			m.Del(false);
		}
		mechs.Clear();

		if (world != null)
		{
			world.ClearNodeData();
			world.worldAnimation = null;
			world = null;
		}

		_loadingWorld = false;
	}


	#region MISC WIP APPLICATIONS

	private void Update()
	{
		if (networked && netBenchWrapper != null)
		{
		}

		// Escape quits only when no MainUI exists. Holding F4 runs time at a quarter of normal
		// speed.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (MainUI.mainUI == null)
			{
				Application.Quit();
			}
		}

		if (Input.GetKey(KeyCode.F4))
		{
			Time.timeScale = 0.25f;
		}
		else
		{
			Time.timeScale = 1f;
		}

		if (playerMech != null)
		{
			// U builds a path for the player, once and only when it has none, from its current
			// position using the AI net closest to the main camera.
			if (Input.GetKeyDown(KeyCode.U))
			{
				if (playerMech.path == null)
				{
					AStar.Net closeTarget = AStar.ClosestToPoint(world.aiNets, Camera.main.transform.position, true);
					if (closeTarget != null)
					{
						playerMech.path = new AStar.Path(playerMech.mNode.gameObject, 20);
						playerMech.path.BuildPath(playerMech.mNode.gameObject.transform.position, Vector3.zero, closeTarget);
					}
				}
			}
		}

		// With showNets on, the region net, every AI net and every region net are drawn each
		// frame.
		if (world != null && showNets)
		{
			if (world.reg_ionet != null)
			{
				world.reg_ionet.DebugDisplay();
			}
			foreach (AStar.Net n in world.aiNets)
			{
				n.DebugDisplay();
			}
			foreach (AStar.Net n in world.regions)
			{
				n.DebugDisplay();
			}
		}
	}


	#endregion

	#region Misc

	/// <summary>
	/// Divides each component by the four-component length. For example, (0, 0, 0, 2) becomes (0,
	/// 0, 0, 1). A zero quaternion gives non-finite components.
	/// </summary>
	public static Quaternion GetNormalized(Quaternion q)
	{
		float normalization = 1f / Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
		return new Quaternion(q.x * normalization, q.y * normalization, q.z * normalization, q.w * normalization);
	}

	public static Quaternion HackRotation(Quaternion rotation)
	{
		// Moves each component down one slot. The stored x becomes w, and y, z and w become x, y
		// and z.
		rotation = new Quaternion(rotation.y, rotation.z, rotation.w, rotation.x);
		if (mirrorData)
		{
			// With mirroring on, the rotation axis has its y and then its z negated, with the
			// angle unchanged each time.
			float angle;
			Vector3 axis;
			rotation.ToAngleAxis(out angle, out axis);
			axis.y *= -1;
			axis = axis.normalized;
			rotation = Quaternion.AngleAxis(angle, axis);

			rotation.ToAngleAxis(out angle, out axis);
			axis.z *= -1;
			axis = axis.normalized;
			rotation = Quaternion.AngleAxis(angle, axis);
		}
		return rotation;
	}

	/// <summary>
	/// Builds a legacy AnimationClip with seven linear curves for each motion part: local position
	/// x, y and z, and rotation x, y, z and w. Returns null when either argument is null.
	/// </summary>
	public static AnimationClip GenerateClip(Motion<Vector3, Quaternion> motion, Transform hierarchy)
	{
		if (motion == null || hierarchy == null)
		{
			return null;
		}

		AnimationClip clip = new AnimationClip();
		clip.legacy = true;

		foreach (MotionPart<Vector3, Quaternion> part in motion.parts)
		{
			// Parts are matched by a case-insensitive name search beneath the hierarchy, and parts
			// with no matching transform are left out.
			Transform trans = FindByName(hierarchy, part.name);
			if (trans == null)
			{
				continue;
			}

			// The curve path is the chain of names from just below the hierarchy root down to the
			// target, such as "hip/leg". The root itself gets an empty path.
			string path = string.Empty;
			if (trans != hierarchy)
			{
				List<string> names = new List<string>();
				Transform t = trans;
				names.Add(t.name);
				while (t.parent != null && t.parent != hierarchy)
				{
					t = t.parent;
					names.Add(t.name);
				}

				names.Reverse();
				path = string.Join("/", names.ToArray());
			}
			int length = part.frames.Count;
			Keyframe[] keysX = new Keyframe[length];
			Keyframe[] keysY = new Keyframe[length];
			Keyframe[] keysZ = new Keyframe[length];

			Keyframe[] keysQX = new Keyframe[length];
			Keyframe[] keysQY = new Keyframe[length];
			Keyframe[] keysQZ = new Keyframe[length];
			Keyframe[] keysQW = new Keyframe[length];

			for (int i = 0; i < length; i++)
			{
				// Frames are spread over [0, 1). Four frames land at 0, 0.25, 0.5 and 0.75, so the
				// clip ends at its last key.
				float time = i * 1f / length;

				keysX[i].value = part.frames[i].translation.x;
				keysX[i].time = time;

				keysY[i].value = part.frames[i].translation.y;
				keysY[i].time = time;

				keysZ[i].value = part.frames[i].translation.z;
				keysZ[i].time = time;

				keysQX[i].value = part.frames[i].rotation.x;
				keysQX[i].time = time;

				keysQY[i].value = part.frames[i].rotation.y;
				keysQY[i].time = time;

				keysQZ[i].value = part.frames[i].rotation.z;
				keysQZ[i].time = time;

				keysQW[i].value = part.frames[i].rotation.w;
				keysQW[i].time = time;
			}

			AnimationCurve curveX = new AnimationCurve(keysX);
			AnimationCurve curveY = new AnimationCurve(keysY);
			AnimationCurve curveZ = new AnimationCurve(keysZ);

			AnimationCurve curveQX = new AnimationCurve(keysQX);
			AnimationCurve curveQY = new AnimationCurve(keysQY);
			AnimationCurve curveQZ = new AnimationCurve(keysQZ);
			AnimationCurve curveQW = new AnimationCurve(keysQW);

			SetCurveLinear(curveX);
			SetCurveLinear(curveY);
			SetCurveLinear(curveZ);
			SetCurveLinear(curveQX);
			SetCurveLinear(curveQY);
			SetCurveLinear(curveQZ);
			SetCurveLinear(curveQW);

			clip.SetCurve(path, typeof(Transform), "localPosition.x", curveX);
			clip.SetCurve(path, typeof(Transform), "localPosition.y", curveY);
			clip.SetCurve(path, typeof(Transform), "localPosition.z", curveZ);
			clip.SetCurve(path, typeof(Transform), "localRotation.x", curveQX);
			clip.SetCurve(path, typeof(Transform), "localRotation.y", curveQY);
			clip.SetCurve(path, typeof(Transform), "localRotation.z", curveQZ);
			clip.SetCurve(path, typeof(Transform), "localRotation.w", curveQW);
		}

		return clip;
	}

	/// <summary>
	/// Sets each key's tangents to the slope of the straight line to its neighbour, giving linear
	/// interpolation. The first key's in-tangent and the last key's out-tangent stay 0. For keys
	/// (0,0), (0.5,1) and (1,1), the middle key gets in 2 and out 0.
	/// </summary>
	public static void SetCurveLinear(AnimationCurve curve)
	{
		for (int i = 0; i < curve.keys.Length; i++)
		{
			float inTangent = 0;
			float outTangent = 0;
			bool inTangentSet = false;
			bool outTangentSet = false;
			Vector2 point1;
			Vector2 point2;
			Vector2 deltaPoint;
			Keyframe key = curve[i];

			if (i == 0)
			{
				inTangentSet = true;
			}

			if (i == curve.keys.Length - 1)
			{
				outTangentSet = true;
			}

			if (!inTangentSet)
			{
				point1.x = curve.keys[i - 1].time;
				point1.y = curve.keys[i - 1].value;
				point2.x = curve.keys[i].time;
				point2.y = curve.keys[i].value;

				deltaPoint = point2 - point1;

				inTangent = deltaPoint.y / deltaPoint.x;
			}
			if (!outTangentSet)
			{
				point1.x = curve.keys[i].time;
				point1.y = curve.keys[i].value;
				point2.x = curve.keys[i + 1].time;
				point2.y = curve.keys[i + 1].value;

				deltaPoint = point2 - point1;

				outTangent = deltaPoint.y / deltaPoint.x;
			}


			key.inTangent = inTangent;
			key.outTangent = outTangent;
			// Keyframe is a struct, so the edited copy has to be written back with MoveKey.
			curve.MoveKey(i, key);
		}
	}

	/// <summary>
	/// Depth-first, case-insensitive exact name match. The parent itself is checked first, and the
	/// first match in child order is returned, or null if none.
	/// </summary>
	public static Transform FindByName(Transform parent, string name)
	{
		Transform ret = null;
		if (parent.gameObject.name.ToLowerInvariant() == name.ToLowerInvariant())
		{
			ret = parent;
		}
		else
		{
			foreach (Transform trans in parent)
			{
				Transform childRet = FindByName(trans, name);
				if (childRet != null)
				{
					ret = childRet;
					break;
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Works the same way as FindByName but accepts any name containing the search text, ignoring
	/// case.
	/// </summary>
	public static Transform FindContainingName(Transform parent, string name)
	{
		Transform ret = null;
		if (parent.gameObject.name.ToLowerInvariant().Contains(name.ToLowerInvariant()))
		{
			ret = parent;
		}
		else
		{
			foreach (Transform trans in parent)
			{
				Transform childRet = FindContainingName(trans, name);
				if (childRet != null)
				{
					ret = childRet;
					break;
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Returns the closest point on the segment, clamped to its ends. With origin (0,0,0), end
	/// (10,0,0) and point (15,3,0), the dot product 15 is clamped to 10, giving (10,0,0). A
	/// zero-length segment normalizes to a zero direction and returns origin.
	/// </summary>
	public static Vector3 ProjectOnLine(Vector3 origin, Vector3 end, Vector3 point)
	{
		Vector3 direction = end - origin;
		float distance = direction.magnitude;
		direction.Normalize();

		Vector3 toPoint = point - origin;
		float dot = Vector3.Dot(toPoint, direction);
		dot = Mathf.Clamp(dot, 0f, distance);
		return origin + direction * dot;
	}

	/// <summary>
	/// Vector3.Angle gives 0 to 180 degrees, and the result is negated when a×b points along n. For
	/// a = right, b = forward and n = up, the cross product is (0,-1,0), so the result is +90.
	/// </summary>
	public static float SignedVectorAngle(Vector3 a, Vector3 b, Vector3 n)
	{
		float angle = Vector3.Angle(a, b);
		Vector3 cross = Vector3.Cross(a, b);

		if (Vector3.Dot(n, cross) > 0)
		{
			angle = -angle;
		}

		return angle;
	}

	public static void SetLayerRecursively(GameObject obj, int newLayer)
	{
		if (null == obj)
		{
			return;
		}

		obj.layer = newLayer;

		foreach (Transform child in obj.transform)
		{
			if (null == child)
			{
				continue;
			}
			SetLayerRecursively(child.gameObject, newLayer);
		}
	}

	/// <summary>
	/// An object goes to layer 8 when its renderer's bounds volume is below the limit. For example,
	/// 4×4×4 = 64 is below 125. Objects without a Renderer count as infinite volume and are left
	/// unchanged, but their children are still checked.
	/// </summary>
	public static void ConvertToNonWalkable(GameObject obj, float volumeLimit = 125)
	{
		if (obj != null)
		{
			Renderer r = obj.GetComponent<Renderer>();

			float vol = Mathf.Infinity;

			if (r != null)
			{
				vol = r.bounds.size.x * r.bounds.size.y * r.bounds.size.z;
			}
			if (vol < volumeLimit)
			{
				obj.layer = 8;
			}
			foreach (Transform child in obj.transform)
			{
				ConvertToNonWalkable(child.gameObject, volumeLimit);
			}
		}
	}

	/// <summary>
	/// Numbers Object3D nodes depth-first, parent before children, starting at ind, and returns the
	/// last number used. A root with children A (which has child A1) and B is numbered root 0, A 1,
	/// A1 2, B 3, and returns 3.
	/// </summary>
	public static int GenerateObject3DNodeIndices(ZNode n, int ind)
	{
		if (n != null)
		{
			n.realIndex = ind;
			if (n.object3D != null)
			{
				foreach (object ptr in n.object3D.children)
				{
					if (ptr is ZNode)
					{
						ind++;
						ind = GenerateObject3DNodeIndices(ptr as ZNode, ind);
					}
				}
			}
		}

		return ind;
	}

	public static void ApplyObject3DMeshes(ZNode n, ZMesh[] meshArray, ZMaterial[] useTheseMaterials = null)
	{
		if (n != null)
		{
			if (n.object3D != null)
			{
				// mesh_index -1 means the node has no mesh. The default material goes on first and
				// is replaced by a per-submesh array when materials are supplied.
				if (n.object3D.mesh_index != -1 && n.unityOb != null)
				{
					var meshFilter = n.unityOb.GetComponent<MeshFilter>();

					if (meshFilter == null)
					{
						meshFilter = n.unityOb.AddComponent<MeshFilter>();
					}

					meshFilter.sharedMesh = meshArray[n.object3D.mesh_index].finalMesh;

					var mRend = n.unityOb.GetComponent<MeshRenderer>();
					if (mRend == null)
					{
						mRend = n.unityOb.AddComponent<MeshRenderer>();
					}
					mRend.material = defaultMaterial;

					if (useTheseMaterials != null)
					{
						if (n.object3D.mesh_index != -1)
						{
							if (meshArray[n.object3D.mesh_index].subMeshMaterialIndices != null)
							{
								Material[] mats = new Material[meshArray[n.object3D.mesh_index].subMeshMaterialIndices.Count];

								int ind = 0;
								foreach (int k in meshArray[n.object3D.mesh_index].subMeshMaterialIndices)
								{
									// A bad material index is logged and leaves that submesh slot
									// null.
									try
									{
										mats[ind] = useTheseMaterials[k].finalMaterial;
									}
									catch
									{
										Debug.LogError("Incorrect Object3D Mesh material index.");
									}
									ind++;
								}

								n.unityOb.GetComponent<MeshRenderer>().materials = mats;
							}

						}
					}
				}

				// The method then recurses into child nodes, whether or not this node got a mesh.
				foreach (object child in n.object3D.children)
				{
					if (child is ZNode)
					{
						ApplyObject3DMeshes(child as ZNode, meshArray, useTheseMaterials);
					}
				}
			}
		}
	}

	/// <summary>
	/// Turns a JSON material array into ZMaterials in the same order, with realIndex matching the
	/// array position. Returns null when the JSON is null. An entry can carry both a Textured and a
	/// Colored part.
	/// </summary>
	public static ZMaterial[] MaterialsFromJSON(string materialsJS, Dictionary<string, ZTexture> textures)
	{
		ZMaterial[] ret = null;

		//JSON Mapping over
		if (materialsJS != null)
		{
			JSONNode jMats = JSON.Parse(materialsJS);
			int index = 0;
			LinkedList<ZMaterial> jWorldMaterials = new LinkedList<ZMaterial>();
			foreach (JSONNode jMat in jMats)
			{
				ZMaterial newMat = new ZMaterial();
				if (jMat["Textured"] != null)
				{
					JSONNode jTextured = jMat["Textured"];
					ZTextured tex = new ZTextured();
					// Texture names are reduced to the lowercase file name without extension,
					// matching the keys LoadTextures produces.
					tex.texture = Path.GetFileNameWithoutExtension(jTextured["texture"]).ToLowerInvariant();
					tex.unk32 = jTextured["unk32"];
					tex.flag = jTextured["flag"];
					tex.pointer = jTextured["pointer"];

					//prevent duplicate textures
					//load lazily
					bool found = false;
					if (textures != null)
					{
						ZTexture cached = null;
						if (textures.TryGetValue(tex.texture, out cached))
						{
							tex.ztManifest = cached;
							found = true;
						}
					}

					//If it wasnt found within the texture array,
					//attempt to fetch from manifest texture
					if (!found)
					{
						if (reader != null)
						{
							if (reader.world != null)
							{
								if (reader.world.manifestTextures != null)
								{
									ZTexture cached = null;
									if (reader.world.manifestTextures.TryGetValue(tex.texture, out cached))
									{
										tex.ztManifest = cached;
										found = true;
									}
								}
							}
						}
					}


					newMat.textured = tex;
				}

				if (jMat["Colored"] != null)
				{
					JSONNode jColored = jMat["Colored"];
					ZColored col = new ZColored();
					// Only RGB is read, and alpha is fixed at 0.
					col.color = new Color32
					{
						r = (byte)jColored["color"][0].AsInt,
						g = (byte)jColored["color"][1].AsInt,
						b = (byte)jColored["color"][2].AsInt,
						a = 0 //glass on this thing, doesnt appear to have any immediate use
					};
					col.unk00 = jColored["unk00"];
					newMat.colored = col;
				}

				jWorldMaterials.AddLast(newMat);
				newMat.realIndex = index;
				index++;
			}

			ret = new ZMaterial[jWorldMaterials.Count];
			jWorldMaterials.CopyTo(ret, 0);
		}

		return ret;
	}

	/// <summary>
	/// Each JSON entry becomes a ZNode and GameObject keyed by its position. Top-level Empty and
	/// Object3d nodes that have an area_partition go under that partition's centre. Nodes with a
	/// valid parent index are then parented to that node. The result is stored in world.nodes
	/// before CleanupHierarchy runs.
	/// </summary>
	private void GenerateWorldNodes()
	{
		world.ClearNodeData();
		if (world.nodesJS != null)
		{
			JSONNode jData = JSON.Parse(world.nodesJS);
			Dictionary<int, ZNode> nodeRefs = new Dictionary<int, ZNode>();
			int ind = 0;
			foreach (JSONNode i in jData)
			{
				ZNode n = GenerateNode(i);
				n.realIndex = ind;
				nodeRefs.Add(ind, n);
				GenerateNodeGameObject(n);
				ind++;
			}

			ZWorld referenceWorld = null;
			// Partition lookups use the first World node. Partition rows are keyed by y and
			// columns by x.
			foreach (ZNode ptr in nodeRefs.Values)
			{
				if (ptr.nodeType == ZNode.NodeType.World)
				{
					referenceWorld = ptr.zWorld;
					break;
				}
			}

			foreach (KeyValuePair<int, ZNode> q in nodeRefs)
			{
				ZNode node = q.Value;
				bool inPartition = false;
				if (node.parent == 0)
				{
					ZPartition.Indices indices = null;
					switch (node.nodeType)
					{
						case ZNode.NodeType.Empty:
							indices = node.empty.area_partition;
							break;

						case ZNode.NodeType.Object3d:
							indices = node.object3D.area_partition;
							break;
					}
					if (indices != null)
					{
						//find partition
						Dictionary<int, ZPartition> row = null;
						referenceWorld.partitions.TryGetValue(indices.y, out row);
						if (row != null)
						{
							ZPartition partition = null;
							row.TryGetValue(indices.x, out partition);
							if (partition != null)
							{
								node.unityOb.transform.SetParent(partition.partitionCenter.transform);
								inPartition = true;
							}
						}
					}
				} //misc objects
				// When a node sits in a partition, it is first attached to its parent node to get
				// its local transform, then moved back to the partition. SetParent keeps world
				// position by default, so the node keeps the pose its parent produced.
				if (node.parent > -1 && node.parent != node.realIndex)
				{
					Transform previousParent = null;
					if (inPartition)
					{
						previousParent = node.unityOb.transform.parent;
					}
					ZNode parentNode = null;
					nodeRefs.TryGetValue(node.parent, out parentNode);
					if (parentNode != null)
					{
						if (parentNode != node)
						{
							GeneratedNodeGameObject_Setparent(node, parentNode);
						}
					}

					if (inPartition)
					{
						node.unityOb.transform.SetParent(previousParent);
					}
				}
			}
			world.nodes = nodeRefs;
			world.CleanupHierarchy();
		}
	}

	/// <summary>
	/// The node type comes from the first key present, checked in this order: Empty, Object3d,
	/// Display, Light, Lod, World. Bounding boxes are accepted only with 6 values and partition
	/// indices only with 2. Returns null for a null node.
	/// </summary>
	public static ZNode GenerateNode(JSONNode node)
	{
		if (node != null)
		{
			ZNode ret = new ZNode();
			if (node["Empty"] != null)
			{
				JSONNode iType = node["Empty"];
				ZEmpty emp = new ZEmpty();
				emp.name = iType["name"];
				emp.parent = iType["parent"];
				emp.zone_id = iType["zone_id"];

				emp.flags = ZNodeBitFlags.FromJSONNode(iType["flags"]);

				emp.unk044 = iType["unk044"];

				JSONNode box116 = iType["unk116"];
				if (box116 != null)
				{
					if (box116.Count == 6)
					{
						emp.bboxes.unk116.asArray = box116;
					}
				}

				JSONNode box140 = iType["unk140"];
				if (box140 != null)
				{
					if (box140.Count == 6)
					{
						emp.bboxes.unk140.asArray = box140;
					}
				}

				JSONNode box164 = iType["unk164"];
				if (box164 != null)
				{
					if (box164.Count == 6)
					{
						emp.bboxes.unk164.asArray = box164;
					}
				}

				//ref child is ignored

				JSONNode jPartition = iType["area_partition"];
				if (jPartition != null)
				{
					if (jPartition.Count == 2)
					{
						emp.area_partition = new ZPartition.Indices(jPartition[0], jPartition[1]);
					}
				}


				ret.abstractNodeType = ZNode.NodeType.Empty;
				ret.obj = emp;
			}
			else if (node["Object3d"] != null)
			{
				JSONNode iType = node["Object3d"];
				ZObject3D o3d = new ZObject3D();
				o3d.name = iType["name"];
				o3d.parent = iType["parent"];
				o3d.matrix_signs = iType["matrix_signs"];
				o3d.mesh_index = iType["mesh_index"];
				if (iType["transformation"] != null)
				{
					o3d.transformation = new ZTransformation
					{
						rotation = new Vector3(iType["transformation"]["rotation"][0], iType["transformation"]["rotation"][1], iType["transformation"]["rotation"][2]),
						translation = new Vector3(iType["transformation"]["translation"][0], iType["transformation"]["translation"][1], iType["transformation"]["translation"][2])
					};
					// The translation has its X negated. The Euler rotation in radians goes
					// through axis-angle with the axis reflected across the XZ plane (y negated),
					// then back to radians.
					if (mirrorData)
					{
						o3d.transformation.translation = Vector3.Reflect(o3d.transformation.translation, Vector3.right);

						float angle;
						Vector3 axis;
						Quaternion.Euler(o3d.transformation.rotation * Mathf.Rad2Deg).ToAngleAxis(out angle, out axis);
						axis = Vector3.Reflect(axis, Vector3.up);

						o3d.transformation.rotation = Quaternion.AngleAxis(angle, axis).eulerAngles * Mathf.Deg2Rad;
					}
				}

				JSONNode box116 = iType["unk116"];
				if (box116 != null)
				{
					if (box116.Count == 6)
					{
						o3d.bboxes.unk116.asArray = box116;
					}
				}

				JSONNode box140 = iType["unk140"];
				if (box140 != null)
				{
					if (box140.Count == 6)
					{
						o3d.bboxes.unk140.asArray = box140;
					}
				}

				JSONNode box164 = iType["unk164"];
				if (box164 != null)
				{
					if (box164.Count == 6)
					{
						o3d.bboxes.unk164.asArray = box164;
					}
				}

				o3d.flags = ZNodeBitFlags.FromJSONNode(iType["flags"]);
				// Children that are JSON objects become nested ZNodes, built recursively. Other
				// child values are kept as raw JSONNodes, so the array mixes both kinds, and later
				// code tests each item with "is ZNode".
				if (iType["children"] != null)
				{
					o3d.children = new object[iType["children"].Count];
					for (int j = 0; j < iType["children"].Count; j++)
					{
						o3d.children[j] = iType["children"][j];
					}

					LinkedList<object> jWorldChild = new LinkedList<object>();
					foreach (object ptr in o3d.children)
					{
						if (ptr is JSONNode)
						{
							JSONNode unwrapped = ptr as JSONNode;
							if (unwrapped.Tag == JSONNodeType.Object)
							{
								ZNode childHere = GenerateNode(unwrapped);
								jWorldChild.AddLast(childHere);
							}
							else
							{
								jWorldChild.AddLast(unwrapped);
							}
						}
					}

					o3d.children = new object[jWorldChild.Count];
					jWorldChild.CopyTo(o3d.children, 0);
				}
				//ref child = ignored

				JSONNode jPartition = iType["area_partition"];
				if (jPartition != null)
				{
					if (jPartition.Count == 2)
					{
						o3d.area_partition = new ZPartition.Indices(jPartition[0], jPartition[1]);
					}
				}

				ret.abstractNodeType = ZNode.NodeType.Object3d;
				ret.obj = o3d;
			}
			else if (node["Display"] != null)
			{
				JSONNode iType = node["Display"];
				ZDisplay display = new ZDisplay();
				display.clear_color = iType["clear_color"];
				display.data_ptr = iType["data_ptr"];

				display.resolution = iType["resolution"];

				ret.abstractNodeType = ZNode.NodeType.Display;
				ret.obj = display;
			}
			else if (node["Light"] != null)
			{
				JSONNode iType = node["Light"];
				ZLight light = new ZLight();
				light.ambient = iType["ambient"];
				light.color = iType["color"];
				light.data_ptr = iType["data_ptr"];
				light.diffuse = iType["diffuse"];
				light.direction = iType["direction"];
				light.parent_ptr = iType["parent_ptr"];

				light.range = iType["range"];

				ret.abstractNodeType = ZNode.NodeType.Light;
				ret.obj = light;
			}
			else if (node["Lod"] != null)
			{
				JSONNode iType = node["Lod"];
				ZLod lodon = new ZLod();
				lodon.level = iType["level"];

				string rangeKey = "range";
				if (iType[rangeKey] != null)
				{
					lodon.range = new float[iType[rangeKey].Count];
					for (int j = 0; j < iType[rangeKey].Count; j++)
					{
						lodon.range[j] = iType[rangeKey][j];
					}
				}
				lodon.unk60 = iType["unk60"];
				lodon.unk76 = iType["unk76"];

				lodon.flags = ZNodeBitFlags.FromJSONNode(iType["flags"]);

				lodon.zone_id = iType["zone_id"];
				lodon.area_partition = iType["area_partition"];

				lodon.parent = iType["parent"];
				if (iType["children"] != null)
				{
					lodon.children = new object[iType["children"].Count];
					for (int j = 0; j < iType["children"].Count; j++)
					{
						lodon.children[j] = iType["children"][j];
					}
				}
				lodon.data_ptr = iType["data_ptr"];
				lodon.parent_array_ptr = iType["parent_array_ptr"];
				lodon.children_array_ptr = iType["children_array_ptr"];

				string unk116Key = "unk116";
				if (iType[unk116Key] != null)
				{
					lodon.unk116 = new float[iType[unk116Key].Count];
					for (int j = 0; j < iType[unk116Key].Count; j++)
					{
						lodon.unk116[j] = iType[unk116Key][j];
					}
				}

				lodon.name = iType["name"];

				ret.abstractNodeType = ZNode.NodeType.Lod;
				ret.obj = lodon;
			}
			else if (node["World"] != null)
			{
				JSONNode iType = node["World"];
				ZWorld world = new ZWorld();
				world.name = iType["name"];

				JSONNode partition = iType["partitions"];
				if (partition != null)
				{
					// Rows are keyed by their order in the JSON, and partitions within a row by
					// their order too. Each centre is placed at (x, 0, y). For example, x 256 and
					// y 512 gives (-256, 0, 512) when mirroring.
					int index = 0;
					foreach (JSONNode row in partition)
					{
						Dictionary<int, ZPartition> rowPartitions = new Dictionary<int, ZPartition>();
						world.partitions.Add(index, rowPartitions);
						int ind = 0;
						foreach (JSONNode p in row)
						{
							ZPartition zp = new ZPartition();

							zp.x = p["x"];
							zp.y = p["y"];
							zp.ptr = p["ptr"];

							zp.unk = new Vector3(p["unk"][0], p["unk"][1], p["unk"][2]);
							Vector3 center = new Vector3((float)zp.x, 0f, (float)zp.y);
							if (mirrorData)
							{
								center = Vector3.Reflect(center, Vector3.right);
							}

							zp.partitionCenter = new GameObject("Partition");
							zp.partitionCenter.transform.position = center;

							rowPartitions.Add(ind, zp);
							ind++;
						}

						index++;
					}
				}

				ret.abstractNodeType = ZNode.NodeType.World;
				ret.obj = world;
			}
			else
			{
				// In this fallback only Camera or Window can match, because the other listed names
				// are handled by the branches above. obj holds the node's first JSON child rather
				// than a typed object.
				for (int i = 0; i < 128; i++)
				{
					ZNode.NodeType k = (ZNode.NodeType)i;
					switch (k)
					{
						case ZNode.NodeType.Camera:
						case ZNode.NodeType.World:
						case ZNode.NodeType.Window:
						case ZNode.NodeType.Display:
						case ZNode.NodeType.Lod:
						case ZNode.NodeType.Light:
							if (node[k.ToString()] != null)
							{
								ret.abstractNodeType = k;
							}
							break;

						default:
							break;
					}
				}

				ret.obj = node[0];
			}

			return ret;
		}
		return null;
	}

	/// <summary>
	/// Creates a GameObject only for nodes that don't have one yet. Each is a cube primitive with
	/// its collider removed, the dummy material applied and a ZNodeInstance pointing back to the
	/// node. Object3d children are created recursively and parented without the index check.
	/// </summary>
	public static void GenerateNodeGameObject(ZNode zn)
	{
		if (zn != null)
		{
			//if create it
			if (zn.unityOb == null)
			{
				GameObject created = GameObject.CreatePrimitive(PrimitiveType.Cube);
				DestroyImmediate(created.GetComponent<BoxCollider>());

				created.GetComponent<MeshRenderer>().material = dummyMaterial;

				zn.unityOb = created;

				ZNodeInstance inst = created.AddComponent<ZNodeInstance>();
				inst.zNode = zn;

				created.name = zn.name;

				switch (zn.nodeType)
				{
					case ZNode.NodeType.World:
						foreach (Dictionary<int, ZPartition> row in zn.zWorld.partitions.Values)
						{
							foreach (ZPartition partition in row.Values)
							{
								partition.partitionCenter.transform.SetParent(zn.unityOb.transform);
							}
						}
						break;

					case ZNode.NodeType.Object3d:
						if (zn.object3D != null)
						{
							foreach (object ptr in zn.object3D.children)
							{
								if (ptr is ZNode)
								{
									GenerateNodeGameObject(ptr as ZNode);
									GeneratedNodeGameObject_Setparent(ptr as ZNode, zn, false);
								}
							}
						}
						break;

					case ZNode.NodeType.Light:
						if (zn.light != null)
						{
							Light light = zn.unityOb.AddComponent<Light>();
							light.type = LightType.Directional;
							light.range = zn.light.range.y;
							// Light colour is scaled by diffuse, and ambient light becomes the
							// colour times (1 - ambient).
							light.color = new Color(zn.light.color.x, zn.light.color.y, zn.light.color.z, 1) * zn.light.diffuse;
							light.shadows = LightShadows.Soft;
							light.shadowResolution = UnityEngine.Rendering.LightShadowResolution.Low;
							light.shadowStrength = 0.75f;
							RenderSettings.ambientLight = new Color(zn.light.color.x, zn.light.color.y, zn.light.color.z, 1f) * (1 - zn.light.ambient);

							//conv
							Quaternion rotation = Quaternion.Euler(-zn.light.direction * Mathf.Rad2Deg);
							Vector3 conv = rotation.eulerAngles;
							conv.y += 180;
							zn.unityOb.transform.rotation = Quaternion.Euler(conv);
						}
						break;

					case ZNode.NodeType.Display:
						if (zn.display != null)
						{
							Camera cam = Camera.main;
							if (cam != null)
							{
								cam.backgroundColor = new Color(zn.display.clear_color.x, zn.display.clear_color.y, zn.display.clear_color.z, 1f);
							}
						}
						break;
				}
			}
		}
	}

	/// <summary>
	/// With useIndex, the node is reparented only if newParent's realIndex equals the node's parent
	/// index. Without it, the node is always reparented. Object3d nodes then take their stored
	/// local transform (radians converted to degrees), and Lod and Empty nodes reset to zero. Other
	/// types keep the pose SetParent gives them.
	/// </summary>
	public static void GeneratedNodeGameObject_Setparent(ZNode node, ZNode newParent, bool useIndex = true)
	{
		//easier to do this outside, SetParent() is Unity already.
		if (newParent != node)
		{
			if (((newParent.realIndex == node.parent) && (useIndex)) || !useIndex)
			{
				node.unityOb.transform.SetParent(newParent.unityOb.transform);

				switch (node.nodeType)
				{
					case ZNode.NodeType.Object3d:
						if (node.object3D != null)
						{
							if (node.object3D.transformation == null)
							{
								node.unityOb.transform.localPosition = Vector3.zero;
								node.unityOb.transform.localRotation = Quaternion.identity;
							}
							else
							{
								node.unityOb.transform.localEulerAngles = node.object3D.transformation.rotation * Mathf.Rad2Deg;
								node.unityOb.transform.localPosition = node.object3D.transformation.translation;
							}
						}
						break;

					case ZNode.NodeType.Lod:
					case ZNode.NodeType.Empty:
						node.unityOb.transform.localPosition = Vector3.zero;
						node.unityOb.transform.localRotation = Quaternion.identity;
						break;
				}
			}
		}
	}

	private void GenerateWorldMeshes()
	{
		if (world != null)
		{
			// Meshes are parsed and cleaned once per cached world. BakeMeshes skips meshes it
			// already built, but because this Main is passed in, it still assigns every mesh to
			// the current nodes.
			if (world.meshesJS != null)
			{
				if (world.meshes == null)
				{
					//SimpleJSON based approach
					JSONNode jMeshes = JSON.Parse(world.meshesJS);
					Dictionary<int, ZMesh> meshesByIndex = RawJsonZMeshes(jMeshes);
					world.meshes = meshesByIndex.Values.ToArray();
					CleanupRawMeshes(world.meshes);
				}
			}

			BakeMeshes(world.meshes, this);
		}
	}

	/// <summary>
	/// Fills the space around the map with copies of the partition centres, including their
	/// children, 256 units apart. Each row gains 15 copies outward from its first and last columns.
	/// The first and last rows gain 15 more rows outward, and each of the four corners is filled
	/// with 15×15 = 225 copies. Worlds with fewer than two partition rows are left as they are.
	/// </summary>
	private void QuickWorldSeams()
	{
		string partitionName = "partition";
		string borderPrefix = "Border ";
		string cornerPrefix = "Corner ";
		int seamCount = 16;

		if (world != null)
		{
			ZNode worldNode = null;
			foreach (ZNode n in world.nodes.Values)
			{
				if (n.nodeType == ZNode.NodeType.World)
				{
					worldNode = n;
					break;
				}
			}

			if (worldNode != null)
			{
				ZWorld zWorld = worldNode.zWorld;
				if (zWorld != null && zWorld.partitions.Count >= 2)
				{
					//extend every row to both sides
					foreach (Dictionary<int, ZPartition> row in zWorld.partitions.Values)
					{
						for (int step = 1; step < seamCount; step++)
						{
							ZPartition firstPartition = null;
							row.TryGetValue(0, out firstPartition);
							if (firstPartition != null)
							{
								GameObject border = Instantiate(firstPartition.partitionCenter);
								border.name = borderPrefix + partitionName;
								border.transform.position = firstPartition.partitionCenter.transform.position;
								border.transform.Translate(256 * step, 0f, 0f, Space.World);
								border.transform.SetParent(worldNode.unityOb.transform);
							}

							ZPartition lastPartition = null;
							row.TryGetValue(row.Count - 1, out lastPartition);
							if (lastPartition != null)
							{
								GameObject border = Instantiate(lastPartition.partitionCenter);
								border.name = borderPrefix + partitionName;
								border.transform.position = lastPartition.partitionCenter.transform.position;
								border.transform.Translate(-256 * step, 0f, 0f, Space.World);
								border.transform.SetParent(worldNode.unityOb.transform);
							}
						}
					}

					//extend the first and last rows outwards, filling the corners
					for (int step = 1; step < seamCount; step++)
					{
						int column = 0;
						foreach (ZPartition p in zWorld.partitions[0].Values)
						{
							GameObject border = Instantiate(p.partitionCenter);
							border.name = borderPrefix + partitionName;
							border.transform.position = p.partitionCenter.transform.position;
							border.transform.Translate(0f, 0f, 256 * step, Space.World);
							border.transform.SetParent(worldNode.unityOb.transform);

							if (column == 0)
							{
								GameObject corner = null;
								for (int c = 1; c < seamCount; c++)
								{
									// Each corner copy is cloned from the previous one and moved a
									// further 256 units along X. A column of corners fans out from
									// that step's border copy.
									Vector3 from;
									if (corner == null)
									{
										from = border.transform.position;
										corner = Instantiate(border);
									}
									else
									{
										from = corner.transform.position;
										corner = Instantiate(corner);
									}
									corner.name = cornerPrefix + partitionName;
									corner.transform.position = from;
									corner.transform.Translate(256f, 0f, 0f, Space.World);
									corner.transform.SetParent(worldNode.unityOb.transform);
								}
							}

							if (column == zWorld.partitions[0].Values.Count - 1)
							{
								GameObject corner = null;
								for (int c = 1; c < seamCount; c++)
								{
									Vector3 from;
									if (corner == null)
									{
										from = border.transform.position;
										corner = Instantiate(border);
									}
									else
									{
										from = corner.transform.position;
										corner = Instantiate(corner);
									}
									corner.name = cornerPrefix + partitionName;
									corner.transform.position = from;
									corner.transform.Translate(-256f, 0f, 0f, Space.World);
									corner.transform.SetParent(worldNode.unityOb.transform);
								}
							}

							column++;
						}

						column = 0;
						foreach (ZPartition p in zWorld.partitions[zWorld.partitions.Count - 1].Values)
						{
							GameObject border = Instantiate(p.partitionCenter);
							border.name = borderPrefix + partitionName;
							border.transform.position = p.partitionCenter.transform.position;
							border.transform.Translate(0f, 0f, -256 * step, Space.World);
							border.transform.SetParent(worldNode.unityOb.transform);

							if (column == 0)
							{
								GameObject corner = null;
								for (int c = 1; c < seamCount; c++)
								{
									Vector3 from;
									if (corner == null)
									{
										from = border.transform.position;
										corner = Instantiate(border);
									}
									else
									{
										from = corner.transform.position;
										corner = Instantiate(corner);
									}
									corner.name = cornerPrefix + partitionName;
									corner.transform.position = from;
									corner.transform.Translate(256f, 0f, 0f, Space.World);
									corner.transform.SetParent(worldNode.unityOb.transform);
								}
							}

							if (column == zWorld.partitions[0].Values.Count - 1)
							{
								GameObject corner = null;
								for (int c = 1; c < seamCount; c++)
								{
									Vector3 from;
									if (corner == null)
									{
										from = border.transform.position;
										corner = Instantiate(border);
									}
									else
									{
										from = corner.transform.position;
										corner = Instantiate(corner);
									}
									corner.name = cornerPrefix + partitionName;
									corner.transform.position = from;
									corner.transform.Translate(-256f, 0f, 0f, Space.World);
									corner.transform.SetParent(worldNode.unityOb.transform);
								}
							}

							column++;
						}
					}
				}
			}
		}
	}

	#region Mesh Cleanup and BakeMeshes

	private class MatCompare
	{
		public int indx;
		public int info;
	}

	/// <summary>
	/// Holds one polygon corner during CleanupRawMeshes: the source vertex, its old and new
	/// indices, the polygon it belongs to, and that corner's UV.
	/// </summary>
	private class VertexShift
	{
		public ZVertex vec;
		public int oldIndx;
		public int newIndx;
		public ZPolygon zPol;
		public Vector2 isolatedUV;
	}

	/// <summary>
	/// index counts every JSON entry, including those without vertices, which are skipped. The
	/// dictionary keys therefore stay equal to the mesh_index values stored in nodes even when gaps
	/// appear.
	/// </summary>
	public static Dictionary<int, ZMesh> RawJsonZMeshes(JSONNode data)
	{
		Dictionary<int, ZMesh> meshes = new Dictionary<int, ZMesh>();

		//JSON Mapping over
		int index = 0;
		foreach (JSONNode jMesh in data)
		{
			if (jMesh["vertices"] != null)
			{
				ZMesh mMesh = new ZMesh();
				mMesh.realIndex = index;
				mMesh.vertices = new ZVertex[jMesh["vertices"].Count];
				for (int j = 0; j < jMesh["vertices"].Count; j++)
				{
					mMesh.vertices[j] = new ZVertex
					{
						x = jMesh["vertices"][j][0],
						y = jMesh["vertices"][j][1],
						z = jMesh["vertices"][j][2],
						myIndex = j,
						zipperOriginalIndex = j
					};
					if (mirrorData)
					{
						mMesh.vertices[j].vertex = Vector3.Reflect(mMesh.vertices[j].vertex, Vector3.right);
					}
				}

				meshes.Add(index, mMesh);

				//add normals if any
				if (jMesh["normals"] != null)
				{
					LinkedList<ZNormal> jWorldNormals = new LinkedList<ZNormal>();
					foreach (JSONNode jNormal in jMesh["normals"])
					{
						// Takes components 0, 1 and 3 of each normal, as the note on that line
						// describes.
						ZNormal newNormal = new ZNormal
						{
							x = jNormal[0],
							y = jNormal[1],
							z = jNormal[3] //normals are incomplete, for the purpose of actual simple UnityEngine normals
										 //also never is the l ordinal used in the original structure
						};
						if (mirrorData)
						{
							newNormal.normal = Vector3.Reflect(newNormal.normal, Vector3.right);
							newNormal.normal = newNormal.normal.normalized;
						}
						jWorldNormals.AddLast(newNormal);
					}

					mMesh.normals = new ZNormal[jWorldNormals.Count];
					jWorldNormals.CopyTo(mMesh.normals, 0);
				}

				//add polygons
				if (jMesh["polygons"] != null)
				{
					LinkedList<ZPolygon> jWorldPolygons = new LinkedList<ZPolygon>();
					foreach (JSONNode jPoly in jMesh["polygons"])
					{
						ZPolygon newPoly = new ZPolygon();
						if (jPoly["vertex_indices"] != null)
						{
							newPoly.vertex_indices = new int[jPoly["vertex_indices"].Count];
							for (int j = 0; j < jPoly["vertex_indices"].Count; j++)
							{
								newPoly.vertex_indices[j] = jPoly["vertex_indices"][j].AsInt;
							}
						}
						if (jPoly["uv_coords"] != null)
						{
							newPoly.uv_coords = new Zuv[jPoly["uv_coords"].Count];
							for (int j = 0; j < jPoly["uv_coords"].Count; j++)
							{
								newPoly.uv_coords[j] = new Zuv
								{
									u = jPoly["uv_coords"][j][0],
									v = jPoly["uv_coords"][j][1],
									vIndex = jPoly["vertex_indices"][j]
								};
							}
						}
						else
						{
							newPoly.uv_coords = new Zuv[jPoly["vertex_indices"].Count];
							for (int j = 0; j < jPoly["vertex_indices"].Count; j++)
							{
								newPoly.uv_coords[j] = new Zuv
								{
									u = 0f,
									v = 0f,
									vIndex = jPoly["vertex_indices"][j]
								};
							}
						}
						if (jPoly["normal_indices"] != null)
						{
							newPoly.normal_indices = new ZNormal[jPoly["normal_indices"].Count];
							for (int j = 0; j < jPoly["normal_indices"].Count; j++)
							{
								// Normal indices are resolved to ZNormal objects right away, which
								// requires the mesh's normals to have been read above.
								newPoly.normal_indices[j] = mMesh.normals[jPoly["normal_indices"][j]];
							}
						}

						newPoly.texture_index = jPoly["texture_index"];
						newPoly.texture_info = jPoly["texture_info"];

						jWorldPolygons.AddLast(newPoly);
					}

					if (jWorldPolygons != null)
					{
						mMesh.polygons = new ZPolygon[jWorldPolygons.Count];
						jWorldPolygons.CopyTo(mMesh.polygons, 0);
					}

				}
			}

			index++;
		}

		return meshes;
	}

	/// <summary>
	/// Unwelds each mesh so every polygon corner has its own vertex, which lets one vertex carry
	/// one UV. For example, a quad and a triangle sharing two vertices become 7 vertices. Meshes
	/// that already have a finalMesh are skipped.
	/// </summary>
	public static void CleanupRawMeshes(ZMesh[] meshes)
	{
		//deconstruct the mesh if it wasn't done yet
		foreach (ZMesh m in meshes)
		{
			if (m.finalMesh == null)
			{
				///linked list of polygons, which hold a linked list of fully disassembled vertices, alongside normals and all other loose data
				LinkedList<LinkedList<VertexShift>> uncompiledPolygons = new LinkedList<LinkedList<VertexShift>>();

				foreach (ZPolygon p in m.polygons)
				{
					LinkedList<VertexShift> miniPoly = new LinkedList<VertexShift>();
					for (int ip = 0; ip < p.vertex_indices.Length; ip++)
					{
						VertexShift shift = new VertexShift();
						shift.vec = m.vertices[p.vertex_indices[ip]];
						shift.oldIndx = p.vertex_indices[ip];
						shift.isolatedUV = p.uv_coords[ip].uv;
						shift.zPol = p;
						miniPoly.AddLast(shift);
					}
					uncompiledPolygons.AddLast(miniPoly);
				}

				//we will be compiling them into the following lists
				LinkedList<ZVertex> newVertices = new LinkedList<ZVertex>();
				LinkedList<ZNormal> newNormals = new LinkedList<ZNormal>();
				LinkedList<ZPolygon> newPolygons = new LinkedList<ZPolygon>();

				int index = 0;

				foreach (LinkedList<VertexShift> poly in uncompiledPolygons)
				{
					Dictionary<int, Vector2> uvByIndex = new Dictionary<int, Vector2>();
					ZPolygon newpoly = new ZPolygon();
					int polyVertex = 0;
					foreach (VertexShift vert in poly)
					{
						ZVertex newvert = new ZVertex();
						// myIndex is set to the vertex's position in the new array, which
						// BakeMeshes relies on when it writes triangle indices.
						newvert.myIndex = index;
						newvert.vertex = vert.vec.vertex;
						newVertices.AddLast(newvert);
						//the first set is the proper bloody order
						if (vert.zPol.normal_indices != null)
						{
							// A normal is added only when the polygon has one for this corner, so
							// the normals array can end up shorter than the vertex array.
							if (((vert.zPol.normal_indices.Length - 1) >= polyVertex) && (vert.zPol.normal_indices[polyVertex] != null))
							{
								newNormals.AddLast(vert.zPol.normal_indices[polyVertex]);
							}
						}

						vert.newIndx = index;
						uvByIndex.Add(vert.newIndx, vert.isolatedUV);
						newpoly.texture_info = vert.zPol.texture_info;
						newpoly.texture_index = vert.zPol.texture_index;
						index++;
						polyVertex++;
					}

					newpoly.vertex_indices = uvByIndex.Keys.ToArray();

					newpoly.uv_coords = new Zuv[uvByIndex.Count];
					int uvIndex = 0;
					foreach (Vector2 uv in uvByIndex.Values)
					{
						newpoly.uv_coords[uvIndex] = new Zuv();
						newpoly.uv_coords[uvIndex].vIndex = newpoly.vertex_indices[uvIndex];
						newpoly.uv_coords[uvIndex].uv = uv;
						uvIndex++;
					}

					newPolygons.AddLast(newpoly);
				}


				//stuff everything back into the mesh

				m.vertices = new ZVertex[newVertices.Count];
				newVertices.CopyTo(m.vertices, 0);
				m.polygons = new ZPolygon[newPolygons.Count];
				newPolygons.CopyTo(m.polygons, 0);
				m.normals = new ZNormal[newNormals.Count];
				newNormals.CopyTo(m.normals, 0);
			}
		}
	}

	/// <summary>
	/// Builds a Unity Mesh for each ZMesh that has none yet, with one submesh for each
	/// texture_index. Each template GameObject is hidden and inactive. When a Main is passed, every
	/// node whose mesh_index matches gets the mesh and the materials from GetMaterial.
	/// </summary>
	public static void BakeMeshes(ZMesh[] meshes, object reader = null)
	{
		int bakedCount = 0;
		foreach (ZMesh m in meshes)
		{
			if (m.finalMesh == null)
			{
				Dictionary<int, LinkedList<ZPolygon>> compilation = new Dictionary<int, LinkedList<ZPolygon>>();
				//compile meshes according to how the material/texture is applied
				foreach (ZPolygon p in m.polygons)
				{
					if (!compilation.ContainsKey(p.texture_index))
					{
						LinkedList<ZPolygon> polygons = new LinkedList<ZPolygon>();
						polygons.AddLast(p);
						compilation.Add(p.texture_index, polygons);
					}
					else
					{
						compilation[p.texture_index].AddLast(p);
					}
				}

				//force little name or no name at all if the mesh became a child or 3d object
				string namePrefix = "";

				Mesh newMesh = new Mesh();
				newMesh.name = m.realIndex.ToString();
				newMesh.subMeshCount = compilation.Count;

				//MAKE THE VERTICES HERE~
				newMesh.vertices = new Vector3[m.vertices.Length];
				//can and might not stack these things
				Vector3[] positions = new Vector3[m.vertices.Length];
				Vector2[] realUV = new Vector2[m.vertices.Length];
				for (int h = 0; h < m.vertices.Length; h++)
				{
					positions[h] = m.vertices[h].vertex;
				}
				newMesh.vertices = positions;

				LinkedList<int> materialIndices = new LinkedList<int>();
				int subMesh = 0;
				foreach (KeyValuePair<int, LinkedList<ZPolygon>> n in compilation)
				{
					LinkedList<ZVertex> indexBuffer = new LinkedList<ZVertex>();
					//store the texture index here, check for sanity
					int textureIndex = -1;
					foreach (ZPolygon p in n.Value)
					{
						textureIndex = p.texture_index;
						// Polygons with up to 8 corners are fanned from corner 0. A quad 0-1-2-3
						// gives (0,1,2) and (0,2,3), and a pentagon adds (0,3,4). Larger polygons
						// go to Triangulator, and its output is reversed.
						if (p.vertex_indices.Length <= 8)
						{
							int corner = 0;
							for (int k = 0; k < p.vertex_indices.Length; k++)
							{
								indexBuffer.AddLast(m.vertices[p.vertex_indices[k]]);
								corner++;
								if (corner >= 3)
								{
									if (corner < p.vertex_indices.Length)
									{
										indexBuffer.AddLast(m.vertices[p.vertex_indices[0]]);
										indexBuffer.AddLast(m.vertices[p.vertex_indices[k]]);
									}
								}
							}
						}
						else
						{
							//hit up the triangulator algo if it has more than 8 vertices
							ZVertex[] zArr = new ZVertex[p.vertex_indices.Length];
							for (int a = 0; a < p.vertex_indices.Length; a++)
							{
								zArr[a] = m.vertices[p.vertex_indices[a]];
							}
							//Triangulator
							Triangulator tri = new Triangulator(zArr);
							int[] triLut = tri.Triangulate().Reverse().ToArray();
							foreach (int triIndex in triLut)
							{
								indexBuffer.AddLast(zArr[triIndex]);
							}
						}

						for (int w = 0; w < p.vertex_indices.Length; w++)
						{
							if (p.uv_coords != null)
							{
								// Writing UVs by vertex index causes no clashes, because cleanup
								// gave every corner its own vertex.
								realUV[p.vertex_indices[w]].x = p.uv_coords[w].u;
								realUV[p.vertex_indices[w]].y = p.uv_coords[w].v;
							}
						}
					}

					if (textureIndex != -1)
					{
						materialIndices.AddLast(textureIndex);
					}

					int[] triangles = new int[indexBuffer.Count];
					int slot = 0;
					foreach (ZVertex vert in indexBuffer)
					{
						triangles[slot] = vert.myIndex;
						slot++;
					}


					// Mirroring flips handedness, so the whole index list is reversed to keep each
					// triangle's facing.
					if (mirrorData)
					{
						triangles = triangles.Reverse().ToArray();
					}

					if (triangles.Length > 0)
					{
						newMesh.SetTriangles(triangles, subMesh);
						subMesh++;
					}
					else
					{
						// A texture group with no triangles drops the submesh count, so the count
						// matches the submeshes that were actually filled.
						newMesh.subMeshCount--;
					}
				}

				m.subMeshMaterialIndices = materialIndices;

				newMesh.uv = realUV;
				newMesh.RecalculateNormals();

				if (m.normals != null)
				{
					if (m.normals.Length > 0)
					{
						// The stored normals replace the recalculated ones only when there is
						// exactly one per vertex. Otherwise the recalculated normals are kept.
						if (m.normals.Length == m.vertices.Length)
						{
							Vector3[] normals = newMesh.normals;
							for (int i = 0; i < normals.Length; i++)
							{
								normals[i] = m.normals[i].normal;
							}
							newMesh.normals = normals;
						}
					}
				}
				newMesh.RecalculateTangents();
				newMesh.RecalculateBounds();

				m.meshGameObject = new GameObject(namePrefix + bakedCount.ToString());
				MeshFilter mf = m.meshGameObject.AddComponent<MeshFilter>();
				mf.mesh = newMesh;

				MeshRenderer mbr = m.meshGameObject.AddComponent<MeshRenderer>();
				mbr.material = defaultMaterial;

				m.finalMesh = newMesh;
				m.meshGameObject.SetActive(false); //disable

				m.meshGameObject.hideFlags = HideFlags.HideInHierarchy;

				bakedCount++;
			}

			if (reader != null)
			{
				if (reader is Main)
				{
					//creates the listing of final materials
					Material[] mats = new Material[m.subMeshMaterialIndices.Count];
					for (int i = 0; i < m.subMeshMaterialIndices.Count; i++)
					{
						mats[i] = (reader as Main).GetMaterial(m.subMeshMaterialIndices.ElementAt(i));
					}

					foreach (ZNode node in (reader as Main).world.nodes.Values)
					{
						Object3d_ApplyMesh(node, m, m.meshGameObject.GetComponent<MeshRenderer>(), mats);
					}
				}
			}
		}
	}

	/// <summary>
	/// Attaches the baked mesh only when the node's mesh_index equals the mesh's realIndex. A
	/// MeshCollider is added unless the mesh has exactly one material and that material uses the
	/// transparent default shader.
	/// </summary>
	public static void Object3d_ApplyMesh(ZNode zn, ZMesh zMesh, MeshRenderer mr, Material[] matArray)
	{
		if (zn.object3D != null)
		{
			if (zn.object3D.mesh_index == zMesh.realIndex)
			{
				MeshFilter meshFilter = zn.unityOb.GetComponent<MeshFilter>();

				if (meshFilter == null)
				{
					meshFilter = zn.unityOb.AddComponent<MeshFilter>();
				}

				meshFilter.sharedMesh = zMesh.finalMesh;

				MeshRenderer meshRenderer = zn.unityOb.GetComponent<MeshRenderer>();

				if (meshRenderer == null)
				{
					meshRenderer = zn.unityOb.AddComponent<MeshRenderer>();
				}

				meshRenderer.materials = matArray;

				bool dontCollide = false;

				if (matArray != null)
				{
					//only attempts to solve the problem when a mesh has exclusively a single material
					if (matArray.Length == 1)
					{
						if (matArray[0] != null)
						{
							if (matArray[0].shader != null)
							{
								if (matArray[0].shader.name == defaultMaterialAlpha.shader.name)
								{
									dontCollide = true;
								}
							}
						}
					}
				}


				if (!dontCollide)
				{
					if (zn.unityOb.GetComponent<MeshCollider>() == null)
					{
						zn.unityOb.AddComponent<MeshCollider>();
					}
				}
			}
		}
	}

	/// <summary>
	/// Disables, without removing, every MeshCollider on the transform and all of its descendants.
	/// </summary>
	public static void DisableAllMeshColliders(Transform t)
	{
		if (t != null)
		{
			MeshCollider mCol = t.gameObject.GetComponent<MeshCollider>();
			if (mCol != null)
			{
				mCol.enabled = false;
			}

			foreach (Transform child in t)
			{
				DisableAllMeshColliders(child);
			}
		}

	}

	#endregion

	/// <summary>
	/// sceneMaterials grows to fit ind and keeps existing entries. For example, length 3 with ind 5
	/// grows to 6. Each slot is built once from world.materials[ind]. Textured materials copy the
	/// default or the alpha base, depending on the texture's alpha mode, and colored materials copy
	/// defaultColored. Any exception returns null.
	/// </summary>
	public Material GetMaterial(int ind)
	{
		if (world.sceneMaterials == null)
		{
			world.sceneMaterials = new Material[ind + 1];
		}

		if ((world.sceneMaterials.Length - 1) < ind)
		{
			Material[] grown = new Material[ind + 1];
			world.sceneMaterials.CopyTo(grown, 0);
			world.sceneMaterials = grown;
		}

		try
		{
			if ((world.sceneMaterials.Length - 1) >= ind)
			{
				if (world.sceneMaterials[ind] == null)
				{
					ZMaterial mat = world.materials[ind];

					if (mat != null)
					{
						if (mat.textured != null)
						{
							switch (mat.textured.ztManifest != null ? mat.textured.ztManifest.alpha : ZTexture.AlphaMode.None)
							{
								case ZTexture.AlphaMode.None:
									world.sceneMaterials[ind] = Instantiate(defaultMaterial);
									break;

								case ZTexture.AlphaMode.Full:
									world.sceneMaterials[ind] = Instantiate(defaultMaterialAlpha);

									// These names are matched case-sensitively against
									// Texture2D.name, which keeps the original archive case,
									// unlike the lowercase dictionary keys.
									switch (world.materials[ind].textured.ztManifest.texture.name)
									{
										case "BEAMBLUE":
										case "BEAMRED":
										case "BEAMGRN":
										case "GAUSMUZ":
										case "ppctrail":
										case "red_starburst":
										case "ric_yellow":
											world.sceneMaterials[ind].shader = Shader.Find("Particles/Additive");
											break;

										//billboard hacks
										//currently uniform scale has to be set manually for everything using this :( 
										case "spark_part":
										case "point_flare":
											world.sceneMaterials[ind].shader = Shader.Find("UnMech3/FullBillboard/Additive");
											world.sceneMaterials[ind].renderQueue = 3000;
											break;
									}
									break;
							}


							world.sceneMaterials[ind].SetTexture("_MainTex", world.materials[ind].textured.ztManifest?.texture);
							world.sceneMaterials[ind].SetTexture("_OcclusionMap", world.materials[ind].textured.ztManifest?.texture);
						}
						else if (mat.colored != null)
						{
							world.sceneMaterials[ind] = Instantiate(defaultColored);
							world.sceneMaterials[ind].color = mat.colored.color;
							world.sceneMaterials[ind].color = new Color(world.sceneMaterials[ind].color.r, world.sceneMaterials[ind].color.g, world.sceneMaterials[ind].color.b, world.sceneMaterials[ind].color.a);
						}
					}
				}
			}

			return world.sceneMaterials[ind];
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Builds a standalone object from JSON holding "root" and optional "meshes". Nodes are
	/// numbered and their GameObjects created before meshes are applied. Returns the root
	/// GameObject, or null when there is no root.
	/// </summary>
	public static GameObject LoadIndObject3D(JSONNode mech, ZMaterial[] useTheseMaterials = null)
	{
		if (mech != null)
		{
			LinkedList<ZNode> roots = new LinkedList<ZNode>();

			//load object into world
			//find the destinated "world script"
			if (mech["root"] != null)
			{
				ZNode node = GenerateNode(mech["root"]);
				if (node != null)
				{
					GenerateObject3DNodeIndices(node, 0);
					roots.AddLast(node);
				}
			}

			//Have to generate GAMEOBJECTS AND NODETREE BEFORE setting sharedmesh or they just come up as NULL

			foreach (ZNode n in roots)
			{
				GenerateNodeGameObject(n);
			}

			if (mech["meshes"] != null)
			{
				//SimpleJSON based approach
				ZMesh[] meshes = JsonZmesh.Meshes(mech);

				foreach (ZNode n in roots)
				{
					ApplyObject3DMeshes(n, meshes, useTheseMaterials);
				}
			}

			if (roots.First != null)
			{
				return roots.First.Value.unityOb;
			}
			return null;
		}
		return null;
	}

	[TextArea]
	public string output;

	public LinkedList<object> _fineTuneCallAnimEvents;
	public LinkedList<object> fineTuneCallAnimEvents
	{
		get
		{
			if (_fineTuneCallAnimEvents == null)
			{
				_fineTuneCallAnimEvents = new LinkedList<object>();
			}

			return _fineTuneCallAnimEvents;
		}
	}

	/// <summary>
	/// Produces one line per transform, depth-first, adding one more leading space for each level.
	/// A root "a" with child "b" gives "a\n b\n".
	/// </summary>
	private string HierarchyTextCreate(Transform t, string indentation = "")
	{
		string ret = string.Empty;
		if (t != null)
		{
			ret = indentation + t.gameObject.name + "\n";
			foreach (Transform child in t)
			{
				ret += HierarchyTextCreate(child, " " + indentation);
			}
		}

		return ret;
	}

	/// <summary>
	/// Keeps the angle and reflects the rotation axis with Vector3.Reflect, where plane is the
	/// normal of the mirror plane.
	/// </summary>
	public static Quaternion MirrorQuaternion(Quaternion quat, Vector3 plane)
	{
		float angle;
		Vector3 axis;
		quat.ToAngleAxis(out angle, out axis);

		axis = Vector3.Reflect(axis, plane);

		return Quaternion.AngleAxis(angle, axis);
	}


	/// <summary>
	/// Linear remap from one range to another. Remap(5, 0, 10, 100, 200) returns 150. When from1
	/// equals to1, the division is by zero.
	/// </summary>
	public static float Remap(float value, float from1, float to1, float from2, float to2)
	{
		return ((value - from1) / (to1 - from1)) * (to2 - from2) + from2;
	}
	#endregion
}
