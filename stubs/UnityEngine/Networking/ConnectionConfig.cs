// Stand-in for the Unity engine: ConnectionConfig (the channel list of a connection) and HostTopology.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class ConnectionConfig
	{
		readonly List<QosType> _channels = new List<QosType>();

		public uint DisconnectTimeout = 2000;

		public int ChannelCount {
			get { return _channels.Count; }
		}

		public ConnectionConfig() { }

		public ConnectionConfig(ConnectionConfig config)
		{
			_channels.AddRange(config._channels);
			DisconnectTimeout = config.DisconnectTimeout;
		}

		public byte AddChannel(QosType value)
		{
			_channels.Add(value);
			return (byte)(_channels.Count - 1);
		}

		public QosType GetChannel(byte idx)
		{
			return _channels[idx];
		}
	}

	public class HostTopology
	{
		readonly ConnectionConfig _defaultConfig;
		readonly int _maxDefaultConnections;

		/// <summary>
		/// Any connection count is accepted here, while Unity throws for a count of zero or less.
		/// </summary>
		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
		{
			_defaultConfig = new ConnectionConfig(defaultConfig);
			_maxDefaultConnections = maxDefaultConnections;
		}

		public ConnectionConfig DefaultConfig {
			get { return _defaultConfig; }
		}

		public int MaxDefaultConnections {
			get { return _maxDefaultConnections; }
		}
	}
}
