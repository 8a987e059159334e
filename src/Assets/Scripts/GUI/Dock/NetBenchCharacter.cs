public class NetBenchCharacter {
	public Mech mechOwner;
	public NetBenchClient myClientData; // null for the local player

	public void Clear(){
		mechOwner = null;
		myClientData = null;
	}
}
