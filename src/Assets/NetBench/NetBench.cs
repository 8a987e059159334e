/*
 * Runs a host-relayed networking layer on Unity's low-level NetworkTransport, with one component
 * acting as either host or client. Update drains transport events into OnConnect, OnData and
 * OnDisconnect, and OnData decodes each NetBenchPacket by message type. On the host it updates
 * shared state (clients, server flags, persistent data units) and relays packets to other clients;
 * on a client it queues them in dataPackets for other code to read before LateUpdate purges them.
 * _localConnectionIndex decides the role: it stays 0 on a host and holds the Connect result on a
 * client. NetworkTransport.Init must run before ServerStart or Join, and ShutDown saves host state
 * to lastsession.json, which Start and RestorePrevious load back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;
using UnityEngine.UI;

public class NetBench : MonoBehaviour {
	/// <summary>
	/// Flag names mapped to on/off. The host edits them in OnGUI and pushes them to clients, and on
	/// either side FlagSet, FlagUnSet and FlagRemove packets update them. The collection is created
	/// on first access, like the other lazy collections here.
	/// </summary>
	private Dictionary<string, bool> _serverFlags;
	public Dictionary<string, bool> serverFlags {
		get {
			if (_serverFlags == null)
				_serverFlags = new Dictionary<string, bool>();
			return _serverFlags;
		}
	}

	/// <summary>
	/// Saved host session, read from lastsession.json in Start and rebuilt in ShutDown. It stays
	/// null when no readable file exists, which hides the restore button and makes RestorePrevious
	/// do nothing.
	/// </summary>
	public SessionInfo lastSession { get; set; }
	NetBenchServerInfo _serverInfo;
	/// <summary>
	/// The default password is empty, and RQusConvArray never grants its request while the password
	/// is empty.
	/// </summary>
	public NetBenchServerInfo serverInfo {
		get {
			if (_serverInfo == null)
				_serverInfo = new NetBenchServerInfo { sessionName = "NetBench Session", adminPassword = string.Empty };
			return _serverInfo;
		}
	}
	/// <summary>
	/// Packets the host must relay on the reliable file channel. Update hands at most ten per frame
	/// to SendReliableFile, and removes each one once it is sent or fails with any error other than
	/// NoResources.
	/// </summary>
	LinkedList<NetBenchPacket> _forcedFileRelay;
	public LinkedList<NetBenchPacket> forcedFileRelay {
		get {
			if (_forcedFileRelay == null)
				_forcedFileRelay = new LinkedList<NetBenchPacket>();
			return _forcedFileRelay;
		}
	}

	/// <summary>
	/// IP strings refused in OnConnect by exact match; the Ban button fills it.
	/// </summary>
	LinkedList<BannedClient> _bannedClients;
	public LinkedList<BannedClient> bannedClients {
		get {
			if (_bannedClients == null)
				_bannedClients = new LinkedList<BannedClient>();
			return _bannedClients;
		}
	}

	/// <summary>
	/// Instance marked as active: Start replaces another one, Update reassigns it on each running
	/// frame, and OnDestroy clears it.
	/// </summary>
	public static NetBench globalNetBench = null;

	/// <summary>
	/// Versions accepted by GiveGameVersion. While this is null, the first version a client reports
	/// becomes its sole entry.
	/// </summary>
	public LinkedList<string> appVersions = null;

	public bool listServer = false;

	readonly string _version = "0.3.0";
	public string version {
		get {
			return _version;
		}
	}

	/// <summary>
	/// Inbound packets queued for other code. LateUpdate empties it when autoPurgePackets is on, so
	/// readers must take what they need earlier in the same frame.
	/// </summary>
	LinkedList<NetBenchPacket> _dataPackets;
	public LinkedList<NetBenchPacket> dataPackets {
		get {
			if (_dataPackets == null)
				_dataPackets = new LinkedList<NetBenchPacket>();
			return _dataPackets;
		}
	}
	/// <summary>
	/// Known connections. The host keys them by transport connection id; a client keys them by the
	/// ids announced in NewClient, plus the host connection added in OnConnect.
	/// </summary>
	Dictionary<int, NetBenchClient> _clients;
	public Dictionary<int, NetBenchClient> clients {
		get {
			if (_clients == null)
				_clients = new Dictionary<int, NetBenchClient>();
			return _clients;
		}
	}
	LinkedList<NetBenchPersistentData> _persistentData;
	public LinkedList<NetBenchPersistentData> persistentData {
		get {
			if (_persistentData == null)
				_persistentData = new LinkedList<NetBenchPersistentData>();
			return _persistentData;
		}
	}
	/// <summary>
	/// Highest PDU id handed out so far. AllocationRequest increments it before use, so the first
	/// id given is 1, and RestorePrevious raises it to the largest restored id.
	/// </summary>
	public int persistentDataLastIndexUsed = 0;
	public bool autoPurgePackets = true;
	/// <summary>
	/// Transport host id from AddHost. Packets also carry it in from/to to mean the host, as in
	/// FullAuth and flag packets.
	/// </summary>
	int ID_Host = 0;
	/// <summary>
	/// Only Join sets this, so it remains 0 on a host, while a client holds the connection id
	/// returned by Connect. Most role checks in OnData compare it with 0.
	/// </summary>
	int _localConnectionIndex = 0;
	public int localConnectionIndex {
		get {
			return _localConnectionIndex;
		}
	}

	/// <summary>
	/// Stays -1 until the host's IDget packet arrives; LateUpdate uses this to hold back purging on
	/// clients.
	/// </summary>
	int _myClientID = -1;
	public int myClientID {
		get {
			return _myClientID;
		}
	}

	/// <summary>
	/// Set when the host sends FullAuth; ShutDown resets it.
	/// </summary>
	bool _fullAuthLocal = false;
	public bool fullAuthLocal {
		get {
			return _fullAuthLocal;
		}
	}


	public int myClientRank = 0;

	int _myShardChannel = -1;
	public int myShardChannel {
		get {
			return _myShardChannel;
		}
		// A value of -1 is logged at error level before it is stored.
		set {
			if (value == -1)
				Debug.LogError("Disconnected");
			_myShardChannel = value;
		}
	}
	public bool blockIncomingConnections = false;

	/// <summary>
	/// Channel ids are assigned in Start in the order they are added to the config. Send methods
	/// and relay decisions compare incoming channel ids against them.
	/// </summary>
	public byte m_Channel_Reliable;
	public byte m_Channel_ReliableStateUpdate;
	public byte m_Channel_UnreliableSequenced;
	public byte m_Channel_UnreliableStateUpdate;
	public byte m_Channel_ReliableFile;
	HostTopology m_HostTopology;
	[Space]
	public bool logEvents = true;
	/// <summary>
	/// Lines shown in the GUI log view; Log caps their number.
	/// </summary>
	LinkedList<string> logLines = new LinkedList<string>();
	/// <summary>
	/// Iterations of the last frame's receive loop, including the final call that returned Nothing.
	/// </summary>
	int queSize;
	bool _running;
	[Space]
	public bool forceSequencedRelay = true;
	public enum Mode {
		Server,
		Client
	}
	[Space]
	public Mode mode = Mode.Client;

	Vector2 scrollView = new Vector2();
	/// <summary>
	/// Counts packets relayed by the host; every host GUI pass resets it to zero.
	/// </summary>
	public int relayActivity = 0;

	public string hostPort = "54321";
	public string joinIP = "127.0.0.1";
	public bool showUI = true;
	public bool allowHosting = true;
	public bool allowJoining = true;
	public string myPublicIP = string.Empty;

	void Start(){
		// Only one instance survives: an older global one is shut down and its GameObject
		// destroyed. If no global exists yet, it stays null here until Update runs while running.
		if (globalNetBench != null && globalNetBench != this) {
			globalNetBench.ShutDown ();
			Destroy (globalNetBench.gameObject);
			globalNetBench = this;
		}

		// The session must be loaded before the command-line check below, because RestorePrevious
		// needs lastSession.
		if (File.Exists (Application.dataPath + "/lastsession.json")) {
			try {
				lastSession = JsonUtility.FromJson<SessionInfo> (File.ReadAllText (Application.dataPath + "/lastsession.json"));
			} catch {
				Log ("lastsession.json file found, but could not be read!");
			}
		}

		// Five channels. File traffic gets its own reliable sequenced channel, so large transfers
		// queue apart from control messages on m_Channel_Reliable.
		ConnectionConfig config = new ConnectionConfig();
		m_Channel_Reliable = config.AddChannel(QosType.ReliableSequenced);
		m_Channel_ReliableFile = config.AddChannel(QosType.ReliableSequenced);
		m_Channel_ReliableStateUpdate = config.AddChannel(QosType.ReliableStateUpdate);
		m_Channel_UnreliableSequenced = config.AddChannel(QosType.UnreliableSequenced);
		m_Channel_UnreliableStateUpdate = config.AddChannel(QosType.StateUpdate);

		// Milliseconds: a connection silent for 10 seconds is dropped.
		config.DisconnectTimeout = 10000;

		// Allows up to 64 connections on the host created from this topology.
		m_HostTopology = new HostTopology(config, 64);

		if (allowHosting) {
			Application.targetFrameRate = 60;
			// "-ar" restores the last session at startup, which needs m_HostTopology built above.
			// "-a" is accepted but does nothing.
			string[] args = System.Environment.GetCommandLineArgs ();
			foreach (string s in args) {
				switch (s) {
					case "-a":
						break;
					case "-ar":
						RestorePrevious ();
						break;
				}
			}
		}
	}

	public bool running {
		get {
			return _running;
		}
	}

	void Update()
	{
		// F11 toggles the interface, and only in host mode.
		if ((mode == Mode.Server) && Input.GetKeyDown(KeyCode.F11))
			showUI = !showUI;

		if (_running)
		{
			globalNetBench = this;
			int outHostId;
			int outConnectionId;
			int outChannelId;
			// One buffer serves every event this frame. OnData copies the received bytes out
			// before decoding, so later Receive calls can overwrite it.
			byte[] recBuffer = new byte[1024];
			int receivedSize;
			byte error;

			NetworkEventType recData = NetworkEventType.Nothing;
			queSize = 0;
			// Loops until Receive returns Nothing, so all events queued by the transport are
			// handled in the same frame.
			do
			{
				queSize++;
				recData = NetworkTransport.Receive(out outHostId, out outConnectionId, out outChannelId, recBuffer, recBuffer.Length, out receivedSize, out error);
				switch (recData)
				{
				case NetworkEventType.ConnectEvent:
					OnConnect(outHostId, outConnectionId, (NetworkError)error);
					break;
				case NetworkEventType.DataEvent:
					OnData(outHostId, outConnectionId, outChannelId, recBuffer, receivedSize, (NetworkError)error);
					break;
				case NetworkEventType.Nothing:
					break;
				case NetworkEventType.DisconnectEvent:
					OnDisconnect(outHostId, outConnectionId, (NetworkError)error);
					// A disconnect also queues a ConnTerminated packet so readers of dataPackets
					// learn of it.
					NetBenchPacket closeReason = new NetBenchPacket();
					closeReason.msgType = NetBenchPacket.MessageType.ConnTerminated;
					dataPackets.AddLast(closeReason);
					break;
				default:
					Debug.LogError("Unknown network message type received: " + recData);
					break;
				}

			} while(recData != NetworkEventType.Nothing);

			// Flushes each client's deferred StateUpdate relay queue once per frame.
			foreach(NetBenchClient client in clients.Values){
				client.DeliverForcedRelayQue();
			}


			// Throttled file relay. With 15 queued packets that all return Ok, the first 10 are
			// sent and removed and 5 wait for the next frame. NoResources sets uploaded to 11, so
			// the next iteration breaks and that packet stays queued with the rest; any other
			// error drops the packet.
			LinkedList<NetBenchPacket> finishedRelay = null;
			int uploaded = 0;
			foreach (NetBenchPacket p in forcedFileRelay) {
				if (uploaded < 10) {
					NetworkError transmissionStatus = NetworkError.Ok;
					transmissionStatus = SendReliableFile (p, p.to);
					switch (transmissionStatus) {
						case UnityEngine.Networking.NetworkError.Ok:
							uploaded++;
							if (finishedRelay == null)
								finishedRelay = new LinkedList<NetBenchPacket> ();
							finishedRelay.AddLast (p);
							break;
						case NetworkError.NoResources:
							uploaded = 11;
							break;
						default:
							if (finishedRelay == null)
								finishedRelay = new LinkedList<NetBenchPacket> ();
							finishedRelay.AddLast (p);
							break;
					}
				} else
					break;
			}
			// Removal happens after the loop because changing forcedFileRelay while enumerating it
			// would throw.
			if (finishedRelay != null) {
				foreach (NetBenchPacket p in finishedRelay) {
					forcedFileRelay.Remove (p);
				}
			}
		}
	}
	public string adminPassword {
		get {
			return sessionAdminPassword;
		}
	}
	/// <summary>
	/// Purge rules: a running host clears every frame, a running client clears only once it has a
	/// client id, and a stopped instance always clears, so a client keeps everything received
	/// before IDget.
	/// </summary>
	void LateUpdate(){
		if (autoPurgePackets) {
			if (running) {
				switch (mode) {
					case Mode.Server:
						if (dataPackets.Count > 0)
							dataPackets.Clear ();
						break;
					case Mode.Client:
						if ((myClientID != -1) && dataPackets.Count > 0)
							dataPackets.Clear ();
						break;
				}
			} else {
				if (dataPackets.Count > 0)
					dataPackets.Clear ();
			}
		}
	}

	void OnConnect(int hostID, int fromID, NetworkError error)
	{
		string msg = "OnConnect(hostId = " + hostID + ", connectionId = " + fromID + ", error = " + error.ToString() + ")";
		Log(msg);
		int port = 0;
		string ip = string.Empty;
		NetworkID netId;
		NodeID node;
		byte gtoid;
		// Looks up the remote IP, which both the ban check and the client entry use.
		NetworkTransport.GetConnectionInfo(hostID, fromID, out ip, out port, out netId, out node, out gtoid);


		Log("IP detected: " + ip);

		bool allowAccess = true;

		// Host branch, since the index is 0 here. It checks the ban list, then sends IDget with
		// the new connection id in from, followed by every stored PDU as CompletePersistentData.
		if (_localConnectionIndex == 0) {//Meaning this is a local client connection
			foreach (BannedClient b in bannedClients) {
				if (b.ip == ip)
					allowAccess = false;
			}

			if (allowAccess) {
			// Send connection ID
				NetBenchPacket idPacket = new NetBenchPacket ();
				idPacket.msgType = NetBenchPacket.MessageType.IDget;
				idPacket.from = fromID;
				SendReliable (idPacket, fromID);
			// Send persistent data units present on host
				foreach (NetBenchPersistentData p in persistentData) {
					idPacket = new NetBenchPacket ();
					idPacket.msgType = NetBenchPacket.MessageType.CompletePersistentData;
					idPacket.data1 = SerializeData (p).ToArray ();
					idPacket.from = p.id;
					SendReliable (idPacket, fromID);
				}
			} else {
				//Close the newly created connection immediatly
				byte error1;
				// Banned connections are closed at once, and no client entry is created for them.
				NetworkTransport.Disconnect(ID_Host, fromID, out error1);
			}
		}

		if (allowAccess) {
			// Dictionary.Add throws if this connection id is already present.
			clients.Add (fromID, new NetBenchClient { id = fromID, ip = ip });

			// The host pushes the current value of every flag to the newcomer, one packet per
			// flag.
			if (_localConnectionIndex == 0)
				foreach (string key in serverFlags.Keys)
					SendServerFlag (key, clients [fromID]);


			Debug.Log(msg);
		} else {
			Log ("Blacklisted client denied access:");
			Log (ip);
		}
	}





	/// <summary>
	/// Host only: sends FullAuth to fromID, then introduces it to each other client whose app and
	/// server versions are both verified, and that client to it, with NewClient packets both ways.
	/// Unverified clients are skipped, and on a client the method does nothing.
	/// </summary>
	public void VerifiedClientConnect(int fromID){

		if (_localConnectionIndex == 0) {
			// Authorize new client
			NetBenchPacket idPacket = new NetBenchPacket ();
			idPacket.msgType = NetBenchPacket.MessageType.FullAuth;
			idPacket.from = ID_Host;
			idPacket.to = fromID;
			SendReliable (idPacket, fromID);
			// Send new client to other clients
			foreach (NetBenchClient c in clients.Values) {
				if (c.id == fromID)
					continue;
				if (c.appVersionVerified && c.serverVersionVerified) {
					idPacket = new NetBenchPacket ();
					idPacket.msgType = NetBenchPacket.MessageType.NewClient;
					idPacket.from = fromID;
					SendReliable (idPacket, c.id);

					idPacket = new NetBenchPacket ();
					idPacket.msgType = NetBenchPacket.MessageType.NewClient;
					idPacket.from = c.id;
					SendReliable (idPacket, fromID);
				}
			}
		
		}
	}

	void OnDisconnect(int hostID, int fromID, NetworkError error)
	{
		string msg = "OnDisconnect(hostId = " + hostID + ", connectionId = " + fromID + ", error = " + error.ToString() + ")";
		Log(msg);
		// The entry is dropped first; the id check below also keeps the leaving connection out of
		// the ClientQuit broadcast.
		NetBenchClient.Remove (clients, fromID, this);
		if (_localConnectionIndex == 0) {
			foreach (NetBenchClient client in clients.Values) {
				if (client.id != fromID) {
					SendReliable (new NetBenchPacket { msgType = NetBenchPacket.MessageType.ClientQuit, from = fromID }, client.id);
				}
			}
		}
		Debug.Log(msg);
	}

	void OnData(int hostId, int fromID, int channelId, byte[] data, int size, NetworkError error)
	{
		// Copies exactly size bytes so Inflate never sees leftovers from a longer earlier packet
		// in the shared buffer.
		byte[] buffer = new byte[size];
		Buffer.BlockCopy (data, 0, buffer, 0, size);
		data = buffer;
		NetBenchPacket inPacket = NetBenchPacket.Inflate (data);

		switch (inPacket.msgType) {
			case NetBenchPacket.MessageType.NewClient:
				// Removing first avoids Dictionary.Add throwing when the announced id is already
				// known.
				NetBenchClient.Remove (clients, inPacket.from, this);
				clients.Add (inPacket.from, new NetBenchClient{ id = inPacket.from });
				Log ("Client " + inPacket.from + " joined");
				dataPackets.AddLast (inPacket);
				break;
			// Both roles apply flag changes, but only clients queue the packet for readers.
			case NetBenchPacket.MessageType.FlagSet:
				string setFlag = Encoding.ASCII.GetString (inPacket.data1);
				if (!serverFlags.ContainsKey(setFlag)) {
					serverFlags.Add (setFlag, true);
				} else {
					serverFlags [setFlag] = true;
				}
				Log (setFlag + ": " + true);
				if (_localConnectionIndex != 0)
					dataPackets.AddLast (inPacket);
				break;
			case NetBenchPacket.MessageType.FlagUnSet:
				string unsetFlag = Encoding.ASCII.GetString (inPacket.data1);
				if (!serverFlags.ContainsKey(unsetFlag)) {
					serverFlags.Add (unsetFlag, false);
				} else {
					serverFlags [unsetFlag] = false;
				}
				Log (unsetFlag + ": " + false);
				if (_localConnectionIndex != 0)
					dataPackets.AddLast (inPacket);
				break;
			case NetBenchPacket.MessageType.FlagRemove:
				string remFlag = Encoding.ASCII.GetString (inPacket.data1);
				if (serverFlags.ContainsKey(remFlag)) {
					serverFlags.Remove (remFlag);
				}
				Log (remFlag + " flag removed.");
				if (_localConnectionIndex != 0)
					dataPackets.AddLast (inPacket);
				break;

			case NetBenchPacket.MessageType.SetClientName:
				NetBenchClient namedClient = null;
				clients.TryGetValue (inPacket.from, out namedClient);
				if (namedClient != null) {
					namedClient.clientName = Encoding.ASCII.GetString (inPacket.data1);
					// Relay targets by the to field: -1 means no relay, -2 means every other
					// client, and any other value means only that client id.
					if (_localConnectionIndex == 0 && inPacket.to != -1) {
						foreach (NetBenchClient client in clients.Values) {
							if (client == namedClient)
								continue;
							if (inPacket.to == -2) {
								// to is rewritten for each recipient and then reset to -2, so the
								// next iteration still treats the packet as a broadcast.
								inPacket.to = client.id;
								SendReliable (inPacket, client.id);
								inPacket.to = -2;
							} else if (client.id == inPacket.to) {
								SendReliable (inPacket, client.id);
							}
						}
					}
				}
				break;
			case NetBenchPacket.MessageType.SetShard:
			case NetBenchPacket.MessageType.SetShardUnidirectional:
				NetBenchClient shardClient = null;
				clients.TryGetValue (inPacket.from, out shardClient);
				if (shardClient != null) {
					try {
						// The payload must deserialize to a boxed int. Any other type throws
						// InvalidCastException, and types the binder rejects throw during
						// deserialization; both land in the catch below.
						shardClient.shardChannel = (int)DeserializeData (inPacket.data1);
						if (_localConnectionIndex == 0) {
							if (inPacket.to != -1) {
								foreach (NetBenchClient client in clients.Values) {
									if (client == shardClient)
										continue;
									if (inPacket.to == -2) {
										inPacket.to = client.id;
										SendReliable (inPacket, client.id);
										inPacket.to = -2;
									} else if (client.id == inPacket.to) {
										SendReliable (inPacket, client.id);
										if(inPacket.msgType == NetBenchPacket.MessageType.SetShardUnidirectional)
											Log(shardClient.id + " to " + client.id + ": I'm on shard " + shardClient.shardChannel);
									}
								}
								if(inPacket.msgType == NetBenchPacket.MessageType.SetShard)
									Log(shardClient.id + " to all: I'm on shard " + shardClient.shardChannel);
							}
						} else {
							dataPackets.AddLast (inPacket);
						}
					} catch {
						Log ("Error: Wrong data as shard setup ID");
					}
				} else {
					Log ("Error: No client found for shard setup request!");
				}
				break;
			case NetBenchPacket.MessageType.ClientQuit:
				NetBenchClient.Remove (clients, inPacket.from, this);
				Log ("Client " + inPacket.from + " removed");
				dataPackets.AddLast (inPacket);
				break;

			// Host assigns the next PDU id. With persistentDataLastIndexUsed at 4, the request
			// gets id 5 and is stored locally before the confirmation goes out.
			case NetBenchPacket.MessageType.AllocationRequest:
				if (_localConnectionIndex == 0) {
					persistentDataLastIndexUsed++;
					NetBenchPersistentData pdu = (NetBenchPersistentData)DeserializeData (inPacket.data1);
					pdu.id = persistentDataLastIndexUsed;
					persistentData.AddLast (pdu);
					NetBenchPacket confirm = new NetBenchPacket {
						msgType = NetBenchPacket.MessageType.AllocationConfirm,
						to = fromID,
						data1 = SerializeData (pdu).ToArray ()
					};
					// The confirmation goes to every client, the requester included; to names the
					// requester.
					foreach (NetBenchClient client in clients.Values) {
						Send (confirm, m_Channel_Reliable, client.id);
					}
					Log ("Persistent data request from Client " + fromID);
					Log ("Data ID given for request: " + persistentDataLastIndexUsed);
				}
				break;
			case NetBenchPacket.MessageType.AllocationConfirm:
				if (_localConnectionIndex == 0) {
					
				} else {
					NetBenchPersistentData pdu = (NetBenchPersistentData)DeserializeData (inPacket.data1);
					// The client stores the negated id in destinedId before keeping the PDU.
					pdu.destinedId = -pdu.id;
					persistentData.AddLast (pdu);	
					dataPackets.AddLast (inPacket);
				}
				break;

			case NetBenchPacket.MessageType.CompletePersistentData:
				if (_localConnectionIndex != 0) {
					if (inPacket.data1 != null) {
						NetBenchPersistentData selfIdentifiedData = DeserializeData (inPacket.data1) as NetBenchPersistentData;
						persistentData.AddLast (selfIdentifiedData);			

						dataPackets.AddLast (inPacket);
					}
				}
				break;


			// Patch layout: a 4-byte PDU id, a 4-byte array index (BitConverter, machine byte
			// order), then the payload. A 12-byte patch yields a 4-byte payload, and anything
			// under 8 bytes makes BitConverter throw.
			case NetBenchPacket.MessageType.PersistentDataPatch:
				if (inPacket.data1 != null) {
					byte[] patch = inPacket.data1;
					int pduId = -1;
					int arrayIndex = -1;
					int i = 0;
					pduId = BitConverter.ToInt32 (patch, i); i+=4;
					arrayIndex = BitConverter.ToInt32 (patch, i);i+=4;
					byte[] transportedData = new byte[patch.Length - i];
					Array.Copy (patch, i, transportedData, 0, patch.Length - i);

					NetBenchPersistentData pduTarget = null;
					foreach (NetBenchPersistentData n in persistentData) {
						if (n.id == pduId) {
							pduTarget = n;
							break;
						}
					}
					if (pduTarget != null) {
						// Indexes other than 0, 1 and 2 change nothing, but the PDU is still
						// moved.
						switch (arrayIndex) {
							case 0:
								pduTarget.data0 = transportedData;
								Log ("Array 0 change for PDU " + pduTarget.id);
								break;
							case 1:
								pduTarget.data1 = transportedData;		
								break;
							case 2:
								pduTarget.data2 = transportedData;		
								break;
						}
						// Moves the patched PDU to the front of the list, so later linear searches
						// find recently patched units sooner.
						persistentData.Remove (pduTarget);
						persistentData.AddFirst (pduTarget);
					}
				}
				if (_localConnectionIndex == 0) {
					// The host relays the patch on the channel it arrived on, to every client
					// except the sender, with to rewritten per recipient.
					byte respChannel = (byte)channelId;
					foreach (NetBenchClient client in clients.Values) {
						if (client.id != inPacket.from) {
							inPacket.to = client.id;
							Send (inPacket, respChannel, client.id);
							relayActivity++;
						}
					}
				} else {
					dataPackets.AddLast (inPacket);
				}
				break;
			case NetBenchPacket.MessageType.PersistentDataRemove:
				if (inPacket.data1 != null) {
					// Expects a boxed int holding the PDU id to delete.
					object payload = DeserializeData (inPacket.data1);
					if(payload != null){
						
						int pduId = (int)payload;
						NetBenchPersistentData pduTarget = null;
						foreach (NetBenchPersistentData n in persistentData) {
							if (n.id == pduId) {
								pduTarget = n;
								break;
							}
						}
						if (pduTarget != null) {
							persistentData.Remove (pduTarget);
							Log ("Client " + fromID + " requesting deletion of PDU " + pduTarget);
						}


						if (_localConnectionIndex == 0) {
							byte respChannel = (byte)channelId;
							foreach (NetBenchClient client in clients.Values) {
								inPacket.to = client.id; // the requester too: its copy goes as well
								Send (inPacket, respChannel, client.id);
								relayActivity++;
							}
						} else {
							dataPackets.AddLast (inPacket);
						}
					}
				}
				break;
			case NetBenchPacket.MessageType.PersistentDataNuke:
				// Wipes all PDUs on either side; only clients also queue the packet.
				persistentData.Clear ();
				if (_localConnectionIndex == 0) {
					
				} else {
					dataPackets.AddLast (inPacket);
				}
				break;
			case NetBenchPacket.MessageType.RQusConvArray:
				if (_localConnectionIndex == 0) {
					object receivedRequestKey = DeserializeData (inPacket.data1);
					// Grants only when the deserialized value is a string equal to a non-empty
					// admin password. The granted requester is marked keepAlive, which
					// ExpireSession requires.
					if (receivedRequestKey is string && !string.IsNullOrEmpty (adminPassword) && adminPassword == (string)receivedRequestKey) {
						NetBenchPacket confirmation = new NetBenchPacket {
							msgType = NetBenchPacket.MessageType.GRarrayConvert
						};
						NetBenchClient requester = null;
						clients.TryGetValue (fromID, out requester);
						if (requester != null) {
							requester.keepAlive = true;
						}
						Send (confirmation, m_Channel_Reliable, fromID);
					}
				}
				break;
			case NetBenchPacket.MessageType.GRarrayConvert:
				if (_localConnectionIndex != 0) {
					dataPackets.AddLast (inPacket);
				}
				break;
			case NetBenchPacket.MessageType.ExpireSession:
				if (_localConnectionIndex == 0) {
					NetBenchClient requester = null;
					clients.TryGetValue (fromID, out requester);
					// Only a requester previously granted by RQusConvArray can shut the host down
					// and quit the application.
					if (requester != null && requester.keepAlive) {
						ShutDown ();
						Application.Quit ();
					}
				}
				break;
			case NetBenchPacket.MessageType.Data:
				if (_localConnectionIndex == 0) {
					// Data addressed to the host itself is only logged.
					if (inPacket.to == ID_Host) {
						Log ("Direct data received from connection " + inPacket.from);
					} else {
						byte respChannel = (byte)channelId;
						bool forceLater = false;
						if (forceSequencedRelay) {
							// With forceSequencedRelay on, packets that arrived on a StateUpdate
							// channel go out on the unreliable sequenced channel through the
							// per-client queue instead of immediately.
							QosType chQos = m_HostTopology.DefaultConfig.GetChannel ((byte)channelId);
							if (chQos == QosType.StateUpdate) {
								respChannel = m_Channel_UnreliableSequenced;
								forceLater = true;
							}
						}
						NetBenchClient origClient = null;
						clients.TryGetValue (inPacket.from, out origClient);
						if (origClient != null) {
							// -2 means multicast to every fully authorized client, other than the
							// sender, that shares the sender's shard channel.
							if (inPacket.to == -2) {
								//This is a multicast, send to all clients present on asigned shard
								foreach (NetBenchClient client in clients.Values) {
									if (client.id != inPacket.from) {
										if (client.fullAuth) {
											if (origClient.shardChannel == client.shardChannel) {
												inPacket.to = client.id;
												if (respChannel == m_Channel_ReliableFile) {
													// Copies are queued because inPacket.to keeps
													// changing for later recipients in this loop.
													forcedFileRelay.AddLast (inPacket.MakeCopy ());
												} else if (!forceLater) {
													Send (inPacket, respChannel, client.id);
												} else {
													// The same packet object goes into each queue, with
													// to set for that recipient at this moment.
													client.forcedRelayQue.AddFirst (inPacket);
												}
												relayActivity++;
											}
										}
									}
								}
							} else {
								//Send data to the requested client
								foreach (NetBenchClient client in clients.Values) {
									if (client.id != inPacket.from) {
										if (client.fullAuth && client.id == inPacket.to) {
											if (origClient.shardChannel == client.shardChannel) {
												if (respChannel == m_Channel_ReliableFile) {
													forcedFileRelay.AddLast (inPacket.MakeCopy ());
												} else if (!forceLater) {
													Send (inPacket, respChannel, inPacket.to);
												} else {
													client.forcedRelayQue.AddFirst (inPacket);
												}
											}
											// Stops at the addressed client whether or not the
											// shard matched; relayActivity is counted once per
											// directed packet either way.
											break;
										}
									}
								}
								relayActivity++;
							}
						}
					}
				} else {
					// Clients keep only Data addressed to their own id.
					if (inPacket.to == _myClientID) {
						Log (m_HostTopology.DefaultConfig.GetChannel ((byte)channelId) + " data received from connection " + inPacket.from);
						dataPackets.AddLast (inPacket);
					}
				}
				break;

			case NetBenchPacket.MessageType.IDget:
				// The client stores its id from the from field, then answers with its server
				// version on connection 1.
				if (_localConnectionIndex != 0) {
					_myClientID = inPacket.from;
					Log ("Local client ID set to " + _myClientID);
					dataPackets.AddLast (inPacket);
					SendReliable (new NetBenchPacket { 
						msgType = NetBenchPacket.MessageType.GiveServerVersion,
						from = _myClientID,
						to = ID_Host,
						data1 = Encoding.ASCII.GetBytes (version)}, 1);
				}
				break;

			case NetBenchPacket.MessageType.GiveServerVersion:
				if (_localConnectionIndex == 0) {
					if (inPacket.data1 != null) {
						string id = Encoding.ASCII.GetString (inPacket.data1);
						// An exact string match marks the server version as verified; a mismatch
						// closes the connection.
						if (id == version) {
							NetBenchClient cl = null;
							clients.TryGetValue (fromID, out cl);
							if (cl != null) {
								Log ("Client " + fromID + " server version match! (" + id + ")");
								cl.serverVersionVerified = true;
							}
						} else {
							Log ("ERROR: Client " + fromID + " server version mismatch! (" + id + ")");
							byte error1;
							NetworkTransport.Disconnect(ID_Host, fromID, out error1);
						}
					}
				}
				break;

			case NetBenchPacket.MessageType.FullAuth:
				if (_localConnectionIndex != 0) {
					_fullAuthLocal = true;
					dataPackets.AddLast (inPacket);
				}
				break;

			case NetBenchPacket.MessageType.GiveGameVersion:
				if (_localConnectionIndex == 0) {
					if (inPacket.data1 != null) {
						string id = Encoding.ASCII.GetString (inPacket.data1);

						bool pass = false;
						if (appVersions != null) {
							foreach (string vers in appVersions) {
								if (vers == id) {
									pass = true;
									break;
								}
							}
						}
						// Autodetect: when no list exists, the first reported version creates it
						// and passes.
						if(!pass && appVersions == null){
							appVersions = new LinkedList<string> ();
							appVersions.AddLast (id);
							pass = true;
						}

						// Blocking is checked at this step, so blocked clients connect first and
						// are then closed here even when their version matches.
						if(!blockIncomingConnections){
							if (pass) {
								NetBenchClient cl = null;
								clients.TryGetValue (fromID, out cl);
								if (cl != null) {
									Log ("Client " + fromID + " app version match! (" + id + ")");
									cl.appVersionVerified = true;
								}
							} else {
								Log ("ERROR: Client " + fromID + " app version mismatch! (" + id + ")");
								byte error1;
								NetworkTransport.Disconnect(ID_Host, fromID, out error1);
							}
						}else{
							Log ("Client " + fromID + " rejected. Incoming connections blocked.");
							byte error1;
							NetworkTransport.Disconnect(ID_Host, fromID, out error1);
						}
					}
				}
				break;

		}
	}
	/// <summary>
	/// Arguments that are not NetBenchPacket are ignored without logging. The default destination 1
	/// matches the connection id a client uses to reach the host in the IDget reply.
	/// </summary>
	public void SendReliable(object obj, int destination = 1){
		if (obj != null) {
			if (obj is NetBenchPacket) {
				NetBenchPacket packet = obj as NetBenchPacket;
				byte error;
				byte[] buffer = packet.Compress ();
				NetworkTransport.Send(ID_Host, destination, m_Channel_Reliable, buffer, buffer.Length, out error);
				if (error != 0)
					Log ("Message send error: " + (NetworkError)error);
			}
		}
	}
	/// <summary>
	/// Returns the transport error instead of logging it, so Update's throttle can react. A null or
	/// non-packet argument returns Ok.
	/// </summary>
	public NetworkError SendReliableFile(object obj, int destination = 1){
		byte error = 0;
		if (obj != null) {
			if (obj is NetBenchPacket) {
				NetBenchPacket packet = obj as NetBenchPacket;
				byte[] buffer = packet.Compress ();
				NetworkTransport.Send(ID_Host, destination, m_Channel_ReliableFile, buffer, buffer.Length, out error);
			}
		}
		return (NetworkError)error;
	}
	public void SendUnreliable(object obj, int destination = 1){
		if (obj != null) {
			if (obj is NetBenchPacket) {
				NetBenchPacket packet = obj as NetBenchPacket;
				byte error;
				byte[] buffer = packet.Compress ();
				NetworkTransport.Send(ID_Host, destination, m_Channel_UnreliableSequenced, buffer, buffer.Length, out error);
				if (error != 0)
					Log ("Message send error: " + (NetworkError)error);
			}
		}
	}
	/// <summary>
	/// State-update channel, where a later packet can supersede an undelivered earlier one.
	/// </summary>
	public void SendUnreliableOnlyLast(object obj, int destination = 1){
		if (obj != null) {
			if (obj is NetBenchPacket) {
				NetBenchPacket packet = obj as NetBenchPacket;
				byte error;
				byte[] buffer = packet.Compress ();
				NetworkTransport.Send(ID_Host, destination, m_Channel_UnreliableStateUpdate, buffer, buffer.Length, out error);
				if (error != 0)
					Log ("Message send error: " + (NetworkError)error);
			}
		}
	}
	public void SendReliableOnlyLast(object obj, int destination = 1){
		if (obj != null) {
			if (obj is NetBenchPacket) {
				NetBenchPacket packet = obj as NetBenchPacket;
				byte error;
				byte[] buffer = packet.Compress ();
				NetworkTransport.Send(ID_Host, destination, m_Channel_ReliableStateUpdate, buffer, buffer.Length, out error);
				if (error != 0)
					Log ("Message send error: " + (NetworkError)error);
			}
		}
	}
	/// <summary>
	/// Sends on a caller-chosen channel; the host relays use it to keep the arrival channel.
	/// </summary>
	public void Send(object obj, byte channel, int destination = 1){
		if (obj != null) {
			if (obj is NetBenchPacket) {
				NetBenchPacket packet = obj as NetBenchPacket;
				byte error;
				byte[] buffer = packet.Compress ();
				NetworkTransport.Send(ID_Host, destination, channel, buffer, buffer.Length, out error);
				if (error != 0)
					Log ("Message send error: " + (NetworkError)error);
			}
		}
	}


	/// <summary>
	/// AddHost without a port binds any free local port. Storing the Connect result makes this
	/// instance a client for the role checks.
	/// </summary>
	public void Join(string ip, int port){
		ID_Host = NetworkTransport.AddHost (m_HostTopology);
		byte error;
		_localConnectionIndex = NetworkTransport.Connect(ID_Host, ip, port, 0, out error);
		Log ("myConnection " + _localConnectionIndex);
		if((NetworkError)error != NetworkError.Ok)
			Log ("Error: " + (NetworkError)error);
	}

	/// <summary>
	/// Leaves _localConnectionIndex at 0, which is what marks this instance as host.
	/// </summary>
	public void ServerStart(int port){
		ID_Host = NetworkTransport.AddHost(m_HostTopology, port);
	}
	/// <summary>
	/// Caps the log. At 129 lines the first is removed before the add, so the count never exceeds
	/// 129.
	/// </summary>
	public void Log(string message){
		if (logEvents) {
			if (logLines.Count > 128)
				logLines.RemoveFirst ();
			logLines.AddLast (message);
			// The scroll reset runs through LogScroll after a short delay.
			Invoke ("LogScroll", 0.01f);
		}
	}
	void LogScroll(){
		// An infinite y scrolls the log view to its bottom.
		logPosition.y = float.PositiveInfinity;
	}

	string addingNewVersion = string.Empty;
	string addingNewFlag = string.Empty;

	Vector2 logPosition = new Vector2 {
		x = 0,
		y = float.PositiveInfinity
	};

	bool addNewVersion = false;
	bool showFlags = false;

	/// <summary>
	/// Draws three columns: controls on the left, the host's client list with Kick and Ban when
	/// running, and the log on the right. The controls show host or join setup before running, and
	/// the session panel for the current mode while running.
	/// </summary>
	void OnGUI()
	{
		if (showUI) {
			if (allowHosting) {
				GL.Clear (true, true, Color.gray);
			}
			GUILayout.BeginHorizontal ();
			GUILayout.BeginVertical ();
			GUILayout.Space (24);
			GUILayout.Label ("NetBench " + version);
			if (allowHosting) {
				GUILayout.BeginHorizontal ();
				GUILayout.Label ("Your intranet LAN IP is:");
				GUILayout.TextField (Network.player.ipAddress);
				GUILayout.EndHorizontal ();
			}
			GUILayout.Space (24);
			if (!_running) {
				if (allowHosting) {
					GUILayout.BeginHorizontal ();
					GUILayout.Label ("Session name:");
					serverInfo.sessionName = GUILayout.TextField (serverInfo.sessionName, 25, GUILayout.MinWidth (128));
					GUILayout.EndHorizontal ();

					GUILayout.BeginHorizontal ();
					GUILayout.Label ("Admin password:");
					serverInfo.adminPassword = GUILayout.PasswordField (serverInfo.adminPassword, '*', GUILayout.MinWidth (128));
					GUILayout.EndHorizontal ();

					if (listServer) {
						string publicIPNote = "As the internet grows in complexity and stupidity over time, trivial things such as obtaining your own public IP address have become unecessarily complicated tasks that require an absurd amount of poopsocking. Basically, you need someone on the outside to tell you what IP you are, or go through a hell of unreliable and shady implementation in order to automate the process.\n\nWebsites such as whatismyip.com will give you the IP address that you need in order to register this server, which you input on the field below.";
						GUILayout.TextArea (publicIPNote, GUILayout.Width (512));
						GUILayout.BeginHorizontal ();
						GUILayout.Label ("Listed IP of this server:");
						myPublicIP = GUILayout.TextField (myPublicIP, GUILayout.MinWidth (128));
						GUILayout.EndHorizontal ();
					}

					GUILayout.BeginHorizontal ();
					GUILayout.Label ("Host port:");
					hostPort = GUILayout.TextField (hostPort, 25, GUILayout.MinWidth (64));
					if (GUILayout.Button ("Host server")) {
						// An unparsable port falls back to 8888; "abc", for example, hosts on 8888
						// and the field is rewritten to match.
						int port = 8888;
						if (!Int32.TryParse (hostPort, out port)) port = 8888;
						// Init must precede ServerStart.
						NetworkTransport.Init ();
						ServerStart (port);
						serverInfo.port = port; hostPort = port.ToString ();
						mode = Mode.Server;
						_running = true;
					}
					GUILayout.EndHorizontal ();
					if (lastSession != null) {
						GUILayout.Space (24);
						GUILayout.Label ("Alternatively, you may right away restore\nyour previous session and all\nof its settings and PDU content");
						if (GUILayout.Button ("Restore previous session")) {
							RestorePrevious ();
						}
					}
				}
				if (allowJoining)
					JoinUI ();
			} else {
				switch (mode) {
					case Mode.Server:
						GUILayout.BeginVertical ();
						GUILayout.Label (serverInfo.sessionName);
						GUILayout.Label ("Hosting on port " + hostPort);
						if (!blockIncomingConnections) {
							if (GUILayout.Button ("Block new connections"))
								blockIncomingConnections = true;
						} else {
							if (GUILayout.Button ("Allow new connections"))
								blockIncomingConnections = false;
						}
						GUILayout.BeginVertical (GUI.skin.box);
						if (showFlags) {
							GUILayout.BeginHorizontal ();
							GUILayout.Label ("Server flags:");
							GUILayout.FlexibleSpace ();
							if (GUILayout.Button ("-")) {
								showFlags = false;
							}
							GUILayout.EndHorizontal ();
							if (serverFlags.Count > 0) {
								string removedFlag = null;
								// The loop iterates over a copy of the keys because the toggle
								// below writes serverFlags while looping; doing that over the live
								// key collection can throw.
								List<string> flags = new List<string> (serverFlags.Keys);
								foreach (string key in flags) {
									GUILayout.BeginHorizontal ();
									GUILayout.Label (key + " = " + serverFlags [key]);
									GUILayout.FlexibleSpace ();
									bool prev = serverFlags [key];
									serverFlags [key] = GUILayout.Toggle (serverFlags [key], string.Empty);
									if (serverFlags [key] != prev)
										SendServerFlag (key);
									if (GUILayout.Button ("X"))
										removedFlag = key;
									GUILayout.EndHorizontal ();
								}
								// Removal is deferred until after the loop; it notifies clients
								// first, then deletes locally.
								if (removedFlag != null) {
									SendServerFlagRemoval (removedFlag);
									serverFlags.Remove (removedFlag);
								}
							}
							GUILayout.BeginHorizontal ();
							addingNewFlag = GUILayout.TextField (addingNewFlag, GUILayout.MinWidth (128));
							GUILayout.FlexibleSpace ();
							if (GUILayout.Button ("Done")) {
								// A new flag starts false and is broadcast; an existing name is
								// left unchanged.
								if (!serverFlags.ContainsKey (addingNewFlag)) {
									serverFlags.Add (addingNewFlag, false);
									SendServerFlag (addingNewFlag);
								}
								addingNewFlag = "Add new...";
							}
							GUILayout.EndHorizontal ();
						} else {
							GUILayout.BeginHorizontal ();
							GUILayout.Label ("Server flags:");
							GUILayout.FlexibleSpace ();
							if (GUILayout.Button ("+")) {
								showFlags = true;
							}
							GUILayout.EndHorizontal ();
						}
						GUILayout.EndVertical ();
						GUILayout.Space (12);

						GUILayout.Label ("Allowed application versions:");
						// A null list means autodetect from the first client, as GiveGameVersion
						// does.
						if (appVersions == null) {
							GUILayout.BeginHorizontal ();
							if (!addNewVersion) {
								GUILayout.Label ("Autodetect from first client");
								GUILayout.FlexibleSpace ();
								if (GUILayout.Button ("+")) {
									addNewVersion = true;
									addingNewVersion = "0.0.0";
								}
							} else {
								addingNewVersion = GUILayout.TextField (addingNewVersion, GUILayout.MinWidth (128));
								GUILayout.FlexibleSpace ();
								if (GUILayout.Button ("Done")) {
									addNewVersion = false;
									appVersions = new LinkedList<string> ();
									appVersions.AddLast (addingNewVersion);
									addingNewVersion = "Add new...";
								}
							}
							GUILayout.EndHorizontal ();

							GUILayout.BeginHorizontal ();
							addingNewVersion = GUILayout.TextField (addingNewVersion, GUILayout.MinWidth (128));
							GUILayout.FlexibleSpace ();
							if (GUILayout.Button ("Done")) {
								addNewVersion = false;
								if (appVersions == null)
									appVersions = new LinkedList<string> ();
								appVersions.AddLast (addingNewVersion);
								addingNewVersion = "Add new...";
							}
							GUILayout.EndHorizontal ();
						} else {
							bool requestVersionRemoval = false;
							string removalRequest = string.Empty;
							foreach (string vers in appVersions) {
								GUILayout.BeginHorizontal ();
								GUILayout.Label (vers);
								GUILayout.FlexibleSpace ();
								if (GUILayout.Button ("-")) {
									// A version can be removed only with no clients connected, and
									// at most one per pass.
									if (clients.Count == 0) {
										if (!requestVersionRemoval) {
											requestVersionRemoval = true;
											removalRequest = vers;
										}
									} else {
										Log ("ERROR: All clients must quit this server\nbefore a version can be removed.");
									}
								}
								GUILayout.EndHorizontal ();
							}
							if (requestVersionRemoval) {
								// Removed after the loop to avoid changing appVersions while
								// enumerating it.
								appVersions.Remove (removalRequest);
							}

							GUILayout.BeginHorizontal ();
							addingNewVersion = GUILayout.TextField (addingNewVersion, GUILayout.MinWidth (128));
							GUILayout.FlexibleSpace ();
							if (GUILayout.Button ("Done")) {
								addNewVersion = false;
								appVersions.AddLast (addingNewVersion);
								addingNewVersion = "Add new...";
							}
							GUILayout.EndHorizontal ();
						}


						GUILayout.Space (12);

						GUILayout.BeginHorizontal ();
						GUILayout.BeginVertical ();

						GUILayout.BeginHorizontal ();
						GUILayout.Label ("Persistent data units (PDU) : " + persistentData.Count);
						GUILayout.FlexibleSpace ();
						if (GUILayout.Button ("Clear")) {
							// Clears PDUs locally and tells every client to wipe theirs with
							// PersistentDataNuke.
							persistentData.Clear ();
							NetBenchPacket clear = new NetBenchPacket {
								msgType = NetBenchPacket.MessageType.PersistentDataNuke
							};
							foreach (NetBenchClient client in clients.Values) {
								SendReliable (clear, client.id);
							}
						}
						GUILayout.EndHorizontal ();

						GUILayout.EndVertical ();

						// Resets each pass, so relayActivity counts only relays since the last GUI
						// pass.
						relayActivity = 0;

						GUILayout.EndHorizontal ();

						GUILayout.EndVertical ();
						break;


					case Mode.Client:
						GUILayout.BeginVertical ();

						GUILayout.Label ("Connected to host on " + joinIP);
						foreach (NetBenchClient client in clients.Values) {
							if (client.id != _myClientID) {
								if (GUILayout.Button ("Client " + client.id + " connected")) {
								}
							}
						}

						GUILayout.EndVertical ();
						break;

				}
				if (GUILayout.Button ("Disconnect")) {
					ShutDown ();
				}
			}



			GUILayout.EndVertical ();

			if (running) {
				switch (mode) {
					case Mode.Server:
						GUILayout.BeginVertical (GUI.skin.box);
						foreach (NetBenchClient client in clients.Values) {
							GUILayout.BeginHorizontal ();
							if (string.IsNullOrEmpty (client.clientName))
								GUILayout.Label ("Client " + client.id + " " + client.ip);
							else
								GUILayout.Label (client.id + " " + client.clientName + " " + client.ip);
							GUILayout.FlexibleSpace ();
							if (GUILayout.Button ("Kick")) {
								byte error;
								// The client entry is removed later, when the transport's
								// disconnect event reaches OnDisconnect.
								NetworkTransport.Disconnect (ID_Host, client.id, out error);
							}
							if (GUILayout.Button ("Ban")) {
								byte error;
								NetworkTransport.Disconnect (ID_Host, client.id, out error);
								// Ban also records the IP so OnConnect refuses it on reconnect.
								BannedClient bc = new BannedClient {
									ip = client.ip
								};
								bannedClients.AddLast (bc);
								Log ("IP banned: " + client.ip);

							}
							GUILayout.EndHorizontal ();
						}
						GUILayout.EndVertical ();

						break;

					case Mode.Client:


						break;

				}
			}


			GUILayout.BeginVertical ();

			logPosition = GUILayout.BeginScrollView (logPosition, GUI.skin.box);

			foreach (string s in logLines) {
				GUILayout.Label (s);
			}

			GUILayout.EndScrollView ();
			GUILayout.EndVertical ();
			GUILayout.EndHorizontal ();
		} else {
			if (allowHosting && (mode == Mode.Server)) {
				GL.Clear (true, true, Color.gray);
				GUILayout.Label ("Press F11 to show UI");
			}
		}
	}
	void RestorePrevious(){
		// Restores only on a host that isn't running and has a saved session. It starts the host
		// on the saved port, replaces PDUs and flags, and raises the id counter: restored ids 3, 7
		// and 5 set it to 7, so the next allocation gets 8.
		if (allowHosting && !running && lastSession != null) {
			_serverInfo = lastSession.serverInfo;
			hostPort = lastSession.serverInfo.port.ToString ();
			NetworkTransport.Init ();
			ServerStart (serverInfo.port);
			mode = Mode.Server;
			_running = true;

			persistentData.Clear ();
			foreach (NetBenchPersistentData pdu in lastSession.pduInfo) {
				persistentData.AddLast (pdu);
				persistentDataLastIndexUsed = Math.Max (persistentDataLastIndexUsed, pdu.id);
			}
			serverFlags.Clear ();
			if (lastSession.flags != null) {
				foreach (SavedServerFlag flag in lastSession.flags) {
					serverFlags.Add (flag.name, flag.value);
				}
			}
		}
	}
	public void SendServerFlag(string key){
		// The key must exist in serverFlags, or the indexer throws. The initial Data value is
		// always replaced: true becomes FlagSet, false becomes FlagUnSet.
		NetBenchPacket.MessageType msgt = NetBenchPacket.MessageType.Data;
		if (serverFlags [key]) {
			msgt = NetBenchPacket.MessageType.FlagSet;
		} else {
			msgt = NetBenchPacket.MessageType.FlagUnSet;
		}
		NetBenchPacket flagPacket = new NetBenchPacket ();
		flagPacket.msgType = msgt;
		flagPacket.from = ID_Host;
		flagPacket.data1 = Encoding.ASCII.GetBytes(key);
		foreach (NetBenchClient client in clients.Values) {
			flagPacket.to = client.id;
			SendReliable (flagPacket, client.id);
		}
	}
	/// <summary>
	/// Same encoding as above, sent to a single client; a null client sends nothing. OnConnect uses
	/// it to seed a newcomer.
	/// </summary>
	public void SendServerFlag(string key, NetBenchClient cl){
		NetBenchPacket.MessageType msgt = NetBenchPacket.MessageType.Data;
		if (serverFlags [key]) {
			msgt = NetBenchPacket.MessageType.FlagSet;
		} else {
			msgt = NetBenchPacket.MessageType.FlagUnSet;
		}
		NetBenchPacket flagPacket = new NetBenchPacket ();
		flagPacket.msgType = msgt;
		flagPacket.from = ID_Host;
		flagPacket.data1 = Encoding.ASCII.GetBytes(key);
		if (cl != null) {
			flagPacket.to = cl.id;
			SendReliable (flagPacket, cl.id);
		}
	}
	/// <summary>
	/// Tells every client to drop the flag; the caller removes it locally.
	/// </summary>
	public void SendServerFlagRemoval(string key){
		NetBenchPacket.MessageType msgt = NetBenchPacket.MessageType.FlagRemove;
		NetBenchPacket flagPacket = new NetBenchPacket ();
		flagPacket.msgType = msgt;
		flagPacket.from = ID_Host;
		flagPacket.data1 = Encoding.ASCII.GetBytes(key);
		foreach (NetBenchClient client in clients.Values) {
			flagPacket.to = client.id;
			SendReliable (flagPacket, client.id);
		}
	}
	public string sessionAdminPassword {
		get {
			return serverInfo.adminPassword;
		}
	}
	public bool customUsed{
		get;set;
	}

	/// <summary>
	/// Same port fallback as hosting. customUsed keeps ResetIPnPort from overwriting the entered
	/// values after a later ShutDown.
	/// </summary>
	public void JoinUI(){
		GUILayout.BeginHorizontal ();
		GUILayout.Label ("IP:");
		joinIP = GUILayout.TextField (joinIP, 25, GUILayout.MinWidth (128));
		GUILayout.Label ("Port:");
		hostPort = GUILayout.TextField (hostPort, 25, GUILayout.MinWidth (64));
		if(GUILayout.Button("Join server")){
			int port = 8888;
			if (!Int32.TryParse (hostPort, out port)) port = 8888;
			QuickJoin (joinIP, port);
			customUsed = true;
		}
		GUILayout.EndHorizontal ();
	}
	public void ResetIPnPort(){
		if (!customUsed) {
			joinIP = "127.0.0.1";
			hostPort = "54321";
		}
	}

	/// <summary>
	/// Init runs before Join, then client mode starts.
	/// </summary>
	public void QuickJoin(string ip, int port){
		joinIP = ip;
		hostPort = port.ToString ();
		NetworkTransport.Init ();
		Join (ip, port);
		mode = Mode.Client;
		_running = true;
	}

	/// <summary>
	/// Only acts while running. A host first snapshots server info, PDUs and flags into lastSession
	/// and writes it to disk, all before the collections are cleared below.
	/// </summary>
	public void ShutDown(){
		if (_running) {
			if (mode == Mode.Server) {
				lastSession = new SessionInfo ();
				lastSession.serverInfo = serverInfo;
				if (persistentData != null) {
					lastSession.pduInfo = new NetBenchPersistentData[persistentData.Count];
					persistentData.CopyTo (lastSession.pduInfo, 0);
				}
				List<SavedServerFlag> flags = null;
				foreach (KeyValuePair<string,bool> kvp in serverFlags) {
					if (flags == null)
						flags = new List<SavedServerFlag> ();
					flags.Add (new SavedServerFlag (kvp.Key, kvp.Value));
				}
				if (flags != null) {
					lastSession.flags = new SavedServerFlag[flags.Count];
					flags.CopyTo (lastSession.flags, 0);
				}

				// Written next to Application.dataPath, where Start looks for it.
				File.WriteAllText (Application.dataPath + "/lastsession.json", JsonUtility.ToJson (lastSession));
			}
			_fullAuthLocal = false;
			_myClientID = -1;
			_myShardChannel = -1;
			clients.Clear ();
			logLines.Clear ();

			byte error;
			// Closes the connection, then shuts the whole transport down; the next Host or Join
			// has to call Init again.
			NetworkTransport.Disconnect (ID_Host, _localConnectionIndex, out error);
			NetworkTransport.Shutdown ();
			_running = false;
			_localConnectionIndex = 0;

			clients.Clear ();
			persistentData.Clear ();
			dataPackets.Clear ();
			ResetIPnPort ();
		}
	}
	void OnDestroy(){
		// The global is cleared first, then the network is stopped, which for a host also saves
		// the session.
		globalNetBench = null;
		ShutDown ();
	}



	BinaryFormatter _localFormatter;
	/// <summary>
	/// One formatter per instance, created on first use, with LocalTypeBinder limiting which types
	/// can be deserialized.
	/// </summary>
	BinaryFormatter localFormatter {
		get {
			if (_localFormatter == null)
				_localFormatter = new BinaryFormatter { Binder = new LocalTypeBinder () };
			return _localFormatter;
		}
	}

	/// <summary>
	/// The stream is left at its end; callers use ToArray, which ignores the position.
	/// </summary>
	public MemoryStream SerializeData(object obj){
		MemoryStream ms = new MemoryStream ();
		ms.Position = 0;
		localFormatter.Serialize (ms, obj);
		return ms;
	}

	/// <summary>
	/// Throws when the binder rejects a type or the bytes are malformed; only some OnData cases
	/// catch this.
	/// </summary>
	public object DeserializeData(byte[] buffer){
		MemoryStream ms = new MemoryStream(buffer);
		ms.Position = 0;
		return localFormatter.Deserialize (ms);
	}

	// Only primitives, strings and the application's own types may be read from the network.
	sealed class LocalTypeBinder : SerializationBinder {
		/// <summary>
		/// Array types are unwrapped to their element type first, so int[][] is checked as int. A
		/// type name that does not resolve gives null and is rejected, and any rejection throws,
		/// which aborts the whole Deserialize call.
		/// </summary>
		public override Type BindToType (string assemblyName, string typeName) {
			Type type = Type.GetType (Assembly.CreateQualifiedName (assemblyName, typeName));
			Type checkedType = type;
			while (checkedType != null && checkedType.IsArray)
				checkedType = checkedType.GetElementType ();
			if (checkedType != null && (checkedType.IsPrimitive || checkedType == typeof(string) || checkedType.Assembly == typeof(NetBenchPersistentData).Assembly))
				return type;
			throw new SerializationException ("Type not allowed: " + typeName);
		}
	}
}
