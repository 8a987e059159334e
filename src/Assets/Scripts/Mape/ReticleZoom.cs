using UnityEngine;

//the zoomed view at the reticle
public class ReticleZoom : MonoBehaviour
{
	public enum Mode
	{
		Open,
		Closed
	}

	public Mode mode = Mode.Closed;
	//stays open until unlocked
	public bool lockedMode;
}
