// Helpers of the server tests: the dedicated server in a child process (the host example with --server), driven
// through its stdin and read with `screen`, and raw LLAPI peers speaking NetBench's packets over loopback.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// Runs the host example as a child dotnet process in server mode. Commands go in through its
/// stdin, and its stdout lines are queued for Screen to read. gui keeps the lines of the last
/// screen that was read.
/// </summary>
sealed class ServerProcess : IDisposable {
	public readonly string data;
	/// <summary>
	/// The loopback UDP port that Host uses by default. Tests may replace it with an object
	/// initializer, which runs after the constructor has already called FreePort.
	/// </summary>
	public int port = FreePort ();
	public List<string> gui = new List<string> ();
	readonly Process proc;
	readonly bool owned;
	/// <summary>
	/// The stdout event handler fills this on a thread-pool thread while Screen drains it on the
	/// test thread, so it has to be a blocking, thread-safe collection.
	/// </summary>
	readonly BlockingCollection<string> lines = new BlockingCollection<string> ();
	public bool exited { get { return proc.HasExited; } }

	public ServerProcess(string data = null, params string[] extra){
		// Dispose deletes only a directory this object created itself. A directory passed in
		// belongs to the caller.
		owned = data == null;
		this.data = data ?? TempDir ();
		// With the base directory at tests/bin/Debug/<tfm>, config is Debug and root is three
		// levels above it, the folder holding tests. So Host.dll is looked for under
		// examples/Host/bin/Debug/<tfm>, built with the same configuration and target as the
		// tests.
		DirectoryInfo tfm = new DirectoryInfo (AppContext.BaseDirectory), config = tfm.Parent;
		string root = Path.Combine (config.FullName, "..", "..", "..");
		string host = Path.GetFullPath (Path.Combine (root, "examples", "Host", "bin", config.Name, tfm.Name, "Host.dll"));
		Assert.True (File.Exists (host), "build the host example first: " + host);
		ProcessStartInfo info = new ProcessStartInfo ("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = this.data };
		// ArgumentList quotes each argument on its own, so a path containing spaces stays a single
		// argument.
		foreach (string a in new[] { host, "--server", "--data", this.data }.Concat (extra))
			info.ArgumentList.Add (a);
		proc = Process.Start (info);
		// A null Data marks the end of the stream and is not queued.
		proc.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add (e.Data); };
		// stderr is read and dropped so that its pipe never fills up and stalls the child.
		proc.ErrorDataReceived += (s, e) => { };
		// The handlers are attached before reading starts, so no early line is lost.
		proc.BeginOutputReadLine ();
		proc.BeginErrorReadLine ();
	}

	public static string TempDir(){
		return Directory.CreateTempSubdirectory ("unmech3-server").FullName;
	}

	public static int FreePort(){
		using (Socket s = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
			// Binding to port 0 lets the OS choose an unused port. The socket closes when the
			// method returns, which releases the port for the server.
			s.Bind (new IPEndPoint (IPAddress.Loopback, 0));
			return ((IPEndPoint)s.LocalEndPoint).Port;
		}
	}

	public void Cmd(params string[] commands){
		foreach (string c in commands)
			proc.StandardInput.WriteLine (c);
		// Flushing hands the commands to the child at once instead of leaving them in the writer's
		// buffer.
		proc.StandardInput.Flush ();
	}

	public void Host(string name = "Bench", string password = "pw", string port = null){
		// A null port falls back to this.port. Any other text, such as "none", is typed into the
		// field unchanged.
		Cmd ("guitext Session name: " + name, "guitext Admin password: " + password, "guitext Host port: " + (port ?? this.port.ToString ()), "gui Host server");
		Until (() => Shows ("Hosting on port"));
	}

	// Runs two frames and reads the IMGUI lines the panel drew.
	public List<string> Screen(){
		Cmd ("frames 2", "screen");
		List<string> got = new List<string> ();
		bool inGui = false;
		// Each wait for a line lasts up to 10 s. Lines before "gui:" are skipped, and lines
		// between it and "controls:" are kept trimmed. The "gui:" marker itself is not kept
		// because inGui is set after the check.
		for (string l; lines.TryTake (out l, 10000);) {
			if (l == "controls:") {
				// The screen is also kept in gui, so Shows and the timeout message in Until both
				// see the latest drawing.
				gui = got;
				return got;
			}
			if (inGui)
				got.Add (l.Trim ());
			inGui |= l == "gui:";
		}
		throw new TimeoutException ("no screen from the server" + (proc.HasExited ? " (exited)" : ""));
	}

	public bool Shows(string part){
		return gui.Any (l => l.Contains (part));
	}

	// Alternates server frames and the peers' pumping until ok holds (a few seconds at most).
	public void Until(Func<bool> ok, Action pump = null){
		// Each round draws first, then pumps, then tests ok, so Until(() => true, pump) runs
		// exactly one round. The deadline is checked only after ok fails, so the last round always
		// completes.
		DateTime end = DateTime.Now.AddSeconds (5);
		while (true) {
			Screen ();
			if (pump != null)
				pump ();
			if (ok ())
				return;
			Assert.True (DateTime.Now < end, "timed out; server drew:\n" + string.Join ("\n", gui));
		}
	}

	public bool WaitExit(){
		return proc.WaitForExit (5000);
	}

	public void Dispose(){
		if (!proc.HasExited)
			proc.Kill (true);
		proc.WaitForExit (5000);
		proc.Dispose ();
		// Shuts down the LLAPI in the test process, dropping the hosts that Peers added there.
		NetworkTransport.Shutdown ();
		if (owned)
			try { Directory.Delete (data, true); } catch (IOException) { }
	}
}

// A client reduced to the LLAPI and NetBench's packets: it answers IDget with the two versions, as a game client does.
sealed class Peer {
	/// <summary>
	/// These are indices into the channel list the constructor adds: 0 and 1 are the two
	/// ReliableSequenced channels, and 4 is the StateUpdate channel.
	/// </summary>
	public const byte Reliable = 0, File = 1, StateUpdate = 4;
	/// <summary>
	/// Stays -1 until an IDget arrives, and Send puts it in the from field.
	/// </summary>
	public int id = -1;
	public bool connected, disconnected;
	public List<NetBenchPacket> got = new List<NetBenchPacket> ();
	readonly int host, conn;
	readonly string netBenchVersion, gameVersion;

	public Peer(int port, string gameVersion = "1.0", string netBenchVersion = "0.3.0"){
		this.gameVersion = gameVersion;
		this.netBenchVersion = netBenchVersion;
		ConnectionConfig config = new ConnectionConfig ();
		foreach (QosType q in new[] { QosType.ReliableSequenced, QosType.ReliableSequenced, QosType.ReliableStateUpdate, QosType.UnreliableSequenced, QosType.StateUpdate })
			config.AddChannel (q);
		// The topology allows up to 4 connections. The connect error is ignored; the outcome shows
		// up later in Pump as a connect or disconnect event.
		host = NetworkTransport.AddHost (new HostTopology (config, 4));
		byte error;
		conn = NetworkTransport.Connect (host, "127.0.0.1", port, 0, out error);
	}

	public void Pump(){
		byte[] buffer = new byte[1024];
		int connection, channel, size;
		byte error;
		// Drains every pending event on each call. Each data event is inflated from only its first
		// size bytes of the shared buffer.
		for (NetworkEventType e; (e = NetworkTransport.ReceiveFromHost (host, out connection, out channel, buffer, buffer.Length, out size, out error)) != NetworkEventType.Nothing;) {
			if (e == NetworkEventType.ConnectEvent)
				connected = true;
			else if (e == NetworkEventType.DisconnectEvent)
				disconnected = true;
			else {
				NetBenchPacket p = NetBenchPacket.Inflate (buffer.Take (size).ToArray ());
				got.Add (p);
				// On IDget the peer takes its id from the packet's from field and replies. With
				// gameVersion null only the NetBench version is sent, which is how the tests'
				// stranger is made.
				if (p.msgType == NetBenchPacket.MessageType.IDget) {
					id = p.from;
					Send (NetBenchPacket.MessageType.GiveServerVersion, Encoding.ASCII.GetBytes (netBenchVersion));
					if (gameVersion != null)
						Send (NetBenchPacket.MessageType.GiveGameVersion, Encoding.ASCII.GetBytes (gameVersion));
				}
			}
		}
	}

	public void Send(NetBenchPacket.MessageType type, byte[] data, int to = 0, byte channel = Reliable){
		// to defaults to 0 and the channel to Reliable. Before IDget the packet carries from = -1.
		byte[] b = new NetBenchPacket { msgType = type, from = id, to = to, data1 = data }.Compress ();
		byte error;
		NetworkTransport.Send (host, conn, channel, b, b.Length, out error);
	}

	public NetBenchPacket Got(NetBenchPacket.MessageType type, Func<NetBenchPacket, bool> match = null){
		// Returns the most recent matching packet, or null when none matches.
		return got.LastOrDefault (p => p.msgType == type && (match == null || match (p)));
	}

	public bool Has(NetBenchPacket.MessageType type, Func<NetBenchPacket, bool> match = null){
		return Got (type, match) != null;
	}

	/// <summary>
	/// Payloads such as shard numbers, PDUs and admin keys travel in this BinaryFormatter form.
	/// </summary>
	public static byte[] Serialize(object o){
		MemoryStream ms = new MemoryStream ();
		new BinaryFormatter ().Serialize (ms, o);
		return ms.ToArray ();
	}

	public static object Deserialize(byte[] b){
		return new BinaryFormatter ().Deserialize (new MemoryStream (b));
	}
}
