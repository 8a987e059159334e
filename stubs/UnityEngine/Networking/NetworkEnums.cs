// Stand-in for the Unity engine: the LLAPI enums (QosType, NetworkEventType, NetworkError) with Unity's values.
namespace UnityEngine.Networking
{
	public enum QosType
	{
		Unreliable = 0,
		UnreliableFragmented = 1,
		UnreliableSequenced = 2,
		Reliable = 3,
		ReliableFragmented = 4,
		ReliableSequenced = 5,
		StateUpdate = 6,
		ReliableStateUpdate = 7,
		AllCostDelivery = 8,
		UnreliableFragmentedSequenced = 9,
		ReliableFragmentedSequenced = 10
	}

	public enum NetworkEventType
	{
		DataEvent = 0,
		ConnectEvent = 1,
		/// <summary>
		/// Unity's enum also has BroadcastEvent (4), which this stub leaves out.
		/// </summary>
		DisconnectEvent = 2,
		Nothing = 3
	}

	public enum NetworkError
	{
		Ok = 0,
		WrongHost,
		WrongConnection,
		WrongChannel,
		NoResources,
		BadMessage,
		Timeout,
		MessageToLong,
		WrongOperation,
		VersionMismatch,
		CRCMismatch,
		DNSFailure,
		UsageError
	}
}
