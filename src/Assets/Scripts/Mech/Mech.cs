/*
 * Runs one mech unit in the scene. On first setup it builds the model, animations, bones,
 * colliders, sounds and camera nodes. Each frame, Update reads player input or runs the AI and
 * sets state, power, jump fuel, throttle and targets. LateUpdate then poses the torso, hands, feet
 * and camera, and calls WeaponUpdate and HeatUpdate. FixedUpdate paces the periodic network state
 * bundle and a queue of spaced reliable packets. Heat, power, forced shutdown, target and state
 * are linked through property setters, so assigning one can change the others and send packets to
 * peers. Static caches hold parsed mech definitions and generated animation clips, and every
 * instance shares them.
 */
using Mech3DotNet;
using Mech3DotNet.Json;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Component on the mech's model object. SetUp reparents this object under a separately created
/// movement node. After that, mNode.transform holds the world pose and heading, and this transform
/// is the visual child that gets rotated and leaned.
/// </summary>
public class Mech : MonoBehaviour
{
	/// <summary>
	/// Threat received from each attacking mech, summed by Threat. When the mech is destroyed, the
	/// entry with the highest value picks the defeat message.
	/// </summary>
	private Dictionary<Mech, float> _threats;

	/// <summary>
	/// Set to 5 seconds when a networked local player is destroyed and counted down in LateUpdate.
	/// Pressing Fire respawns only once it reaches zero.
	/// </summary>
	private float respawnTimer;

	/// <summary>
	/// Seconds until LateUpdate prints and clears accumulatedDamage. It is reset to 1 after each
	/// dump.
	/// </summary>
	public float accumulatedDamageDumpTimer;

	private Dictionary<Weapon, float> _accumulatedDamage;

	/// <summary>
	/// Makes the scan of criticals in coolantPods run at most once per instance.
	/// </summary>
	private bool _coolantFetch;

	private List<Critical> _coolantPods;

	/// <summary>
	/// Pod currently being drawn from. Its customInt1 counts the flushes already taken from it.
	/// </summary>
	private Critical _coolantPod;

	/// <summary>
	/// Copy taken when a variant is assigned and fully repaired at that moment. Respawn gives it to
	/// the replacement mech.
	/// </summary>
	public VariantMini respawnVariant;

	/// <summary>
	/// Last-sent values that let Network_StateBundle send only changed fields. It is created
	/// lazily, and only for a networked local player; otherwise it stays null.
	/// </summary>
	private NBNetworkingVariables _netvars;

	private NetBenchCharacter _myNetworkController;

	/// <summary>
	/// Jump input for mechs that do not read local input. Update uses it instead of the Jump
	/// button.
	/// </summary>
	public bool net_jumpNeed;

	/// <summary>
	/// Backing fields for the net_* properties. A change in any of them sends a reliable Need or
	/// UnNeed trigger packet.
	/// </summary>
	private bool _net_jumping;

	private bool _net_fwdNeed;

	private bool _net_bwdNeed;

	/// <summary>
	/// Static scratch list shared by every serializer. Each entry clears it, fills it and joins it
	/// before the next entry starts, so its contents never outlive one entry.
	/// </summary>
	private static LinkedList<byte[]> _stateBundleList;

	/// <summary>
	/// Position in the round robin of state-bundle sections. Network_StateBundle starts at this
	/// section and leaves it where the byte cap stopped it.
	/// </summary>
	private LastPacketType _lastPacketType;

	/// <summary>
	/// Fixed steps counted between sends from spacedReliablePackets. A send is attempted when it
	/// reaches 2.
	/// </summary>
	private int spacedPacketTimer;

	/// <summary>
	/// Queue of critical-hit packets. FixedUpdate sends them one at a time rather than in a single
	/// burst.
	/// </summary>
	private List<NetBenchPacket> _spacedReliablePackets;

	/// <summary>
	/// Firepoint lists per body part, built on first access by the firePoints_* getters.
	/// </summary>
	private LinkedList<Firepoint> _firePoints_Head;

	private LinkedList<Firepoint> _firePoints_armL;

	private LinkedList<Firepoint> _firePoints_armR;

	private LinkedList<Firepoint> _firePoints_TorC;

	private LinkedList<Firepoint> _firePoints_TorL;

	private LinkedList<Firepoint> _firePoints_TorR;

	/// <summary>
	/// Round-robin cursors into the firepoint lists. Null means the next call to NextAvailFirepoint
	/// starts at the list's first node.
	/// </summary>
	private LinkedListNode<Firepoint> lastUsed_ArmR;

	private LinkedListNode<Firepoint> lastUsed_ArmL;

	private LinkedListNode<Firepoint> lastUsed_TorC;

	private LinkedListNode<Firepoint> lastUsed_TorL;

	private LinkedListNode<Firepoint> lastUsed_TorR;

	private LinkedListNode<Firepoint> lastUsed_Head;

	/// <summary>
	/// AI orders. Task is a struct, so AI() must write through this field for its changes to stick.
	/// </summary>
	public Task task;

	public AudioSource engineSound;

	public Betty betty;

	public CockpitSounds cockpitSounds;

	public AStar.Path path;

	public IFF iff;

	/// <summary>
	/// Only written while state is Motion. Update knocks the mech down when it exceeds
	/// maxInstability on the ground, and decays it at 0.5 per second.
	/// </summary>
	private float _instability;

	private Variant _variant;

	/// <summary>
	/// Limits the first-powerup voice line to one play per instance.
	/// </summary>
	private bool _firstPowerup;

	private bool _power;

	/// <summary>
	/// Seconds spent at the highest heat level. A powered mech is destroyed above 3, an unpowered
	/// one above 6.
	/// </summary>
	private float _timeOverheated;

	private float _heat;

	/// <summary>
	/// Pending shutdown raised by the heat setter. Update turns power off after 3 seconds unless
	/// shutdownOverride is on.
	/// </summary>
	private bool _forcedShutdown;

	private float forcedShutdownTimer;

	private bool _shutdownOverride;

	/// <summary>
	/// When set, HeatUpdate skips one cycle of heat change and clears the flag.
	/// </summary>
	public bool skipCoolingThisCycle;

	/// <summary>
	/// Jump capacity. It refills toward the number of functional jump jets while grounded and
	/// drains while the jump button is held.
	/// </summary>
	public float jumpjetFuel;

	private MainUI.RadarIcon _radarIcon;

	private LinkedList<Mech> _targetedBy;

	/// <summary>
	/// Holds a Mech, a ZAnimDefRefNode or null. Use targetMech and targetStructure for typed
	/// access.
	/// </summary>
	private object _target;

	private ZMechDFN _mechDfn;

	public Chassis chassis;

	private State _state;

	public MovementNode mNode;

	public CustomAnimator myAnimator;

	[Space]
	public AnimationClip anim_Stand;

	public AnimationClip anim_Step;

	public AnimationClip anim_Walk;

	public AnimationClip anim_Trot;

	public AnimationClip anim_Run;

	public AnimationClip anim_fallf;

	public AnimationClip anim_fallb;

	public AnimationClip anim_getupf;

	public AnimationClip anim_getupb;

	public AnimationClip anim_collapse;

	public AnimationCurve speedBlendCurve;

	public AnimationCurve footStepCurve_walk_L;

	public AnimationCurve footStepCurve_walk_R;

	public AnimationCurve footStepCurve_trot_L;

	public AnimationCurve footStepCurve_trot_R;

	/// <summary>
	/// Sounds loaded by QuickSoundLoad in SetUp. Each is null when its key is missing from the
	/// sound definitions.
	/// </summary>
	private ZSound footTestSound;

	private ZSound sound_destroyed;

	private ZSound sound_powerup;

	private ZSound sound_shutDown;

	private ZSound sound_landing;

	private ZSound sound_fallen;

	private ZSound sound_flush;

	/// <summary>
	/// Last sampled footstep-curve values. The setters plant or lift a foot when the sign changes.
	/// </summary>
	private float _footR_stepDown;

	private float _footL_stepDown;

	/// <summary>
	/// Foot rotations held while planted. LateUpdate writes them onto the feet after IK.
	/// </summary>
	private Quaternion footL_plantedRot;

	private Quaternion footR_plantedRot;

	[Space]
	public ControlMode controlMode;

	private CameraMode _cameraMode;

	public bool torsoTwistLock;

	/// <summary>
	/// How long freelook has been held. A tap toggles the lock, and holding past 0.5 seconds locks
	/// only while the button is held.
	/// </summary>
	private float torsoTwistLockToggleTimer;

	public Quaternion torsoTwistRotation;

	public Quaternion torsoTwistCameraRotation;

	/// <summary>
	/// Torso aim in degrees: x is yaw and y is pitch, clamped each Update to the definition's
	/// torso_limits. z is set to 20 while locked.
	/// </summary>
	public Vector3 torsoTwist;

	/// <summary>
	/// Recoil offset that decays toward zero. Larger magnitudes decay faster, and decay is ten
	/// times faster when destroyed.
	/// </summary>
	public Vector3 torsoRecoil;

	public Vector3 torsoNudge;

	public Quaternion turningRotationPush;

	private Transform cameraNodes_center;

	private Transform cameraNode_side;

	private Transform cameraNode_high;

	/// <summary>
	/// Hip translation from the first frame of the stand motion. Its length sets the height and
	/// reach of the ground-snap raycast.
	/// </summary>
	public Vector3 hipStandPosition;

	/// <summary>
	/// Hip offset between the end of the forward get-up motion and the standing hip. The node is
	/// moved back by it when getting up finishes.
	/// </summary>
	public Vector3 getupForwardOffset;

	/// <summary>
	/// Hip stride distance per gait, measured by GenerateMechAnimation. These set the keys of
	/// speedBlendCurve and the animation playback speed.
	/// </summary>
	public float animation_Translation_Step;

	public float animation_Translation_Walk;

	public float animation_Translation_Trot;

	private float _animation_Translation_Run;

	private Transform head;

	private Transform cockpit;

	public Transform torso;

	private Transform _torsoPolygons;

	private MeshRenderer _torsoMesh;

	public Transform rThigh;

	public Transform rCalf;

	public Transform rFoot;

	public Transform rFootLeaf;

	public Transform rarm;

	public Transform rhand;

	public Transform larm;

	public Transform lhand;

	private Quaternion lhandRotation;

	private Quaternion rhandRotation;

	public Transform lThigh;

	public Transform lCalf;

	public Transform lFoot;

	public Transform lFootLeaf;

	/// <summary>
	/// Lower-case chassis name, cached on first read. Model, HUD and bone lookups use it as a key,
	/// so it must be read after chassis is final.
	/// </summary>
	private string _chassisCodename;

	public Transform aimPoint;

	private GameObject _aimedObject;

	public ZAnimDefRefNode aimedZAnimRef;

	private FireMode _fireMode;

	public BoxCollider torsoCollider;

	public Rigidbody rBody;

	public UnitColliderManager unitColliderManager;

	/// <summary>
	/// Static cache of definitions. Null is stored when no file matches, so a missing definition is
	/// looked up only once.
	/// </summary>
	private static Dictionary<Chassis, ZMechDFN> _mechDefinitions;

	/// <summary>
	/// Set at the end of SetUp. It stops a second SetUp and keeps UpdateEngineSpeed from touching
	/// mNode before it exists.
	/// </summary>
	private bool _began;

	private bool _mascEngaged;

	/// <summary>
	/// Recomputed from functional heatsink criticals at the start of every Update pass.
	/// </summary>
	private int _heatsinkNumber;

	private float _heatsinkPower;

	private int networkTimer;

	/// <summary>
	/// Previous frame's fireNeed. When it falls to None outside Group mode, WeaponUpdate advances
	/// to the next weapon.
	/// </summary>
	private Critical.Group fireNeedOld;

	private Critical.Group _fireNeed;

	/// <summary>
	/// Generated clips shared by all mechs, keyed by chassis, name and type in
	/// GenerateMechAnimation.
	/// </summary>
	private static LinkedList<CachedMechAnimation> _cachedMechAnimations;

	public bool footR_planted = true;

	public bool footL_planted = true;

	private Critical.Group _weaponGroup = Critical.Group.Group1;

	private Vector3 legSlouch = default(Vector3);

	/// <summary>
	/// FixedUpdate counts networkTimer up to this value and sends on the following step. With 4,
	/// the state bundle goes out every fifth fixed step.
	/// </summary>
	private int networkUpdateInterval = 4;

	/// <summary>
	/// Adds threat from an attacker. A first hit creates the entry at 0, so repeated hits sum.
	/// </summary>
	public void Threat(Mech fromMech, float threat)
	{
		if (!threats.ContainsKey(fromMech))
		{
			threats.Add(fromMech, 0f);
		}
		threats[fromMech] += threat;
	}

	public Dictionary<Mech, float> threats
	{
		get
		{
			if (_threats == null)
			{
				_threats = new Dictionary<Mech, float>();
			}
			return _threats;
		}
	}

	public Dictionary<Weapon, float> accumulatedDamage
	{
		get
		{
			if (_accumulatedDamage == null)
			{
				_accumulatedDamage = new Dictionary<Weapon, float>();
			}
			return _accumulatedDamage;
		}
	}

	/// <summary>
	/// On first access, collects every Special critical as a coolant pod and resets its use counter
	/// to 0. coolantPod removes pods from the front as they run out.
	/// </summary>
	public List<Critical> coolantPods
	{
		get
		{
			if (_coolantPods == null)
			{
				_coolantPods = new List<Critical>();
				if (!_coolantFetch)
				{
					_coolantFetch = true;
					if (variant != null)
					{
						foreach (Critical critical in variant.criticals)
						{
							if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.Special)
							{
								critical.customInt1 = 0;
								_coolantPods.Add(critical);
							}
						}
					}
				}
			}
			return _coolantPods;
		}
	}

	/// <summary>
	/// Returns the pod to flush from. A pod is dropped once it has 4 uses or stops working, and the
	/// next one is removed from coolantPods until a functional pod is found. Returns null when none
	/// remain. Example: current pod at customInt1 4 with a working pod queued next returns the
	/// queued pod.
	/// </summary>
	public Critical coolantPod
	{
		get
		{
			while (true)
			{
				if (_coolantPod != null)
				{
					if (_coolantPod.customInt1 >= 4 || !_coolantPod.functional)
					{
						_coolantPod = null;
					}
				}
				if (_coolantPod == null && coolantPods.Count > 0)
				{
					_coolantPod = coolantPods[0];
					coolantPods.RemoveAt(0);
				}
				if (_coolantPod == null)
				{
					break;
				}
				if (_coolantPod.functional)
				{
					break;
				}
			}
			return _coolantPod;
		}
	}

	public Main world
	{
		get
		{
			return Main.reader;
		}
	}

	/// <summary>
	/// Null unless this is a networked local player. Network_StateBundle dereferences it, so its
	/// callers check networkedLocalPlayer first.
	/// </summary>
	private NBNetworkingVariables netVars
	{
		get
		{
			if (networkedLocalPlayer && _netvars == null)
			{
				_netvars = new NBNetworkingVariables
				{
					owner = this
				};
			}
			return _netvars;
		}
	}

	/// <summary>
	/// Reading this has side effects. For Player and Networked modes it creates a controller while
	/// the netbench runs, and clears and drops it once the wrapper is gone or stopped. Any other
	/// mode clears an existing controller.
	/// </summary>
	public NetBenchCharacter myNetworkController
	{
		get
		{
			if (world != null)
			{
				switch (controlMode)
				{
				case ControlMode.Player:
				case ControlMode.Networked:
					if (_myNetworkController == null)
					{
						if (world.netBenchWrapper != null && world.netBenchWrapper.netBench.running)
						{
							_myNetworkController = new NetBenchCharacter
							{
								mechOwner = this
							};
						}
					}
					else if (world.netBenchWrapper == null)
					{
						_myNetworkController.Clear();
						_myNetworkController = null;
					}
					else if (!world.netBenchWrapper.netBench.running)
					{
						_myNetworkController.Clear();
						_myNetworkController = null;
					}
					break;
				default:
					if (_myNetworkController != null)
					{
						_myNetworkController.Clear();
						_myNetworkController = null;
					}
					break;
				}
			}
			return _myNetworkController;
		}
	}

	/// <summary>
	/// Direct access that skips the lifecycle checks of myNetworkController. Respawn uses it to
	/// detach the old mech.
	/// </summary>
	public NetBenchCharacter myNetworkControllerRaw
	{
		get
		{
			return _myNetworkController;
		}
		set
		{
			_myNetworkController = value;
		}
	}

	public NetBench netBench
	{
		get
		{
			NetBench result = null;
			if (world.netBenchWrapper != null)
			{
				result = world.netBenchWrapper.netBench;
			}
			return result;
		}
	}

	/// <summary>
	/// Own client id for a networked local player, the remote client's id for a networked mech with
	/// client data, otherwise -1.
	/// </summary>
	public int validNetworkID
	{
		get
		{
			int result = -1;
			if (networkedLocalPlayer)
			{
				result = netBench.myClientID;
			}
			else if (controlMode == ControlMode.Networked && myNetworkController != null && myNetworkController.myClientData != null)
			{
				result = myNetworkController.myClientData.id;
			}
			return result;
		}
	}

	/// <summary>
	/// True only for a Player-mode mech with a live controller on a running netbench that has been
	/// given a client id. Reading it can create a controller through myNetworkController.
	/// </summary>
	public bool networkedLocalPlayer
	{
		get
		{
			bool result = false;
			if (myNetworkController != null && world.netBenchWrapper.netBench.running && world.netBenchWrapper.netBench.myClientID != -1 && controlMode == ControlMode.Player)
			{
				result = true;
			}
			return result;
		}
	}

	/// <summary>
	/// True for AI and Player modes, false for Networked and Uncontrolled.
	/// </summary>
	public bool isLocalOrPlayer
	{
		get
		{
			return controlMode == ControlMode.AI || controlMode == ControlMode.Player;
		}
	}

	/// <summary>
	/// Sends a JumpNeed or JumpUnNeed trigger only on a change, so holding jump produces one packet
	/// per edge.
	/// </summary>
	private bool net_jumping
	{
		get
		{
			return _net_jumping;
		}
		set
		{
			if (value != _net_jumping)
			{
				if (value)
				{
					if (networkedLocalPlayer)
					{
						NetBenchPacket netBenchPacket = Network_TriggerPacket(NetWrapper.DataType.JumpNeed, -2);
						netBench.SendReliableFile(netBenchPacket, 1);
					}
				}
				else if (networkedLocalPlayer)
				{
					NetBenchPacket netBenchPacket2 = Network_TriggerPacket(NetWrapper.DataType.JumpUnNeed, -2);
					netBench.SendReliableFile(netBenchPacket2, 1);
				}
				_net_jumping = value;
			}
		}
	}

	private bool net_fwdNeed
	{
		get
		{
			return _net_fwdNeed;
		}
		set
		{
			if (value != _net_fwdNeed)
			{
				if (value)
				{
					if (networkedLocalPlayer)
					{
						NetBenchPacket netBenchPacket = Network_TriggerPacket(NetWrapper.DataType.ForwardNeed, -2);
						netBench.SendReliableFile(netBenchPacket, 1);
					}
				}
				else if (networkedLocalPlayer)
				{
					NetBenchPacket netBenchPacket2 = Network_TriggerPacket(NetWrapper.DataType.ForwardUnNeed, -2);
					netBench.SendReliableFile(netBenchPacket2, 1);
				}
				_net_fwdNeed = value;
			}
		}
	}

	private bool net_bwdNeed
	{
		get
		{
			return _net_bwdNeed;
		}
		set
		{
			if (value != _net_bwdNeed)
			{
				if (value)
				{
					if (networkedLocalPlayer)
					{
						NetBenchPacket netBenchPacket = Network_TriggerPacket(NetWrapper.DataType.BackwardNeed, -2);
						netBench.SendReliableFile(netBenchPacket, 1);
					}
				}
				else if (networkedLocalPlayer)
				{
					NetBenchPacket netBenchPacket2 = Network_TriggerPacket(NetWrapper.DataType.BackwardUnNeed, -2);
					netBench.SendReliableFile(netBenchPacket2, 1);
				}
				_net_bwdNeed = value;
			}
		}
	}

	private static LinkedList<byte[]> stateBundleList
	{
		get
		{
			if (_stateBundleList == null)
			{
				_stateBundleList = new LinkedList<byte[]>();
			}
			return _stateBundleList;
		}
	}

	/// <summary>
	/// Builds one entry of two ints: the VariantHeader tag and the chassis number. linkedList
	/// always holds that entry here, so the null return is not reached.
	/// </summary>
	public NetBenchPacket Network_VariantHeader(int destination = -2)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = NetWrapper.DataType.VariantData
		};
		LinkedList<byte[]> linkedList = new LinkedList<byte[]>();
		int bundledBytes = 0;
		stateBundleList.Clear();
		stateBundleList.AddLast(BitConverter.GetBytes((int)NetWrapper.CompactDataType.VariantHeader));
		stateBundleList.AddLast(BitConverter.GetBytes((int)variant.chassis));
		byte[] entry = Mech.JoinArray(stateBundleList);
		linkedList.AddLast(entry);
		bundledBytes += entry.Length;
		if (linkedList.Count != 0)
		{
			SerializedBundle serializedBundle = new SerializedBundle();
			serializedBundle.bundle = new byte[linkedList.Count][];
			linkedList.CopyTo(serializedBundle.bundle, 0);
			nbpcustomData.data = serializedBundle.sequenced;
			NetBenchPacket result = new NetBenchPacket
			{
				data1 = nbpcustomData.sequenced,
				from = world.netBenchWrapper.netBench.myClientID,
				to = destination
			};
			return result;
		}
		return null;
	}

	/// <summary>
	/// Writes internal-structure damage for eight parts in a fixed order. The receiver has to read
	/// them back in the same order.
	/// </summary>
	public void Network_VariantInternalDamage(int destination = -2)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = NetWrapper.DataType.VariantInternalDamage
		};
		MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
		{
			binaryWriter.Write(variant.GetInternals_Damage(Critical.MechPart.Head));
			binaryWriter.Write(variant.GetInternals_Damage(Critical.MechPart.TorsoC));
			binaryWriter.Write(variant.GetInternals_Damage(Critical.MechPart.TorsoL));
			binaryWriter.Write(variant.GetInternals_Damage(Critical.MechPart.TorsoR));
			binaryWriter.Write(variant.GetInternals_Damage(Critical.MechPart.ArmL));
			binaryWriter.Write(variant.GetInternals_Damage(Critical.MechPart.LegL));
			binaryWriter.Write(variant.GetInternals_Damage(Critical.MechPart.ArmR));
			binaryWriter.Write(variant.GetInternals_Damage(Critical.MechPart.LegR));
		}
		nbpcustomData.data = memoryStream.ToArray();
		NetBenchPacket data = new NetBenchPacket
		{
			data1 = nbpcustomData.sequenced,
			from = world.netBenchWrapper.netBench.myClientID,
			to = destination
		};
		netBench.SendReliableFile(data, 1);
	}

	/// <summary>
	/// Writes armorTons followed by armor totals for eleven locations, including the three rear
	/// torso sections, in a fixed order.
	/// </summary>
	public void Network_VariantArmor(int destination = -2)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = NetWrapper.DataType.VariantArmor
		};
		MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
		{
			binaryWriter.Write(variant.armorTons);
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.Head));
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoC));
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoC_B));
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoL));
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoL_B));
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoR));
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.TorsoR_B));
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.ArmL));
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.LegL));
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.ArmR));
			binaryWriter.Write(variant.GetArmor_Total(Critical.ArmorPointLocation.LegR));
		}
		nbpcustomData.data = memoryStream.ToArray();
		NetBenchPacket data = new NetBenchPacket
		{
			data1 = nbpcustomData.sequenced,
			from = world.netBenchWrapper.netBench.myClientID,
			to = destination
		};
		netBench.SendReliableFile(data, 1);
	}

	/// <summary>
	/// Same layout as Network_VariantArmor, with damage totals in place of armor totals.
	/// </summary>
	public void Network_VariantDamage(int destination = -2)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = NetWrapper.DataType.VariantDamage
		};
		MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
		{
			binaryWriter.Write(variant.armorTons);
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.Head));
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoC));
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoC_B));
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoL));
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoL_B));
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoR));
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.TorsoR_B));
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.ArmL));
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.LegL));
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.ArmR));
			binaryWriter.Write(variant.GetDamage_Total(Critical.ArmorPointLocation.LegR));
		}
		nbpcustomData.data = memoryStream.ToArray();
		NetBenchPacket data = new NetBenchPacket
		{
			data1 = nbpcustomData.sequenced,
			from = world.netBenchWrapper.netBench.myClientID,
			to = destination
		};
		netBench.SendReliableFile(data, 1);
	}

	/// <summary>
	/// Sends one reliable packet per critical. Each carries the tag, blueprint id, part,
	/// customInt1, group, three flags and two floats. A failed send is logged and the loop carries
	/// on with the rest.
	/// </summary>
	public void Network_SendVariantCriticals(int destination = -2)
	{
		if (networkedLocalPlayer)
		{
			foreach (Critical critical in variant.criticals)
			{
				NBPCustomData nbpcustomData = new NBPCustomData
				{
					dType = NetWrapper.DataType.VariantData
				};
				LinkedList<byte[]> linkedList = new LinkedList<byte[]>();
				int bundledBytes = 0;
				stateBundleList.Clear();
				stateBundleList.AddLast(BitConverter.GetBytes((int)NetWrapper.CompactDataType.Critical));
				stateBundleList.AddLast(BitConverter.GetBytes(critical.blueprint.id));
				stateBundleList.AddLast(BitConverter.GetBytes((int)critical.mechPart));
				stateBundleList.AddLast(BitConverter.GetBytes(critical.customInt1));
				stateBundleList.AddLast(BitConverter.GetBytes((int)critical.group));
				stateBundleList.AddLast(BitConverter.GetBytes(critical.customFlag1));
				stateBundleList.AddLast(BitConverter.GetBytes(critical.customFlag2));
				stateBundleList.AddLast(BitConverter.GetBytes(critical.customFlag3));
				stateBundleList.AddLast(BitConverter.GetBytes(critical.customFloat1));
				stateBundleList.AddLast(BitConverter.GetBytes(critical.customFloat2));
				byte[] entry = Mech.JoinArray(stateBundleList);
				linkedList.AddLast(entry);
				bundledBytes += entry.Length;
				if (linkedList.Count != 0)
				{
					SerializedBundle serializedBundle = new SerializedBundle();
					serializedBundle.bundle = new byte[linkedList.Count][];
					linkedList.CopyTo(serializedBundle.bundle, 0);
					nbpcustomData.data = serializedBundle.sequenced;
					NetBenchPacket netBenchPacket = new NetBenchPacket
					{
						data1 = nbpcustomData.sequenced,
						from = world.netBenchWrapper.netBench.myClientID,
						to = destination
					};
					NetworkError networkError = netBench.SendReliableFile(netBenchPacket, 1);
					if (networkError != NetworkError.Ok)
					{
						Debug.LogError("Error: " + networkError);
					}
				}
			}
		}
	}

	/// <summary>
	/// Serializes changed state into tagged entries, starting at the section in _lastPacketType.
	/// Once 32 bytes are bundled, later sections are skipped and the next call resumes there.
	/// Example with everything changed: rotation 8, torso 12, vertical 8 and heat 8 reach 36, so
	/// coordinates and aim wait for the next call.
	/// </summary>
	public NetBenchPacket Network_StateBundle(int destination = -2, bool forceUpdate = false)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = NetWrapper.DataType.Vectors
		};
		LinkedList<byte[]> linkedList = new LinkedList<byte[]>();
		int maxBytes = 32;
		int bundledBytes = 0;
		// Movement carries no data; it only marks the start of a new cycle.
		if (_lastPacketType == LastPacketType.Movement)
		{
			_lastPacketType = LastPacketType.Rotation;
		}
		if (_lastPacketType == LastPacketType.Rotation)
		{
			// The cap is checked before a section, so one section can push the bundle past 32
			// bytes. forceUpdate ignores the cap.
			if (bundledBytes < maxBytes || forceUpdate)
			{
				float nodeDirection = mNode.nodeDirection;
				if (nodeDirection != netVars.oldNodeDirection)
				{
					stateBundleList.Clear();
					stateBundleList.AddLast(BitConverter.GetBytes((int)NetWrapper.CompactDataType.Rotation));
					stateBundleList.AddLast(BitConverter.GetBytes(nodeDirection));
					byte[] entry = Mech.JoinArray(stateBundleList);
					linkedList.AddLast(entry);
					bundledBytes += entry.Length;
					netVars.oldNodeDirection = nodeDirection;
				}
				_lastPacketType = LastPacketType.Torso;
			}
		}
		if (_lastPacketType == LastPacketType.Torso)
		{
			if (bundledBytes < maxBytes || forceUpdate)
			{
				if (torsoTwist.x != netVars.oldTorsoX || torsoTwist.y != netVars.oldTorsoY)
				{
					stateBundleList.Clear();
					stateBundleList.AddLast(BitConverter.GetBytes((int)NetWrapper.CompactDataType.TorsoTwist));
					stateBundleList.AddLast(BitConverter.GetBytes(torsoTwist.x));
					stateBundleList.AddLast(BitConverter.GetBytes(torsoTwist.y));
					byte[] entry = Mech.JoinArray(stateBundleList);
					linkedList.AddLast(entry);
					bundledBytes += entry.Length;
					netVars.oldTorsoX = torsoTwist.x;
					netVars.oldTorsoY = torsoTwist.y;
				}
				_lastPacketType = LastPacketType.VerticalSpeed;
			}
		}
		if (_lastPacketType == LastPacketType.VerticalSpeed)
		{
			if (bundledBytes < maxBytes || forceUpdate)
			{
				// Vertical speed is only sent while airborne.
				if (mNode.airborne && netVars.oldYSpeed != mNode.speedVertical)
				{
					stateBundleList.Clear();
					stateBundleList.AddLast(BitConverter.GetBytes((int)NetWrapper.CompactDataType.VerticalSpeed));
					stateBundleList.AddLast(BitConverter.GetBytes(mNode.speedVertical));
					byte[] entry = Mech.JoinArray(stateBundleList);
					linkedList.AddLast(entry);
					bundledBytes += entry.Length;
					netVars.oldYSpeed = mNode.speedVertical;
				}
				_lastPacketType = LastPacketType.Heat;
			}
		}
		if (_lastPacketType == LastPacketType.Heat)
		{
			if (bundledBytes < maxBytes || forceUpdate)
			{
				// Heat and position are also resent on a forced update, even when unchanged.
				if (netVars.oldHeat != heat || forceUpdate)
				{
					stateBundleList.Clear();
					stateBundleList.AddLast(BitConverter.GetBytes((int)NetWrapper.CompactDataType.Heat));
					stateBundleList.AddLast(BitConverter.GetBytes(heat));
					byte[] entry = Mech.JoinArray(stateBundleList);
					linkedList.AddLast(entry);
					bundledBytes += entry.Length;
					netVars.oldHeat = heat;
				}
				_lastPacketType = LastPacketType.Coordinates;
			}
		}
		if (_lastPacketType == LastPacketType.Coordinates)
		{
			if (bundledBytes < maxBytes || forceUpdate)
			{
				if (mNode.transform.position.x != netVars.oldPosX || forceUpdate)
				{
					stateBundleList.Clear();
					stateBundleList.AddLast(BitConverter.GetBytes((int)NetWrapper.CompactDataType.PositionX));
					stateBundleList.AddLast(BitConverter.GetBytes(mNode.transform.position.x));
					byte[] entry = Mech.JoinArray(stateBundleList);
					linkedList.AddLast(entry);
					bundledBytes += entry.Length;
					netVars.oldPosX = mNode.transform.position.x;
				}
				if (mNode.transform.position.y != netVars.oldPosY || forceUpdate)
				{
					stateBundleList.Clear();
					stateBundleList.AddLast(BitConverter.GetBytes((int)NetWrapper.CompactDataType.PositionY));
					stateBundleList.AddLast(BitConverter.GetBytes(mNode.transform.position.y));
					byte[] entry = Mech.JoinArray(stateBundleList);
					linkedList.AddLast(entry);
					bundledBytes += entry.Length;
					netVars.oldPosY = mNode.transform.position.y;
				}
				if (mNode.transform.position.z != netVars.oldPosZ || forceUpdate)
				{
					stateBundleList.Clear();
					stateBundleList.AddLast(BitConverter.GetBytes((int)NetWrapper.CompactDataType.PositionZ));
					stateBundleList.AddLast(BitConverter.GetBytes(mNode.transform.position.z));
					byte[] entry = Mech.JoinArray(stateBundleList);
					linkedList.AddLast(entry);
					bundledBytes += entry.Length;
					netVars.oldPosZ = mNode.transform.position.z;
				}
				_lastPacketType = LastPacketType.Aim;
			}
		}
		if (_lastPacketType == LastPacketType.Aim)
		{
			if (bundledBytes < maxBytes || forceUpdate)
			{
				if (netVars.oldAimPoint != aimPoint.position)
				{
					stateBundleList.Clear();
					stateBundleList.AddLast(BitConverter.GetBytes((int)NetWrapper.CompactDataType.AimPoint));
					stateBundleList.AddLast(BitConverter.GetBytes(aimPoint.position.x));
					stateBundleList.AddLast(BitConverter.GetBytes(aimPoint.position.y));
					stateBundleList.AddLast(BitConverter.GetBytes(aimPoint.position.z));
					byte[] entry = Mech.JoinArray(stateBundleList);
					linkedList.AddLast(entry);
					bundledBytes += entry.Length;
					netVars.oldAimPoint = aimPoint.position;
				}
				_lastPacketType = LastPacketType.Movement;
			}
		}
		// Returns null when nothing changed, and callers then send nothing.
		if (linkedList.Count != 0)
		{
			SerializedBundle serializedBundle = new SerializedBundle();
			serializedBundle.bundle = new byte[linkedList.Count][];
			linkedList.CopyTo(serializedBundle.bundle, 0);
			nbpcustomData.data = serializedBundle.sequenced;
			NetBenchPacket result = new NetBenchPacket
			{
				data1 = nbpcustomData.sequenced,
				from = world.netBenchWrapper.netBench.myClientID,
				to = destination
			};
			return result;
		}
		return null;
	}

	/// <summary>
	/// Packet with only a data type and no payload. It is used for on/off style events.
	/// </summary>
	public NetBenchPacket Network_TriggerPacket(NetWrapper.DataType t, int destination = -2)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = t
		};
		return new NetBenchPacket
		{
			data1 = nbpcustomData.sequenced,
			from = world.netBenchWrapper.netBench.myClientID,
			to = destination
		};
	}

	/// <summary>
	/// Payload is the four bytes from BitConverter, in the machine's byte order.
	/// </summary>
	public NetBenchPacket Network_IntPacket(NetWrapper.DataType t, int number, int destination = -2)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = t,
			data = BitConverter.GetBytes(number)
		};
		return new NetBenchPacket
		{
			data1 = nbpcustomData.sequenced,
			from = world.netBenchWrapper.netBench.myClientID,
			to = destination
		};
	}

	public NetBenchPacket Network_FloatPacket(NetWrapper.DataType t, float number, int destination = -2)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = t,
			data = BitConverter.GetBytes(number)
		};
		return new NetBenchPacket
		{
			data1 = nbpcustomData.sequenced,
			from = world.netBenchWrapper.netBench.myClientID,
			to = destination
		};
	}

	/// <summary>
	/// Payload is the controller's client id, then the heat. myNetworkController and its client
	/// data must be non-null.
	/// </summary>
	public void Network_InflictedHeatSend(float inflictedHeat, int destination = -2)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = NetWrapper.DataType.InfHeatData
		};
		MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
		{
			binaryWriter.Write(myNetworkController.myClientData.id);
			binaryWriter.Write(inflictedHeat);
		}
		nbpcustomData.data = memoryStream.ToArray();
		NetBenchPacket data = new NetBenchPacket
		{
			data1 = nbpcustomData.sequenced,
			from = world.netBenchWrapper.netBench.myClientID,
			to = destination
		};
		netBench.SendReliableFile(data, 1);
	}

	/// <summary>
	/// Sends two packets: damage (id, amount, part) reliably, then knockback (id, force, part,
	/// impact point) unreliably.
	/// </summary>
	public void Network_DamageSend(float damage, float knock, Critical.ArmorPointLocation part, Vector3 locPoint, int destination = -2)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = NetWrapper.DataType.DamageData
		};
		MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
		{
			binaryWriter.Write(myNetworkController.myClientData.id);
			binaryWriter.Write(damage);
			binaryWriter.Write((int)part);
		}
		nbpcustomData.data = memoryStream.ToArray();
		NetBenchPacket data = new NetBenchPacket
		{
			data1 = nbpcustomData.sequenced,
			from = world.netBenchWrapper.netBench.myClientID,
			to = destination
		};
		netBench.SendReliableFile(data, 1);
		NBPCustomData nbpcustomData2 = new NBPCustomData
		{
			dType = NetWrapper.DataType.KnockData
		};
		MemoryStream memoryStream2 = new MemoryStream();
		using (BinaryWriter binaryWriter2 = new BinaryWriter(memoryStream2))
		{
			binaryWriter2.Write(myNetworkController.myClientData.id);
			binaryWriter2.Write(knock);
			binaryWriter2.Write((int)part);
			binaryWriter2.Write(locPoint.x);
			binaryWriter2.Write(locPoint.y);
			binaryWriter2.Write(locPoint.z);
		}
		nbpcustomData2.data = memoryStream2.ToArray();
		netBench.SendUnreliable(new NetBenchPacket
		{
			data1 = nbpcustomData2.sequenced,
			from = world.netBenchWrapper.netBench.myClientID,
			to = destination
		}, 1);
	}

	public List<NetBenchPacket> spacedReliablePackets
	{
		get
		{
			if (_spacedReliablePackets == null)
			{
				_spacedReliablePackets = new List<NetBenchPacket>();
			}
			return _spacedReliablePackets;
		}
	}

	/// <summary>
	/// Queues rather than sends; FixedUpdate drains the queue one packet every few steps.
	/// </summary>
	public void Network_CriticalHitInfo(int critIndex, float critDamageAdded, int destination = -2)
	{
		NBPCustomData nbpcustomData = new NBPCustomData
		{
			dType = NetWrapper.DataType.CriticalHitInfo
		};
		MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
		{
			binaryWriter.Write(critIndex);
			binaryWriter.Write(critDamageAdded);
		}
		nbpcustomData.data = memoryStream.ToArray();
		NetBenchPacket item = new NetBenchPacket
		{
			data1 = nbpcustomData.sequenced,
			from = world.netBenchWrapper.netBench.myClientID,
			to = destination
		};
		spacedReliablePackets.Add(item);
	}

	/// <summary>
	/// Concatenates the arrays in list order. It copies byte by byte through an ArrayList. Null
	/// input gives null, and an empty list gives an empty array.
	/// </summary>
	public static byte[] JoinArray(LinkedList<byte[]> arrays)
	{
		if (arrays != null)
		{
			ArrayList arrayList = new ArrayList();
			foreach (byte[] array in arrays)
			{
				foreach (byte value in array)
				{
					arrayList.Add(value);
				}
			}
			byte[] joined = new byte[arrayList.Count];
			arrayList.CopyTo(joined, 0);
			return joined;
		}
		return null;
	}

	private void NetworkUpdate()
	{
		SendMainStateBundle(-2, false);
	}

	/// <summary>
	/// Sends the unforced bundle, so only fields changed since the last send are included.
	/// </summary>
	public void SendMainStateBundle(int destination = -2, bool forceUpdate = false)
	{
		if (networkedLocalPlayer)
		{
			NetBenchPacket netBenchPacket = Network_StateBundle(destination, forceUpdate);
			if (netBenchPacket != null)
			{
				world.netBenchWrapper.netBench.SendUnreliableOnlyLast(netBenchPacket, 1);
			}
		}
	}

	/// <summary>
	/// Sends the whole mech to peers. The variant parts go first and CompileVariant follows them.
	/// Then come IFF, power, MASC, throttle, speed, movement needs, selected weapon, fire mode and
	/// group, and target. A forced state bundle goes last, sent reliably. Packets from the IFF
	/// packet onward are addressed to -2 rather than destination.
	/// </summary>
	public void SendVariant(int destination = -2)
	{
		if (networkedLocalPlayer)
		{
			NetBenchPacket netBenchPacket = Network_VariantHeader(destination);
			if (netBenchPacket != null)
			{
				world.netBenchWrapper.netBench.SendReliableFile(netBenchPacket, 1);
			}
			Network_SendVariantCriticals(destination);
			Network_VariantArmor(destination);
			Network_VariantInternalDamage(destination);
			Network_VariantDamage(destination);
			world.netBenchWrapper.netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.CompileVariant, destination), 1);
			netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.IFF, iff.id, -2), 1);
			if (!power)
			{
				netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.ShutDown, -2), 1);
			}
			else
			{
				netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.PowerUp, -2), 1);
			}
			if (mascEngaged)
			{
				netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.MASCon, -2), 1);
			}
			else
			{
				netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.MASCoff, -2), 1);
			}
			netBench.SendReliableFile(Network_FloatPacket(NetWrapper.DataType.ConstantThrottleSpeed, mNode.speedTarget, -2), 1);
			netBench.SendReliableFile(Network_FloatPacket(NetWrapper.DataType.Speed, mNode.speed, -2), 1);
			if (net_bwdNeed)
			{
				netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.BackwardNeed, -2), 1);
			}
			else
			{
				netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.BackwardUnNeed, -2), 1);
			}
			if (net_fwdNeed)
			{
				netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.ForwardNeed, -2), 1);
			}
			else
			{
				netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.ForwardUnNeed, -2), 1);
			}
			// Finds the dictionary key of the selected weapon. -1 means it is not in weapons, and
			// nothing is sent.
			int weaponKey = -1;
			foreach (KeyValuePair<int, Weapon> keyValuePair in weapons)
			{
				if (keyValuePair.Value == currentWeapon)
				{
					weaponKey = keyValuePair.Key;
				}
			}
			if (weaponKey != -1)
			{
				netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.WeapSelect, weaponKey, -2), 1);
			}
			netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.FireMode, (int)fireMode, -2), 1);
			netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.FireWeapG, (int)fireNeed, -2), 1);
			// Only networked targets have a client id. AI targets, player targets and structures
			// are sent as -1.
			int targetId = -1;
			if (targetMech != null && targetMech.controlMode == ControlMode.Networked)
			{
				targetId = targetMech.myNetworkController.myClientData.id;
			}
			netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.TargetChange, targetId, -2), 1);
			NetBenchPacket netBenchPacket2 = Network_StateBundle(destination, true);
			if (netBenchPacket2 != null)
			{
				world.netBenchWrapper.netBench.SendReliableFile(netBenchPacket2, 1);
			}
		}
	}

	/// <summary>
	/// Takes the parent of the transform returned by Main.FindContainingName as the container and
	/// assigns firepoints from that container's direct children.
	/// </summary>
	public static void AutoAssignFirepoints(Transform arm, Mech owner, LinkedList<Firepoint> firepointList, Critical.MechPart part)
	{
		if (arm != null)
		{
			string text = "firepoint";
			Transform transform = Main.FindContainingName(arm, text);
			if (transform != null)
			{
				transform = transform.parent;
				if (transform != null)
				{
					AutoAssignLimitedFirepoints(transform, owner, firepointList, part);
				}
			}
		}
	}

	/// <summary>
	/// Adds a Firepoint to each direct child whose name contains "firepoint" and whose local x
	/// passes the part's limit. TorsoR keeps x ≤ 0, TorsoL keeps x ≥ 0, TorsoC keeps |x| ≤ 1, and
	/// other parts have no limit. Example: a child at x = 0.5 goes to TorsoC and TorsoL but not
	/// TorsoR.
	/// </summary>
	public static void AutoAssignLimitedFirepoints(Transform arm, Mech owner, LinkedList<Firepoint> firepointList, Critical.MechPart part)
	{
		if (arm != null)
		{
			string text = "firepoint";
			Vector2 limits = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
			switch (part)
			{
			case Critical.MechPart.TorsoR:
				limits.x = 0f;
				break;
			case Critical.MechPart.TorsoL:
				limits.y = 0f;
				break;
			case Critical.MechPart.TorsoC:
				limits.Set(1f, 1f);
				break;
			}
			foreach (Transform transform in arm)
			{
				if (transform.localPosition.x <= limits.x && -transform.localPosition.x <= limits.y && transform.name.ToLowerInvariant().Contains(text))
				{
					// Each rebuild adds a fresh Firepoint component to the matching children.
					Firepoint firepoint = transform.gameObject.AddComponent<Firepoint>();
					if (firepoint != null)
					{
						firepoint.owner = owner;
						firepoint.part = part;
						firepointList.AddLast(firepoint);
					}
				}
			}
		}
	}

	/// <summary>
	/// Drops the arm and side/center torso lists so the getters rebuild them on next access. The
	/// head list and the cursors are left as they are.
	/// </summary>
	public void FirepointsReset()
	{
		_firePoints_armL = null;
		_firePoints_armR = null;
		_firePoints_TorC = null;
		_firePoints_TorL = null;
		_firePoints_TorR = null;
	}

	public LinkedList<Firepoint> firePoints_Head
	{
		get
		{
			if (_firePoints_Head == null)
			{
				_firePoints_Head = new LinkedList<Firepoint>();
				// Head appears in none of the limit cases, so every torso child named firepoint
				// qualifies.
				AutoAssignLimitedFirepoints(torso, this, _firePoints_Head, Critical.MechPart.Head);
			}
			return _firePoints_Head;
		}
	}

	public LinkedList<Firepoint> firePoints_armL
	{
		get
		{
			if (_firePoints_armL == null)
			{
				_firePoints_armL = new LinkedList<Firepoint>();
				Mech.AutoAssignFirepoints(larm, this, _firePoints_armL, Critical.MechPart.ArmL);
			}
			return _firePoints_armL;
		}
	}

	public LinkedList<Firepoint> firePoints_armR
	{
		get
		{
			if (_firePoints_armR == null)
			{
				_firePoints_armR = new LinkedList<Firepoint>();
				Mech.AutoAssignFirepoints(rarm, this, _firePoints_armR, Critical.MechPart.ArmR);
			}
			return _firePoints_armR;
		}
	}

	public LinkedList<Firepoint> firePoints_TorC
	{
		get
		{
			if (_firePoints_TorC == null)
			{
				_firePoints_TorC = new LinkedList<Firepoint>();
				AutoAssignLimitedFirepoints(torso, this, _firePoints_TorC, Critical.MechPart.TorsoC);
			}
			return _firePoints_TorC;
		}
	}

	public LinkedList<Firepoint> firePoints_TorL
	{
		get
		{
			if (_firePoints_TorL == null)
			{
				_firePoints_TorL = new LinkedList<Firepoint>();
				AutoAssignLimitedFirepoints(torso, this, _firePoints_TorL, Critical.MechPart.TorsoL);
			}
			return _firePoints_TorL;
		}
	}

	public LinkedList<Firepoint> firePoints_TorR
	{
		get
		{
			if (_firePoints_TorR == null)
			{
				_firePoints_TorR = new LinkedList<Firepoint>();
				AutoAssignLimitedFirepoints(torso, this, _firePoints_TorR, Critical.MechPart.TorsoR);
			}
			return _firePoints_TorR;
		}
	}

	/// <summary>
	/// Round robin over a part's firepoints. The first call returns the first node, and later calls
	/// advance and wrap to the start. Example with A, B, C: A, B, C, A. A one-element list keeps
	/// returning it. An empty list leaves the cursor null and the Value access throws. Leg parts
	/// return null.
	/// </summary>
	public Firepoint NextAvailFirepoint(Critical.MechPart onPart)
	{
		switch (onPart)
		{
		case Critical.MechPart.Head:
			if (lastUsed_Head == null)
			{
				lastUsed_Head = firePoints_Head.First;
			}
			else if (firePoints_Head.Count > 1)
			{
				if (lastUsed_Head == firePoints_Head.Last)
				{
					lastUsed_Head = firePoints_Head.First;
				}
				else
				{
					lastUsed_Head = lastUsed_Head.Next;
				}
			}
			return lastUsed_Head.Value;
		case Critical.MechPart.ArmR:
			if (lastUsed_ArmR == null)
			{
				lastUsed_ArmR = firePoints_armR.First;
			}
			else if (firePoints_armR.Count > 1)
			{
				if (lastUsed_ArmR == firePoints_armR.Last)
				{
					lastUsed_ArmR = firePoints_armR.First;
				}
				else
				{
					lastUsed_ArmR = lastUsed_ArmR.Next;
				}
			}
			return lastUsed_ArmR.Value;
		case Critical.MechPart.ArmL:
			if (lastUsed_ArmL == null)
			{
				lastUsed_ArmL = firePoints_armL.First;
			}
			else if (firePoints_armL.Count > 1)
			{
				if (lastUsed_ArmL == firePoints_armL.Last)
				{
					lastUsed_ArmL = firePoints_armL.First;
				}
				else
				{
					lastUsed_ArmL = lastUsed_ArmL.Next;
				}
			}
			return lastUsed_ArmL.Value;
		case Critical.MechPart.TorsoC:
			if (lastUsed_TorC == null)
			{
				lastUsed_TorC = firePoints_TorC.First;
			}
			else if (firePoints_TorC.Count > 1)
			{
				if (lastUsed_TorC == firePoints_TorC.Last)
				{
					lastUsed_TorC = firePoints_TorC.First;
				}
				else
				{
					lastUsed_TorC = lastUsed_TorC.Next;
				}
			}
			return lastUsed_TorC.Value;
		case Critical.MechPart.TorsoL:
			if (lastUsed_TorL == null)
			{
				lastUsed_TorL = firePoints_TorL.First;
			}
			else if (firePoints_TorL.Count > 1)
			{
				if (lastUsed_TorL == firePoints_TorL.Last)
				{
					lastUsed_TorL = firePoints_TorL.First;
				}
				else
				{
					lastUsed_TorL = lastUsed_TorL.Next;
				}
			}
			return lastUsed_TorL.Value;
		case Critical.MechPart.TorsoR:
			if (lastUsed_TorR == null)
			{
				lastUsed_TorR = firePoints_TorR.First;
			}
			else if (firePoints_TorR.Count > 1)
			{
				if (lastUsed_TorR == firePoints_TorR.Last)
				{
					lastUsed_TorR = firePoints_TorR.First;
				}
				else
				{
					lastUsed_TorR = lastUsed_TorR.Next;
				}
			}
			return lastUsed_TorR.Value;
		default:
			return null;
		}
	}

	public float instability
	{
		get
		{
			return _instability;
		}
		set
		{
			// Writes outside Motion are ignored, so knockdowns cannot build up while fallen or
			// destroyed.
			if (state == State.Motion)
			{
				_instability = value;
			}
		}
	}

	public Variant variant
	{
		get
		{
			// Without an assigned variant, a default one is built for the current chassis and
			// bound to this mech.
			if (_variant == null)
			{
				_variant = new Variant(chassis, true);
				_variant.mechUser = this;
			}
			return _variant;
		}
		set
		{
			// Refuses a variant already bound to another mech. Otherwise it binds it, adopts its
			// chassis, takes a repaired respawn copy and resets actuators. Passing null when a
			// variant is set throws at value.mechUser.
			if (value != _variant)
			{
				if (value.mechUser == null)
				{
					_variant = value;
					_variant.mechUser = this;
					chassis = _variant.chassis;
					respawnVariant = (VariantMini)_variant;
					respawnVariant.FullRepair();
					value.ActuatorsReset();
				}
				else
				{
					Debug.LogError("Another mech is using a variant you're trying to assign to this 'Mech!");
				}
			}
		}
	}

	public bool sensors
	{
		get
		{
			return variant.sensors != null && variant.sensors.functional;
		}
	}

	public bool activeProbe
	{
		get
		{
			return variant.activeProbe != null && variant.activeProbe.functional;
		}
	}

	public LinkedList<Critical> criticals
	{
		get
		{
			return variant.criticals;
		}
	}

	/// <summary>
	/// Reads as false once destroyed, whatever was stored.
	/// </summary>
	public bool power
	{
		get
		{
			if (state == State.Destroyed)
			{
				_power = false;
			}
			return _power;
		}
		set
		{
			// A non-networked mech at or above 30 × heatMultiplier cannot power on. Example:
			// multiplier 1 and heat 31 keep it off. Networked mechs take the remote value as
			// given.
			if (controlMode != ControlMode.Networked && value != _power && value && heat >= 30f * Main.heatMultiplier)
			{
				value = false;
			}
			if (value != _power)
			{
				if (value)
				{
					// Powering on cancels any pending forced shutdown.
					forcedShutdown = false;
					if (sound_powerup != null)
					{
						AudioSource.PlayClipAtPoint(sound_powerup.clip, torso.position);
						if (!_firstPowerup)
						{
							if (betty != null && controlMode == ControlMode.Player)
							{
								betty.Play(betty.snd_firstPowerup, 0UL, true);
							}
							_firstPowerup = true;
						}
					}
				}
				else if (sound_shutDown != null)
				{
					AudioSource.PlayClipAtPoint(sound_shutDown.clip, torso.position);
				}
			}
			// Uses SendReliable rather than SendReliableFile, and only on a real change.
			if (value != _power && networkedLocalPlayer)
			{
				if (!value)
				{
					netBench.SendReliable(Network_TriggerPacket(NetWrapper.DataType.ShutDown, -2), 1);
				}
				else
				{
					netBench.SendReliable(Network_TriggerPacket(NetWrapper.DataType.PowerUp, -2), 1);
				}
			}
			_power = value;
		}
	}

	public float timeOverheated
	{
		get
		{
			return _timeOverheated;
		}
		set
		{
			_timeOverheated = value;
		}
	}

	/// <summary>
	/// Heat changes drive alarms, shutdowns and ammo damage for non-networked mechs. The level
	/// properties read the old _heat, because the new value is stored last. Thresholds ×
	/// heatMultiplier: 25 warning, 35 core warning, 50 ammo explosion, 55 highest. Networked mechs
	/// only store the value.
	/// </summary>
	public float heat
	{
		get
		{
			return _heat;
		}
		set
		{
			if (controlMode != ControlMode.Networked && value != _heat)
			{
				bool hasBetty = betty != null;
				bool hasCockpitSounds = cockpitSounds != null;
				// These flags compare the new value with the old level, so each crossing is
				// detected once.
				bool highest = IsHeatLevelHighest(value);
				bool reachedWarning = !heatLevelWarning && IsHeatLevelWarning(value);
				bool reachedCoreWarning = !heatLevelCoreWarning && IsHeatCoreWarning(value);
				bool reachedHighest = !heatLevelHighest && highest;
				bool leftHighest = heatLevelHighest && !highest;
				if (value > _heat)
				{
					if (hasCockpitSounds)
					{
						if (reachedCoreWarning)
						{
							cockpitSounds.Play(cockpitSounds.snd_heatWarning, true, 0UL);
						}
						if (reachedHighest)
						{
							cockpitSounds.Play(cockpitSounds.snd_heatWarning1, true, 0UL);
						}
					}
					// At the highest level (old heat) without override, rising heat shuts power
					// off at once. At core warning it only marks a forced shutdown, which Update
					// completes after 3 seconds.
					if (heatLevelHighest && !shutdownOverride)
					{
						power = false;
						forcedShutdown = true;
						if (hasBetty)
						{
							betty.Play(betty.snd_shuttingDown, 0UL, false);
						}
					}
					else if (heatLevelCoreWarning && !shutdownOverride)
					{
						forcedShutdown = true;
					}
					else if (reachedWarning && hasBetty)
					{
						betty.Play(betty.snd_heatLevelCritical, 0UL, true);
					}
					if (reachedCoreWarning && hasBetty)
					{
						betty.Play(betty.snd_coreMeltdown, 0UL, false);
					}
					if (isLocalOrPlayer)
					{
						if (heatLevelCoreWarning)
						{
							// Already at core warning and rising to 50 × multiplier or more: with
							// override and power on, the first functional ammo critical takes hits
							// of criticalHitMultiplier × new heat. Otherwise power is cut.
							float ammoHeat = 50f * Main.heatMultiplier;
							if (value >= ammoHeat)
							{
								if (shutdownOverride && power)
								{
									bool ammoHit = false;
									foreach (Critical critical in variant.criticals)
									{
										if (critical.functional)
										{
											CriticalBlueprint.SpecificType specificType = critical.blueprint.specificType;
											if (specificType == CriticalBlueprint.SpecificType.BallisticAmmo || specificType == CriticalBlueprint.SpecificType.MissileAmmo)
											{
												critical.hits += Critical.criticalHitMultiplier * value;
												ammoHit = true;
											}
										}
										// Stops after the first ammo critical, so each heat
										// increase damages at most one.
										if (ammoHit)
										{
											break;
										}
									}
								}
								else
								{
									power = false;
								}
							}
						}
					}
				}
				else if (value < _heat)
				{
					if (leftHighest && hasCockpitSounds && cockpitSounds.topHeatAlarm)
					{
						cockpitSounds.Stop();
					}
					// Below core warning (old heat) on a falling value, alarms stop and a pending
					// forced shutdown restores power.
					if (!heatLevelCoreWarning)
					{
						if (hasCockpitSounds)
						{
							if (cockpitSounds.topHeatAlarm)
							{
								cockpitSounds.Stop();
							}
							if (cockpitSounds.anyHeatAlarm)
							{
								cockpitSounds.Stop();
							}
						}
						if (forcedShutdown)
						{
							power = true;
						}
					}
				}
			}
			_heat = value;
		}
	}

	public bool heatLevelCoreWarning
	{
		get
		{
			return heat >= 35f * Main.heatMultiplier;
		}
	}

	public bool IsHeatCoreWarning(float val)
	{
		return val >= 35f * Main.heatMultiplier;
	}

	public bool heatLevelWarning
	{
		get
		{
			return heat >= 25f * Main.heatMultiplier;
		}
	}

	public bool HeatWarningCheck(float inHeat)
	{
		return inHeat >= 25f * Main.heatMultiplier;
	}

	public bool IsHeatLevelWarning(float val)
	{
		return val >= 25f * Main.heatMultiplier;
	}

	public bool heatLevelHighest
	{
		get
		{
			return heat >= 55f * Main.heatMultiplier;
		}
	}

	public bool IsHeatLevelHighest(float val)
	{
		return val >= 55f * Main.heatMultiplier;
	}

	/// <summary>
	/// Reads false while override is on, which also clears the stored flag.
	/// </summary>
	private bool forcedShutdown
	{
		get
		{
			if (shutdownOverride)
			{
				_forcedShutdown = false;
			}
			return _forcedShutdown;
		}
		set
		{
			// Clearing the flag restarts the 3-second shutdown countdown from zero.
			if (!shutdownOverride && value != _forcedShutdown && !value)
			{
				forcedShutdownTimer = 0f;
			}
			_forcedShutdown = value;
		}
	}

	public bool shutdownOverride
	{
		get
		{
			return _shutdownOverride;
		}
		// Turning override on clears any pending forced shutdown. The override voice plays on
		// every assignment, on or off.
		set
		{
			if (value)
			{
				forcedShutdown = false;
			}
			if (betty != null)
			{
				betty.Play(betty.snd_shutdownOverride, 0UL, true);
			}
			_shutdownOverride = value;
		}
	}

	public MainUI.RadarIcon radarIcon
	{
		get
		{
			if (_radarIcon == null)
			{
				_radarIcon = new MainUI.RadarIcon(this);
			}
			return _radarIcon;
		}
	}

	public LinkedList<Mech> targetedBy
	{
		get
		{
			if (_targetedBy == null)
			{
				_targetedBy = new LinkedList<Mech>();
			}
			return _targetedBy;
		}
	}

	public object target
	{
		get
		{
			return _target;
		}
		// Keeps targetedBy lists in step: this mech leaves the old target's list and joins the new
		// one. For structure targets it also resolves the ZNode behind the reference for bounds
		// lookups.
		set
		{
			if (value != _target)
			{
				if (targetMech != null)
				{
					targetMech.targetedBy.Remove(this);
				}
				targetStructureNode = null;
				if (value != null && value is ZAnimDefRefNode)
				{
					ZAnimDefRefNode zanimDefRefNode = value as ZAnimDefRefNode;
					if (zanimDefRefNode.gameObject != null)
					{
						ZNodeInstance component = zanimDefRefNode.gameObject.GetComponent<ZNodeInstance>();
						if (component != null)
						{
							targetStructureNode = component.zNode;
						}
					}
				}
				_target = value;
				if (networkedLocalPlayer)
				{
					int targetId = -1;
					if (targetMech != null && targetMech.controlMode == ControlMode.Networked)
					{
						targetId = targetMech.myNetworkController.myClientData.id;
					}
					NetBenchPacket netBenchPacket = Network_IntPacket(NetWrapper.DataType.TargetChange, targetId, -2);
					netBench.SendReliableFile(netBenchPacket, 1);
				}
				if (targetMech != null)
				{
					targetMech.targetedBy.AddLast(this);
				}
			}
		}
	}

	public Mech targetMech
	{
		get
		{
			if (target != null)
			{
				if (target is Mech)
				{
					return target as Mech;
				}
				return null;
			}
			else
			{
				return null;
			}
		}
	}

	public ZNode targetStructureNode
	{
		get;
		set;
	}

	public ZAnimDefRefNode targetStructure
	{
		get
		{
			if (target != null)
			{
				if (target is ZAnimDefRefNode)
				{
					return target as ZAnimDefRefNode;
				}
				return null;
			}
			else
			{
				return null;
			}
		}
	}

	public Transform targetMainBody
	{
		get
		{
			if (targetMech != null)
			{
				return targetMech.torso;
			}
			if (targetStructure != null)
			{
				return targetStructure.gameObject.transform;
			}
			return null;
		}
	}

	/// <summary>
	/// World point to aim at. A mech gives its torso position. A structure with a resolved node
	/// gives the node's bounding-box center in world space, or the object's position when the node
	/// has no 3D object. No target gives zero.
	/// </summary>
	public Vector3 targetMainBodyCenter
	{
		get
		{
			if (targetMainBody != null)
			{
				if (targetMech != null)
				{
					return targetMainBody.position;
				}
				if (targetStructureNode != null)
				{
					Vector3 result = Vector3.zero;
					if (targetStructureNode.object3D != null)
					{
						result = targetStructure.transform.TransformPoint(targetStructureNode.object3D.bboxes.unk140.center);
					}
					else
					{
						result = targetStructure.transform.position;
					}
					return result;
				}
				return targetMainBody.position;
			}
			return Vector3.zero;
		}
	}

	private ZMechDFN mechDfn
	{
		get
		{
			return variant.mechDefinition;
		}
	}

	public float tonnage
	{
		get
		{
			return TonnageFromDFN(chassis, mechDfn);
		}
	}

	/// <summary>
	/// Puma is fixed at 35 tonnes. Other chassis read max_mass from the definition, or 0 when there
	/// is none.
	/// </summary>
	public static float TonnageFromDFN(Chassis chassis, ZMechDFN dfn)
	{
		if (chassis != Chassis.Puma)
		{
			if (dfn != null)
			{
				return dfn.max_mass;
			}
			return 0f;
		}
		else
		{
			return 35f;
		}
	}

	/// <summary>
	/// Range with ints excludes its upper bound, so Last is never drawn. Elemental is swapped for
	/// Shadowcat, so Shadowcat comes up with chance 2/19 and each other chassis 1/19.
	/// </summary>
	public static Chassis randomValidChassis
	{
		get
		{
			Chassis result = Chassis.Bushwacker;
			result = (Chassis)UnityEngine.Random.Range(0, (int)Chassis.Last);
			if (result == Chassis.Elemental)
			{
				result = Chassis.Shadowcat;
			}
			return result;
		}
	}

	public State state
	{
		get
		{
			return _state;
		}
		set
		{
			if (_state != value)
			{
				// The torso collider is enabled only in Motion.
				if (value != State.Motion)
				{
					torsoCollider.enabled = false;
				}
				else
				{
					torsoCollider.enabled = true;
				}
				switch (value)
				{
				case State.GetUp:
				{
					bool canGetUp = false;
					// Local mechs need more than two working actuators in each leg and a finished
					// fall animation. Networked mechs get up whenever told to.
					if (isLocalOrPlayer)
					{
						if (variant.WorkingLegActuators(Critical.MechPart.LegL) > 2 && variant.WorkingLegActuators(Critical.MechPart.LegR) > 2)
						{
							if (myAnimator.customTimer >= 1f)
							{
								canGetUp = true;
							}
						}
						else if (controlMode == ControlMode.Player)
						{
							HDock.AddEntry("Leg actuator malfunction.", 0f);
						}
					}
					else
					{
						canGetUp = true;
					}
					// From Fallen, the get-up direction follows the fall direction. If the
					// animator is in neither fallen state, or getting up is not allowed, value is
					// reverted and the mech stays Fallen.
					if (_state == State.Fallen)
					{
						if (canGetUp)
						{
							if (myAnimator.customTimer >= 1f)
							{
								if (myAnimator.state == CustomAnimator.State.FallenForward)
								{
									myAnimator.state = CustomAnimator.State.GetUpForward;
								}
								else if (myAnimator.state == CustomAnimator.State.FallenBackward)
								{
									myAnimator.state = CustomAnimator.State.GetUpBackward;
								}
								else
								{
									value = _state;
								}
							}
							if (networkedLocalPlayer)
							{
								netBench.SendReliable(Network_TriggerPacket(NetWrapper.DataType.GetUp, -2), 1);
							}
						}
						else
						{
							value = _state;
						}
					}
					break;
				}
				case State.Destroyed:
				{
					if (networkedLocalPlayer)
					{
						HDock.AddEntry("Press fire button to respawn", 0f);
						// Picks the attacker with the most threat; on a tie the first one met is
						// kept.
						float topThreat = 0f;
						Mech topThreatMech = null;
						foreach (KeyValuePair<Mech, float> keyValuePair in threats)
						{
							if (topThreatMech == null)
							{
								topThreatMech = keyValuePair.Key;
								topThreat = keyValuePair.Value;
							}
							else if (keyValuePair.Value > topThreat)
							{
								topThreatMech = keyValuePair.Key;
								topThreat = keyValuePair.Value;
							}
						}
						if (topThreatMech != null)
						{
							switch (iff.teamType)
							{
							case IFF.TeamType.Mercenary:
								HDock.AddEntry("You will never retire like this.", 0f);
								break;
							case IFF.TeamType.InnerSphere:
								switch (topThreatMech.iff.teamType)
								{
								case IFF.TeamType.InnerSphere:
									HDock.AddEntry("You've been defeated by " + topThreatMech.myNetworkController.myClientData.clientName, 0f);
									break;
								case IFF.TeamType.Clan:
									HDock.AddEntry("Comstar message: You should've paid your phone bill.", 0f);
									break;
								}
								break;
							case IFF.TeamType.Clan:
								switch (topThreatMech.iff.teamType)
								{
								case IFF.TeamType.InnerSphere:
									HDock.AddEntry("You've disgraced your bloodline.", 0f);
									break;
								case IFF.TeamType.Clan:
									HDock.AddEntry("You've fell in honorable combat.", 0f);
									break;
								}
								break;
							}
						}
						respawnTimer = 5f;
					}
					// The fire effect is placed at the cockpit and then reparented to the torso
					// polygons. SetParent keeps its world position when it moves.
					GameObject fireEffect = ParticleMachine.QuickFire(10f);
					fireEffect.transform.SetParent(cockpit, false);
					fireEffect.transform.localPosition = Vector3.zero;
					fireEffect.transform.SetParent(torsoPolygons);
					myAnimator.state = CustomAnimator.State.Collapsed;
					if (cameraMode == CameraMode.First)
					{
						cameraMode = CameraMode.ThirdSide;
					}
					if (sound_destroyed != null)
					{
						AudioSource.PlayClipAtPoint(sound_destroyed.clip, torso.position);
					}
					if (networkedLocalPlayer)
					{
						netBench.SendReliable(Network_TriggerPacket(NetWrapper.DataType.Destroyed, -2), 1);
					}
					break;
				}
				}
			}
			_state = value;
		}
	}

	private float footR_stepDown
	{
		get
		{
			return _footR_stepDown;
		}
		// A step curve going from ≥0 to <0 plants the foot: it plays the footstep and stores a
		// rotation aligned to the slope. Going back to ≥0 lifts the foot.
		set
		{
			if (value != _footR_stepDown)
			{
				if (value < 0f && _footR_stepDown >= 0f)
				{
					if (!footR_planted)
					{
						footR_planted = true;
						if (footTestSound != null)
						{
							AudioSource.PlayClipAtPoint(footTestSound.clip, rFoot.position, 0.5f);
						}
						footR_plantedRot = Quaternion.LookRotation(rFoot.forward, mNode.slopeNormal);
					}
				}
				else if (value >= 0f && _footR_stepDown < 0f && footR_planted)
				{
					footR_planted = false;
				}
			}
			_footR_stepDown = value;
		}
	}

	private float footL_stepDown
	{
		get
		{
			return _footL_stepDown;
		}
		set
		{
			if (value != _footL_stepDown)
			{
				if (value < 0f && _footL_stepDown >= 0f)
				{
					if (!footL_planted)
					{
						footL_planted = true;
						if (footTestSound != null)
						{
							AudioSource.PlayClipAtPoint(footTestSound.clip, lFoot.position, 0.5f);
						}
						footL_plantedRot = Quaternion.LookRotation(lFoot.forward, mNode.slopeNormal);
					}
				}
				else if (value >= 0f && _footL_stepDown < 0f && footL_planted)
				{
					footL_planted = false;
				}
			}
			_footL_stepDown = value;
		}
	}

	public CameraMode cameraMode
	{
		get
		{
			return _cameraMode;
		}
		set
		{
			// The cockpit model is shown only in first person, and the player's torso mesh is
			// hidden there. Nothing happens until SetUp has built the cockpit.
			if (value != _cameraMode && cockpit != null)
			{
				if (value == CameraMode.First)
				{
					cockpit.gameObject.SetActive(true);
					if (controlMode == ControlMode.Player)
					{
						_torsoMesh.enabled = false;
					}
				}
				else
				{
					cockpit.gameObject.SetActive(false);
					if (controlMode == ControlMode.Player)
					{
						_torsoMesh.enabled = true;
					}
				}
			}
			_cameraMode = value;
		}
	}

	public float animation_Translation_Run
	{
		get
		{
			return _animation_Translation_Run;
		}
		set
		{
			_animation_Translation_Run = value;
		}
	}

	public Transform torsoPolygons
	{
		get
		{
			return _torsoPolygons;
		}
	}

	private string chassisCodename
	{
		get
		{
			if (_chassisCodename == null)
			{
				_chassisCodename = chassis.ToString().ToLowerInvariant();
			}
			return _chassisCodename;
		}
	}

	public GameObject aimedObject
	{
		get
		{
			return _aimedObject;
		}
		set
		{
			// Caches the ZAnimDefRefNode of the newly aimed object, or null, for cursor targeting.
			if (_aimedObject != value)
			{
				aimedZAnimRef = null;
				if (value != null)
				{
					aimedZAnimRef = value.GetComponent<ZAnimDefRefNode>();
				}
				_aimedObject = value;
			}
		}
	}

	public FireMode fireMode
	{
		get
		{
			return _fireMode;
		}
		set
		{
			if (value != _fireMode)
			{
				if (betty != null)
				{
					switch (value)
					{
					case FireMode.Linked:
						betty.Play(betty.snd_linkFire, 0UL, false);
						break;
					case FireMode.Single:
						betty.Play(betty.snd_singleFire, 0UL, false);
						break;
					case FireMode.Group:
						betty.Play(betty.snd_groupFire, 0UL, false);
						break;
					}
				}
				// A Betty voice line announces the new mode, and a networked local player also
				// sends it.
				if (networkedLocalPlayer && value != _fireMode)
				{
					netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.FireMode, (int)value, -2), 1);
				}
				_fireMode = value;
			}
		}
	}

	public Weapon currentWeapon
	{
		get
		{
			return variant.currentWeapon;
		}
		set
		{
			// Sends the dictionary key of the new weapon. A weapon not found in weapons is applied
			// locally but not sent.
			if (networkedLocalPlayer && value != variant.currentWeapon)
			{
				int weaponKey = -1;
				foreach (KeyValuePair<int, Weapon> keyValuePair in weapons)
				{
					if (keyValuePair.Value == value)
					{
						weaponKey = keyValuePair.Key;
					}
				}
				if (weaponKey != -1)
				{
					netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.WeapSelect, weaponKey, -2), 1);
				}
			}
			variant.currentWeapon = value;
		}
	}

	public Critical.Group weaponGroup
	{
		get
		{
			return _weaponGroup;
		}
		set
		{
			_weaponGroup = value;
		}
	}

	public Dictionary<int, Weapon> weapons
	{
		get
		{
			return variant.weapons;
		}
	}

	public static Dictionary<Chassis, ZMechDFN> mechDefinitions
	{
		get
		{
			if (_mechDefinitions == null)
			{
				_mechDefinitions = new Dictionary<Chassis, ZMechDFN>();
			}
			return _mechDefinitions;
		}
	}

	/// <summary>
	/// Looks up and caches the definition by chassis. Example: Madcat searches for a data block
	/// named "dfn_madcat" and parses its text as JSON. With no match, null is cached and returned.
	/// </summary>
	public static ZMechDFN GetMechDFN(Chassis chassis)
	{
		ZMechDFN zmechDFN = null;
		if (!Mech.mechDefinitions.TryGetValue(chassis, out zmechDFN))
		{
			string chassisFile = chassis.ToString().ToLowerInvariant();
			foreach (Mech3AxInterop.Wrapper.RawDataBlock rawDataBlock in Main.reader.rawMainReaderData)
			{
				if (rawDataBlock.onlyFileName == "dfn_" + chassisFile)
				{
					zmechDFN = new ZMechDFN();
					zmechDFN.chassis = chassis;
					zmechDFN.data = JSON.Parse(rawDataBlock.dataAsText);
					break;
				}
			}
			Mech.mechDefinitions.Add(chassis, zmechDFN);
		}
		return zmechDFN;
	}

	/// <summary>
	/// Parses and registers the mech mesh JSON on first use of a key. Later calls reuse the
	/// registered node.
	/// </summary>
	public static GameObject MechModel(string chassisCodename)
	{
		string key = "mech_" + chassisCodename;
		JSONNode jsonnode = JsonZmesh.FromID(key);
		if (jsonnode == null)
		{
			jsonnode = JSONNode.Parse(Mech.LoadData_MechnameAndPrefix(Main.reader.rawMechModelData, key));
			JsonZmesh.Register(jsonnode, key);
		}
		return Main.LoadIndObject3D(jsonnode, Main.reader.mechMaterials);
	}

	private void Start()
	{
		SetUp();
	}

	/// <summary>
	/// Builds the mech once; _began makes later calls do nothing. Order matters. The model has to
	/// be under this transform before GenerateMechAnimation searches it by codename. The stand and
	/// gait clips set hip and stride fields that speedBlendCurve needs. The bones must exist before
	/// colliders, sounds and the camera attach to them.
	/// </summary>
	public void SetUp()
	{
		if (!_began)
		{
			FirepointsReset();
			// The movement node takes over this object's pose and becomes its parent, so moving
			// the node moves the whole mech.
			GameObject nodeObject = new GameObject("Mech node");
			mNode = nodeObject.AddComponent<MovementNode>();
			mNode.acceleration = mechDfn.accel_rate * 3.6f;
			mNode.deceleration = mechDfn.decel_rate * 3.6f;
			mNode.topForwardSpeed = TemporaryMaxSpeedValues(chassis);
			mNode.topBackwardSpeed = -mNode.topForwardSpeed * 0.7f;
			mNode.user = this;
			mNode.turningDampenByForwardSpeedRatio = 0.365f;
			nodeObject.transform.position = transform.position;
			nodeObject.transform.rotation = transform.rotation;
			transform.SetParent(nodeObject.transform);
			// Only the model's first child is kept; the loaded root object is destroyed. The model
			// is then turned 180 degrees about Y.
			GameObject gameObject2 = Mech.MechModel(chassisCodename);
			Main.SetLayerRecursively(gameObject2, 2);
			gameObject2.transform.GetChild(0).SetParent(transform);
			UnityEngine.Object.Destroy(gameObject2);
			gameObject2 = base.gameObject;
			gameObject2.transform.GetChild(0).localPosition = Vector3.zero;
			gameObject2.transform.GetChild(0).localRotation = Quaternion.identity;
			gameObject2.transform.GetChild(0).localScale = Vector3.one;
			gameObject2.transform.Rotate(0f, 180f, 0f, Space.Self);
			myAnimator = new CustomAnimator
			{
				owner = this
			};
			myAnimator.animComp = transform.GetChild(0).gameObject.AddComponent<Animation>();
			anim_Stand = GenerateMechAnimation(MechAnimType.Stand, mechDfn.anim_stand, Main.reader.motions, null);
			anim_Step = GenerateMechAnimation(MechAnimType.Step, mechDfn.anim_step, Main.reader.motions, null);
			anim_Walk = GenerateMechAnimation(MechAnimType.Walk, mechDfn.anim_walk, Main.reader.motions, null);
			anim_Trot = GenerateMechAnimation(MechAnimType.Trot, mechDfn.anim_trot, Main.reader.motions, null);
			anim_Run = GenerateMechAnimation(MechAnimType.Run, mechDfn.anim_run, Main.reader.motions, null);
			anim_fallf = GenerateMechAnimation(MechAnimType.Fallen, mechDfn.anim_fallf, Main.reader.motions, "fallf");
			anim_fallb = GenerateMechAnimation(MechAnimType.Fallen, mechDfn.anim_fallb, Main.reader.motions, "fallb");
			anim_getupf = GenerateMechAnimation(MechAnimType.GetUp, mechDfn.anim_getupf, Main.reader.motions, "getupf");
			anim_getupb = GenerateMechAnimation(MechAnimType.GetUp, mechDfn.anim_getupb, Main.reader.motions, "getupb");
			anim_collapse = GenerateMechAnimation(MechAnimType.Collapser, mechDfn.anim_collapser, Main.reader.motions, "collapser");
			// Loop and once modes are set only when the walk clip was generated. A missing motion
			// makes GenerateMechAnimation return null.
			if (anim_Walk != null)
			{
				anim_Stand.wrapMode = WrapMode.Loop;
				anim_Step.wrapMode = WrapMode.Loop;
				anim_Walk.wrapMode = WrapMode.Loop;
				anim_Trot.wrapMode = WrapMode.Loop;
				anim_Run.wrapMode = WrapMode.Loop;
				anim_fallf.wrapMode = WrapMode.Once;
				anim_fallb.wrapMode = WrapMode.Once;
				anim_getupf.wrapMode = WrapMode.Once;
				anim_getupb.wrapMode = WrapMode.Once;
				anim_collapse.wrapMode = WrapMode.Once;
				myAnimator.animComp.AddClip(anim_Stand, anim_Stand.name);
				myAnimator.animComp.AddClip(anim_Step, anim_Step.name);
				myAnimator.animComp.AddClip(anim_Walk, anim_Walk.name);
				myAnimator.animComp.AddClip(anim_Trot, anim_Trot.name);
				myAnimator.animComp.AddClip(anim_Run, anim_Run.name);
				myAnimator.animComp.AddClip(anim_fallf, anim_fallf.name);
				myAnimator.animComp.AddClip(anim_fallb, anim_fallb.name);
				myAnimator.animComp.AddClip(anim_getupf, anim_getupf.name);
				myAnimator.animComp.AddClip(anim_getupb, anim_getupb.name);
				myAnimator.animComp.AddClip(anim_collapse, anim_collapse.name);
				// All clip states start disabled, and CustomAnimator sets their weights and times
				// itself.
				foreach (AnimationState animationState in myAnimator.animComp)
				{
					animationState.enabled = false;
				}
			}
			head = Main.FindByName(transform, "head");
			torso = Main.FindByName(transform, "torso");
			_torsoPolygons = Main.FindByName(transform, "torso_polys");
			_torsoMesh = _torsoPolygons.gameObject.GetComponent<MeshRenderer>();
			rThigh = Main.FindByName(transform, "rthigh");
			rCalf = Main.FindByName(transform, "rcalf");
			rFoot = Main.FindByName(transform, "rfoot");
			rFootLeaf = new GameObject("rfootleaf").transform;
			rFootLeaf.SetParent(rCalf);
			lThigh = Main.FindByName(transform, "lthigh");
			lCalf = Main.FindByName(transform, "lcalf");
			lFoot = Main.FindByName(transform, "lfoot");
			lFootLeaf = new GameObject("lfootleaf").transform;
			lFootLeaf.SetParent(lCalf);
			rarm = Main.FindByName(transform, "rarm");
			rhand = Main.FindByName(rarm, "rhand");
			// A mesh without a hand bone gets an empty hand at the arm's origin, so hand aiming
			// still works.
			if (rhand == null)
			{
				rhand = new GameObject("rhand").transform;
				rhand.SetParent(rarm);
				rhand.localPosition = Vector3.zero;
				rhand.localRotation = Quaternion.identity;
			}
			rhandRotation = rhand.localRotation;
			larm = Main.FindByName(transform, "larm");
			lhand = Main.FindByName(larm, "lhand");
			if (lhand == null)
			{
				lhand = new GameObject("lhand").transform;
				lhand.SetParent(larm);
				lhand.localPosition = Vector3.zero;
				lhand.localRotation = Quaternion.identity;
			}
			lhandRotation = lhand.localRotation;
			// Poses the stand clip at time 0, so the foot leaf helpers below are placed at the
			// rest foot positions.
			myAnimator.PlaySimple(myAnimator.animComp[anim_Stand.name], 0f);
			rFootLeaf.position = rFoot.position;
			lFootLeaf.position = lFoot.position;
			cameraNodes_center = new GameObject().transform;
			cameraNode_side = new GameObject().transform;
			cameraNode_side.SetParent(cameraNodes_center);
			cameraNodes_center.SetParent(transform);
			cameraNodes_center.localPosition = Vector3.zero;
			cameraNodes_center.localRotation = Quaternion.identity;
			cameraNode_side.localPosition = new Vector3(-4f, 2f, 10f);
			cameraNode_side.localRotation = Quaternion.identity;
			cameraNode_high = new GameObject().transform;
			cameraNode_high.SetParent(cameraNodes_center);
			cameraNode_high.localRotation = Quaternion.identity;
			cameraNode_high.localPosition = new Vector3(0f, 14f, 15f);
			aimPoint = new GameObject("Aim point").transform;
			string key = "mech_" + chassisCodename + "_hud";
			JSONNode jsonnode = JsonZmesh.FromID(key);
			if (jsonnode == null)
			{
				jsonnode = JSONNode.Parse(Mech.LoadData_MechnameAndPrefix(Main.reader.rawMechModelData, key));
				JsonZmesh.Register(jsonnode, key);
			}
			GameObject hudModel = Main.LoadIndObject3D(jsonnode, Main.reader.mechMaterials);
			cockpit = hudModel.transform.GetChild(0);
			hudModel.transform.GetChild(0).SetParent(torso);
			cockpit.localPosition = Vector3.zero;
			UnityEngine.Object.Destroy(hudModel);
			cockpit.localRotation = Quaternion.identity;
			// Maps absolute speed to 0, 1/3, 2/3 and 1 at zero, walk, trot and run stride,
			// linearly. Example: strides 4, 8 and 12 with speed 6 give 0.5, which AnimUpdate
			// treats as an even walk-trot blend.
			Keyframe[] speedKeys = new Keyframe[4];
			speedKeys[0] = new Keyframe(0f, 0f);
			speedKeys[1] = new Keyframe(animation_Translation_Walk, 0.33333334f);
			speedKeys[2] = new Keyframe(animation_Translation_Trot, 0.6666667f);
			speedKeys[3] = new Keyframe(animation_Translation_Run, 1f);
			speedBlendCurve = new AnimationCurve(speedKeys);
			Main.SetCurveLinear(speedBlendCurve);
			Keyframe[] walkKeysL = new Keyframe[6];
			Keyframe[] walkKeysR = new Keyframe[6];
			// Step curves over one gait cycle, where negative means foot down. Walk: the left foot
			// plants just after 1/30 and lifts at 0.5. The right foot plants just after 0.533 and
			// stays down to the end of the cycle.
			walkKeysL[0] = new Keyframe(0f, 1f);
			walkKeysL[1] = new Keyframe(0.033333335f, 0f);
			walkKeysL[2] = new Keyframe(0.25f, -1f);
			walkKeysL[3] = new Keyframe(0.5f, 0f);
			walkKeysL[4] = new Keyframe(0.75f, 1f);
			walkKeysL[5] = new Keyframe(1f, 1f);
			walkKeysR[0] = new Keyframe(0f, 0f);
			walkKeysR[1] = new Keyframe(0.25f, 1f);
			walkKeysR[2] = new Keyframe(0.5f, 1f);
			walkKeysR[3] = new Keyframe(0.53333336f, 0f);
			walkKeysR[4] = new Keyframe(0.75f, -1f);
			walkKeysR[5] = new Keyframe(1f, 0f);
			footStepCurve_walk_L = new AnimationCurve(walkKeysL);
			footStepCurve_walk_R = new AnimationCurve(walkKeysR);
			Main.SetCurveLinear(footStepCurve_walk_L);
			Main.SetCurveLinear(footStepCurve_walk_R);
			Keyframe[] trotKeysL = new Keyframe[6];
			Keyframe[] trotKeysR = new Keyframe[6];
			trotKeysL[0] = new Keyframe(0f, 1f);
			trotKeysL[1] = new Keyframe(0.033333335f, 0f);
			trotKeysL[2] = new Keyframe(0.11666667f, -1f);
			trotKeysL[3] = new Keyframe(0.25f, 0f);
			trotKeysL[4] = new Keyframe(0.75f, 1f);
			trotKeysL[5] = new Keyframe(1f, 1f);
			trotKeysR[0] = new Keyframe(0f, 1f);
			trotKeysR[1] = new Keyframe(0.5f, 0f);
			trotKeysR[2] = new Keyframe(0.53333336f, -1f);
			trotKeysR[3] = new Keyframe(0.75f, 0f);
			trotKeysR[4] = new Keyframe(1.25f, 1f);
			trotKeysR[5] = new Keyframe(1f, 1f);
			footStepCurve_trot_L = new AnimationCurve(trotKeysL);
			footStepCurve_trot_R = new AnimationCurve(trotKeysR);
			Main.SetCurveLinear(footStepCurve_trot_L);
			Main.SetCurveLinear(footStepCurve_trot_R);
			footTestSound = Mech.QuickSoundLoad("soilDefault", "SETS/mech");
			sound_destroyed = Mech.QuickSoundLoad("mech_crushed", "SETS/mech");
			sound_powerup = Mech.QuickSoundLoad("mech_engine_up", "SETS/mech");
			sound_shutDown = Mech.QuickSoundLoad("mech_engine_down", "SETS/mech");
			sound_landing = Mech.QuickSoundLoad("mech_landing", "SETS/mech");
			sound_fallen = Mech.QuickSoundLoad("mech_falling", "SETS/mech");
			sound_flush = Mech.QuickSoundLoad("mech_flush_coolant", "SETS/mech");
			// Sized from the torso node's bounding box when the polygons carry a ZNodeInstance;
			// otherwise it keeps BoxCollider defaults.
			torsoCollider = torso.gameObject.AddComponent<BoxCollider>();
			ZNodeInstance component = _torsoPolygons.gameObject.GetComponent<ZNodeInstance>();
			if (component != null)
			{
				torsoCollider.size = _torsoPolygons.gameObject.GetComponent<ZNodeInstance>().zNode.object3D.bboxes.unk140.size;
				torsoCollider.center = _torsoPolygons.gameObject.GetComponent<ZNodeInstance>().zNode.object3D.bboxes.unk140.center;
			}
			// No gravity, frozen rotation and infinite linear and angular drag mean the physics
			// engine never accumulates velocity on the node.
			rBody = mNode.gameObject.AddComponent<Rigidbody>();
			rBody.isKinematic = false;
			rBody.constraints = RigidbodyConstraints.FreezeRotation;
			rBody.useGravity = false;
			rBody.angularDrag = float.PositiveInfinity;
			rBody.drag = float.PositiveInfinity;
			unitColliderManager = torso.gameObject.AddComponent<UnitColliderManager>();
			unitColliderManager.owner = this;
			// Each critical mounts its weapon if it is one. Each AMS critical also gets its own
			// object with an AMS component.
			foreach (Critical critical in criticals)
			{
				critical.MountIfWeapon();
				if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.AMS)
				{
					GameObject amsObject = new GameObject("AMS");
					AMS ams = amsObject.AddComponent<AMS>();
					ams.critical = critical;
				}
			}
			UpdateEngineSpeed();
			betty = base.gameObject.AddComponent<Betty>();
			betty.SetOwner(this);
			cockpitSounds = new CockpitSounds(this);
			engineSound = torso.gameObject.AddComponent<AudioSource>();
			engineSound.clip = Mech.QuickSoundLoad("mech_engine", "SETS/mech").clip;
			engineSound.spatialBlend = 1f;
			engineSound.loop = true;
			engineSound.Play();
			if (!Main.reader.mechs.Contains(this))
			{
				Main.reader.mechs.AddLast(this);
			}
			torsoCollider.gameObject.layer = LayerMask.NameToLayer("Mech");
			// The default mode is First, so assigning ThirdHigh first makes the First assignment a
			// real change and the setter runs.
			cameraMode = CameraMode.ThirdHigh;
			cameraMode = CameraMode.First;
			if (controlMode == ControlMode.Player)
			{
				// The player mech powers up 2 seconds after setup.
				base.Invoke("AutoPowerup", 2f);
				if (variant.sensors == null)
				{
					HDock.AddEntry("Sensors not installed.", 0f);
				}
				if (variant.lifeSupport == null)
				{
					HDock.AddEntry("Life support not installed.", 0f);
				}
				if (variant.cockpit == null)
				{
					HDock.AddEntry("Cockpit not installed.", 0f);
				}
			}
			_began = true;
		}
	}

	private void AutoPowerup()
	{
		power = true;
	}

	public bool mascEngaged
	{
		get
		{
			// Always re-reads the variant's MASC, so the cached flag follows the equipment.
			this._mascEngaged = ((variant.masc != null) && variant.masc.mascEngaged);
			return this._mascEngaged;
		}
		set
		{
			// Only a functional MASC changes state. Engaging plays a voice line for the player.
			if (variant.masc != null)
			{
				if (variant.masc.functional)
				{
					if (variant.masc.mascEngaged != value && value && betty != null && controlMode == ControlMode.Player)
					{
						betty.Play(betty.snd_mascEngaged, 0UL, true);
					}
					variant.masc.mascEngaged = value;
				}
				_mascEngaged = variant.masc.mascEngaged;
			}
			else
			{
				_mascEngaged = false;
			}
		}
	}

	/// <summary>
	/// Example: engine rate 300 on 60 tonnes gives 300 / 60 × 10.8 = 54.
	/// </summary>
	public static float WalkSpeed(int engineRate, float tonnage)
	{
		return (float)engineRate / tonnage * 10.8f;
	}

	/// <summary>
	/// Rounds up before scaling. Example: 300 on 60 tonnes gives ceil(7.5) = 8, and 8 × 10.8 =
	/// 86.4.
	/// </summary>
	public static float RunSpeed(int engineRate, float tonnage)
	{
		return Mathf.Ceil((float)engineRate / tonnage * 1.5f) * 10.8f;
	}

	/// <summary>
	/// With MASC the top speed is twice walk speed, otherwise run speed. Example 300/60: 108 or
	/// 86.4, scaled by 0.277778 to 30 or 24. The top speeds approach these at 8 per second, so
	/// toggling MASC ramps smoothly. Before setup finishes nothing is applied.
	/// </summary>
	public void UpdateEngineSpeed()
	{
		float topSpeed = 0f;
		bool masc = mascEngaged;
		if (mascEngaged)
		{
			topSpeed = Mech.WalkSpeed(variant.engine.engineRate, tonnage) * 2f;
		}
		else
		{
			topSpeed = Mech.RunSpeed(variant.engine.engineRate, tonnage);
		}
		if (_began)
		{
			topSpeed *= 0.277778f;
			float speedStep = Time.deltaTime * 8f;
			mNode.topForwardSpeed = Mathf.MoveTowards(mNode.topForwardSpeed, topSpeed, speedStep);
			mNode.topBackwardSpeed = Mathf.MoveTowards(mNode.topBackwardSpeed, -topSpeed * 0.7f, speedStep);
			float mascFactor = 1f;
			if (masc)
			{
				mascFactor = 2f;
			}
			float accelScale = 3.6f;
			mNode.acceleration = mechDfn.accel_rate * accelScale;
			mNode.deceleration = mechDfn.decel_rate * accelScale;
			mNode.user = this;
			float fastTurnRate = 3.39f;
			float slowTurnRate = 1.8f;
			float dfnTurnRate = mechDfn.max_turn_rate;
			// Turn speed comes from the definition's max turn rate: 3.39 maps to 45 and 1.8 maps
			// to 33.75. Example: 2.595 gives 39.375. MASC then doubles turn speed and
			// acceleration.
			float turnSpeed = Main.Remap(dfnTurnRate, fastTurnRate, slowTurnRate, 45f, 33.75f);
			mNode.maxTurningSpeed = turnSpeed;
			mNode.turningAcceleration = turnSpeed * 2f;
			mNode.turningDeceleration = turnSpeed;
			mNode.acceleration *= mascFactor;
			mNode.deceleration *= mascFactor;
			mNode.maxTurningSpeed *= mascFactor;
			mNode.turningAcceleration *= mascFactor;
			mNode.turningDeceleration *= mascFactor;
		}
	}

	/// <summary>
	/// Searches the first sound table under the subfolder for an entry whose first field equals
	/// key, and loads that file by name without its extension. Returns null when no entry matches.
	/// </summary>
	public static ZSound QuickSoundLoad(string key, string subfolder = "SETS/mech")
	{
		string fileName = null;
		foreach (JSONNode jsonnode in ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], subfolder))
		{
			if (jsonnode[0] == key)
			{
				fileName = Path.GetFileNameWithoutExtension(jsonnode[1]);
				break;
			}
		}
		if (fileName != null)
		{
			return ZSound.FromFile(fileName);
		}
		return null;
	}

	/// <summary>
	/// Unregisters the mech and removes its aim point and the HUD parts it owns.
	/// </summary>
	private void OnDestroy()
	{
		if (Main.reader.playerMech == this)
		{
			Main.reader.playerMech = null;
		}
		Main.reader.mechs.Remove(this);
		if (aimPoint != null)
		{
			UnityEngine.Object.Destroy(aimPoint.gameObject);
		}
		DestroyHUD();
	}

	public MainUI mainUI
	{
		get
		{
			return MainUI.mainUI;
		}
	}

	/// <summary>
	/// Destroys the movement node. This object is its child after SetUp, so the whole mech goes
	/// with it.
	/// </summary>
	public void Del(bool immediate = false)
	{
		DestroyHUD();
		if (mNode != null)
		{
			if (!immediate)
			{
				UnityEngine.Object.Destroy(mNode.gameObject);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(mNode.gameObject);
			}
		}
	}

	/// <summary>
	/// Destroys only the UI parts whose owner is this mech, so another mech's HUD survives.
	/// </summary>
	private void DestroyHUD()
	{
		if (mainUI != null)
		{
			if (mainUI.weapons != null && mainUI.weapons.owner == this)
			{
				mainUI.weapons.Destroy();
			}
			if (mainUI.radarUI != null && mainUI.radarUI.owner == this)
			{
				mainUI.radarUI.Destroy();
			}
			if (mainUI.targeting != null && mainUI.targeting.mechOwner == this)
			{
				mainUI.targeting.Destroy();
			}
			if (mainUI.speedMeter != null && mainUI.speedMeter.owner == this)
			{
				mainUI.speedMeter.Destroy();
			}
		}
	}

	/// <summary>
	/// Spawns a fresh mech at a random node with the repaired variant copy, chassis, IFF, control
	/// mode and network client. The old mech is switched to AI and detached before deletion.
	/// networkedLocalPlayer is read first because switching to AI would make it false.
	/// </summary>
	public void Respawn()
	{
		bool wasNetworkedLocal = networkedLocalPlayer;
		if (Main.reader.playerMech == this)
		{
			Main.reader.playerMech = null;
		}
		GameObject newMechObject = new GameObject("Mech");
		world.MoveToRandomNode(newMechObject);
		NetBenchClient netBenchClient = null;
		if (controlMode == ControlMode.Networked)
		{
			netBenchClient = myNetworkController.myClientData;
		}
		Mech newMech = newMechObject.AddComponent<Mech>();
		newMech.variant = (Variant)respawnVariant;
		newMech.chassis = chassis;
		newMech.iff = iff;
		newMech.controlMode = controlMode;
		if (netBenchClient != null)
		{
			newMech.myNetworkController.myClientData = netBenchClient;
		}
		DestroyHUD();
		controlMode = ControlMode.AI;
		myNetworkControllerRaw = null;
		if (wasNetworkedLocal)
		{
			netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.Respawn, -2), 1);
		}
		Del(false);
	}

	private void Update()
	{
		// A missing or broken engine or life support destroys the mech.
		if (state != State.Destroyed)
		{
			if (variant.engine != null)
			{
				if (!variant.engine.functional)
				{
					state = State.Destroyed;
				}
			}
			else
			{
				state = State.Destroyed;
			}
			if (variant.lifeSupport != null)
			{
				if (!variant.lifeSupport.functional)
				{
					state = State.Destroyed;
				}
			}
			else
			{
				state = State.Destroyed;
			}
			// On the ground, fewer than three working actuators in either leg knock the mech
			// forward.
			if (!mNode.airborne && state == State.Motion && (variant.WorkingLegActuators(Critical.MechPart.LegL) < 3 || variant.WorkingLegActuators(Critical.MechPart.LegR) < 3))
			{
				myAnimator.state = CustomAnimator.State.FallenForward;
			}
			if (controlMode != ControlMode.Networked)
			{
				// Overheat time grows at full rate while at the highest level and falls at 1 per
				// second otherwise.
				if (heatLevelHighest)
				{
					timeOverheated += Time.deltaTime;
				}
				else
				{
					timeOverheated = Mathf.MoveTowards(timeOverheated, 0f, Time.deltaTime);
				}
				if (power)
				{
					if (timeOverheated > 3f)
					{
						state = State.Destroyed;
					}
				}
				else if (timeOverheated > 6f)
				{
					state = State.Destroyed;
				}
				if (!sensors && target != null)
				{
					target = null;
				}
			}
			if (power && InputNeedButtonDown("HeatOverride"))
			{
				shutdownOverride = !shutdownOverride;
				if (shutdownOverride)
				{
					forcedShutdownTimer = 0f;
					forcedShutdown = false;
				}
			}
			// Each flush cuts heat by heatsinkNumber × heatMultiplier and uses one of the pod's
			// four uses. Example: 10 sinks at multiplier 1 remove 10 heat. Flushing at zero heat
			// uses nothing.
			if (InputNeedButtonDown("CMD_COOLANTFLUSH"))
			{
				if (coolantPod != null)
				{
					if (heat > 0f)
					{
						if (networkedLocalPlayer)
						{
							netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.FlushCoolant, -2), 1);
						}
						heat -= (float)heatsinkNumber * Main.heatMultiplier;
						Sound_Flush();
						coolantPod.customInt1++;
					}
				}
				else if (controlMode == ControlMode.Player)
				{
					HDock.AddEntry("Coolant pod not available.", 0f);
				}
			}
			if (controlMode == ControlMode.Player)
			{
				if (InputNeedButton("CMD_RETICULE_ZOOM"))
				{
					if (retZoom.lockedMode)
					{
						retZoom.lockedMode = false;
					}
					retZoom.mode = ReticleZoom.Mode.Open;
				}
				else if (!retZoom.lockedMode)
				{
					retZoom.mode = ReticleZoom.Mode.Closed;
				}
				if (InputNeedButtonDown("CMD_ZOOM_LOCK"))
				{
					retZoom.lockedMode = !retZoom.lockedMode;
				}
				if (retZoom.lockedMode)
				{
					retZoom.mode = ReticleZoom.Mode.Open;
				}
			}
		}
		else
		{
			if (reticleZoomed)
			{
				if (retZoom.lockedMode)
				{
					retZoom.lockedMode = false;
				}
				retZoom.mode = ReticleZoom.Mode.Closed;
			}
			if (networkedLocalPlayer && InputNeedButtonDown("Fire"))
			{
				if (respawnTimer <= 0f)
				{
					Respawn();
					return;
				}
				// Remaining time is rounded up. Example: 2.3 seconds shows "3 seconds", and
				// exactly 1 shows "1 second".
				int seconds = Mathf.CeilToInt(respawnTimer);
				string unit = " second";
				if (seconds > 1)
				{
					unit += "s";
				}
				HDock.AddEntry(Mathf.CeilToInt(respawnTimer) + unit + " to respawn", 0f);
			}
			target = null;
		}
		UpdateEngineSpeed();
		engineSound.volume = mNode.absoluteSpeedNormalized;
		// Counts functional heatsinks, their cooling and jump jets each frame, so damage takes
		// effect at once.
		_heatsinkPower = 0f;
		_heatsinkNumber = 0;
		int jumpJets = 0;
		foreach (Critical critical in criticals)
		{
			if (critical.functional)
			{
				switch (critical.blueprint.specificType)
				{
				case CriticalBlueprint.SpecificType.HeatSink:
					_heatsinkPower += critical.blueprint.coolingValue;
					_heatsinkNumber++;
					break;
				case CriticalBlueprint.SpecificType.JumpJet:
					jumpJets++;
					break;
				}
			}
		}
		// Grounded refuel runs at 0.5 per second while moving and 4 while standing, up to the jump
		// jet count. No refuel in the air.
		if (!mNode.airborne)
		{
			if (mNode.absoluteSpeed != 0f)
			{
				jumpjetFuel = Mathf.MoveTowards(jumpjetFuel, (float)jumpJets, Time.deltaTime * 0.5f);
			}
			else
			{
				jumpjetFuel = Mathf.MoveTowards(jumpjetFuel, (float)jumpJets, Time.deltaTime * 4f);
			}
		}
		// A pending forced shutdown cuts power after 3 seconds.
		if (forcedShutdown && !shutdownOverride)
		{
			forcedShutdownTimer = Mathf.MoveTowards(forcedShutdownTimer, 3f, Time.deltaTime);
			if (forcedShutdownTimer >= 3f)
			{
				power = false;
			}
		}
		AnimUpdate();
		AI();
		if (controlMode == ControlMode.Player)
		{
			if (state == State.Motion)
			{
				if (path == null)
				{
					// Holding throttle up or down drives straight at top forward or backward speed
					// and cancels constant throttle. Releasing without constant throttle zeroes
					// the target.
					bool throttleHeld = false;
					float forwardTarget = 0f;
					if (InputNeedButton("CMD_THROTTLE_UP") && state == State.Motion && power)
					{
						mNode.speedTarget = 0f;
						forwardTarget = mNode.topForwardSpeed;
						mNode.constantThrottle = false;
						throttleHeld = true;
						net_fwdNeed = true;
					}
					else
					{
						net_fwdNeed = false;
						if (!mNode.constantThrottle)
						{
							mNode.speedTarget = 0f;
						}
					}
					float backwardTarget = 0f;
					if (InputNeedButton("CMD_THROTTLE_DN") && state == State.Motion && power)
					{
						mNode.speedTarget = 0f;
						backwardTarget = mNode.topBackwardSpeed;
						mNode.constantThrottle = false;
						throttleHeld = true;
						net_bwdNeed = true;
					}
					else
					{
						net_bwdNeed = false;
						if (!mNode.constantThrottle)
						{
							mNode.speedTarget = 0f;
						}
					}
					if (!throttleHeld)
					{
						if (state == State.Motion && power)
						{
							// Number keys set a constant throttle: 1 stops, 2 to 9 give 10% to
							// 80%, 0 gives full. Example: top speed 30 with key 5 sets 12.
							float throttleStep = mNode.topForwardSpeed / 10f;
							bool throttleSet = false;
							if (InputNeedButtonDown("CMD_THROTTLE1"))
							{
								forwardTarget = 0f;
								backwardTarget = 0f;
								throttleSet = true;
							}
							else if (InputNeedButtonDown("CMD_THROTTLE2"))
							{
								forwardTarget = throttleStep;
								backwardTarget = 0f;
								throttleSet = true;
							}
							else if (InputNeedButtonDown("CMD_THROTTLE3"))
							{
								forwardTarget = throttleStep * 2f;
								backwardTarget = 0f;
								throttleSet = true;
							}
							else if (InputNeedButtonDown("CMD_THROTTLE4"))
							{
								forwardTarget = throttleStep * 3f;
								backwardTarget = 0f;
								throttleSet = true;
							}
							else if (InputNeedButtonDown("CMD_THROTTLE5"))
							{
								forwardTarget = throttleStep * 4f;
								backwardTarget = 0f;
								throttleSet = true;
							}
							else if (InputNeedButtonDown("CMD_THROTTLE6"))
							{
								forwardTarget = throttleStep * 5f;
								backwardTarget = 0f;
								throttleSet = true;
							}
							else if (InputNeedButtonDown("CMD_THROTTLE7"))
							{
								forwardTarget = throttleStep * 6f;
								backwardTarget = 0f;
								throttleSet = true;
							}
							else if (InputNeedButtonDown("CMD_THROTTLE8"))
							{
								forwardTarget = throttleStep * 7f;
								backwardTarget = 0f;
								throttleSet = true;
							}
							else if (InputNeedButtonDown("CMD_THROTTLE9"))
							{
								forwardTarget = throttleStep * 8f;
								backwardTarget = 0f;
								throttleSet = true;
							}
							else if (InputNeedButtonDown("CMD_THROTTLE0"))
							{
								forwardTarget = mNode.topForwardSpeed;
								backwardTarget = 0f;
								throttleSet = true;
							}
							else if (InputNeedButtonDown("CMD_THROTTLE_REV"))
							{
								// Swaps direction while keeping the ratio. Example: target 15 of
								// top 30 with top backward -21 gives -10.5.
								float forwardRatio = Mathf.Clamp(mNode.speedTarget, 0f, float.PositiveInfinity) / mNode.topForwardSpeed;
								float backwardRatio = Mathf.Abs(Mathf.Clamp(mNode.speedTarget, float.NegativeInfinity, 0f)) / Mathf.Abs(mNode.topBackwardSpeed);
								forwardTarget = backwardRatio * mNode.topForwardSpeed;
								backwardTarget = forwardRatio * mNode.topBackwardSpeed;
								throttleSet = true;
							}
							if (throttleSet)
							{
								mNode.constantThrottle = true;
								mNode.speedTarget = forwardTarget + backwardTarget;
								if (networkedLocalPlayer)
								{
									netBench.SendReliableFile(Network_FloatPacket(NetWrapper.DataType.ConstantThrottleSpeed, mNode.speedTarget, -2), 1);
								}
							}
						}
						else
						{
							forwardTarget = 0f;
							backwardTarget = 0f;
						}
					}
					else
					{
						// Holding both buttons sums the forward and backward targets.
						mNode.speedTarget = forwardTarget + backwardTarget;
					}
					mNode.leftNeed = (InputNeedButton("CMD_TURN_LEFT") && state == State.Motion && power);
					mNode.rightNeed = (InputNeedButton("CMD_TURN_RIGHT") && state == State.Motion && power);
				}
				else
				{
					FollowPath();
				}
			}
			else
			{
				mNode.allMovementNeed = false;
			}
		}
		// Outside Motion, speeds and turning ease to zero instead of stopping at once.
		if (state != State.Motion)
		{
			mNode.speedTarget = 0f;
			mNode.speedBackward = Mathf.MoveTowards(mNode.speedBackward, 0f, Time.deltaTime * 4f);
			mNode.speedForward = Mathf.MoveTowards(mNode.speedForward, 0f, Time.deltaTime * 4f);
			mNode.turningSpeed_L = Mathf.MoveTowards(mNode.turningSpeed_L, 0f, Time.deltaTime);
			mNode.turningSpeed_R = Mathf.MoveTowards(mNode.turningSpeed_R, 0f, Time.deltaTime);
		}
		if (InputNeedButtonDown("StartShut"))
		{
			power = !power;
		}
		if (power)
		{
			// The MASC packet compares against the flag captured before the toggle, so only a real
			// change is sent.
			bool wasMasc = _mascEngaged;
			if (InputNeedButtonDown("MASC") && variant.masc != null)
			{
				mascEngaged = !mascEngaged;
			}
			if (networkedLocalPlayer && mascEngaged != wasMasc)
			{
				NetBenchPacket mascPacket = null;
				if (mascEngaged)
				{
					mascPacket = Network_TriggerPacket(NetWrapper.DataType.MASCon, -2);
				}
				else
				{
					mascPacket = Network_TriggerPacket(NetWrapper.DataType.MASCoff, -2);
				}
				netBench.SendReliableFile(mascPacket, 1);
			}
			bool jumping = false;
			bool jumpNeed;
			if (controlMode == ControlMode.Player || networkedLocalPlayer)
			{
				jumpNeed = InputNeedButton("Jump");
			}
			else
			{
				jumpNeed = net_jumpNeed;
			}
			if (jumpNeed)
			{
				if (state == State.Motion)
				{
					// Holding jump drains fuel at 1.5 per second and adds 20 vertical speed per
					// second while fuel remains. The first frame lifts the node 0.25 so it leaves
					// the ground.
					jumpjetFuel = Mathf.MoveTowards(jumpjetFuel, 0f, Time.deltaTime * 1.5f);
					if (jumpjetFuel > 0f)
					{
						mNode.speedVertical += Time.deltaTime * 20f;
						if (!mNode.airborne)
						{
							mNode.airborne = true;
							mNode.transform.Translate(0f, 0.25f, 0f, Space.World);
						}
					}
				}
				jumping = true;
			}
			if (networkedLocalPlayer)
			{
				net_jumping = jumping;
			}
			if (InputNeedButtonDown("GetUp") && state == State.Fallen && myAnimator.customTimer >= 1f)
			{
				state = State.GetUp;
			}
			if (InputNeedButtonDown("FireMode"))
			{
				// This key toggles between Linked and Group.
				if (fireMode == FireMode.Linked)
				{
					fireMode = FireMode.Group;
				}
				else
				{
					fireMode = FireMode.Linked;
				}
			}
			if (InputNeedButtonDown("CMD_NEXT_AMMO") && NextAmmo() && networkedLocalPlayer)
			{
				netBench.SendReliableFile(Network_TriggerPacket(NetWrapper.DataType.ChangedAmmo, -2), 1);
			}
			if (InputNeedButtonDown("NextWeap"))
			{
				switch (fireMode)
				{
				case FireMode.Linked:
				case FireMode.Single:
					NextWeapon(true);
					break;
				case FireMode.Group:
					// Steps through groups, None wrapping to Group1, for up to five tries until a
					// group holds a weapon. Groups are bit flags, tested with &.
					for (int tries = 0; tries < 5; tries++)
					{
						switch (weaponGroup)
						{
						case Critical.Group.Group1:
							weaponGroup = Critical.Group.Group2;
							break;
						case Critical.Group.Group2:
							weaponGroup = Critical.Group.Group3;
							break;
						case Critical.Group.Group3:
							weaponGroup = Critical.Group.Group4;
							break;
						case Critical.Group.Group4:
							weaponGroup = Critical.Group.Group5;
							break;
						case Critical.Group.None:
						case Critical.Group.Group5:
							weaponGroup = Critical.Group.Group1;
							break;
						}
						bool groupHasWeapon = false;
						foreach (Weapon weapon in weapons.Values)
						{
							if ((weapon.crit.group & weaponGroup) != 0)
							{
								groupHasWeapon = true;
								break;
							}
						}
						if (groupHasWeapon)
						{
							break;
						}
					}
					break;
				}
			}
			if (InputNeedButton("CMD_FREELOOK"))
			{
				// Tap behaviour: on the first held frame the timer is 0 and the lock toggles. Held
				// past 0.5 seconds it forces the lock on, and releasing then turns it off.
				if (torsoTwistLockToggleTimer > 0.5f)
				{
					torsoTwistLock = true;
				}
				else if (torsoTwistLockToggleTimer == 0f)
				{
					torsoTwistLock = !torsoTwistLock;
				}
				torsoTwistLockToggleTimer = Mathf.MoveTowards(torsoTwistLockToggleTimer, 1f, Time.deltaTime);
			}
			else
			{
				if (torsoTwistLockToggleTimer > 0.5f)
				{
					torsoTwistLock = false;
				}
				torsoTwistLockToggleTimer = 0f;
			}
			float zoomFactor = 1f;
			// An open reticle zoom halves twist sensitivity.
			if (retZoom)
			{
				zoomFactor = 0.5f;
			}
			float twistSens = Main.torsoTwistMouseSens * zoomFactor;
			torsoTwist.x += Input.GetAxis("Twist") * 11.25f * twistSens;
			if (!Main.invertY)
			{
				torsoTwist.y += Input.GetAxis("Pitch") * 11.25f * twistSens;
			}
			else
			{
				torsoTwist.y -= Input.GetAxis("Pitch") * 11.25f * twistSens;
			}
			if (torsoTwistLock)
			{
				// While locked, the cursor is recentered each frame and mouse motion turns the
				// torso directly.
				MouseWrapper.SetMouse(Camera.main.pixelWidth / 2, Camera.main.pixelHeight / 2);
				if (controlMode == ControlMode.Player)
				{
					torsoTwist.x += Input.GetAxis("Mouse X") * twistSens;
					if (!Main.invertY)
					{
						torsoTwist.y += Input.GetAxis("Mouse Y") * twistSens;
					}
					else
					{
						torsoTwist.y -= Input.GetAxis("Mouse Y") * twistSens;
					}
				}
				torsoTwist.z = 20f;
			}
		}
		if (InputNeedButtonDown("XCam"))
		{
			if (cameraMode == CameraMode.First)
			{
				cameraMode = CameraMode.ThirdSide;
			}
			else if (cameraMode == CameraMode.ThirdSide)
			{
				cameraMode = CameraMode.ThirdHigh;
			}
			else if (cameraMode == CameraMode.ThirdHigh)
			{
				cameraMode = CameraMode.First;
			}
		}
		if (controlMode != ControlMode.Networked)
		{
			// Over the limit on the ground: instability resets, a warning plays if the gyro works,
			// and a mech in Motion falls backward or forward with equal chance. It then decays at
			// 0.5 per second.
			if (instability > maxInstability && !mNode.airborne)
			{
				instability = 0f;
				if (variant.gyro != null && variant.gyro.functional)
				{
					betty.Play(betty.snd_gyro_overload, 0UL, true);
				}
				if (UnityEngine.Random.Range(0, 2) == 0)
				{
					if (myAnimator.state == CustomAnimator.State.Motion)
					{
						myAnimator.state = CustomAnimator.State.FallenBackward;
					}
				}
				else if (myAnimator.state == CustomAnimator.State.Motion)
				{
					myAnimator.state = CustomAnimator.State.FallenForward;
				}
			}
			instability = Mathf.MoveTowards(instability, 0f, Time.deltaTime * 0.5f);
		}
		if (InputNeedKeyDown(KeyCode.F11))
		{
			state = State.Destroyed;
		}
		// Yaw is clamped symmetrically to ±torso_limits.x, and pitch between torso_limits.y and
		// torso_limits.z.
		torsoTwist.x = Mathf.Clamp(torsoTwist.x, -mechDfn.torso_limits.x, mechDfn.torso_limits.x);
		torsoTwist.y = Mathf.Clamp(torsoTwist.y, mechDfn.torso_limits.y, mechDfn.torso_limits.z);
		// Recoil decay rate runs from 1 per second at magnitude 1 or less up to 14 at 10 or more.
		// Example: magnitude 5.5 gives 7.5.
		float d = Mathf.Clamp01(Main.Remap(torsoRecoil.magnitude, 1f, 10f, 0f, 1f));
		d = Mathf.Lerp(1f, 14f, d);
		if (state == State.Destroyed)
		{
			d *= 10f;
		}
		torsoRecoil = Vector3.MoveTowards(torsoRecoil, Vector3.zero, Time.deltaTime * d);
		torsoNudge = Vector3.Lerp(torsoNudge, Vector3.zero, Time.deltaTime);
		RaycastHit groundHit;
		// Casts down from hip height above the node over 90% of that height, and on a hit snaps
		// the node to the ground point.
		if (Physics.Raycast(mNode.transform.position + Vector3.up * hipStandPosition.magnitude, Vector3.down, out groundHit, hipStandPosition.magnitude * 0.9f, Main.layer_noWalknoDamage))
		{
			mNode.transform.position = groundHit.point;
		}
		if (controlMode == ControlMode.Player && power)
		{
			Camera main = Camera.main;
			if (main != null)
			{
				// Aims 1200 units out from the camera through the mouse, or through the screen
				// center while the torso lock is on.
				Vector3 pos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1200f);
				if (torsoTwistLock)
				{
					pos.x = (float)(Screen.width / 2);
					pos.y = (float)(Screen.height / 2);
				}
				aimPoint.position = main.ScreenToWorldPoint(pos);
				int layer = torsoCollider.gameObject.layer;
				// The torso collider sits on layer 2 during the casts and returns to its own layer
				// afterwards.
				torsoCollider.gameObject.layer = 2;
				bool aimHitFound = false;
				Vector3 rayStart = main.transform.position;
				RaycastHit aimHit;
				// Hits on this mech's own unit collider parts on layer 10 are skipped by
				// restarting the linecast 0.125 past the hit. The loop stops at the first other
				// hit or when nothing is hit.
				while (true)
				{
					aimHitFound = Physics.Linecast(rayStart, aimPoint.position, out aimHit, Main.layer_WeaponCollidees);
					if (!aimHitFound)
					{
						break;
					}
					bool hitOther = true;
					if (aimHit.collider.gameObject != null && aimHit.collider.gameObject.layer == 10)
					{
						UnitColliderPart part = aimHit.collider.gameObject.GetComponent<UnitColliderPart>();
						if (part != null && part.mechOwner == this)
						{
							rayStart = aimHit.point + (aimPoint.position - rayStart).normalized * 0.125f;
							aimHitFound = false;
							hitOther = false;
						}
					}
					if (hitOther)
					{
						break;
					}
				}
				if (aimHitFound)
				{
					aimPoint.position = aimHit.point;
					aimedObject = aimHit.collider.gameObject;
					if (InputNeedButtonDown("CMD_TARGET_CURSOR"))
					{
						// Cursor targeting picks a mech part's owner first. Otherwise it takes a
						// structure with health that reacts to weapon or collision hits. Anything
						// else clears the target.
						object newTarget = null;
						if (aimedObject.layer == 10)
						{
							UnitColliderPart part = aimedObject.GetComponent<UnitColliderPart>();
							if (part != null)
							{
								newTarget = part.mechOwner;
							}
						}
						if (newTarget == null && aimedZAnimRef != null && aimedZAnimRef.parentAnimDef != null && aimedZAnimRef.parentAnimDef.health > 0f)
						{
							AnimDef.AnimActivation activation = aimedZAnimRef.parentAnimDef.activation;
							if (activation == AnimDef.AnimActivation.WeaponHit || activation == AnimDef.AnimActivation.WeaponOrCollideHit || activation == AnimDef.AnimActivation.CollideHit)
							{
								newTarget = aimedZAnimRef;
							}
						}
						target = newTarget;
					}
				}
				else if (InputNeedButtonDown("CMD_TARGET_CURSOR"))
				{
					target = null;
				}
				if (InputNeedButtonDown("CMD_TARGET_NEXT_E"))
				{
					EnemyMechTargetCycle();
				}
				torsoCollider.gameObject.layer = layer;
			}
		}
		// A destroyed structure target is dropped. One that does not react to hits is replaced by
		// the currently aimed reference.
		if (targetStructure != null && targetStructure.parentAnimDef != null)
		{
			if (targetStructure.parentAnimDef.health <= 0f)
			{
				target = null;
			}
			else
			{
				AnimDef.AnimActivation activation = targetStructure.parentAnimDef.activation;
				if (activation != AnimDef.AnimActivation.WeaponHit && activation != AnimDef.AnimActivation.CollideHit && activation != AnimDef.AnimActivation.WeaponOrCollideHit)
				{
					target = aimedZAnimRef;
				}
			}
		}
	}

	/// <summary>
	/// Cycles ammo only on weapons that use ammo and are fully recharged, then empties their
	/// recharge. Group mode affects every weapon in the selected group. Returns true if any
	/// changed.
	/// </summary>
	public bool NextAmmo()
	{
		bool result = false;
		switch (fireMode)
		{
		case FireMode.Linked:
		case FireMode.Single:
			if (currentWeapon != null && !(currentWeapon.ammoDef == null) && currentWeapon.recharge == 1f)
			{
				currentWeapon.crit.NextAmmo();
				currentWeapon.recharge = 0f;
				result = true;
			}
			break;
		case FireMode.Group:
			foreach (Weapon weapon in weapons.Values)
			{
				if ((weapon.crit.group & weaponGroup) != 0 && !(weapon.ammoDef == null) && weapon.recharge == 1f)
				{
					weapon.crit.NextAmmo();
					weapon.recharge = 0f;
					result = true;
				}
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// Only the player mech has a reticle zoom; every other mode gets null.
	/// </summary>
	public ReticleZoom retZoom
	{
		get
		{
			if (controlMode == ControlMode.Player)
			{
				return mainUI.retZoom;
			}
			return null;
		}
	}

	public bool reticleZoomed
	{
		get
		{
			return retZoom != null && retZoom.mode == ReticleZoom.Mode.Open;
		}
	}

	/// <summary>
	/// Tonnage from 30 to 80 maps to 0 to 1, and the limit blends from base to 1.5 × base. Base is
	/// 3, plus 15% when the gyro's customInt1 is 3, and 0 with a broken gyro. Example: 55 tonnes
	/// with a normal gyro gives 3.75.
	/// </summary>
	public float maxInstability
	{
		get
		{
			float t = Mathf.Clamp01(Main.Remap(tonnage, 30f, 80f, 0f, 1f));
			float baseInstability = 3f;
			if (variant.gyro != null)
			{
				if (variant.gyro.functional)
				{
					int customInt = variant.gyro.customInt1;
					if (customInt == 3)
					{
						baseInstability += baseInstability * 0.15f;
					}
				}
				else
				{
					baseInstability = 0f;
				}
			}
			return Mathf.Lerp(baseInstability, baseInstability * 1.5f, t);
		}
	}

	private void EnemyMechTargetCycle()
	{
		if (sensors)
		{
			// Friendly or destroyed targets are dropped first.
			if (targetMech != null && !iff.IsEnemy(targetMech.iff))
			{
				target = null;
			}
			if (targetMech != null && targetMech.state == State.Destroyed)
			{
				target = null;
			}
			// With no target it prefers a powered enemy already targeting this mech, then the
			// nearest detectable enemy.
			if (targetMech == null)
			{
				foreach (Mech mech in targetedBy)
				{
					if (mech.iff.IsEnemy(iff) && mech.state != State.Destroyed && mech.power)
					{
						target = mech;
						break;
					}
				}
				if (targetMech == null)
				{
					target = GetNearestEnemyMech();
				}
			}
			else
			{
				// If the current target is not aiming at this mech, it switches to any live,
				// powered enemy that is.
				Mech oldTarget = targetMech;
				if (targetMech.targetMech != this)
				{
					foreach (Mech attacker in Main.reader.mechs)
					{
						if (attacker != this && iff.IsEnemy(attacker.iff) && attacker.state != State.Destroyed && attacker.power && attacker.targetMech == this)
						{
							target = attacker;
							break;
						}
					}
				}
				if (oldTarget == targetMech)
				{
					// Otherwise it walks the global mech list from the current target, wrapping,
					// to the next enemy that is powered or visible through an active probe. Coming
					// back to the start leaves the target unchanged, and a target missing from the
					// list gives a null node and no change.
					LinkedListNode<Mech> node = Main.reader.mechs.Find(targetMech);
					for (;;)
					{
						if (node != null)
						{
							if (node != node.List.Last)
							{
								node = node.Next;
							}
							else
							{
								node = node.List.First;
							}
						}
						if (!(node != null))
						{
							break;
						}
						if (node.Value == oldTarget)
						{
							break;
						}
						if (node.Value.iff.IsEnemy(iff) && (node.Value.power || (!node.Value.power && activeProbe)))
						{
							break;
						}
					}
					if (node != null)
					{
						target = node.Value;
					}
				}
			}
		}
	}

	/// <summary>
	/// Enemies that are shut down count only with an active probe. Distance is measured between
	/// movement nodes. Without sensors it returns null.
	/// </summary>
	public Mech GetNearestEnemyMech()
	{
		if (sensors)
		{
			float nearestDist = float.PositiveInfinity;
			Mech nearest = null;
			foreach (Mech other in Main.reader.mechs)
			{
				if (other.iff.IsEnemy(iff) && other.state != State.Destroyed && (other.power || (!other.power && activeProbe)))
				{
					float dist = Vector3.Distance(other.mNode.transform.position, mNode.transform.position);
					if (nearest == null)
					{
						nearest = other;
						nearestDist = dist;
					}
					else if (dist < nearestDist)
					{
						nearest = other;
						nearestDist = dist;
					}
				}
			}
			return nearest;
		}
		return null;
	}

	/// <summary>
	/// Drives toward the last node of the current path, flattened to the mech's horizontal plane.
	/// The path is dropped once it is empty.
	/// </summary>
	public void FollowPath()
	{
		if (path != null)
		{
			mNode.allMovementNeed = false;
			path.Update();
			if (path.currentPath.Count > 0)
			{
				AStar.Node node = path.currentPath.Last.Value;
				Vector3 goal = mNode.transform.InverseTransformPoint(node.position);
				goal.y = 0f;
				goal = mNode.transform.TransformPoint(goal);
				DriveTowardsPoint(goal, 7.5f, 0f, path.checkDistance);
			}
			else
			{
				path = null;
			}
		}
	}

	/// <summary>
	/// With no target it runs the cycle. A destroyed mech target is cleared from both the task and
	/// the target.
	/// </summary>
	private void TargetIdleSearch()
	{
		if (target == null)
		{
			EnemyMechTargetCycle();
		}
		else if (targetMech != null && targetMech.state == State.Destroyed)
		{
			if (task.mTarget == targetMech)
			{
				task.target = null;
			}
			target = null;
		}
	}

	/// <summary>
	/// AI loop. It powers up below 30 heat and gets up once a fall finishes. Engage tasks pick
	/// targets, and EngageAtWill becomes FullEngage. The torso turns toward a target mech at 240
	/// degrees per second. It then approaches or holds a point 20 units behind the task target, and
	/// aims at the target.
	/// </summary>
	public void AI()
	{
		if (controlMode == ControlMode.AI)
		{
			if (state != State.Destroyed)
			{
				if (!power && heat < 30f)
				{
					power = true;
				}
				if (power)
				{
					if (this.state == State.Fallen)
					{
						if (myAnimator.customTimer >= 1f)
						{
							this.state = State.GetUp;
						}
					}
					switch (task.taskType)
					{
					case Task.TaskType.EngageAtWill:
					case Task.TaskType.FullEngage:
					case Task.TaskType.Escort:
						TargetIdleSearch();
						if (task.taskType == Task.TaskType.EngageAtWill || task.taskType == Task.TaskType.FullEngage)
						{
							if (target != null && target != task.target)
							{
								task.target = target;
							}
							if (task.taskType == Task.TaskType.EngageAtWill)
							{
								task.taskType = Task.TaskType.FullEngage;
							}
						}
						break;
					}
					switch (task.taskType)
					{
					case Task.TaskType.Escort:
					case Task.TaskType.EngageAtWill:
					case Task.TaskType.FullEngage:
						if (targetMech != null)
						{
							// Only the twist values change. The torso's world rotation is restored
							// so the animated pose is left alone.
							Quaternion rotation = torso.rotation;
							float yaw = Main.SignedVectorAngle(-torso.parent.forward, (targetMech.torso.position - torso.parent.position).normalized, torso.parent.up);
							Vector3 flat = torso.parent.InverseTransformPoint(targetMech.torso.position);
							Vector3 to = torso.parent.InverseTransformPoint(targetMech.torso.position);
							flat.y = 0f;
							float pitch = Main.SignedVectorAngle(flat, to, Vector3.right);
							float twistSpeed = 240f;
							torsoTwist.x = Mathf.MoveTowards(torsoTwist.x, -yaw, Time.deltaTime * twistSpeed);
							torsoTwist.y = Mathf.MoveTowards(torsoTwist.y, -pitch, Time.deltaTime * twistSpeed);
							torso.rotation = rotation;
						}
						break;
					}
					switch (task.taskType)
					{
					case Task.TaskType.Escort:
						EngageTowardsTaskMech();
						break;
					case Task.TaskType.EngageAtWill:
					case Task.TaskType.FullEngage:
						if (task.mTarget != null)
						{
							// Beyond 90 units it closes in. Within 90 it drives to a point 20
							// units behind the task target.
							float distance = Vector3.Distance(task.mBody.position, torso.position);
							if (distance > 90f)
							{
								EngageTowardsTaskMech();
							}
							else
							{
								DriveTowardsPoint(task.mBody.position - task.mTarget.mNode.transform.forward * 20f, 0f, 0f, 20f);
							}
						}
						break;
					}
					if (targetMainBody != null)
					{
						aimPoint.position = targetMainBody.transform.position;
					}
				}
				// A mech not in Motion, or without a mech target, gets no movement input.
				if (this.state != State.Motion)
				{
					mNode.allMovementNeed = false;
				}
				else if (targetMech == null)
				{
					mNode.allMovementNeed = false;
				}
			}
			else
			{
				mNode.allMovementNeed = false;
			}
		}
	}

	/// <summary>
	/// Clear line of sight means no hit on the masked layers between the torso and a point 10 units
	/// short of the target.
	/// </summary>
	public bool CanSeePoint(Vector3 point)
	{
		RaycastHit raycastHit;
		LayerMask layerMask = ~2564;
		return !Physics.Raycast(torso.position, point - torso.position, out raycastHit, Vector3.Distance(torso.position, point) - 10f, layerMask);
	}

	/// <summary>
	/// Signed bearing from the node's forward to the point. Positive turns left and negative turns
	/// right, with no turn inside ±faceAngle. apply = false only measures.
	/// </summary>
	public float SteerTowardsPoint(Vector3 point, float faceAngle, bool apply = true)
	{
		float angle = Main.SignedVectorAngle(mNode.transform.forward, (point - mNode.transform.position).normalized, mNode.transform.up);
		if (apply)
		{
			mNode.rightNeed = (angle < -faceAngle);
			mNode.leftNeed = (angle > faceAngle);
		}
		return angle;
	}

	/// <summary>
	/// Adds an offset to the bearing, so the mech steers to hold the point at that angle rather
	/// than straight ahead.
	/// </summary>
	public float SteerTowardsPoint(Vector3 point, float faceAngle, float away, bool apply = true)
	{
		float angle = Main.SignedVectorAngle(mNode.transform.forward, (point - mNode.transform.position).normalized, mNode.transform.up) + away;
		if (apply)
		{
			mNode.rightNeed = (angle < -faceAngle);
			mNode.leftNeed = (angle > faceAngle);
		}
		return angle;
	}

	/// <summary>
	/// Builds a path on the nearest AI net only when no path exists, so an active path is kept.
	/// </summary>
	public void GetPathToSubject(GameObject sbj)
	{
		AStar.Net net = AStar.ClosestToPoint(Main.reader.world.aiNets, mNode.transform.position, true);
		if (net != null && path == null)
		{
			path = new AStar.Path(mNode.gameObject, 20f);
			path.BuildPath(mNode.transform.position, sbj.transform.position, net);
		}
	}

	/// <summary>
	/// Within 90 units with no obstacle it drives straight in. The facing tolerance is 80° at 20
	/// units or less and 5° at 40 or more; example 30 gives 42.5. Otherwise it pathfinds to the
	/// target's node.
	/// </summary>
	public void EngageTowardsTaskMech()
	{
		if (task.mTarget != null)
		{
			float distance = Vector3.Distance(torso.position, task.mBody.position);
			bool blocked = false;
			if (distance <= 90f)
			{
				RaycastHit raycastHit;
				LayerMask layerMask = ~516;
				blocked = Physics.Raycast(torso.position, task.mBody.position - torso.position, out raycastHit, distance, layerMask);
			}
			if (blocked || distance > 90f)
			{
				GetPathToSubject(task.mTarget.mNode.gameObject);
				FollowPath();
			}
			else
			{
				path = null;
				float t = Mathf.Clamp01(Main.Remap(distance, 20f, 40f, 0f, 1f));
				float faceAngle = Mathf.Lerp(80f, 5f, t);
				DriveTowardsPoint(task.mTarget.mNode.transform.position, faceAngle, 20f, 20f);
			}
		}
	}

	/// <summary>
	/// Drive is 1 when facing the point and 0 at 24.5° off, clamped to -1..1, then scaled by
	/// distance from approachMargin (0) to maxDist (1). Example: 10° off at full distance gives
	/// 0.59, which sets full forward. At 60° off, drive is -1, which reverses only if moving
	/// forward.
	/// </summary>
	public void DriveTowardsPoint(Vector3 point, float faceAngle, float approachMargin = 0f, float maxDist = 20f)
	{
		mNode.allMovementNeed = false;
		float angle = SteerTowardsPoint(point, faceAngle, false);
		float distance = Mathf.Clamp(Vector3.Distance(point, mNode.transform.position), approachMargin, float.PositiveInfinity);
		float drive = Mathf.Clamp(Main.Remap(Mathf.Abs(angle), 0f, 24.5f, 1f, 0f), -1f, 1f);
		drive *= Mathf.Clamp01(Main.Remap(distance, approachMargin, maxDist, 0f, 1f));
		SteerTowardsPoint(point, faceAngle, true);
		if (drive >= 0.5f)
		{
			mNode.speedTarget = mNode.topForwardSpeed;
		}
		if (drive <= -0.5f && mNode.speedForward > mNode.speedBackward)
		{
			mNode.speedTarget = mNode.topBackwardSpeed;
		}
	}

	/// <summary>
	/// Steers 90° off the bearing on the side the point already lies, so the mech circles it.
	/// </summary>
	public void CircleAroundPoint(Vector3 point, float faceAngle, float approachMargin = 0f, float maxDist = 20f)
	{
		mNode.allMovementNeed = false;
		float angle = SteerTowardsPoint(point, faceAngle, false);
		float away = 90f;
		if (angle > 0f)
		{
			away = -90f;
		}
		float awayAngle = SteerTowardsPoint(point, faceAngle, away, false);
		float distance = Mathf.Clamp(Vector3.Distance(point, mNode.transform.position), approachMargin, float.PositiveInfinity);
		float drive = Mathf.Clamp(Main.Remap(Mathf.Abs(awayAngle), 0f, 24.5f, 1f, 0f), -1f, 1f);
		drive *= Mathf.Clamp01(Main.Remap(distance, approachMargin, maxDist, 0f, 1f));
		SteerTowardsPoint(point, faceAngle, away, true);
		if (drive >= 0.5f)
		{
			mNode.speedTarget = mNode.topForwardSpeed;
		}
		if (drive <= -0.5f)
		{
			mNode.speedTarget = mNode.topBackwardSpeed;
		}
	}

	/// <summary>
	/// Heat change per second while powered: outside heat + 3 × speed / top speed − heatsink power.
	/// Unpowered: outside heat − 2 × heatsink power. Example: full speed with 10 cooling gives −7.
	/// At zero or below heat is set to 0, so heat only changes once it is above zero.
	/// </summary>
	private void HeatUpdate()
	{
		if (controlMode != ControlMode.Networked)
		{
			if (!skipCoolingThisCycle)
			{
				float deltaTime = Time.deltaTime;
				if (heat > 0f)
				{
					if (power)
					{
						heat = heat + Outside_Heatpoints * deltaTime + mNode.absoluteSpeed * 3f / mNode.topForwardSpeed * deltaTime - deltaTime * heatsinkPower;
					}
					else
					{
						heat = heat + Outside_Heatpoints * deltaTime - 2f * deltaTime * heatsinkPower;
					}
				}
				else
				{
					heat = 0f;
				}
			}
			else
			{
				skipCoolingThisCycle = false;
			}
		}
	}

	private float temperature
	{
		get
		{
			return Main.temperature;
		}
	}

	/// <summary>
	/// Only temperatures outside −30 to 50 matter. Example: 70 gives +2 per second and −50 gives
	/// −2.
	/// </summary>
	private float Outside_Heatpoints
	{
		get
		{
			if (temperature < -30f)
			{
				return (temperature + 30f) / 10f;
			}
			if (temperature > 50f)
			{
				return (temperature - 50f) / 10f;
			}
			return 0f;
		}
	}

	public int heatsinkNumber
	{
		get
		{
			return _heatsinkNumber;
		}
	}

	public float heatsinkPower
	{
		get
		{
			return _heatsinkPower;
		}
	}

	/// <summary>
	/// Input counts only for the player mech while no interface captures it.
	/// </summary>
	private bool InputNeedKeyDown(KeyCode k)
	{
		return controlMode == ControlMode.Player && (Input.GetKeyDown(k) && !MainUI.interfaceBusy);
	}

	private bool InputNeedButtonDown(string keyName)
	{
		return controlMode == ControlMode.Player && (Input.GetButtonDown(keyName) && !MainUI.interfaceBusy);
	}

	private bool InputNeedKey(KeyCode k)
	{
		return controlMode == ControlMode.Player && (Input.GetKey(k) && !MainUI.interfaceBusy);
	}

	private bool InputNeedButton(string keyName)
	{
		return controlMode == ControlMode.Player && (Input.GetButton(keyName) && !MainUI.interfaceBusy);
	}

	private bool InputNeedMouseButton(int k)
	{
		return controlMode == ControlMode.Player && (Input.GetMouseButton(k) && !MainUI.interfaceBusy);
	}

	private bool InputNeedMouseButtonUp(int k)
	{
		return controlMode == ControlMode.Player && (Input.GetMouseButtonUp(k) && !MainUI.interfaceBusy);
	}

	private bool InputNeedMouseButtonDown(int k)
	{
		return controlMode == ControlMode.Player && (Input.GetMouseButtonDown(k) && !MainUI.interfaceBusy);
	}

	private void LateUpdate()
	{
		if (networkedLocalPlayer)
		{
			respawnTimer = Mathf.MoveTowards(respawnTimer, 0f, Time.deltaTime);
		}
		// Once a second it prints per-weapon damage dealt and clears the totals.
		if (accumulatedDamageDumpTimer <= 0f)
		{
			if (accumulatedDamage.Count > 0)
			{
				foreach (KeyValuePair<Weapon, float> keyValuePair in accumulatedDamage)
				{
					HDock.AddEntry(keyValuePair.Key.crit.blueprint.displayName + " damage: " + keyValuePair.Value, 0f);
				}
				accumulatedDamage.Clear();
			}
			accumulatedDamageDumpTimer = 1f;
		}
		else
		{
			accumulatedDamageDumpTimer = Mathf.MoveTowards(accumulatedDamageDumpTimer, 0f, Time.deltaTime);
		}
		// Rolls the model by the difference of left and right turn speed × 0.25, scaled by
		// normalized speed.
		base.transform.GetChild(0).localRotation = Quaternion.identity;
		base.transform.GetChild(0).Rotate(0f, 0f, (mNode.turningSpeed_L - mNode.turningSpeed_R) * 0.25f * mNode.absoluteSpeedNormalized, Space.Self);
		// In first person, the torso is pulled toward the node heading more strongly at low speed,
		// flattened to the node's up, and half blended. A fall removes the effect.
		if (cameraMode == CameraMode.First && controlMode == ControlMode.Player && myAnimator.fallenBlend < 1f)
		{
			Quaternion rotation = torso.rotation;
			torso.localRotation = Quaternion.Slerp(torso.localRotation, torso.localRotation * Quaternion.Inverse(torso.parent.localRotation), 0.5f);
			torso.localRotation = Quaternion.SlerpUnclamped(torso.localRotation, torso.localRotation * torso.localRotation, -1f);
			torso.rotation = Quaternion.Slerp(torso.rotation, mNode.transform.rotation * Quaternion.Euler(0f, 180f, 0f), (1f - mNode.absoluteSpeedNormalized) * (1f - myAnimator.fallenBlend) * 0.5f);
			Vector3 flatForward = Vector3.ProjectOnPlane(torso.forward, mNode.transform.up);
			torso.LookAt(torso.position + flatForward, mNode.transform.up);
			torso.rotation = Quaternion.Slerp(rotation, torso.rotation, 0.5f);
			torso.rotation = Quaternion.Slerp(torso.rotation, rotation, myAnimator.fallenBlend);
		}
		float appliedTorsoTwist = Main.appliedTorsoTwist;
		// Twist and recoil are smoothed into torsoTwistRotation, and the camera's copy trails it
		// by a further smoothing step.
		torsoTwistRotation = Quaternion.Slerp(torsoTwistRotation, Quaternion.Euler(torsoTwist.y, torsoTwist.x, 0f) * Quaternion.Euler(torsoRecoil.y, torsoRecoil.x, torsoRecoil.z), Time.deltaTime * appliedTorsoTwist);
		torsoTwistCameraRotation = Quaternion.Slerp(torsoTwistCameraRotation, torsoTwistRotation, Time.deltaTime * appliedTorsoTwist);
		torso.localRotation *= Quaternion.Slerp(torsoTwistRotation, Quaternion.identity, myAnimator.fallenBlend);
		if (power)
		{
			// Hands aim at the aim point, are smoothed at rate 2, and ease back to rest as the
			// fall blend rises.
			rhand.LookAt(aimPoint.position, torso.up);
			rhand.Rotate(0f, 180f, 0f, Space.Self);
			rhandRotation = Quaternion.Slerp(rhandRotation, Quaternion.Slerp(rhand.localRotation, Quaternion.identity, myAnimator.fallenBlend), Time.deltaTime * 2f);
			rhand.localRotation = rhandRotation;
			lhand.LookAt(aimPoint.position, torso.up);
			lhand.Rotate(0f, 180f, 0f, Space.Self);
			lhandRotation = Quaternion.Slerp(lhandRotation, Quaternion.Slerp(lhand.localRotation, Quaternion.identity, myAnimator.fallenBlend), Time.deltaTime * 2f);
			lhand.localRotation = lhandRotation;
		}
		TransformOperator slopeOperator = TransformOperator.Get();
		Transform slope = slopeOperator.tr;
		TransformOperator lFootOperator = TransformOperator.Get();
		Transform lFootCopy = lFootOperator.tr;
		TransformOperator rFootOperator = TransformOperator.Get();
		Transform rFootCopy = rFootOperator.tr;
		// Slope up is the world up turned toward the ground normal by at most 0.5235988 radians
		// (30°).
		Vector3 slopeUp = Vector3.RotateTowards(Vector3.up, mNode.slopeNormal, 0.5235988f, float.PositiveInfinity);
		Vector3 lFootFlat = Vector3.ProjectOnPlane(lFoot.transform.position - mNode.transform.position, mNode.transform.up);
		Vector3 rFootFlat = Vector3.ProjectOnPlane(rFoot.transform.position - mNode.transform.position, mNode.transform.up);
		slope.SetParent(mNode.transform);
		slope.localPosition = Vector3.zero;
		slope.localRotation = Quaternion.identity;
		lFootCopy.transform.position = lFoot.transform.position;
		lFootCopy.transform.rotation = lFoot.transform.rotation;
		rFootCopy.transform.position = rFoot.transform.position;
		rFootCopy.transform.rotation = rFoot.transform.rotation;
		// Pooled copies of both feet are pivoted about the node, so the feet tilt with the slope.
		lFootCopy.SetParent(slope);
		rFootCopy.SetParent(slope);
		slope.LookAt(mNode.transform.position + slopeUp, mNode.transform.forward);
		slope.Rotate(90f, 0f, 0f, Space.Self);
		slope.Rotate(0f, 180f, 0f, Space.Self);
		lFoot.transform.position = lFootCopy.transform.position;
		lFoot.transform.rotation = lFootCopy.transform.rotation;
		rFoot.transform.position = rFootCopy.transform.position;
		rFoot.transform.rotation = rFootCopy.transform.rotation;
		Vector3 lFootOnSlope = Vector3.ProjectOnPlane(lFoot.transform.position - mNode.transform.position, slopeUp);
		Vector3 rFootOnSlope = Vector3.ProjectOnPlane(rFoot.transform.position - mNode.transform.position, slopeUp);
		Vector3 lFootPos = lFoot.transform.position;
		Vector3 rFootPos = rFoot.transform.position;
		// Leans toward the offset of whichever foot ends up lower on the slope, at 2 per second.
		// The torso's parent is then shifted by the lean plus nudge, and the feet are put back for
		// IK.
		if (lFootOnSlope.y < lFootFlat.y)
		{
			legSlouch = Vector3.MoveTowards(legSlouch, lFootOnSlope - lFootFlat, Time.deltaTime * 2f);
		}
		else
		{
			legSlouch = Vector3.MoveTowards(legSlouch, rFootOnSlope - rFootFlat, Time.deltaTime * 2f);
		}
		torso.parent.Translate(legSlouch + torsoNudge, Space.World);
		lFoot.transform.position = lFootPos;
		rFoot.transform.position = rFootPos;
		rFootCopy.SetParent(null);
		lFootCopy.SetParent(null);
		slope.SetParent(null);
		rThigh.localRotation = Quaternion.identity;
		lThigh.localRotation = Quaternion.identity;
		rCalf.localRotation = Quaternion.identity;
		lCalf.localRotation = Quaternion.identity;
		// The knee bend plane is the node's right axis for chicken-type legs and is negated
		// otherwise.
		Vector3 legPlane = mNode.transform.right;
		if (!mechDfn.chicken)
		{
			legPlane = -legPlane;
		}
		Mech.WholeLegIK(rThigh, rCalf, rFootLeaf, rFoot, legPlane, mechDfn.chicken);
		Mech.WholeLegIK(lThigh, lCalf, lFootLeaf, lFoot, legPlane, mechDfn.chicken);
		rFootOperator.Release();
		lFootOperator.Release();
		slopeOperator.Release();
		// A planted foot keeps its stored rotation. A lifted foot eases toward its animated
		// rotation at rate 5.
		if (!footR_planted)
		{
			footR_plantedRot = Quaternion.Slerp(footR_plantedRot, rFoot.rotation, Time.deltaTime * 5f);
		}
		rFoot.transform.rotation = footR_plantedRot;
		if (!footL_planted)
		{
			footL_plantedRot = Quaternion.Slerp(footL_plantedRot, lFoot.rotation, Time.deltaTime * 5f);
		}
		lFoot.transform.rotation = footL_plantedRot;
		WeaponUpdate();
		if (controlMode == ControlMode.Player)
		{
			Camera main = Camera.main;
			turningRotationPush = Quaternion.Slerp(turningRotationPush, Quaternion.Euler(0f, (mNode.turningSpeed_L - mNode.turningSpeed_R) * 0.25f, 0f), Time.deltaTime * 2f);
			if (main != null)
			{
				switch (cameraMode)
				{
				// First person: the camera sits at the definition's camera offset in torso space,
				// following the heading, turn push and mirrored twist. As the fall blend rises it
				// is pulled toward the torso, turned 180° and then turned back.
				case CameraMode.First:
				{
					Vector3 cameraPos = mechDfn.attachCamera.desired_pos;
					main.transform.position = torso.TransformPoint(cameraPos);
					main.transform.rotation = mNode.transform.rotation;
					main.transform.localRotation *= turningRotationPush;
					main.transform.localRotation *= Quaternion.Inverse(Main.MirrorQuaternion(torsoTwistCameraRotation, -Vector3.up));
					torso.Rotate(0f, 180f, 0f, Space.Self);
					main.transform.rotation = Quaternion.Slerp(main.transform.rotation, torso.rotation, myAnimator.fallenBlend);
					torso.Rotate(0f, 180f, 0f, Space.Self);
					break;
				}
				// Third person: the pivot yaws by twist and recoil, and the arm pitches by twist,
				// recoil and a fixed −7°. The camera eases toward the node at rate 4.
				case CameraMode.ThirdSide:
					cameraNodes_center.localRotation = Quaternion.identity;
					cameraNodes_center.Rotate(0f, torsoTwist.x, 0f, Space.Self);
					cameraNodes_center.Rotate(0f, torsoRecoil.x, 0f, Space.Self);
					cameraNode_side.localRotation = Quaternion.identity;
					cameraNode_side.Rotate(0f, 180f, 0f, Space.Self);
					cameraNode_side.Rotate(-torsoTwist.y, 0f, 0f, Space.Self);
					cameraNode_side.Rotate(-torsoRecoil.y, 0f, 0f, Space.Self);
					cameraNode_side.Rotate(-7f, 0f, 0f, Space.Self);
					main.transform.position = cameraNode_side.TransformPoint(Vector3.Slerp(cameraNode_side.InverseTransformPoint(main.transform.position), Vector3.zero, Time.deltaTime * 4f));
					main.transform.rotation = Quaternion.Slerp(main.transform.rotation, cameraNode_side.rotation, Time.deltaTime * 4f);
					break;
				case CameraMode.ThirdHigh:
					cameraNodes_center.localRotation = Quaternion.identity;
					cameraNodes_center.Rotate(0f, torsoTwist.x, 0f, Space.Self);
					cameraNodes_center.Rotate(0f, torsoRecoil.x, 0f, Space.Self);
					cameraNode_high.localRotation = Quaternion.identity;
					cameraNode_high.Rotate(0f, 180f, 0f, Space.Self);
					cameraNode_high.Rotate(-torsoTwist.y, 0f, 0f, Space.Self);
					cameraNode_high.Rotate(-torsoRecoil.y, 0f, 0f, Space.Self);
					cameraNode_high.Rotate(-7f, 0f, 0f, Space.Self);
					main.transform.position = cameraNode_high.TransformPoint(Vector3.Slerp(cameraNode_high.InverseTransformPoint(main.transform.position), Vector3.zero, Time.deltaTime * 4f));
					main.transform.rotation = Quaternion.Slerp(main.transform.rotation, cameraNode_high.rotation, Time.deltaTime * 4f);
					break;
				}
			}
		}
		else
		{
			cockpit.gameObject.SetActive(false);
		}
		// Heat is updated last, after weapons fired this frame.
		HeatUpdate();
	}

	private void FixedUpdate()
	{
		// Sends the unforced state bundle every fifth fixed step.
		if (networkTimer == networkUpdateInterval)
		{
			NetworkUpdate();
			networkTimer = 0;
		}
		else
		{
			networkTimer++;
		}
		// Sends at most one queued packet every third step. A failed send leaves the timer at 2,
		// so the next step retries.
		if (spacedReliablePackets.Count > 0)
		{
			if (spacedPacketTimer == 2)
			{
				NetBenchPacket netBenchPacket = spacedReliablePackets[0];
				NetworkError networkError = netBench.SendReliableFile(netBenchPacket, 1);
				if (networkError == NetworkError.Ok)
				{
					spacedReliablePackets.Remove(netBenchPacket);
					spacedPacketTimer = 0;
				}
			}
			else
			{
				spacedPacketTimer++;
			}
		}
		else
		{
			spacedPacketTimer = 0;
		}
	}

	public Critical.Group fireNeed
	{
		get
		{
			return _fireNeed;
		}
		set
		{
			// Only a changed group value is sent.
			if (networkedLocalPlayer && value != _fireNeed)
			{
				netBench.SendReliableFile(Network_IntPacket(NetWrapper.DataType.FireWeapG, (int)value, -2), 1);
			}
			_fireNeed = value;
		}
	}

	/// <summary>
	/// AI fires each weapon that is functional, recharged, in range of the target center and
	/// centered within 5, with the target visible. It skips firing when heat is at warning or the
	/// shot would bring it there.
	/// </summary>
	private void AIWeaponTriggerHandling()
	{
		if (power)
		{
			if (targetMech != null)
			{
				if (CanSeePoint(targetMainBodyCenter))
				{
					foreach (Weapon weapon in weapons.Values)
					{
						if (!heatLevelWarning && weapon.crit.functional && !HeatWarningCheck(weapon.heatIfFired) && weapon.recharge >= 1f && weapon.def.range >= Vector3.Distance(base.transform.position, targetMainBodyCenter) && weapon.GunCentered(5f))
						{
							weapon.Fire();
						}
					}
				}
			}
		}
	}

	private void WeaponUpdate()
	{
		// Player fire input becomes group flags: Linked and Single use the selected weapon's group
		// while Fire is held, and Group uses the chosen group on the left mouse button. Group keys
		// add their flags. Power off clears all input.
		bool groupKeyHeld = false;
		if (power)
		{
			switch (controlMode)
			{
			case ControlMode.Player:
			{
				Critical.Group group = Critical.Group.None;
				switch (fireMode)
				{
				case FireMode.Linked:
				case FireMode.Single:
					if (InputNeedButton("Fire"))
					{
						if (currentWeapon != null)
						{
							group = currentWeapon.crit.group;
						}
					}
					else
					{
						group = Critical.Group.None;
					}
					break;
				case FireMode.Group:
					if (InputNeedMouseButton(0))
					{
						group |= weaponGroup;
					}
					break;
				}
				if (InputNeedButton("CMD_WEPGRP_1"))
				{
					group |= Critical.Group.Group1;
					groupKeyHeld = true;
				}
				if (InputNeedButton("CMD_WEPGRP_2"))
				{
					group |= Critical.Group.Group2;
					groupKeyHeld = true;
				}
				if (InputNeedButton("CMD_WEPGRP_3"))
				{
					group |= Critical.Group.Group3;
					groupKeyHeld = true;
				}
				if (InputNeedButton("CMD_WEPGRP_4"))
				{
					group |= Critical.Group.Group4;
					groupKeyHeld = true;
				}
				if (InputNeedButton("CMD_WEPGRP_5"))
				{
					group |= Critical.Group.Group5;
					groupKeyHeld = true;
				}
				fireNeed = group;
				break;
			}
			case ControlMode.AI:
				AIWeaponTriggerHandling();
				break;
			}
		}
		else
		{
			fireNeed = Critical.Group.None;
		}
		// Every weapon is updated every frame, whether it fires or not.
		foreach (Weapon weapon in weapons.Values)
		{
			weapon.Update();
		}
		if (controlMode != ControlMode.AI)
		{
			switch (fireMode)
			{
			// Linked mode: holding a group key fires the other weapons in those groups, not the
			// selected one. Otherwise only the selected weapon fires.
			case FireMode.Linked:
				if (currentWeapon != null && fireNeed != Critical.Group.None)
				{
					if (groupKeyHeld)
					{
						foreach (Weapon weapon2 in weapons.Values)
						{
							if (weapon2 != currentWeapon && (weapon2.crit.group & fireNeed) != 0)
							{
								weapon2.Fire();
							}
						}
					}
					else
					{
						currentWeapon.Fire();
					}
				}
				break;
			case FireMode.Group:
				foreach (Weapon weapon3 in weapons.Values)
				{
					if ((weapon3.crit.group & fireNeed) != 0)
					{
						weapon3.Fire();
					}
				}
				break;
			}
			// Releasing fire outside Group mode advances to the next weapon.
			if (power && controlMode == ControlMode.Player && fireNeedOld != Critical.Group.None && fireNeed == Critical.Group.None && fireMode != FireMode.Group)
			{
				NextWeapon(true);
			}
			fireNeedOld = fireNeed;
		}
	}

	/// <summary>
	/// Moves the point into torso space, negates it by default, can normalize it, and adds it ×
	/// strength to recoil. Example: a point 2 units to the torso's right at strength 1 gives x −2.
	/// </summary>
	public void TorsoTwistRecoil(Vector3 influencePoint, float strength, bool inverse = true, bool normalize = false)
	{
		Vector3 localPoint = torso.InverseTransformPoint(influencePoint);
		if (inverse)
		{
			localPoint *= -1f;
		}
		if (normalize)
		{
			localPoint = localPoint.normalized;
		}
		torsoRecoil += localPoint * strength;
	}

	/// <summary>
	/// Needs more than one weapon. With a solo beam active, lasers firing longer than 0.25 seconds
	/// are stopped, and without forceChange any burst task blocks the change.
	/// </summary>
	private void NextWeapon(bool forceChange = true)
	{
		if (weapons.Count > 1)
		{
			bool canChange = true;
			if (currentWeapon.soloBeam != null)
			{
				foreach (Weapon.BurstFireTask burstFireTask in currentWeapon.burstFireTasks)
				{
					if (burstFireTask.weap.crit.blueprint.specificType == CriticalBlueprint.SpecificType.Laser && burstFireTask.weap.laserFireTime > 0.25f)
					{
						burstFireTask.laserFiring = false;
					}
					if (!forceChange)
					{
						canChange = false;
					}
				}
			}
			if (canChange && weapons.Count > 1)
			{
				Weapon startWeapon = currentWeapon;
				// Advances by key, wrapping from the last key to 0, and skips weapons that need
				// ammo but have none loaded. Coming back to the start weapon leaves the selection
				// there. The keys are treated as running from 0 to Count − 1.
				for (;;)
				{
					foreach (KeyValuePair<int, Weapon> keyValuePair in weapons)
					{
						if (keyValuePair.Value == currentWeapon)
						{
							if (keyValuePair.Key < weapons.Count - 1)
							{
								currentWeapon = weapons[keyValuePair.Key + 1];
							}
							else
							{
								currentWeapon = weapons[0];
							}
							break;
						}
					}
					if (!currentWeapon.crit.unlimitedAmmo)
					{
						if (currentWeapon.crit.usingAmmo != null)
						{
							break;
						}
					}
					else
					{
						break;
					}
					if (currentWeapon == startWeapon)
					{
						return;
					}
				}
			}
		}
	}

	private void GUICriticalBox(Critical.MechPart part)
	{
		GUILayout.BeginVertical(GUI.skin.box, new GUILayoutOption[]
		{
			GUILayout.MaxWidth(160f),
			GUILayout.MinWidth(160f)
		});
		// Slots left in the part. Each listed critical takes its needed count, a heatsink stored
		// in the engine takes none, each extra slot adds 24 pixels of height, and the rest print
		// as "--".
		int freeSlots = Critical.DefaultCriticalSpace(part);
		foreach (Critical critical in criticals)
		{
			if ((critical.mechPart & part) != 0)
			{
				int slots = critical.blueprint.CriticalsNeeded(part, variant);
				if (critical.engineStoredHeatsink)
				{
					slots = 0;
				}
				if (slots >= 1)
				{
					GUILayout.BeginVertical(GUI.skin.box, new GUILayoutOption[0]);
					GUILayout.Label(critical.blueprint.name, new GUILayoutOption[0]);
					if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.Engine && part == Critical.MechPart.TorsoC)
					{
						GUILayout.Label("Rate: " + variant.engine.engineRate, new GUILayoutOption[0]);
						int storedSinks = 0;
						// Counts heatsinks stored in the engine, excluding the engine itself,
						// against the engine's maximum.
						foreach (Critical critical2 in criticals)
						{
							if (critical2 != critical && critical2.engineStoredHeatsink)
							{
								storedSinks++;
							}
						}
						if (storedSinks != 0)
						{
							GUILayout.Label(string.Concat(new object[]
							{
								storedSinks,
								"/",
								Critical.EngineHeatsinksMax(variant.engine.engineRate, variant.engine.blueprint.engineHeatsinkCount),
								" heatsinks"
							}), new GUILayoutOption[0]);
						}
					}
					if (slots > 1)
					{
						GUILayout.Space((float)(24 * (slots - 1)));
					}
					GUILayout.EndVertical();
				}
				freeSlots -= slots;
			}
		}
		for (int i = 0; i < freeSlots; i++)
		{
			GUILayout.Label("--", GUI.skin.box, new GUILayoutOption[0]);
		}
		GUILayout.EndVertical();
	}

	private void OnGUI()
	{
	}

	public static LinkedList<Mech.CachedMechAnimation> cachedMechAnimations
	{
		get
		{
			if (_cachedMechAnimations == null)
			{
				_cachedMechAnimations = new LinkedList<Mech.CachedMechAnimation>();
			}
			return _cachedMechAnimations;
		}
	}

	/// <summary>
	/// Returns a cached clip for the same chassis, name and type, restoring the hip and stride
	/// values saved with it. Madcat and Vulture share gait clips. On a miss it reshapes the
	/// motion's frames in place, generates a clip from them and caches it. A missing motion logs an
	/// error and returns null.
	/// </summary>
	public AnimationClip GenerateMechAnimation(MechAnimType animType, string motionName, Dictionary<string, Motion<Vector3, Quaternion>> motions, string customName = null)
	{
		Motion<Vector3, Quaternion> motion = null;
		try
		{
			motion = motions[motionName];
		}
		catch (KeyNotFoundException)
		{
			Debug.LogErrorFormat("Motion '{0}' not found", new object[]
			{
				motionName
			});
			return null;
		}
		string clipName = animType.ToString();
		if (customName != null)
		{
			clipName = customName;
		}
		foreach (Mech.CachedMechAnimation cachedMechAnimation in Mech.cachedMechAnimations)
		{
			bool sameChassis = cachedMechAnimation.mechChassis == chassis;
			if (customName == null)
			{
				switch (animType)
				{
				case MechAnimType.Step:
				case MechAnimType.Walk:
				case MechAnimType.Trot:
				case MechAnimType.Run:
					switch (chassis)
					{
					case Chassis.Madcat:
					case Chassis.Vulture:
						switch (cachedMechAnimation.mechChassis)
						{
						case Chassis.Madcat:
						case Chassis.Vulture:
							sameChassis = true;
							break;
						}
						break;
					}
					break;
				}
			}
			if (sameChassis && cachedMechAnimation.animationName == clipName && cachedMechAnimation.mechAnimType == animType)
			{
				if (cachedMechAnimation.hipStandPosition != null)
				{
					hipStandPosition = cachedMechAnimation.hipStandPosition.position;
				}
				if (cachedMechAnimation.getupForwardOffset != null)
				{
					getupForwardOffset = cachedMechAnimation.getupForwardOffset.position;
				}
				if (cachedMechAnimation.stepOffset != null)
				{
					animation_Translation_Step = cachedMechAnimation.stepOffset.distance;
				}
				if (cachedMechAnimation.walkOffset != null)
				{
					animation_Translation_Walk = cachedMechAnimation.walkOffset.distance;
				}
				if (cachedMechAnimation.trotOffset != null)
				{
					animation_Translation_Trot = cachedMechAnimation.trotOffset.distance;
				}
				if (cachedMechAnimation.runOffset != null)
				{
					animation_Translation_Run = cachedMechAnimation.runOffset.distance;
				}
				return cachedMechAnimation.finalClip;
			}
		}
		Mech.CachedMechAnimation.CustomVectorOffset hipStandOffset = null;
		Mech.CachedMechAnimation.CustomVectorOffset getupOffset = null;
		Mech.CachedMechAnimation.CustomFloat stepOffset = null;
		Mech.CachedMechAnimation.CustomFloat walkOffset = null;
		Mech.CachedMechAnimation.CustomFloat trotOffset = null;
		Mech.CachedMechAnimation.CustomFloat runOffset = null;
		switch (animType)
		{
		case MechAnimType.Stand:
		case MechAnimType.Step:
		case MechAnimType.Walk:
		case MechAnimType.Trot:
		case MechAnimType.Run:
		case MechAnimType.Collapser:
			foreach (MotionPart<Vector3, Quaternion> motionPart in motion.parts)
			{
				if (motionPart.name == "hip")
				{
					float stride = 0f;
					try
					{
						// Stride is the hip's z travel from the first frame to the second-to-last.
						// With fewer than two frames the index fails and stride stays 0.
						stride = Mathf.Abs(motionPart.frames[motionPart.frames.Count - 2].translation.z - motionPart.frames[0].translation.z);
					}
					catch
					{
					}
					switch (animType)
					{
					case MechAnimType.Step:
						animation_Translation_Step = stride;
						stepOffset = new Mech.CachedMechAnimation.CustomFloat(animation_Translation_Step);
						break;
					case MechAnimType.Walk:
						animation_Translation_Walk = stride;
						walkOffset = new Mech.CachedMechAnimation.CustomFloat(animation_Translation_Walk);
						break;
					case MechAnimType.Trot:
						animation_Translation_Trot = stride;
						trotOffset = new Mech.CachedMechAnimation.CustomFloat(animation_Translation_Trot);
						break;
					case MechAnimType.Run:
						switch (chassis)
						{
						// For these chassis the run stride copies the trot stride, so the trot
						// clip must be generated first.
						case Chassis.Daishi:
						case Chassis.Supernova:
							animation_Translation_Run = animation_Translation_Trot;
							runOffset = new Mech.CachedMechAnimation.CustomFloat(animation_Translation_Run);
							break;
						default:
							animation_Translation_Run = stride;
							runOffset = new Mech.CachedMechAnimation.CustomFloat(animation_Translation_Run);
							break;
						}
						break;
					}
					// Zeroing hip z removes forward root motion, so the movement node alone moves
					// the mech.
					foreach (MotionFrame<Vector3, Quaternion> motionFrame in motionPart.frames)
					{
						motionFrame.translation.z = 0f;
					}
					if (animType == MechAnimType.Stand)
					{
						hipStandPosition = motionPart.frames[0].translation;
						hipStandOffset = new Mech.CachedMechAnimation.CustomVectorOffset(hipStandPosition);
					}
				}
				if (animType == MechAnimType.Walk)
				{
					List<MotionFrame<Vector3, Quaternion>> leading = new List<MotionFrame<Vector3, Quaternion>>(motionPart.frames.Count);
					List<MotionFrame<Vector3, Quaternion>> rotated = new List<MotionFrame<Vector3, Quaternion>>(motionPart.frames.Count + 1);
					// Rotates the walk cycle. Example with 10 frames: frames 0 to 3 move to the
					// end, and frame 4 is appended again to close the loop, giving 11 frames that
					// start at the old frame 4.
					int leadingCount = motionPart.frames.Count / 2;
					foreach (MotionFrame<Vector3, Quaternion> frame in motionPart.frames)
					{
						if (leadingCount > 1)
						{
							leading.Add(frame);
						}
						else
						{
							rotated.Add(frame);
						}
						leadingCount--;
					}
					rotated.AddRange(leading);
					rotated.Add(rotated[0]);
					motionPart.frames = rotated;
				}
				if (animType == MechAnimType.Trot)
				{
					// Appends the first frame again so the trot loops without a jump.
					List<MotionFrame<Vector3, Quaternion>> looped = new List<MotionFrame<Vector3, Quaternion>>(motionPart.frames.Count + 1);
					foreach (MotionFrame<Vector3, Quaternion> frame in motionPart.frames)
					{
						looped.Add(frame);
					}
					looped.Add(looped[0]);
					motionPart.frames = looped;
				}
				if (animType == MechAnimType.Run)
				{
					List<MotionFrame<Vector3, Quaternion>> leading = new List<MotionFrame<Vector3, Quaternion>>(motionPart.frames.Count);
					List<MotionFrame<Vector3, Quaternion>> rotated = new List<MotionFrame<Vector3, Quaternion>>(motionPart.frames.Count + 1);
					// Run rotation with integer division. Example with 40 frames: 36 move to the
					// end and 37 remain. With 20 frames the count of 22 keeps every frame, so the
					// order is unchanged and only the closing frame is added.
					int leadingCount = motionPart.frames.Count / 4 * 3 + 7;
					foreach (MotionFrame<Vector3, Quaternion> frame in motionPart.frames)
					{
						if (leadingCount > 1)
						{
							leading.Add(frame);
						}
						else
						{
							rotated.Add(frame);
						}
						leadingCount--;
					}
					rotated.AddRange(leading);
					rotated.Add(rotated[0]);
					motionPart.frames = rotated;
				}
			}
			break;
		case MechAnimType.Fallen:
		case MechAnimType.GetUp:
		{
			MotionPart<Vector3, Quaternion> motionPart2 = null;
			foreach (MotionPart<Vector3, Quaternion> motionPart3 in motion.parts)
			{
				// The last frame of each part is dropped for fall and get-up motions.
				motionPart3.frames.RemoveAt(motionPart3.frames.Count - 1);
				if (motionPart3.name == "hip")
				{
					motionPart2 = motionPart3;
				}
			}
			if (motionPart2 != null && customName == "getupf")
			{
				// Needs the stand clip built first, because it subtracts hipStandPosition.
				getupForwardOffset = motionPart2.frames[motionPart2.frames.Count - 1].translation - hipStandPosition;
				getupOffset = new Mech.CachedMechAnimation.CustomVectorOffset(getupForwardOffset);
			}
			break;
		}
		}
		// Listed bones keep their rest local position in every frame, so only their rotation is
		// animated.
		foreach (MotionPart<Vector3, Quaternion> motionPart4 in motion.parts)
		{
			string name = motionPart4.name;
			switch (name)
			{
			case "lthigh":
			case "rthigh":
			case "torso":
			case "larm":
			case "lhand":
			case "lcalf":
			case "rcalf":
			case "rarm":
			case "rhand":
			case "rtoe01":
			case "rtoe02":
			case "rtoe03":
			case "rtoe04":
			case "ltoe01":
			case "ltoe02":
			case "ltoe03":
			case "ltoe04":
			{
				Transform transform = Main.FindByName(base.transform, motionPart4.name);
				if (transform != null)
				{
					foreach (MotionFrame<Vector3, Quaternion> motionFrame2 in motionPart4.frames)
					{
						motionFrame2.translation = transform.localPosition;
					}
				}
				break;
			}
			}
		}
		GameObject meshObj = Main.FindByName(base.transform, chassisCodename).gameObject;
		AnimationClip animationClip = Main.GenerateClip(motion, meshObj.transform);
		animationClip.wrapMode = WrapMode.Loop;
		animationClip.name = clipName;
		Mech.CachedMechAnimation cached = new Mech.CachedMechAnimation
		{
			finalClip = animationClip,
			mechChassis = chassis,
			mechAnimType = animType,
			animationName = clipName,
			hipStandPosition = hipStandOffset,
			getupForwardOffset = getupOffset,
			stepOffset = stepOffset,
			walkOffset = walkOffset,
			trotOffset = trotOffset,
			runOffset = runOffset
		};
		Mech.cachedMechAnimations.AddLast(cached);
		return animationClip;
	}

	/// <summary>
	/// Drives CustomAnimator from movement. At speed it blends stand into walk over 0.5 seconds,
	/// then chooses walk, walk-trot or trot-run by the speed blend thirds and samples the step
	/// curves. Coming to a stop blends back to stand. Standing still it plays step while turning
	/// and stand otherwise.
	/// </summary>
	public void AnimUpdate()
	{
		Animation animComp = myAnimator.animComp;
		switch (myAnimator.state)
		{
		case CustomAnimator.State.Motion:
			myAnimator.isMoving = (mNode.absoluteSpeedNormalized > 0.001f);
			if (myAnimator.isMoving)
			{
				myAnimator.lastStateBeforeFullStop = animComp[anim_Walk.name];
				if (!mNode.airborne)
				{
					// Playback speed is speed over walk stride, clamped to ±1, up to run stride.
					// Above that it is speed over run stride, unclamped. In the air it eases to 0.
					if (mNode.absoluteSpeed <= animation_Translation_Run)
					{
						myAnimator.speed = Mathf.Clamp(mNode.speed / animation_Translation_Walk, -1f, 1f);
					}
					else
					{
						myAnimator.speed = mNode.speed / animation_Translation_Run;
					}
				}
				else
				{
					myAnimator.speed = Mathf.MoveTowards(myAnimator.speed, 0f, Time.deltaTime * 2f);
				}
				myAnimator.turnInPlace = false;
				myAnimator.speedMult = speedBlendCurve.Evaluate(mNode.absoluteSpeed);
				if (myAnimator.customTimer < 1f)
				{
					myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1f, Time.deltaTime * 2f);
					myAnimator.StraightBlend(animComp[anim_Walk.name], animComp[anim_Stand.name], 1f - myAnimator.customTimer, myAnimator.normalizedTime);
				}
				else if (myAnimator.speedMult <= 0.33333334f)
				{
					myAnimator.Simple(animComp[anim_Walk.name], myAnimator.normalizedTime);
					footL_stepDown = footStepCurve_walk_L.Evaluate(myAnimator.normalizedTime);
					footR_stepDown = footStepCurve_walk_R.Evaluate(myAnimator.normalizedTime);
				}
				else if (myAnimator.speedMult <= 0.6666667f)
				{
					float trotBlend = Mathf.Clamp01(Main.Remap(myAnimator.speedMult, 0.33333334f, 0.6666667f, 0f, 1f));
					myAnimator.StraightBlend(animComp[anim_Walk.name], animComp[anim_Trot.name], trotBlend, myAnimator.normalizedTime);
					footL_stepDown = Mathf.Lerp(footStepCurve_walk_L.Evaluate(myAnimator.normalizedTime), footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime), trotBlend);
					footR_stepDown = Mathf.Lerp(footStepCurve_walk_R.Evaluate(myAnimator.normalizedTime), footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime), trotBlend);
				}
				else if (myAnimator.speedMult <= 1f)
				{
					float runBlend = Mathf.Clamp01(Main.Remap(myAnimator.speedMult, 0.6666667f, 1f, 0f, 1f));
					myAnimator.StraightBlend(animComp[anim_Trot.name], animComp[anim_Run.name], runBlend, myAnimator.normalizedTime);
					footL_stepDown = footStepCurve_trot_L.Evaluate(myAnimator.normalizedTime);
					footR_stepDown = footStepCurve_trot_R.Evaluate(myAnimator.normalizedTime);
				}
			}
			else if (myAnimator.customTimer > 0f)
			{
				myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 0f, Time.deltaTime * 2f);
				myAnimator.StraightBlend_DoubleTime(myAnimator.lastStateBeforeFullStop, animComp[anim_Stand.name], 1f - myAnimator.customTimer, myAnimator.normalizedTime, 0f);
				if (myAnimator.customTimer == 0f)
				{
					myAnimator.normalizedTime = 0f;
				}
				myAnimator.speed = 0f;
			}
			else
			{
				myAnimator.turnInPlace = (mNode.absoluteTurningSpeed != 0f);
				if (myAnimator.turnInPlace)
				{
					myAnimator.Simple(animComp[anim_Step.name], myAnimator.normalizedTime);
				}
				else
				{
					myAnimator.Simple(animComp[anim_Stand.name], myAnimator.normalizedTime);
				}
				myAnimator.speed = 0.5f;
			}
			break;
		case CustomAnimator.State.FallenForward:
		case CustomAnimator.State.FallenBackward:
		{
			AnimationState fallState = null;
			if (myAnimator.state == CustomAnimator.State.FallenBackward)
			{
				fallState = animComp[this.anim_fallb.name];
			}
			else
			{
				fallState = animComp[this.anim_fallf.name];
			}
			// The timer rises by deltaTime × clip length, so a fall takes 1 / length seconds.
			myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1f, Time.deltaTime * fallState.length);
			myAnimator.Simple(fallState, myAnimator.customTimer);
			break;
		}
		case CustomAnimator.State.GetUpForward:
		case CustomAnimator.State.GetUpBackward:
		{
			AnimationState getUpState = null;
			if (myAnimator.state == CustomAnimator.State.GetUpBackward)
			{
				getUpState = animComp[this.anim_getupb.name];
			}
			else
			{
				getUpState = animComp[this.anim_getupf.name];
			}
			// Get-up and collapse take 4 / length seconds. A finished forward get-up shifts the
			// node back by the get-up offset, switches to Motion and runs the update again in the
			// same frame.
			myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1f, Time.deltaTime * getUpState.length / 4f);
			myAnimator.Simple(getUpState, myAnimator.customTimer);
			if (myAnimator.customTimer == 1f)
			{
				if (myAnimator.state == CustomAnimator.State.GetUpForward)
				{
					mNode.transform.Translate(-getupForwardOffset, Space.Self);
				}
				myAnimator.lastStateBeforeFullStop = getUpState;
				myAnimator.state = CustomAnimator.State.Motion;
				AnimUpdate();
			}
			break;
		}
		case CustomAnimator.State.Collapsed:
		{
			AnimationState collapseState = animComp[this.anim_collapse.name];
			myAnimator.customTimer = Mathf.MoveTowards(myAnimator.customTimer, 1f, Time.deltaTime * collapseState.length / 4f);
			myAnimator.Simple(collapseState, myAnimator.customTimer);
			break;
		}
		}
		// Feet are unplanted outside Motion.
		if (myAnimator.state != CustomAnimator.State.Motion)
		{
			footL_planted = false;
			footR_planted = false;
		}
		myAnimator.Update();
	}

	/// <summary>
	/// First block whose name matches case-insensitively, or null.
	/// </summary>
	private static string LoadData_MechnameAndPrefix(Mech3AxInterop.Wrapper.RawDataBlock[] dataBlock, string s)
	{
		string result = null;
		if (dataBlock != null)
		{
			foreach (Mech3AxInterop.Wrapper.RawDataBlock rawDataBlock in dataBlock)
			{
				if (rawDataBlock.onlyFileName.ToLowerInvariant() == s.ToLowerInvariant())
				{
					result = rawDataBlock.dataAsText;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Two-bone leg IK on pooled copies. Thigh and calf are moved onto the chain's plane, the goal
	/// is clamped to 99% of leg length so it stays reachable, and IK_Matrix bends the knee. A pivot
	/// turns the thigh so the leaf points at the goal. Only thigh and calf rotations are written
	/// back.
	/// </summary>
	public static void WholeLegIK(Transform thigh, Transform calf, Transform footLeaf, Transform foot, Vector3 YZplane, bool chicken = true)
	{
		TransformOperator thighOperator = TransformOperator.Get();
		Transform thighIK = thighOperator.tr;
		TransformOperator calfOperator = TransformOperator.Get();
		Transform calfIK = calfOperator.tr;
		TransformOperator footLeafOperator = TransformOperator.Get();
		Transform footLeafIK = footLeafOperator.tr;
		TransformOperator footGoalOperator = TransformOperator.Get();
		Transform footGoal = footGoalOperator.tr;
		footGoal.position = foot.position;
		footGoal.rotation = foot.rotation;
		foot = footGoal;
		thighIK.position = thigh.position;
		thighIK.rotation = thigh.rotation;
		calfIK.position = calf.position;
		calfIK.rotation = calf.rotation;
		footLeafIK.position = footLeaf.position;
		footLeafIK.rotation = footLeaf.rotation;
		calfIK.SetParent(footLeafIK);
		thighIK.SetParent(calfIK);
		thighIK.localPosition = new Vector3(0f, thighIK.localPosition.y, thighIK.localPosition.z);
		calfIK.localPosition = new Vector3(0f, calfIK.localPosition.y, calfIK.localPosition.z);
		thighIK.SetParent(null);
		calfIK.SetParent(null);
		footLeafIK.SetParent(calfIK);
		calfIK.SetParent(thighIK);
		footGoal.position = thighIK.position + Vector3.ClampMagnitude(footGoal.position - thighIK.position, (Vector3.Distance(thighIK.position, calfIK.position) + Vector3.Distance(calfIK.position, footLeafIK.position)) * 0.99f);
		Mech.IK_Matrix(Vector3.Distance(thighIK.position, foot.position), foot, thighIK, calfIK, footLeafIK, chicken);
		TransformOperator pivotOperator = TransformOperator.Get();
		Transform pivot = pivotOperator.tr;
		TransformOperator thighRotationOperator = TransformOperator.Get();
		Transform thighRotation = thighRotationOperator.tr;
		pivot.SetParent(thighIK);
		pivot.localPosition = Vector3.zero;
		pivot.LookAt(footLeafIK.position, -thighIK.up);
		thighRotation.SetParent(thighIK);
		thighRotation.localPosition = Vector3.zero;
		thighRotation.localRotation = Quaternion.identity;
		thighRotation.SetParent(pivot);
		// Up axis for the final thigh aim, perpendicular to the bend plane and the goal direction.
		Vector3 toDirection = Vector3.Cross(YZplane, foot.position - thighIK.position);
		pivot.LookAt(foot.position, toDirection);
		thighIK.rotation = thighRotation.rotation;
		thighRotationOperator.Release();
		pivotOperator.Release();
		thigh.rotation = thighIK.rotation;
		calf.rotation = calfIK.rotation;
		footGoalOperator.Release();
		footLeafOperator.Release();
		calfOperator.Release();
		thighOperator.Release();
	}

	/// <summary>
	/// Adds a small knee lift, then bends by the law of cosines. Example: a = b = c = 1 gives
	/// acos(0.5) = 60°, so a local x bend of ±120°. A goal beyond reach straightens the limb, and
	/// NaN results leave the angle untouched.
	/// </summary>
	public static void IK_Matrix(float ikMaxDist, Transform ikGoal, Transform upperLimb, Transform lowerLimb, Transform endOfChain, bool chicken = true)
	{
		Vector3 goal = ikGoal.position;
		float goalDist = Vector3.Distance(upperLimb.position, goal);
		// Lift amount. With goal distance equal to ikMaxDist: 0.8, then 0.05, then 0.2,
		// CosWave(36) ≈ 0.095, a lift of about 0.005.
		float stretch = goalDist / (ikMaxDist * 1.25f);
		stretch = Mathf.Clamp01(stretch);
		stretch -= 0.75f;
		stretch = Mathf.Clamp01(stretch);
		stretch /= 0.25f;
		stretch = Mech.CosWave(180f * stretch);
		lowerLimb.Translate(0f, 0.05f * stretch, 0f, Space.Self);
		float a = Vector3.Distance(upperLimb.position, lowerLimb.position);
		float b = Vector3.Distance(lowerLimb.position, endOfChain.position);
		float bendSign = 1f;
		if (!chicken)
		{
			bendSign = -1f;
		}
		if (goalDist <= a + b)
		{
			float kneeAngle = (a * a + b * b - goalDist * goalDist) / (2f * a * b);
			if (!float.IsNaN(kneeAngle))
			{
				kneeAngle = Mathf.Acos(kneeAngle);
				kneeAngle *= Mathf.Rad2Deg;
				if (!float.IsNaN(kneeAngle))
				{
					lowerLimb.localEulerAngles = new Vector3(bendSign * (180f - kneeAngle), 0f, 0f);
				}
			}
		}
		else
		{
			lowerLimb.localEulerAngles = Vector3.zero;
		}
	}

	/// <summary>
	/// Eases smoothly from 0 at 0° to 1 at 180°, with 0.5 at 90°.
	/// </summary>
	public static float CosWave(float value)
	{
		return (Mathf.Cos((180f - value) * Mathf.Deg2Rad) + 1f) / 2f;
	}

	/// <summary>
	/// Starting forward top speed per chassis. UpdateEngineSpeed then moves it toward the
	/// engine-derived value at 8 per second.
	/// </summary>
	public static float TemporaryMaxSpeedValues(Chassis chassis)
	{
		switch (chassis)
		{
		case Chassis.Bushwacker:
			return 32.81713f;
		case Chassis.Shadowcat:
			return 28.17623f;
		case Chassis.Avatar:
			return 33.14891f;
		case Chassis.Vulture:
		case Chassis.Madcat:
			return 36.4637f;
		default:
			return 28.33336f;
		}
	}

	/// <summary>
	/// Head is 3 at any tonnage. Other parts come from the table for multiples of 5 from 10 to 100,
	/// where the default case is the center torso. Example: 50 tonnes gives side torsos 12, arms 8,
	/// legs 12, center 16. Any other tonnage returns 0.
	/// </summary>
	public static int Internals_Defaults(int tonnage, Critical.MechPart part)
	{
		if (part == Critical.MechPart.Head)
		{
			return 3;
		}
		switch (tonnage)
		{
		case 10:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 3;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 1;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 2;
			default:
				return 4;
			}
		case 15:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 4;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 2;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 3;
			default:
				return 5;
			}
		case 20:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 5;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 3;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 4;
			default:
				return 6;
			}
		case 25:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 6;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 4;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 6;
			default:
				return 8;
			}
		case 30:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 7;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 5;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 7;
			default:
				return 10;
			}
		case 35:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 8;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 6;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 8;
			default:
				return 11;
			}
		case 40:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 10;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 6;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 10;
			default:
				return 12;
			}
		case 45:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 11;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 7;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 11;
			default:
				return 14;
			}
		case 50:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 12;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 8;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 12;
			default:
				return 16;
			}
		case 55:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 13;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 9;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 13;
			default:
				return 18;
			}
		case 60:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 14;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 10;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 14;
			default:
				return 20;
			}
		case 65:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 15;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 10;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 15;
			default:
				return 21;
			}
		case 70:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 15;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 11;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 15;
			default:
				return 22;
			}
		case 75:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 16;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 12;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 16;
			default:
				return 23;
			}
		case 80:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 17;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 13;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 17;
			default:
				return 25;
			}
		case 85:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 18;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 14;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 18;
			default:
				return 27;
			}
		case 90:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 19;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 15;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 19;
			default:
				return 29;
			}
		case 95:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 20;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 16;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 20;
			default:
				return 30;
			}
		case 100:
			switch (part)
			{
			case Critical.MechPart.TorsoL:
			case Critical.MechPart.TorsoR:
				return 21;
			case Critical.MechPart.ArmL:
			case Critical.MechPart.ArmR:
				return 17;
			case Critical.MechPart.LegL:
			case Critical.MechPart.LegR:
				return 21;
			default:
				return 31;
			}
		default:
			return 0;
		}
	}

	/// <summary>
	/// A sound missing from the definitions is null here, and reading its clip throws.
	/// </summary>
	public void Sound_Landing()
	{
		AudioSource.PlayClipAtPoint(sound_landing.clip, base.transform.position);
	}

	public void Sound_Fallen()
	{
		AudioSource.PlayClipAtPoint(sound_fallen.clip, base.transform.position);
	}

	public void Sound_Flush()
	{
		AudioSource.PlayClipAtPoint(sound_flush.clip, base.transform.position);
	}

	/// <summary>
	/// AI order: a target object plus task type. mTarget and mBody give the target as a mech and
	/// its torso, or null.
	/// </summary>
	public struct Task
	{
		public object target;
		public Mech.Task.TaskType taskType;

		public Mech mTarget
		{
			get
			{
				if (target != null)
				{
					if (target is Mech)
					{
						return target as Mech;
					}
					return null;
				}
				else
				{
					return null;
				}
			}
		}

		public Transform mBody
		{
			get
			{
				if (mTarget != null)
				{
					return mTarget.torso;
				}
				return null;
			}
		}

		public enum TaskType
		{
			EngageAtWill,
			Escort,
			FullEngage
		}
	}

	/// <summary>
	/// Non-spatial cockpit audio on the torso without effects or doppler. Play is only heard on the
	/// player mech, and each new clip replaces the one playing.
	/// </summary>
	public class CockpitSounds
	{
		public CockpitSounds(Mech newOwner)
		{
			owner = newOwner;
			source = owner.torso.gameObject.AddComponent<AudioSource>();
			source.bypassEffects = true;
			source.dopplerLevel = 0f;
			source.spatialBlend = 0f;
			snd_heatWarning = Mech.QuickSoundLoad("mech_heat_warning", "SETS/mech");
			snd_heatWarning1 = Mech.QuickSoundLoad("mech_heat_warning1", "SETS/mech");
			snd_coreMeltdown = Mech.QuickSoundLoad("mech_shutdown_warning", "SETS/mech");
			snd_shutdownSeq = Mech.QuickSoundLoad("mech_shutdown_init", "SETS/mech");
			snd_shuttingDown = Mech.QuickSoundLoad("mech_shutdown", "SETS/mech");
			snd_shutdownOverride = Mech.QuickSoundLoad("mech_shutdown_off", "SETS/mech");
			snd_mascEngaged = Mech.QuickSoundLoad("masc_engaged", "SETS/mech");
			snd_criticalHit = Mech.QuickSoundLoad("mech_chit_main", "SETS/mech");
			snd_gyro_overload = Mech.QuickSoundLoad("snd_gyro_overload", "SETS/mech");
		}

		public void Play(ZSound z, bool loop = false, ulong delay = 0UL)
		{
			if (owner != null && owner.controlMode == ControlMode.Player)
			{
				source.clip = z.clip;
				if (source.isPlaying)
				{
					source.Stop();
				}
				source.loop = loop;
				source.Play(delay);
			}
		}

		public void Stop()
		{
			if (source.isPlaying)
			{
				source.Stop();
			}
		}

		/// <summary>
		/// Compares by clip, so it reports on whichever heat warning is currently playing.
		/// </summary>
		public bool anyHeatAlarm
		{
			get
			{
				return (source.clip == snd_heatWarning.clip || source.clip == snd_heatWarning1.clip) && source.isPlaying;
			}
		}

		public bool topHeatAlarm
		{
			get
			{
				return source.clip == snd_heatWarning1.clip && source.isPlaying;
			}
		}

		public Mech owner;

		public ZSound snd_heatWarning;

		public ZSound snd_heatWarning1;

		public ZSound snd_coreMeltdown;

		public ZSound snd_shutdownSeq;

		public ZSound snd_shuttingDown;

		public ZSound snd_shutdownOverride;

		public ZSound snd_mascEngaged;

		public ZSound snd_criticalHit;

		public ZSound snd_gyro_overload;

		public AudioSource source;
	}

	/// <summary>
	/// Cache entry. The offset wrappers are null when the clip did not measure that value, so a
	/// cache hit restores only what it measured.
	/// </summary>
	public class CachedMechAnimation
	{
		public Chassis mechChassis;

		public MechAnimType mechAnimType;

		public string animationName;

		public AnimationClip finalClip;

		public CustomVectorOffset hipStandPosition;

		public CustomVectorOffset getupForwardOffset;

		public CustomFloat stepOffset;

		public CustomFloat walkOffset;

		public CustomFloat trotOffset;

		public CustomFloat runOffset;

		public class CustomVectorOffset
		{
			public CustomVectorOffset(Vector3 pos)
			{
				position = pos;
			}

			public Vector3 position;
		}

		public class CustomFloat
		{
			public CustomFloat(float pos)
			{
				distance = pos;
			}

			public float distance;
		}
	}

	public enum CameraMode
	{
		First,
		ThirdSide,
		ThirdHigh
	}

	/// <summary>
	/// Last marks the end and is used as the exclusive upper bound in randomValidChassis.
	/// </summary>
	public enum Chassis
	{
		Annihilator,
		Avatar,
		Blackhawk,
		Bushwacker,
		Cauldron,
		Champion,
		Daishi,
		Elemental,
		Firefly,
		Madcat,
		Orion,
		Owens,
		Puma,
		Shadowcat,
		Strider,
		Sunder,
		Supernova,
		Thor,
		Vulture,
		Last
	}

	public enum ControlMode
	{
		Player,
		AI,
		Networked,
		Uncontrolled
	}

	public enum FireMode
	{
		Linked,
		Single,
		Group
	}

	/// <summary>
	/// Order of the state-bundle sections that Network_StateBundle walks through.
	/// </summary>
	private enum LastPacketType
	{
		Movement,
		Rotation,
		Torso,
		VerticalSpeed,
		Heat,
		Coordinates,
		Aim
	}

	public enum MechAnimType
	{
		Generic,
		Stand,
		Step,
		Walk,
		Trot,
		Run,
		Fallen,
		GetUp,
		Collapser
	}

	public enum State
	{
		Motion,
		Fallen,
		GetUp,
		Destroyed
	}
}
