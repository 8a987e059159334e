/*
 * Holds player preferences as serializable public fields, with defaults for player name, server
 * address and port.
 */
using UnityEngine;
using Mech3DotNet;

[System.Serializable]
public class QuickSettings {

	public string mech3GameLocation;
	public string playerName = "Sinclair";
	public string lastServer = "127.0.0.1";
	public string lastPort = "2400";
	public string map;
	public string mission;
	public Mech.Chassis chassis;
	public bool invertY;
	public int team;
}
