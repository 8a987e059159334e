// Stand-in for the Unity engine: the legacy Network class, only Network.player (the local address).
namespace UnityEngine
{
	public struct NetworkPlayer
	{
		public string ipAddress {
			get { return "127.0.0.1"; }
		}
	}

	public sealed class Network
	{
		public static NetworkPlayer player {
			get { return new NetworkPlayer(); }
		}
	}
}
