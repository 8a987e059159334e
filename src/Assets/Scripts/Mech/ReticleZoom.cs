using UnityEngine;

//the zoomed view at the reticle: a narrow camera in a window at the top of the screen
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

	public float magnification = 4f;
	//the window, in parts of the screen
	public Rect window = new Rect(0.375f, 0.7f, 0.25f, 0.25f);

	public Camera zoomCamera;

	private void Awake()
	{
		// Its own camera with depth 1 draws its window after cameras of lower depth.
		zoomCamera = gameObject.AddComponent<Camera>();
		zoomCamera.rect = window;
		zoomCamera.depth = 1f;
		zoomCamera.enabled = false;
	}

	private void LateUpdate()
	{
		Camera main = Camera.main;
		Mech owner = Main.reader != null ? Main.reader.playerMech : null;
		// Closes by itself when there is no main camera, player mech or aim point.
		bool open = mode == Mode.Open && main != null && owner != null && owner.aimPoint != null;
		zoomCamera.enabled = open;
		if (open)
		{
			zoomCamera.rect = window;
			// E.g. a 60 degree main view at magnification 4 gives 15 degrees.
			zoomCamera.fieldOfView = main.fieldOfView / magnification;
			zoomCamera.farClipPlane = main.farClipPlane;
			transform.position = main.transform.position;
			Vector3 toAim = owner.aimPoint.position - transform.position;
			// An aim point at the camera gives no direction, so the last rotation is kept.
			if (toAim.sqrMagnitude > 0.0001f)
			{
				transform.rotation = Quaternion.LookRotation(toAim, main.transform.up);
			}
		}
	}
}
