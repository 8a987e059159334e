// Stand-in for the Unity engine: Canvas (namespace UnityEngine, as Unity) and RenderMode.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public int sortingOrder;
		public float scaleFactor = 1f;
	}
}
