/// <summary>
/// A serializable record that carries one IP address string.
/// </summary>
public class BannedClient {
	public string ip;
}
