using UnityEngine;

/// <summary>
/// A static class with no state, so callers need no instance.
/// </summary>
public static class MouseWrapper
{
	//moves the cursor to screen pixel (x, y)
	public static void SetMouse(int x, int y)
	{
		Input.SetMousePosition(new Vector3(x, y, 0f));
	}
}
