/*
 * Drains the network packet queue once per frame and turns each packet into game-side changes: UI
 * stage moves, player name and shard announcements, custom area bookkeeping, and the state of
 * remote mechs. Every queued packet is first dispatched on its message type; then any data1
 * payload is split into a four-byte DataType tag plus a body and applied, mostly to the mech owned
 * by the sending client. Remote mechs are built in steps that share the incomingVariants
 * dictionary: a VariantData header creates a fresh Variant for the sender, later segments and
 * armor packets fill it in, and CompileVariant finally spawns a networked Mech around it. The
 * queue is cleared at the end of each frame, whether or not the packets were used.
 */
using System;
using System.Collections.Generic;
using System.Net;

using UnityEngine;

using System.IO;
using System.IO.Compression;

public class NetWrapper : MonoBehaviour {
	/// <summary>
	/// The receiver casts the first four payload bytes straight to this enum, so each entry's
	/// position is its wire value; inserting or reordering entries changes what incoming numbers
	/// mean.
	/// </summary>
	public enum DataType{
		Vectors,
		CharProfileFinish,
		ShutDown,
		PowerUp,
		MASCon,
		MASCoff,
		VariantData,
		CompileVariant,
		DamageData,
		KnockData,
		FallenF,
		FallenB,
		GetUp,
		Destroyed,
		VariantArmor,
		VariantDamage,
		VariantInternalDamage,
		FireWeapG,
		FireMode,
		WeapSelect,
		IFF,
		CriticalHitInfo,
		ConstantThrottleOn,
		ConstantThrottleOff,
		ConstantThrottleSpeed,
		TargetChange,
		FlushCoolant,
		LeftNeed,
		RightNeed,
		LeftUnNeed,
		RightUnNeed,
		ForwardNeed,
		BackwardNeed,
		ForwardUnNeed,
		BackwardUnNeed,
		Respawn,
		JumpNeed,
		JumpUnNeed,
		LimbLoss,
		ChatAll,
		ChatTeam,
		Speed,
		InfHeatData,
		ChangedAmmo
	}
	/// <summary>
	/// Tags each segment inside a sequenced Vectors or VariantData payload; the tag is the
	/// segment's first four bytes, and None is zero.
	/// </summary>
	public enum CompactDataType{
		None,
		Speeds,
		Rotation, //local node rotation
		AimPoint,
		VerticalSpeed,
		PositionX,
		PositionY,
		PositionZ,
		Heat,
		TorsoTwist,
		VariantHeader,
		Critical
	}

	public static CustomAreaData newAreaData = null;
	/// <summary>
	/// Areas keyed by their own ID, filled from the persistent data list and emptied on remove,
	/// nuke or a refused connection.
	/// </summary>
	public Dictionary<int, CustomAreaData> _customAreas;
	public Dictionary<int, CustomAreaData> customAreas{
		get{
			if(_customAreas == null){
				_customAreas = new Dictionary<int, CustomAreaData>();
			}
			return _customAreas;
		}
	}
	/// <summary>
	/// Variants being assembled for remote clients, keyed by the sender's client ID; an entry is
	/// replaced by each new VariantHeader segment and dropped when that client leaves or changes
	/// shard.
	/// </summary>
	Dictionary<int, Variant> _incomingVariants;

	/// <summary>
	/// Resolves a host name to the text of its first address; if resolution throws or yields no
	/// addresses, the input string is returned unchanged so callers always get something to connect
	/// with.
	/// </summary>
	public static string GetIP(string url){
		try{
			IPHostEntry host = Dns.GetHostEntry(url);
			if(host.AddressList.Length > 0){
				return host.AddressList[0].ToString();
			}
		}catch{
			Debug.LogError("Could not get IP for URL " + url);
		}
		return url;
	}

	public Dictionary<int,Variant> incomingVariants{
		get{
			if(_incomingVariants == null){
				_incomingVariants = new Dictionary<int, Variant>();
			}
			return _incomingVariants;
		}
	}
	void Start () {
	}
	/// <summary>
	/// Seconds spent networked; shard checks only begin once this passes 1, and it resets to zero
	/// whenever networking is off.
	/// </summary>
	float startTimer = 0;

	/// <summary>
	/// Set when a GRarrayConvert packet arrives and cleared whenever the connection ends.
	/// </summary>
	public bool admin = false;

	/// <summary>
	/// Runs only while networked; when networked goes false the branch at the end resets
	/// startTimer, so the one-second wait restarts on the next connection.
	/// </summary>
	void Update () {
		if(networked){
			if(startTimer > 1){
				// Resends the shard whenever the world changed since the last announcement;
				// UpdateSceneShard stores Main.worldID into myShardChannel, which stops this from
				// firing again next frame.
				if(netBench.fullAuthLocal){
					if(netBench.myShardChannel != Main.worldID){
						UpdateSceneShard();
					}
				}
			}else{
				startTimer += Time.deltaTime;
			}
			// Iterates a snapshot so handlers can touch the queue without breaking the loop; the
			// Clear after the loop also discards anything added to the queue during this pass.
			foreach(NetBenchPacket packet in new List<NetBenchPacket>(netBench.dataPackets)){
				// Until the server assigns a client ID (still -1), only ConnTerminated is acted
				// on, in the else branch below.
				if(netBench.myClientID != -1){
					switch(packet.msgType){

					// Answers the ID assignment with this build's Application.version as ASCII
					// bytes.
					case NetBenchPacket.MessageType.IDget:
					{
						netBench.SendReliable(new NetBenchPacket(){
							msgType = NetBenchPacket.MessageType.GiveGameVersion,
							data1 = System.Text.Encoding.ASCII.GetBytes(Application.version),
							from = netBench.myClientID
						});
					}
					break;

					// Full authorisation moves a joining UI on to the lobby and then announces the
					// player name to the default destination.
					case NetBenchPacket.MessageType.FullAuth:
					{
						if(ui != null){
							if(ui.stage == MainUI.Stage.MultiplayerJoining){
								ui.stage = MainUI.Stage.MultiplayerLobby_Goto;
							}
						}
						SendPlayerName();
					}
					break;

					// A newcomer gets our name directly, and our shard is rebroadcast as
					// unidirectional so no client answers with another SetShard.
					case NetBenchPacket.MessageType.NewClient:
					{
						SendPlayerName(packet.from);
						UpdateSceneShard(-2, true); //update everyone's shard
					}
					break;
					// Either form tells us which shard the sender is in; only the bidirectional
					// form makes us reply, and the reply is unidirectional, so an exchange stops
					// after one round.
					case NetBenchPacket.MessageType.SetShardUnidirectional:
					case NetBenchPacket.MessageType.SetShard:
					{
						NetBenchClient newRemote = null;
						netBench.clients.TryGetValue(packet.from, out newRemote);
						bool foundPresence = false;
						// Checks whether a mech for this sender already exists here, so the
						// variant and state bundle are sent only once per encounter.
						foreach(Mech mech in reader.mechs){
							if(mech.myNetworkController != null && mech.myNetworkController.myClientData == newRemote){
								foundPresence = true;
								break;
							}
						}

						if(newRemote != null){
							// Ignores our own echo, and does nothing while our shard is unset (-1)
							// or zero.
							if(packet.from != netBench.myClientID && netBench.myShardChannel != -1 && netBench.myShardChannel != 0){
								if(netBench.myShardChannel == newRemote.shardChannel){ //do i have a mech in this scene?
									if(!foundPresence){
										if(packet.msgType == NetBenchPacket.MessageType.SetShard){
											UpdateSceneShard(packet.from, true); //lets send our shard info back to him
										}

										if(reader.playerMech != null){
											reader.playerMech.SendVariant(packet.from);
											reader.playerMech.SendMainStateBundle(packet.from, true);
										}

									}
								}else{
									// The sender is in a different shard, so its mech and any
									// half-built variant are removed here.
									foreach(Mech mech in reader.mechs){
										if(mech.validNetworkID == packet.from){
											if(incomingVariants.ContainsKey(packet.from)){ incomingVariants.Remove(packet.from); }
											Destroy(mech.mNode.gameObject);
										}
									}

								}
							}

						}


					}
					break;

					case NetBenchPacket.MessageType.AllocationConfirm:
					// Rescans the whole persistent list each time; areas whose ID is already
					// present are kept as they are, with their old pdu, so repeated confirmations
					// add only new areas.
					case NetBenchPacket.MessageType.CompletePersistentData:{
						foreach(NetBenchPersistentData pdu in netBench.persistentData){
							if(pdu.data0 != null){
								object data = netBench.DeserializeData(pdu.data0);
								if(data != null){
									if(data is CustomAreaData){
										CustomAreaData area = data as CustomAreaData;
										if(area != null){
											area.pdu = pdu;
											if(!customAreas.ContainsKey(area.ID)){
												Debug.Log("Area " + area.ID + " added to list: " + area.name);
												customAreas.Add(area.ID, area);
											}
										}
									}


								}
							}
						}
					}
					break;
					case NetBenchPacket.MessageType.PersistentDataRemove:{
						// The payload is the persistent data id; every area whose pdu carries that
						// id is removed.
						int id = (int)netBench.DeserializeData(packet.data1);
						// Keys are collected first because removing from a Dictionary while
						// enumerating it throws InvalidOperationException.
						List<int> removeList = null;
						foreach(KeyValuePair<int,CustomAreaData> current in customAreas){
							if(current.Value.pdu.id == id){
								if(removeList == null){
									removeList = new List<int>();
								}
								removeList.Add(current.Key);
							}
						}
						if(removeList != null){
							foreach(int key in removeList){
								customAreas.Remove(key);
							}
						}
					}
					break;

					case NetBenchPacket.MessageType.PersistentDataNuke:
						customAreas.Clear();
						break;

					case NetBenchPacket.MessageType.ConnTerminated:{
						// The text depends on whether this client had full authorisation: losing
						// an established link versus being rejected.
						MessageBox.QuickMessageBox(netBench.fullAuthLocal ? "Connection to the server lost." : "The server refused this client.");
						netBench.ShutDown();
						admin = false;
						// Leaves the UI stage alone while the mech lab is open.
						if(MainUI.mainUI.mechLab == null){
							MainUI.mainUI.stage = MainUI.Stage.BackToMain;
						}
					}
					break;

					// Destroys every networked mech whose client data matches the departing sender
					// and forgets its pending variant.
					case NetBenchPacket.MessageType.ClientQuit:{
						foreach(Mech mech in reader.mechs){
							if(mech.controlMode == Mech.ControlMode.Networked){
								if(mech.myNetworkController != null){
									if(mech.myNetworkController.myClientData != null){
										if(mech.myNetworkController.myClientData.id == packet.from){
											if(incomingVariants.ContainsKey(packet.from)){ incomingVariants.Remove(packet.from); }
											Destroy(mech.mNode.gameObject);
										}
									}
								}
							}
						}
					}
					break;

					case NetBenchPacket.MessageType.GRarrayConvert:{
						admin = true;
						MessageBox.QuickMessageBox("Logged in as admin.");
					}
					break;

					// Any flag change sends a player who is in game back to the main menu with a
					// notice.
					case NetBenchPacket.MessageType.FlagSet:
					case NetBenchPacket.MessageType.FlagUnSet:
					case NetBenchPacket.MessageType.FlagRemove:
					{
						if(ui.stage == MainUI.Stage.InGame){
							ui.stage = MainUI.Stage.BackToMain;
							MessageBox.QuickMessageBox("Mission control has just stablished\nnew global parameters.");
						}

					}
					break;
					}

					// Every packet with a data1 payload is parsed here, including the control
					// messages above: bytes 0 to 3 become the DataType and the rest becomes data.
					// A 12-byte payload, for example, gives a tag from bytes 0 to 3 and an 8-byte
					// body; a payload under four bytes throws, is caught, and leaves dataBundle
					// null.
					NBPCustomData dataBundle = null;
					if(packet.data1 != null){
						try{
							dataBundle = new NBPCustomData();
							byte[] typeBuffer = new byte[sizeof(int)];
							typeBuffer[0] = packet.data1[0];
							typeBuffer[1] = packet.data1[1];
							typeBuffer[2] = packet.data1[2];
							typeBuffer[3] = packet.data1[3];
							// BitConverter reads in the machine's byte order, so both ends must
							// share endianness.
							dataBundle.dType = (DataType)BitConverter.ToInt32(typeBuffer,0);
							dataBundle.data = new byte[packet.data1.Length - sizeof(int)]; //dynamic struct
							Array.Copy(packet.data1, sizeof(int), dataBundle.data, 0, packet.data1.Length - sizeof(int));
						}catch{
							dataBundle = null;
						}
					}
					// The sender's own networked mech, found by matching client ID; it stays null
					// when dataBundle is null, which keeps the second switch below from running on
					// an unparsed packet.
					Mech mechCopy = null;
					if(dataBundle != null){
						foreach(Mech mech in reader.mechs){
							if(mech.myNetworkController != null){
								if(mech.controlMode == Mech.ControlMode.Networked && mech.myNetworkController.myClientData != null && mech.myNetworkController.myClientData.id == packet.from){
									mechCopy = mech;
									break;
								}
							}
						}
						switch(dataBundle.dType){
						// The body is ASCII text; it is shown only when the HUD dock exists and
						// the sender is a known client.
						case DataType.ChatAll:{
								string message = System.Text.Encoding.ASCII.GetString(dataBundle.data);
								if(ui.HUDdock != null){
									NetBenchClient from = null;
									netBench.clients.TryGetValue(packet.from, out from);
									if(from != null){
										HDock.AddEntry(from.clientName + " to all > " + message, 0);
									}
								}
							}
							break;
						// Applied only to the sender's mech; the body is a sequence of segments,
						// each a four-byte CompactDataType followed by its values, and segments
						// are skipped while the mech is disabled.
						case DataType.Vectors:{
								if(mechCopy != null){
									object sequenced = SerializedBundle.Unsequence(dataBundle.data);
									if(sequenced is byte[][]){
										byte[][] segments = sequenced as byte[][];
										if(segments != null){
											foreach(byte[] segment in segments){
												CompactDataType segmentType = CompactDataType.None;
												int readOffset = 0; //in-sequance
												segmentType = (CompactDataType)BitConverter.ToInt32(segment, readOffset); readOffset += sizeof(int);
												if(mechCopy.enabled){
													switch(segmentType){
													// The single float is a yaw in degrees, applied to
													// both slopeDir and the node transform.
													case CompactDataType.Rotation:{
															float eulerY = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
															try{
																mechCopy.mNode.slopeDir.localEulerAngles = new Vector3(0, eulerY, 0);
																mechCopy.mNode.transform.localEulerAngles = new Vector3(0, eulerY, 0);
															}catch{
																Debug.LogError("Can't set node rotation for client " + packet.from);
															}
														}
														break;
													case CompactDataType.TorsoTwist:{
															mechCopy.torsoTwist.x = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
															mechCopy.torsoTwist.y = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
														}
														break;
													// Starts from the current aim point and overwrites
													// all three axes, twelve bytes in all.
													case CompactDataType.AimPoint:{
															Vector3 position = mechCopy.aimPoint.position;
															position.x = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
															position.y = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
															position.z = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
															mechCopy.aimPoint.position = position;
														}
														break;
													case CompactDataType.VerticalSpeed:{
															mechCopy.mNode.speedVertical = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
														}
														break;
													case CompactDataType.Heat:{
															mechCopy.heat = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
														}
														break;
													// Each axis arrives in its own segment and teleports
													// the node on its own, keeping the other two axes at
													// their current values.
													case CompactDataType.PositionX:{
															Vector3 position = mechCopy.mNode.transform.position;
															position.x = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
															mechCopy.mNode.TeleportToPosition(position);
														}
														break;
													case CompactDataType.PositionY:{
															Vector3 position = mechCopy.mNode.transform.position;
															position.y = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
															mechCopy.mNode.TeleportToPosition(position);
														}
														break;
													case CompactDataType.PositionZ:{
															Vector3 position = mechCopy.mNode.transform.position;
															position.z = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
															mechCopy.mNode.TeleportToPosition(position);
														}
														break;
													}
												}
											}
										}
									}
								}
							}
							break;

						// Builds a remote variant in order: a VariantHeader segment must come
						// first, because Critical segments are dropped when no variant exists yet
						// for the sender.
						case DataType.VariantData:{
								object sequenced = SerializedBundle.Unsequence(dataBundle.data);
								if(sequenced is byte[][]){
									byte[][] segments = sequenced as byte[][];
									if(segments != null){
										foreach(byte[] segment in segments){
											CompactDataType segmentType = CompactDataType.None;
											int readOffset = 0; //in-sequance
											segmentType = (CompactDataType)BitConverter.ToInt32(segment, readOffset); readOffset += sizeof(int);
											switch(segmentType){
											// Eight bytes: the tag, then the chassis. Any earlier
											// variant for this client is thrown away and replaced
											// with an empty one of that chassis.
											case CompactDataType.VariantHeader:{
													NetBenchClient client = null;
													netBench.clients.TryGetValue(packet.from, out client);
													Mech.Chassis chassis = (Mech.Chassis)BitConverter.ToInt32(segment, readOffset); readOffset += sizeof(int);
													if(client != null){
														Variant currentNetVariant = null;
														incomingVariants.TryGetValue(client.id, out currentNetVariant);
														if(currentNetVariant != null){
															incomingVariants.Remove(client.id);
														}
														currentNetVariant = new Variant(chassis, false);
														incomingVariants.Add(client.id, currentNetVariant);
													}
												}
												break;


											// Layout after the tag: blueprint index, mech part,
											// customInt1 and group as four ints (16 bytes), three
											// one-byte bools, then two floats, for 31 bytes per
											// segment including the tag.
											case CompactDataType.Critical:{
													NetBenchClient client = null;
													netBench.clients.TryGetValue(packet.from, out client);
													if(client != null){
														Variant currentNetVariant = null;
														incomingVariants.TryGetValue(client.id, out currentNetVariant);
														if(currentNetVariant != null){
															int blueprintID = BitConverter.ToInt32(segment, readOffset); readOffset += sizeof(int);
															Critical.MechPart myMechPart = (Critical.MechPart)BitConverter.ToInt32(segment, readOffset); readOffset += sizeof(int);
															int customInt1 = BitConverter.ToInt32(segment, readOffset); readOffset += sizeof(int);
															Critical.Group group = (Critical.Group)BitConverter.ToInt32(segment, readOffset); readOffset += sizeof(int);
															bool customFlag1 = BitConverter.ToBoolean(segment, readOffset); readOffset++;
															bool customFlag2 = BitConverter.ToBoolean(segment, readOffset); readOffset++;
															bool customFlag3 = BitConverter.ToBoolean(segment, readOffset); readOffset++;
															float customFloat1 = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
															float customFloat2 = BitConverter.ToSingle(segment, readOffset); readOffset += sizeof(float);
															// The blueprint index refers to the local vault
															// stockpile, so both ends need the same stockpile
															// order.
															CriticalBlueprint bp = Main.vault.stockpile[blueprintID];
															Debug.Log(bp.name + " added to client " + packet.from);
															Critical c = new Critical();
															c.blueprint = bp;
															c.mechPart = myMechPart;
															c.customInt1 = customInt1;
															c.group = group;
															c.customFlag1 = customFlag1;
															c.customFlag2 = customFlag2;
															c.customFlag3 = customFlag3;
															c.customFloat1 = customFloat1;
															c.customFloat2 = customFloat2;
															// The critical is tied to the pending variant
															// through ownerForced and its own setup call, not
															// added through any variant method.
															c.ownerForced = currentNetVariant;
															c.SpecificItemSetup_OnAddToVariant(currentNetVariant);
														}
													}
												}
												break;
											}
										}
									}
								}


							}
							break;
						// Twelve bytes: the target's network ID, the damage, then the armor
						// location. The sender is treated as the attacker, so the hit mech records
						// it as a threat.
						case DataType.DamageData:{
								MemoryStream stream = new MemoryStream(dataBundle.data);
								using(BinaryReader binaryReader = new BinaryReader(stream)){
									int id = binaryReader.ReadInt32();
									float damage = binaryReader.ReadSingle();
									Critical.ArmorPointLocation location = (Critical.ArmorPointLocation)binaryReader.ReadInt32();
									foreach(Mech mech in reader.mechs){
										if(mech.validNetworkID == id){
											mech.variant.AddArmor_Damage(location, damage, true);
											if(mechCopy != null){ //if there's an attacker, get this mech as his threat!
												mech.Threat(mechCopy, damage);
											}
											break;
										}
									}
								}
							}
							break;
						// The target's network ID and a heat amount scaled by Main.heatMultiplier;
						// for example heat 2 with a multiplier of 1.5 adds 3.
						case DataType.InfHeatData:{
								MemoryStream stream = new MemoryStream(dataBundle.data);
								using(BinaryReader binaryReader = new BinaryReader(stream)){
									int id = binaryReader.ReadInt32();
									float heat = binaryReader.ReadSingle();
									foreach(Mech mech in reader.mechs){
										if(mech.validNetworkID == id){
											mech.heat += Main.heatMultiplier * heat;
											break;
										}
									}
								}
							}
							break;
						// Twenty-four bytes: target ID, knock, armor location (converted to a mech
						// part), then a three-float force. Only the first collider part matching
						// that mech part takes the knock.
						case DataType.KnockData:{
								MemoryStream stream = new MemoryStream(dataBundle.data);
								using(BinaryReader binaryReader = new BinaryReader(stream)){
									int id = binaryReader.ReadInt32();
									float knock = binaryReader.ReadSingle();
									Critical.MechPart loc = Variant.ArmorPointToMechpart((Critical.ArmorPointLocation)binaryReader.ReadInt32());
									Vector3 force = new Vector3(binaryReader.ReadSingle(),binaryReader.ReadSingle(),binaryReader.ReadSingle());
									foreach(Mech mech in reader.mechs){
										if(mech.validNetworkID == id){
											foreach(UnitColliderPart uPart in mech.unitColliderManager.parts){
												if(uPart.part == loc){
													uPart.Damage(null, 0, 0, knock, loc, force, false, true);
													break;
												}
											}
											break;
										}
									}
								}
							}
							break;
						// The int is a key into the sender's own orderedCriticals; an unknown key
						// is ignored.
						case DataType.CriticalHitInfo:{
								MemoryStream stream = new MemoryStream(dataBundle.data);
								using(BinaryReader binaryReader = new BinaryReader(stream)){
									int id = binaryReader.ReadInt32();
									float hits = binaryReader.ReadSingle();
									if(mechCopy != null){
										Critical crit = null;
										mechCopy.variant.orderedCriticals.TryGetValue(id, out crit);
										if(crit != null){
											crit.hits = hits;
										}
										break;
									}

								}
							}
							break;
						// Forty-eight bytes: armorTons followed by eleven location totals, read in
						// exactly this order, so the sender must write them in the same order.
						case DataType.VariantArmor:{
								Debug.LogError("Armor data...");
								MemoryStream stream = new MemoryStream(dataBundle.data);
								using(BinaryReader binaryReader = new BinaryReader(stream)){
									Variant vrnt = null;
									incomingVariants.TryGetValue(packet.from, out vrnt);
									if(vrnt != null){
										vrnt.armorTons = binaryReader.ReadSingle();
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.Head, binaryReader.ReadSingle());
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.TorsoC, binaryReader.ReadSingle());
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.TorsoC_B, binaryReader.ReadSingle());
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.TorsoL, binaryReader.ReadSingle());
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.TorsoL_B, binaryReader.ReadSingle());
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.TorsoR, binaryReader.ReadSingle());
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.TorsoR_B, binaryReader.ReadSingle());
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.ArmL, binaryReader.ReadSingle());
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.LegL, binaryReader.ReadSingle());
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.ArmR, binaryReader.ReadSingle());
										vrnt.SetArmor_Total(Critical.ArmorPointLocation.LegR, binaryReader.ReadSingle());
									}
								}
							}
							break;
						// Same order and size as VariantArmor, but the eleven values after
						// armorTons are damage amounts.
						case DataType.VariantDamage:{
								Debug.Log("Variant damage data...");
								MemoryStream stream = new MemoryStream(dataBundle.data);
								using(BinaryReader binaryReader = new BinaryReader(stream)){
									Variant vrnt = null;
									incomingVariants.TryGetValue(packet.from, out vrnt);
									if(vrnt != null){
										vrnt.armorTons = binaryReader.ReadSingle();
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.Head, binaryReader.ReadSingle());
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.TorsoC, binaryReader.ReadSingle());
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.TorsoC_B, binaryReader.ReadSingle());
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.TorsoL, binaryReader.ReadSingle());
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.TorsoL_B, binaryReader.ReadSingle());
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.TorsoR, binaryReader.ReadSingle());
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.TorsoR_B, binaryReader.ReadSingle());
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.ArmL, binaryReader.ReadSingle());
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.LegL, binaryReader.ReadSingle());
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.ArmR, binaryReader.ReadSingle());
										vrnt.SetArmor_Damage(Critical.ArmorPointLocation.LegR, binaryReader.ReadSingle());
									}
								}
							}
							break;
						// Eight ints, one per mech part, with no armorTons field and no rear torso
						// entries.
						case DataType.VariantInternalDamage:{
								Debug.Log("Variant internal damage data...");
								MemoryStream stream = new MemoryStream(dataBundle.data);
								using(BinaryReader binaryReader = new BinaryReader(stream)){
									Variant vrnt = null;
									incomingVariants.TryGetValue(packet.from, out vrnt);
									if(vrnt != null){
										vrnt.SetInternals_Damage(Critical.MechPart.Head, binaryReader.ReadInt32());
										vrnt.SetInternals_Damage(Critical.MechPart.TorsoC, binaryReader.ReadInt32());
										vrnt.SetInternals_Damage(Critical.MechPart.TorsoL, binaryReader.ReadInt32());
										vrnt.SetInternals_Damage(Critical.MechPart.TorsoR, binaryReader.ReadInt32());
										vrnt.SetInternals_Damage(Critical.MechPart.ArmL, binaryReader.ReadInt32());
										vrnt.SetInternals_Damage(Critical.MechPart.LegL, binaryReader.ReadInt32());
										vrnt.SetInternals_Damage(Critical.MechPart.ArmR, binaryReader.ReadInt32());
										vrnt.SetInternals_Damage(Critical.MechPart.LegR, binaryReader.ReadInt32());
									}
								}
							}
							break;

						// Final step: spawns a networked Mech around the variant assembled for
						// this client, on team IFF.teams[1]. The variant stays in incomingVariants
						// after spawning.
						case DataType.CompileVariant:{
								NetBenchClient client = null;
								netBench.clients.TryGetValue(packet.from, out client);
								if(client != null){
									Variant currentNetVariant = null;
									incomingVariants.TryGetValue(client.id, out currentNetVariant);
									if(currentNetVariant != null){
										GameObject mechObject = new GameObject("Online Mech " + client.id);
										Mech mech = mechObject.AddComponent<Mech>();
										mech.variant = currentNetVariant;
										mech.controlMode = Mech.ControlMode.Networked;
										mech.iff = IFF.teams[1];
										mech.myNetworkController.myClientData = client;
										mech.SetUp();
									}
								}
							}
							break;
						}
					}
					// Commands for the sender's mech; most bodies are empty or a single four-byte
					// int or float read from offset 0.
					if(mechCopy != null){
						switch(dataBundle.dType){
						case DataType.JumpNeed:{
								mechCopy.net_jumpNeed = true;
							}
							break;
						case DataType.JumpUnNeed:{
								mechCopy.net_jumpNeed = false;
							}
							break;
						// Sets the throttle target and turns constant throttle on in a single
						// message.
						case DataType.ConstantThrottleSpeed:{
								float constSpeed = BitConverter.ToSingle(dataBundle.data, 0);
								mechCopy.mNode.speedTarget = constSpeed;
								mechCopy.mNode.constantThrottle = true;
							}
							break;
						// One signed speed is split by sign: 5 gives forward 5 and backward 0,
						// while -3 gives forward 0 and backward -3.
						case DataType.Speed:{
								float speed = BitConverter.ToSingle(dataBundle.data, 0);
								mechCopy.mNode.speedForward = Mathf.Clamp(speed, 0, float.PositiveInfinity);
								mechCopy.mNode.speedBackward = Mathf.Clamp(speed, float.NegativeInfinity, 0);
							}
							break;
						case DataType.LeftNeed:{

								mechCopy.mNode.leftNeed = true;
							}
							break;
						case DataType.LeftUnNeed:{
								mechCopy.mNode.leftNeed = false;
							}
							break;
						case DataType.RightNeed:{

								mechCopy.mNode.rightNeed = true;
							}
							break;
						case DataType.RightUnNeed:{
								mechCopy.mNode.rightNeed = false;
							}
							break;
						// Manual forward or backward input cancels constant throttle; releasing it
						// does not turn constant throttle back on.
						case DataType.ForwardNeed: {
								mechCopy.mNode.net_fwdTarget = true;
								mechCopy.mNode.constantThrottle = false;
							}
							break;
						case DataType.ForwardUnNeed: {
								mechCopy.mNode.net_fwdTarget = false;
							}
							break;
						case DataType.BackwardNeed:{
								mechCopy.mNode.net_bwdTarget = true;
								mechCopy.mNode.constantThrottle = false;
							}
							break;
						case DataType.BackwardUnNeed:{
								mechCopy.mNode.net_bwdTarget = false;
							}
							break;
						case DataType.ConstantThrottleOn:{

								mechCopy.mNode.constantThrottle = true;
							}
							break;
						case DataType.ConstantThrottleOff:{

								mechCopy.mNode.constantThrottle = false;
							}
							break;
						case DataType.FireWeapG:{
								mechCopy.fireNeed = (Critical.Group)BitConverter.ToInt32 (dataBundle.data, 0);
							}
							break;
						case DataType.FireMode:{
								mechCopy.fireMode = (Mech.FireMode)BitConverter.ToInt32 (dataBundle.data, 0);
							}
							break;
						case DataType.ChangedAmmo:{
								mechCopy.NextAmmo();
							}
							break;
						case DataType.ShutDown:{
								mechCopy.power = false;
							}
							break;
						case DataType.PowerUp:{
								mechCopy.power = true;
							}
							break;
						case DataType.FallenB:{
								mechCopy.myAnimator.state = CustomAnimator.State.FallenBackward;
							}
							break;
						case DataType.FallenF:{
								mechCopy.myAnimator.state = CustomAnimator.State.FallenForward;
							}
							break;
						// Only takes effect while the mech is Fallen.
						case DataType.GetUp:{
								if(mechCopy.state == Mech.State.Fallen){
									mechCopy.state = Mech.State.GetUp;
								}
							}
							break;
						// Credits the kill to the mech with the largest threat; on equal values
						// the first one enumerated wins because the test is strict. With threats
						// of 10, 25 and 25, the first 25 wins.
						case DataType.Destroyed:{
								mechCopy.state = Mech.State.Destroyed;
								float maxThreat = 0;
								Mech killer = null;
								foreach(KeyValuePair<Mech,float> threat in mechCopy.threats){
									if(killer == null){
										killer = threat.Key;
										maxThreat = threat.Value;
									}else{
										if(threat.Value > maxThreat){
											killer = threat.Key;
											maxThreat = threat.Value;
										}
									}
								}
								if(killer != null){
									if(killer != reader.playerMech){
										string killerName = killer.name;
										if(killer.myNetworkController != null && killer.myNetworkController.myClientData != null){
											killerName = killer.myNetworkController.myClientData.clientName;
										}
										HDock.AddEntry(mechCopy.myNetworkController.myClientData.clientName + " has been defeated mostly by " + killerName, 2);
									}else{
										HDock.AddEntry(mechCopy.myNetworkController.myClientData.clientName + " has been defeated mostly by you.", 2);
									}
								}
							}
							break;
						case DataType.WeapSelect:{
								// The int is an index into the mech's weapons list.
								mechCopy.currentWeapon = mechCopy.weapons[BitConverter.ToInt32(dataBundle.data, 0)];
							}
							break;
						case DataType.LimbLoss:{
								Critical.MechPart part = (Critical.MechPart)BitConverter.ToInt32(dataBundle.data, 0);
								mechCopy.variant.PartBlowOff(part);
							}
							break;
						// A mech with a network controller but no client data is taken as the
						// local player, matched when the target ID equals our own client ID.
						case DataType.TargetChange:{
								int targetID = BitConverter.ToInt32(dataBundle.data, 0);
								foreach(Mech mech in reader.mechs){
									if(mech.myNetworkController != null){
										if(mech.myNetworkController.myClientData != null){
											if(mech.myNetworkController.myClientData.id == targetID){
												mechCopy.target = mech;
												break;
											}
										}else{
											if(targetID == netBench.myClientID){
												if(reader.playerMech != null){
													mechCopy.target = reader.playerMech;
												}
											}
										}
									}
								}
							}
							break;
						case DataType.IFF:{
								mechCopy.iff = IFF.teams[BitConverter.ToInt32(dataBundle.data, 0)];
							}
							break;
						// Each flush plays the sound and adds one to the coolant pod's customInt1;
						// mechs without a coolant pod ignore it.
						case DataType.FlushCoolant:{
								if(mechCopy.coolantPod != null){
									mechCopy.Sound_Flush();
									mechCopy.coolantPod.customInt1 = mechCopy.coolantPod.customInt1 + 1;
								}
							}
							break;
						case DataType.MASCon:{
								mechCopy.mascEngaged = true;
							}
							break;
						case DataType.MASCoff:{
								mechCopy.mascEngaged = false;
							}
							break;
						case DataType.Respawn:{
								mechCopy.Respawn();
							}
							break;
						}
					}
				}else{
					// Before an ID is assigned, a termination means the connection never
					// succeeded: leave the joining screen, shut down, and clear areas and admin.
					switch(packet.msgType){
					case NetBenchPacket.MessageType.ConnTerminated:{
							if(ui.stage == MainUI.Stage.MultiplayerJoining){
								ui.stage = MainUI.Stage.BackToMain;
								MessageBox.QuickMessageBox("Could not connect to the server.");
							}
							netBench.ShutDown();
							customAreas.Clear();
							admin = false;
						}
						break;
					}
				}
			}
			netBench.dataPackets.Clear();
		}else{
			startTimer = 0;
		}
	}

	/// <summary>
	/// Announces this client's current world as its shard and records it in myShardChannel. It only
	/// sends as an authorised client with an ID, and the unidirectional form tells receivers not to
	/// answer.
	/// </summary>
	void UpdateSceneShard(int destination = -2, bool unidirectional = false){
		if(netBench != null){
			if(netBench.mode == NetBench.Mode.Client && netBench.myClientID != -1 && netBench.fullAuthLocal){
				int newShard = Main.worldID;
				netBench.myShardChannel = newShard;
				NetBenchPacket.MessageType msgType = NetBenchPacket.MessageType.SetShard;
				if(unidirectional){
					msgType = NetBenchPacket.MessageType.SetShardUnidirectional;
				}
				netBench.SendReliable(new NetBenchPacket(){
					msgType = msgType,
					data1 = netBench.SerializeData(netBench.myShardChannel).ToArray(),
					from = netBench.myClientID,
					to = destination
                    
				});
			}
		}
	}



	/// <summary>
	/// Sends the configured player name as ASCII to the given destination, which defaults to -2;
	/// characters outside ASCII are encoded as '?'.
	/// </summary>
	void SendPlayerName(int destination = -2){
		if(netBench != null){
			if(netBench.mode == NetBench.Mode.Client && netBench.myClientID != -1 && netBench.fullAuthLocal){
				netBench.SendReliable(new NetBenchPacket(){
					msgType = NetBenchPacket.MessageType.SetClientName,
					data1 = System.Text.Encoding.ASCII.GetBytes(reader.quickSettings.playerName),
					from = netBench.myClientID,
					to = destination
				});
			}
		}
	}

	/// <summary>
	/// Pass-throughs to static singletons, so this component holds no references of its own to the
	/// UI, Main or the network bench.
	/// </summary>
	public MainUI ui{
		get{
			return MainUI.mainUI;
		}
	}
	public Main reader{
		get {
			return Main.reader;
		}
	}
	public NetBench netBench{
		get{
			return reader.network;
		}
	}
	/// <summary>
	/// False when Main.reader is not yet set, which keeps Update from touching netBench before Main
	/// exists.
	/// </summary>
	public bool networked{
		get{
			if(reader != null){
				return reader.networked;
			}else{
				return false;
			}

		}
	}
}
