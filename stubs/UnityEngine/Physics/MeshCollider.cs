// Stand-in for the Unity engine: MeshCollider (the mesh's front faces, as Unity's raycasts see them).
using System;

namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		Mesh m_SharedMesh;
		bool m_MeshSet;
		// The mesh is baked (copied) at its first use after it is assigned, as Unity bakes it on assignment.
		Mesh m_Baked;
		Vector3[] m_Vertices;
		int[] m_Triangles;
		Bounds m_LocalBounds;

		// Left unset, it is the GameObject's MeshFilter mesh, as Unity takes it when the collider is added.
		public Mesh sharedMesh
		{
			get
			{
				// The MeshFilter is read at the first get, not when the collider is added, so a
				// MeshFilter mesh set before then is taken here, unlike in Unity.
				if (!m_MeshSet && (object)gameObject != null)
				{
					m_MeshSet = true;
					MeshFilter mf = gameObject.GetComponent<MeshFilter>();
					if (mf != null) m_SharedMesh = mf.sharedMesh;
				}
				return m_SharedMesh;
			}
			set
			{
				m_MeshSet = true;
				m_SharedMesh = value;
				m_Baked = null;
			}
		}

		bool Bake()
		{
			Mesh mesh = sharedMesh;
			if (mesh == null) return false;
			if (!ReferenceEquals(mesh, m_Baked))
			{
				m_Baked = mesh;
				m_Vertices = mesh.vertices ?? new Vector3[0];
				m_Triangles = mesh.triangles ?? new int[0];
				m_LocalBounds = new Bounds(m_Vertices.Length > 0 ? m_Vertices[0] : Vector3.zero, Vector3.zero);
				foreach (Vector3 v in m_Vertices) m_LocalBounds.Encapsulate(v);
				Vector3 e = m_LocalBounds.extents;
				float pad = Math.Max(e.x, Math.Max(e.y, e.z)) * 1E-04f + 1E-05f;
				m_LocalBounds.extents = e + new Vector3(pad, pad, pad);
			}
			return m_Triangles.Length >= 3;
		}

		internal override Bounds WorldBounds()
		{
			if (!Bake()) return new Bounds(transform.position, Vector3.zero);
			return TransformBounds(m_LocalBounds.center, m_LocalBounds.size);
		}

		internal override bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			if (!Bake()) return false;
			// In the mesh's space a ray parameter is still the world distance (the map is affine).
			Transform t = transform;
			Vector3 lo = t.InverseTransformPoint(origin);
			Vector3 ld = t.InverseTransformPoint(origin + dir) - lo;
			if (!HitsBox(lo, ld, m_LocalBounds, maxDistance)) return false;
			float best = maxDistance;
			int hitTri = -1;
			Vector3[] v = m_Vertices;
			int[] tri = m_Triangles;
			for (int i = 0; i + 2 < tri.Length; i += 3)
			{
				Vector3 v0 = v[tri[i]];
				Vector3 e1 = v[tri[i + 1]] - v0, e2 = v[tri[i + 2]] - v0;
				Vector3 p = Vector3.Cross(ld, e2);
				float det = Vector3.Dot(e1, p);
				if (det == 0f || (det < 0f && !Physics.queriesHitBackfaces)) continue; // edge-on or back face
				float invDet = 1f / det;
				Vector3 tv = lo - v0;
				float u = Vector3.Dot(tv, p) * invDet;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(tv, e1);
				float w = Vector3.Dot(ld, q) * invDet;
				if (w < 0f || u + w > 1f) continue;
				float s = Vector3.Dot(e2, q) * invDet;
				if (s < 0f || s > best) continue;
				best = s;
				hitTri = i;
			}
			if (hitTri < 0) return false;
			Vector3 w0 = t.TransformPoint(v[tri[hitTri]]);
			Vector3 n = Vector3.Cross(t.TransformPoint(v[tri[hitTri + 1]]) - w0, t.TransformPoint(v[tri[hitTri + 2]]) - w0).normalized;
			if (Vector3.Dot(n, dir) > 0f) n = -n;
			distance = best;
			normal = n;
			return true;
		}

		static bool HitsBox(Vector3 o, Vector3 d, Bounds b, float maxDistance)
		{
			Vector3 lo = b.min, hi = b.max;
			float tmin = 0f, tmax = maxDistance;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1E-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			return true;
		}
	}
}
