/*
 * Serializable session settings: session name, admin password and port number.
 */
using System;

[Serializable]
public class NetBenchServerInfo {
	public string sessionName;
	public string adminPassword;
	public int port;
}
