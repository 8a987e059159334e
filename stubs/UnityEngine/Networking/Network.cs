// Stand-in for the Unity engine: the legacy Network class, only Network.player (the local address).
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
	public struct NetworkPlayer
	{
		// this machine's first IPv4 address on an interface that is up and not loopback; loopback where there is none.
		// Read once: the server's panel asks for it every frame.
		static readonly string s_Address = LocalAddress();

		public string ipAddress {
			get { return s_Address; }
		}

		static string LocalAddress()
		{
			var address = NetworkInterface.GetAllNetworkInterfaces()
				.Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.SelectMany(n => n.GetIPProperties().UnicastAddresses)
				.Select(a => a.Address)
				.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(a));
			return address != null ? address.ToString() : "127.0.0.1";
		}
	}

	public sealed class Network
	{
		public static NetworkPlayer player {
			get { return new NetworkPlayer(); }
		}
	}
}
