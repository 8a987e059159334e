/*
 * A serializable bundle of server info, persistent data units and saved flags.
 */
using System;

[Serializable]
public class SessionInfo {
	public NetBenchServerInfo serverInfo;
	public NetBenchPersistentData[] pduInfo;
	public SavedServerFlag[] flags;
}
