// Stand-in for the Unity engine: Random (one seeded generator, as Unity's).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }

		// In [0, 1], both ends included.
		public static float value { get { return (float)(rng.Next(0, 16777217) / 16777216.0); } }

		// Max included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// Max excluded; min when equal; in (max, min] when max < min, as Unity.
		public static int Range(int min, int max)
		{
			if (min < max) return min + (int)(rng.NextInt64((long)max - min));
			if (min > max) return min - (int)(rng.NextInt64((long)min - max));
			return min;
		}
	}
}
