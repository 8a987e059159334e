// The dedicated server (a NetBench hosting, in the host example started with --server) and its peers over loopback.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using MT = NetBenchPacket.MessageType;

public class ServerTests : IDisposable {
	/// <summary>
	/// Set only by tests that make their own data directory. ServerProcess does not own such a
	/// directory, so Dispose here deletes it.
	/// </summary>
	string data;

	public void Dispose(){
		if (data != null)
			Directory.Delete (data, true);
	}

	static byte[] Ascii(string s){ return Encoding.ASCII.GetBytes (s); }
	static string Text(NetBenchPacket p){ return p.data1 == null ? null : Encoding.ASCII.GetString (p.data1); }

	// The test's own NetBench as a client; on IDget it sends the game version, as NetWrapper does.
	static NetBench Join(int port){
		// Resets the engine first so the client NetBench starts in an empty scene, then runs one
		// frame before joining.
		Engine.Reset ();
		NetBench nb = new GameObject ("NetBench").AddComponent<NetBench> ();
		nb.allowHosting = false;
		nb.showUI = false;
		Engine.Frame ();
		nb.QuickJoin ("127.0.0.1", port);
		return nb;
	}

	static Action Client(NetBench nb){
		// sent is captured per call, so each Client action sends GiveGameVersion once. A rejoin
		// needs a fresh Client call.
		bool sent = false;
		return () => {
			Engine.Frame ();
			if (!sent && nb.myClientID != -1) {
				nb.SendReliable (new NetBenchPacket { msgType = MT.GiveGameVersion, data1 = Ascii (Application.version), from = nb.myClientID });
				sent = true;
			}
		};
	}

	static Peer Authorised(ServerProcess srv, string version = "1.0"){
		Peer p = new Peer (srv.port, version);
		// Returns once FullAuth has reached the peer; Pump answers IDget with both versions along
		// the way.
		srv.Until (() => p.Has (MT.FullAuth), p.Pump);
		return p;
	}

	static void WriteSession(string data, int port, params SavedServerFlag[] flags){
		// The saved PDU has id 5, so the restore test expects the next allocation to get 6 and a
		// count of 2.
		SessionInfo s = new SessionInfo {
			serverInfo = new NetBenchServerInfo { sessionName = "Restored", adminPassword = "pw", port = port },
			pduInfo = new[] { new NetBenchPersistentData { id = 5, data0 = new byte[] { 1, 2 } } },
			flags = flags
		};
		Directory.CreateDirectory (Path.Combine (data, "Data"));
		File.WriteAllText (Path.Combine (data, "Data", "lastsession.json"), JsonUtility.ToJson (s));
	}

	[Fact]
	public void Host_PanelShowsSessionAndPort_BadPortFallsBackTo8888(){
		using (ServerProcess srv = new ServerProcess ()) {
			// Fills the join panel's Port field, then joins and disconnects before hosting.
			srv.Cmd ("guitext Port: " + ServerProcess.FreePort (), "gui Join server", "gui Disconnect");
			// "none" is not a port number; the assertion that follows expects the server to host
			// on 8888.
			srv.Host ("Bench", "pw", "none");
			Assert.Contains ("Label: Hosting on port 8888", srv.gui);
			srv.Cmd ("gui Disconnect");
			srv.Host ("Bench");
			Peer p = Authorised (srv);
			srv.Screen ();
			// After rehosting on srv.port, the panel lists the one authorised peer by id and
			// loopback address.
			foreach (string line in new[] { "Label: Bench", "Label: Hosting on port " + srv.port, "Button: Block new connections", "Label: Server flags:",
				"Label: Allowed application versions:", "Label: 1.0", "Label: Persistent data units (PDU) : 0", "Label: Client " + p.id + " 127.0.0.1",
				"Label: OnConnect(hostId = 0, connectionId = " + p.id + ", error = Ok)", "Button: Disconnect" })
				Assert.Contains (line, srv.gui);
		}
	}

	[Fact]
	public void Handshake_ClientNetBenchReachesFullAuth_AndIsListedByName(){
		using (ServerProcess srv = new ServerProcess ()) {
			srv.Host ();
			NetBench nb = Join (srv.port);
			try {
				srv.Until (() => nb.fullAuthLocal, Client (nb));
				// to = -2 addresses the packet beyond a single client. The next wait expects the
				// server to list the client under the name "Alice".
				nb.SendReliable (new NetBenchPacket { msgType = MT.SetClientName, data1 = Ascii ("Alice"), from = nb.myClientID, to = -2 });
				srv.Until (() => srv.Shows ("Label: " + nb.myClientID + " Alice 127.0.0.1"), () => Engine.Frame ());
				Assert.Contains ("Label: Client " + nb.myClientID + " server version match! (0.3.0)", srv.gui);
				Assert.Contains ("Label: Client " + nb.myClientID + " app version match! (1.0)", srv.gui);
			} finally {
				Engine.Reset ();
			}
		}
	}

	[Fact]
	public void Refusals_VersionMismatchesAreDisconnected_AllowedVersionsList(){
		using (ServerProcess srv = new ServerProcess ()) {
			srv.Host ();
			// After this edit the list holds only 2.0, as the later assertion shows.
			srv.Cmd ("gui +", "gui +", "gui -", "guitext Allowed application versions: 2.0", "gui Done");
			// game carries the right NetBench version but app version 1.0; bench carries app
			// version 2.0 but NetBench 0.2.0, so each fails a different check.
			Peer game = new Peer (srv.port, "1.0"), bench = new Peer (srv.port, "2.0", "0.2.0");
			srv.Until (() => game.disconnected && bench.disconnected, () => { game.Pump (); bench.Pump (); });
			Assert.Contains ("Label: ERROR: Client " + game.id + " app version mismatch! (1.0)", srv.gui);
			Assert.Contains ("Label: ERROR: Client " + bench.id + " server version mismatch! (0.2.0)", srv.gui);
			Assert.False (game.Has (MT.FullAuth) || bench.Has (MT.FullAuth));
			Assert.Contains ("Label: 2.0", srv.gui);
			// A peer with app version 2.0 and the default NetBench version is now authorised.
			Authorised (srv, "2.0");
		}
	}

	[Fact]
	public void Relay_OnlyBetweenAuthorisedClientsOfOneShard(){
		using (ServerProcess srv = new ServerProcess ()) {
			srv.Host ();
			// stranger gets an id but never sends a game version.
			Peer a = Authorised (srv), b = Authorised (srv), stranger = new Peer (srv.port, null);
			Action pump = () => { a.Pump (); b.Pump (); stranger.Pump (); };
			// Waits until each authorised peer has seen the other's NewClient and the stranger has
			// its id, so every handshake has progressed before relaying starts.
			srv.Until (() => a.Has (MT.NewClient, p => p.from == b.id) && b.Has (MT.NewClient, p => p.from == a.id) && stranger.id != -1, pump);

			// Covers three routes: a multicast on Reliable, a direct send to b on the File
			// channel, and a multicast on StateUpdate.
			a.Send (MT.Data, Ascii ("multicast"), -2);
			a.Send (MT.Data, Ascii ("file"), b.id, Peer.File);
			a.Send (MT.Data, Ascii ("state"), -2, Peer.StateUpdate);
			srv.Until (() => new[] { "multicast", "file", "state" }.All (t => b.Has (MT.Data, p => Text (p) == t)), pump);
			Assert.False (stranger.Has (MT.Data));

			// b moves to shard 2, serialized as an int.
			b.Send (MT.SetShard, Peer.Serialize (2), -2);
			srv.Until (() => a.Has (MT.SetShard, p => p.from == b.id), pump);
			a.Send (MT.Data, Ascii ("other shard"), -2);
			a.Send (MT.Data, Ascii ("other shard"), b.id);
			// One round gives the packets time to arrive before their absence is asserted.
			srv.Until (() => true, pump);
			Assert.False (b.Has (MT.Data, p => Text (p) == "other shard"));
			Assert.False (stranger.Has (MT.Data));
		}
		// A packet that declares more payload than it carries is refused as truncated, without making room for it first.
		byte[] shortPacket = new byte[18]; // raw: type, from, to, then the length
		// The length field is set to int.MaxValue at bytes 13 to 16, which leaves a single payload
		// byte in the 18-byte buffer.
		BitConverter.GetBytes (int.MaxValue).CopyTo (shortPacket, 13);
		Assert.Throws<InvalidDataException> (() => NetBenchPacket.Inflate (shortPacket));
	}

	[Fact]
	public void Flags_AddToggleAndRemoveReachTheClient_ClientDoesNotPushFlags(){
		data = ServerProcess.TempDir ();
		int port = ServerProcess.FreePort ();
		WriteSession (data, port, new SavedServerFlag ("freetonnage", false), new SavedServerFlag ("freecriticals", true));
		// -ar restores the saved session at start-up, so Host is not called; the port initializer
		// matches the port written to the session file.
		using (ServerProcess srv = new ServerProcess (data, "-ar") { port = port }) {
			srv.Until (() => srv.Shows ("Hosting on port " + port));
			NetBench nb = Join (port);
			try {
				srv.Until (() => nb.fullAuthLocal && nb.serverFlags.Count == 2, Client (nb));
				Assert.False (nb.serverFlags ["freetonnage"]);
				Assert.True (nb.serverFlags ["freecriticals"]);
				// Opens the flags list and presses the freetonnage button, flipping it to True on
				// the server and then on the client.
				srv.Cmd ("gui +", "gui freetonnage = False");
				srv.Until (() => nb.serverFlags ["freetonnage"], () => Engine.Frame ());
				Assert.Contains ("Label: freetonnage = True", srv.gui);
				// Adds a flag named newflag, which the client must then receive.
				srv.Cmd ("guitext newflag", "gui Done");
				srv.Until (() => nb.serverFlags.ContainsKey ("newflag"), () => Engine.Frame ());

				// The client leaves and the server removes freetonnage. On rejoin, the client's
				// old copy of that flag must not reappear on the server.
				nb.ShutDown ();
				srv.Cmd ("gui X");
				srv.Until (() => !srv.Shows ("freetonnage") && !srv.Shows ("Button: Kick"));
				nb.QuickJoin ("127.0.0.1", port);
				srv.Until (() => nb.fullAuthLocal, Client (nb));
				srv.Until (() => true, () => Engine.Frame ());
				Assert.DoesNotContain (srv.gui, l => l.Contains ("freetonnage"));
				Assert.Contains ("Label: freecriticals = True", srv.gui);
			} finally {
				Engine.Reset ();
			}
		}
	}

	[Fact]
	public void Moderation_BlockKickBan_BannedAddressCannotComeBack(){
		using (ServerProcess srv = new ServerProcess ()) {
			srv.Host ();
			srv.Cmd ("gui Block new connections");
			Peer blocked = new Peer (srv.port);
			// While new connections are blocked, the peer is dropped without reaching FullAuth.
			srv.Until (() => blocked.disconnected, blocked.Pump);
			Assert.Contains ("Label: Client " + blocked.id + " rejected. Incoming connections blocked.", srv.gui);
			Assert.False (blocked.Has (MT.FullAuth));

			srv.Cmd ("gui Allow new connections");
			Peer kicked = Authorised (srv);
			srv.Cmd ("gui Kick");
			// With a single client there is one Kick button. Its disappearance shows the client
			// has left the list.
			srv.Until (() => kicked.disconnected && !srv.Shows ("Button: Kick"), kicked.Pump);

			Peer banned = Authorised (srv);
			srv.Cmd ("gui Ban");
			srv.Until (() => banned.disconnected && srv.Shows ("IP banned: 127.0.0.1"), banned.Pump);
			Peer again = new Peer (srv.port);
			srv.Until (() => again.disconnected && srv.Shows ("Blacklisted client denied access:"), again.Pump);
			// A banned address is denied before it is given an id.
			Assert.False (again.Has (MT.IDget));
			Assert.False (srv.Shows ("Button: Kick"));
		}
	}

	[Fact]
	public void PersistentData_AllocatedConfirmedToAll_RemovedAndCleared(){
		using (ServerProcess srv = new ServerProcess ()) {
			srv.Host ();
			Peer a = Authorised (srv), b = Authorised (srv);
			Action pump = () => { a.Pump (); b.Pump (); };
			// The request carries no id. The server assigns 1 as the first id.
			a.Send (MT.AllocationRequest, Peer.Serialize (new NetBenchPersistentData { data0 = new byte[] { 7 } }));
			srv.Until (() => a.Has (MT.AllocationConfirm) && b.Has (MT.AllocationConfirm), pump);
			NetBenchPersistentData pdu = (NetBenchPersistentData)Peer.Deserialize (b.Got (MT.AllocationConfirm).data1);
			Assert.Equal (1, pdu.id);
			Assert.Equal (new byte[] { 7 }, pdu.data0);
			Assert.Contains ("Label: Persistent data units (PDU) : 1", srv.gui);

			// The removal of id 1 must reach b, and the server's count must return to 0.
			a.Send (MT.PersistentDataRemove, Peer.Serialize (1));
			srv.Until (() => b.Has (MT.PersistentDataRemove) && srv.Shows ("(PDU) : 0"), pump);

			a.Send (MT.AllocationRequest, Peer.Serialize (new NetBenchPersistentData ()));
			srv.Until (() => srv.Shows ("(PDU) : 1"), pump);
			srv.Cmd ("gui Clear");
			// Clear must send PersistentDataNuke to both peers and empty the server's count.
			srv.Until (() => a.Has (MT.PersistentDataNuke) && b.Has (MT.PersistentDataNuke) && srv.Shows ("(PDU) : 0"), pump);
		}
	}

	[Fact]
	public void Restore_DisconnectSavesSession_RestoredByButtonAndArgument(){
		data = ServerProcess.TempDir ();
		int port = ServerProcess.FreePort ();
		WriteSession (data, port, new SavedServerFlag ("freetonnage", true));
		using (ServerProcess srv = new ServerProcess (data) { port = port }) {
			// This run restores through the button rather than with -ar.
			srv.Cmd ("gui Restore previous session");
			srv.Until (() => srv.Shows ("Hosting on port " + port));
			Peer a = Authorised (srv);
			a.Send (MT.AllocationRequest, Peer.Serialize (new NetBenchPersistentData ()));
			srv.Until (() => a.Has (MT.AllocationConfirm), a.Pump);
			// The restored PDU holds id 5, so the new allocation gets 6.
			Assert.Equal (6, ((NetBenchPersistentData)Peer.Deserialize (a.Got (MT.AllocationConfirm).data1)).id);
			// Disconnecting saves the session and brings back the Restore button.
			srv.Cmd ("gui Disconnect");
			srv.Until (() => srv.Shows ("Button: Restore previous session"));
		}
		using (ServerProcess srv = new ServerProcess (data, "-ar") { port = port }) {
			srv.Until (() => srv.Shows ("Hosting on port " + port));
			Assert.Contains ("Label: Restored", srv.gui);
			// The count of 2 is the saved id 5 plus the id 6 allocated in the first run.
			Assert.Contains ("Label: Persistent data units (PDU) : 2", srv.gui);
			srv.Cmd ("gui +");
			srv.Until (() => srv.Shows ("Label: freetonnage = True"));
			Peer b = new Peer (srv.port);
			// b is not waited on for FullAuth; Pump's IDget reply is enough for it to receive both
			// PDUs and the flag.
			srv.Until (() => b.got.Count (p => p.msgType == MT.CompletePersistentData) == 2 && b.Has (MT.FlagSet, p => Text (p) == "freetonnage"), b.Pump);
		}
	}

	[Fact]
	public void Shutdown_F11TogglesPanel_AdminExpiresSession(){
		using (ServerProcess srv = new ServerProcess ()) {
			srv.Host ("Bench", "secret");
			srv.Cmd ("key F11");
			srv.Until (() => srv.Shows ("Label: Press F11 to show UI") && !srv.Shows ("Button: Disconnect"));
			srv.Cmd ("key F11");
			srv.Until (() => srv.Shows ("Button: Disconnect"));

			Peer admin = Authorised (srv), other = Authorised (srv);
			Action pump = () => { admin.Pump (); other.Pump (); };
			// other sends the wrong key and then ExpireSession; the server must not answer or
			// exit.
			other.Send (MT.RQusConvArray, Peer.Serialize ("wrong"));
			other.Send (MT.ExpireSession, null);
			admin.Send (MT.RQusConvArray, Peer.Serialize ("secret"));
			srv.Until (() => admin.Has (MT.GRarrayConvert), pump);
			Assert.False (other.Has (MT.GRarrayConvert));
			admin.Send (MT.ExpireSession, null);
			// Running five frames lets the server handle ExpireSession and exit.
			srv.Cmd ("frames 5");
			Assert.True (srv.WaitExit ());
			// Pumping after the exit collects both peers' disconnect events.
			pump ();
			Assert.True (admin.disconnected && other.disconnected);
			// The session file written on exit must hold the session name and port.
			string saved = File.ReadAllText (Path.Combine (srv.data, "Data", "lastsession.json"));
			Assert.Contains ("\"Bench\"", saved);
			Assert.Contains ("\"port\":" + srv.port, saved);
		}
		// Left at its empty default, the password lets no one in: an empty key cannot expire the session.
		using (ServerProcess srv = new ServerProcess ()) {
			// The admin password field is left untouched here.
			srv.Cmd ("guitext Host port: " + srv.port, "gui Host server");
			srv.Until (() => srv.Shows ("Hosting on port"));
			Peer p = Authorised (srv);
			p.Send (MT.RQusConvArray, Peer.Serialize (""));
			p.Send (MT.ExpireSession, null);
			// One round gives the server time to handle both packets before the checks.
			srv.Until (() => true, p.Pump);
			srv.Screen ();
			Assert.False (srv.exited || p.Has (MT.GRarrayConvert));
		}
	}
}
