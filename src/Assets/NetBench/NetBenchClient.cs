using System.Collections.Generic;

public class NetBenchClient {
	public int id;
	public string ip;
	public string clientName;
	public int shardChannel;
	public bool keepAlive;

	bool _appVersionVerified;
	public bool appVersionVerified {
		get {
			return _appVersionVerified;
		}
		set {
			// fullAuth is read before the change, so Verified only fires on the false-to-true
			// step; setting an already-true flag again does not re-announce the client.
			bool was = fullAuth;
			_appVersionVerified = value;
			Verified (was);
		}
	}
	bool _serverVersionVerified;
	public bool serverVersionVerified {
		get {
			return _serverVersionVerified;
		}
		set {
			bool was = fullAuth;
			_serverVersionVerified = value;
			Verified (was);
		}
	}

	// Both versions verified: the host authorises the client and introduces it to the others, once.
	void Verified(bool was){
		if (!was && fullAuth && NetBench.globalNetBench != null)
			NetBench.globalNetBench.VerifiedClientConnect (id);
	}

	public bool fullAuth {
		get {
			return appVersionVerified && serverVersionVerified;
		}
	}

	LinkedList<NetBenchPacket> _forcedRelayQue;
	public LinkedList<NetBenchPacket> forcedRelayQue {
		get {
			if (_forcedRelayQue == null)
				_forcedRelayQue = new LinkedList<NetBenchPacket>();
			return _forcedRelayQue;
		}
	}

	// Sends the relayed packets held back for this client; one packet object may sit in several clients' queues.
	public void DeliverForcedRelayQue(){
		if (_forcedRelayQue == null || _forcedRelayQue.Count == 0)
			return;
		NetBench netBench = NetBench.globalNetBench;
		if (netBench != null) {
			foreach (NetBenchPacket p in _forcedRelayQue) {
				// The packet object may be shared with other clients' queues, so 'to' is rewritten
				// just before each send.
				p.to = id;
				netBench.Send (p, netBench.m_Channel_UnreliableSequenced, id);
			}
		}
		// The queue is cleared even with no global NetBench, so held packets are dropped rather
		// than kept for later.
		_forcedRelayQue.Clear ();
	}

	public static void Remove(Dictionary<int, NetBenchClient> clients, int id, NetBench netBench){
		if (clients != null)
			clients.Remove (id);
	}
}
