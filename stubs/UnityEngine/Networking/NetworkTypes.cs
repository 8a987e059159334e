// Stand-in for the Unity engine: UnityEngine.Networking.Types (NetworkID, NodeID).
namespace UnityEngine.Networking.Types
{
	public enum NetworkID : ulong
	{
		Invalid = ulong.MaxValue
	}

	public enum NodeID : ushort
	{
		Invalid = 0
	}
}
