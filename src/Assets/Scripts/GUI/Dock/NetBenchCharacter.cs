/// <summary>
/// Pairs a mech with its client record. For a player-controlled mech with a net bench, the record
/// is created lazily from the client ID and the player name. Clear drops both.
/// </summary>
public class NetBenchCharacter {
	public Mech mechOwner;
	NetBenchClient _myClientData;
	//the local player's character holds this client's own record
	public NetBenchClient myClientData {
		get {
			if (_myClientData == null && mechOwner != null && mechOwner.controlMode == Mech.ControlMode.Player && mechOwner.netBench != null) {
				_myClientData = new NetBenchClient { id = mechOwner.netBench.myClientID, clientName = Main.reader.quickSettings.playerName };
			}
			return _myClientData;
		}
		set {
			_myClientData = value;
		}
	}

	public void Clear(){
		mechOwner = null;
		_myClientData = null;
	}
}
