// Stand-in for the Unity engine: UnityEngine.SceneManagement (src only imports it).
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get { return "Main"; } }
		public bool isLoaded { get { return true; } }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() { return new Scene(); }
	}
}
