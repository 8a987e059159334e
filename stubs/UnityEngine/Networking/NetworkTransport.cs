// Stand-in for the Unity engine: NetworkTransport, the LLAPI over real UDP sockets (no retransmission).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
	public static class NetworkTransport
	{
		// Datagram: [kind][channel][int target connection id, as the receiver knows it][int sender connection id][payload]
		const byte KindConnect = 1, KindAccept = 2, KindData = 3, KindDisconnect = 4;
		const int HeaderSize = 10;
		const int MaxPayload = 65000;

		class Connection
		{
			public int id;
			public int remoteId;
			public IPEndPoint remote;
			public bool connected;
			public bool closed;
			public long started;
			public long lastRequest;
		}

		struct NetEvent
		{
			public NetworkEventType type;
			public int connectionId;
			public int channelId;
			public byte[] data;
			public NetworkError error;
		}

		class Host
		{
			public int id;
			public Socket socket;
			public HostTopology topology;
			public Dictionary<int, Connection> connections = new Dictionary<int, Connection>();
			public Queue<NetEvent> events = new Queue<NetEvent>();
		}

		static readonly object sync = new object();
		static readonly List<Host> hosts = new List<Host>();
		static readonly byte[] recvBuffer = new byte[65536];

		/// <summary>
		/// This does nothing here, and hosts can be added without calling it, while in Unity it
		/// starts the transport library.
		/// </summary>
		public static void Init() { }

		public static void Shutdown()
		{
			lock (sync) {
				foreach (Host h in hosts)
					if (h != null)
						Close(h);
				hosts.Clear();
			}
		}

		public static int AddHost(HostTopology topology, int port = 0, string ip = null)
		{
			lock (sync) {
				Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				try {
					IPAddress address = string.IsNullOrEmpty(ip) ? IPAddress.Any : IPAddress.Parse(ip);
					s.Bind(new IPEndPoint(address, port));
					s.Blocking = false;
					s.ReceiveBufferSize = 1 << 20;
				} catch (Exception) {
					s.Close();
					return -1;
				}
				int id = hosts.IndexOf(null);
				if (id < 0) {
					id = hosts.Count;
					hosts.Add(null);
				}
				hosts[id] = new Host { id = id, socket = s, topology = topology };
				return id;
			}
		}

		public static bool RemoveHost(int hostId)
		{
			lock (sync) {
				Host h = GetHost(hostId);
				if (h == null)
					return false;
				Close(h);
				hosts[hostId] = null;
				return true;
			}
		}

		public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
		{
			lock (sync) {
				Host h = GetHost(hostId);
				if (h == null) {
					error = (byte)NetworkError.WrongHost;
					return 0;
				}
				IPAddress ip = Resolve(address);
				if (ip == null) {
					error = (byte)NetworkError.DNSFailure;
					return 0;
				}
				Connection c = NewConnection(h, new IPEndPoint(ip, port));
				if (c == null) {
					error = (byte)NetworkError.NoResources;
					return 0;
				}
				c.lastRequest = c.started;
				SendRaw(h, c.remote, KindConnect, 0, 0, c.id, null, 0);
				error = (byte)NetworkError.Ok;
				return c.id;
			}
		}

		public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
		{
			lock (sync) {
				Host h = GetHost(hostId);
				Connection c;
				if (h == null)
					error = (byte)NetworkError.WrongHost;
				else if (!h.connections.TryGetValue(connectionId, out c) || c.closed)
					error = (byte)NetworkError.WrongConnection;
				else if (!c.connected)
					error = (byte)NetworkError.WrongOperation;
				else if (channelId < 0 || channelId >= h.topology.DefaultConfig.ChannelCount)
					error = (byte)NetworkError.WrongChannel;
				else if (buffer == null || size < 0 || size > buffer.Length)
					error = (byte)NetworkError.BadMessage;
				else if (size > MaxPayload)
					error = (byte)NetworkError.MessageToLong;
				else {
					// The QosType of the channel is ignored here. Every channel sends one plain
					// datagram with no ordering, acknowledgement or fragmentation, while Unity's
					// reliable and sequenced channels guarantee delivery or order.
					SendRaw(h, c.remote, KindData, (byte)channelId, c.remoteId, c.id, buffer, size);
					error = (byte)NetworkError.Ok;
				}
				return error == (byte)NetworkError.Ok;
			}
		}

		public static bool Disconnect(int hostId, int connectionId, out byte error)
		{
			lock (sync) {
				Host h = GetHost(hostId);
				Connection c;
				if (h == null) {
					error = (byte)NetworkError.WrongHost;
					return false;
				}
				if (!h.connections.TryGetValue(connectionId, out c) || c.closed) {
					error = (byte)NetworkError.WrongConnection;
					return false;
				}
				SendRaw(h, c.remote, KindDisconnect, 0, c.remoteId, c.id, null, 0);
				Close(h, c, NetworkError.Ok);
				error = (byte)NetworkError.Ok;
				return true;
			}
		}

		public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out NetworkID network, out NodeID dstNode, out byte error)
		{
			lock (sync) {
				address = string.Empty;
				port = 0;
				network = NetworkID.Invalid;
				dstNode = NodeID.Invalid;
				Host h = GetHost(hostId);
				Connection c;
				if (h == null)
					error = (byte)NetworkError.WrongHost;
				else if (!h.connections.TryGetValue(connectionId, out c))
					error = (byte)NetworkError.WrongConnection;
				else {
					address = c.remote.Address.ToString();
					port = c.remote.Port;
					error = (byte)NetworkError.Ok;
				}
			}
		}

		// Non-blocking: the next event of any host, or Nothing.
		public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			lock (sync) {
				foreach (Host h in hosts) {
					if (h == null)
						continue;
					NetEvent e;
					if (Next(h, out e))
						return Deliver(h, e, out hostId, out connectionId, out channelId, buffer, bufferSize, out receivedSize, out error);
				}
			}
			hostId = -1;
			connectionId = 0;
			channelId = 0;
			receivedSize = 0;
			error = (byte)NetworkError.Ok;
			return NetworkEventType.Nothing;
		}

		public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			lock (sync) {
				Host h = GetHost(hostId);
				NetEvent e;
				int id;
				if (h != null && Next(h, out e))
					return Deliver(h, e, out id, out connectionId, out channelId, buffer, bufferSize, out receivedSize, out error);
				connectionId = 0;
				channelId = 0;
				receivedSize = 0;
				error = (byte)(h == null ? NetworkError.WrongHost : NetworkError.Ok);
				return NetworkEventType.Nothing;
			}
		}

		static NetworkEventType Deliver(Host h, NetEvent e, out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			hostId = h.id;
			connectionId = e.connectionId;
			channelId = e.channelId;
			receivedSize = 0;
			error = (byte)e.error;
			if (e.type == NetworkEventType.DisconnectEvent)
				h.connections.Remove(e.connectionId);
			if (e.data != null) {
				receivedSize = e.data.Length;
				if (buffer == null || e.data.Length > Math.Min(bufferSize, buffer.Length))
					error = (byte)NetworkError.MessageToLong;
				else
					Buffer.BlockCopy(e.data, 0, buffer, 0, e.data.Length);
			}
			return e.type;
		}

		static bool Next(Host h, out NetEvent e)
		{
			CheckTimeouts(h);
			while (h.events.Count == 0 && Poll(h)) { }
			if (h.events.Count > 0) {
				e = h.events.Dequeue();
				return true;
			}
			e = default(NetEvent);
			return false;
		}

		// Reads one datagram if any; false when none is waiting.
		static bool Poll(Host h)
		{
			int size;
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			try {
				if (h.socket.Available <= 0)
					return false;
				size = h.socket.ReceiveFrom(recvBuffer, ref from);
			} catch (SocketException) {
				return true;
			}
			if (size < HeaderSize)
				return true;
			IPEndPoint remote = (IPEndPoint)from;
			byte kind = recvBuffer[0];
			byte channel = recvBuffer[1];
			int target = BitConverter.ToInt32(recvBuffer, 2);
			int sender = BitConverter.ToInt32(recvBuffer, 6);
			Connection c = Find(h, remote, target, sender);
			switch (kind) {
				case KindConnect:
					if (c != null) {
						if (!c.closed)
							SendRaw(h, remote, KindAccept, 0, sender, c.id, null, 0);
						break;
					}
					c = NewConnection(h, remote);
					if (c == null) {
						SendRaw(h, remote, KindDisconnect, 0, sender, 0, null, 0);
						break;
					}
					c.remoteId = sender;
					c.connected = true;
					SendRaw(h, remote, KindAccept, 0, sender, c.id, null, 0);
					h.events.Enqueue(new NetEvent { type = NetworkEventType.ConnectEvent, connectionId = c.id });
					break;
				case KindAccept:
					if (c != null && !c.connected && !c.closed) {
						c.remoteId = sender;
						c.connected = true;
						h.events.Enqueue(new NetEvent { type = NetworkEventType.ConnectEvent, connectionId = c.id });
					}
					break;
				case KindData:
					if (c != null && c.connected && !c.closed) {
						byte[] data = new byte[size - HeaderSize];
						Buffer.BlockCopy(recvBuffer, HeaderSize, data, 0, data.Length);
						h.events.Enqueue(new NetEvent { type = NetworkEventType.DataEvent, connectionId = c.id, channelId = channel, data = data });
					}
					break;
				case KindDisconnect:
					if (c != null && !c.closed)
						Close(h, c, NetworkError.Ok);
					break;
			}
			return true;
		}

		// A connection request is sent again every half second (the other side may not listen yet);
		// never answered, it ends as a Timeout disconnect after DisconnectTimeout.
		static void CheckTimeouts(Host h)
		{
			long now = Environment.TickCount64;
			long timeout = h.topology != null ? h.topology.DefaultConfig.DisconnectTimeout : 2000;
			// Only connections still waiting for an answer time out here. An open connection whose
			// peer goes silent stays open, while Unity drops a connection after DisconnectTimeout
			// without traffic.
			foreach (Connection c in h.connections.Values)
				if (!c.connected && !c.closed && now - c.started > timeout)
					Close(h, c, NetworkError.Timeout);
				else if (!c.connected && !c.closed && now - c.lastRequest >= 500) {
					c.lastRequest = now;
					SendRaw(h, c.remote, KindConnect, 0, 0, c.id, null, 0);
				}
		}

		// A host going away tells its open connections, so that the peers see a disconnect (a killed process tells nobody).
		static void Close(Host h)
		{
			foreach (Connection c in h.connections.Values)
				if (c.connected && !c.closed)
					SendRaw(h, c.remote, KindDisconnect, 0, c.remoteId, c.id, null, 0);
			h.socket.Close();
		}

		static void Close(Host h, Connection c, NetworkError reason)
		{
			c.closed = true;
			h.events.Enqueue(new NetEvent { type = NetworkEventType.DisconnectEvent, connectionId = c.id, error = reason });
		}

		static Connection Find(Host h, IPEndPoint remote, int target, int sender)
		{
			Connection c;
			if (target > 0)
				return h.connections.TryGetValue(target, out c) && c.remote.Equals(remote) ? c : null;
			foreach (Connection k in h.connections.Values)
				if (k.remoteId == sender && k.remote.Equals(remote))
					return k;
			return null;
		}

		static Connection NewConnection(Host h, IPEndPoint remote)
		{
			int max = h.topology != null ? h.topology.MaxDefaultConnections : 16;
			if (h.connections.Count >= max)
				return null;
			int id = 1;
			while (h.connections.ContainsKey(id))
				id++;
			Connection c = new Connection { id = id, remote = remote, started = Environment.TickCount64 };
			h.connections.Add(id, c);
			return c;
		}

		static void SendRaw(Host h, IPEndPoint to, byte kind, byte channel, int target, int sender, byte[] payload, int size)
		{
			byte[] datagram = new byte[HeaderSize + size];
			datagram[0] = kind;
			datagram[1] = channel;
			BitConverter.GetBytes(target).CopyTo(datagram, 2);
			BitConverter.GetBytes(sender).CopyTo(datagram, 6);
			if (size > 0)
				Buffer.BlockCopy(payload, 0, datagram, HeaderSize, size);
			try {
				h.socket.SendTo(datagram, to);
			} catch (SocketException) {
			}
		}

		static Host GetHost(int hostId)
		{
			return hostId >= 0 && hostId < hosts.Count ? hosts[hostId] : null;
		}

		static IPAddress Resolve(string address)
		{
			IPAddress ip;
			if (IPAddress.TryParse(address, out ip))
				return ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip.AddressFamily == AddressFamily.InterNetwork ? ip : null;
			try {
				foreach (IPAddress a in Dns.GetHostAddresses(address))
					if (a.AddressFamily == AddressFamily.InterNetwork)
						return a;
			} catch (Exception) {
			}
			return null;
		}
	}
}
