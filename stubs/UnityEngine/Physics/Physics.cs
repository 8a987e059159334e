// Stand-in for the Unity engine: Physics queries (rays and lines against the enabled colliders of active objects).
namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static bool queriesHitTriggers = true;
		public static bool queriesHitBackfaces = false;

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, maxDistance, layerMask, out RaycastHit hit);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, maxDistance, layerMask, out hitInfo);
		}

		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, maxDistance, layerMask, out RaycastHit hit);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, maxDistance, layerMask, out hitInfo);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers)
		{
			Vector3 d = end - start;
			return Cast(start, d, d.magnitude, layerMask, out RaycastHit hit);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
		{
			Vector3 d = end - start;
			return Cast(start, d, d.magnitude, layerMask, out hitInfo);
		}

		// The nearest hit among the colliders that the mask and the scene state let through.
		static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			float len = direction.magnitude;
			if (len < Vector3.kEpsilon || !(maxDistance >= 0f)) return false;
			Vector3 dir = direction / len;
			// Shapes are tested against their transforms as they stand at the call, whereas
			// Unity's queries see its physics scene, which can lag behind transform changes until
			// it syncs.
			var all = Collider.all;
			Collider best = null;
			float bestDistance = maxDistance;
			Vector3 bestNormal = Vector3.zero;
			for (int i = all.Count - 1; i >= 0; i--)
			{
				Collider c = all[i];
				if (c == null)
				{
					all.RemoveAt(i);
					continue;
				}
				GameObject go = c.gameObject;
				if (!c.enabled || (object)go == null || !go.activeInHierarchy) continue;
				if (((1 << go.layer) & layerMask) == 0) continue;
				if (c.isTrigger && !queriesHitTriggers) continue;
				if (c.RaycastShape(origin, dir, bestDistance, out float d, out Vector3 n) && ((object)best == null || d < bestDistance))
				{
					best = c;
					bestDistance = d;
					bestNormal = n;
				}
			}
			if ((object)best == null) return false;
			hitInfo = new RaycastHit(best, origin + dir * bestDistance, bestNormal, bestDistance);
			return true;
		}
	}
}
