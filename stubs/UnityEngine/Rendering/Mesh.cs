// Stand-in for the Unity engine: Mesh (vertex data, submesh triangles, normals and bounds) and MeshFilter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		Vector3[] _normals = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		List<int[]> _submeshes = new List<int[]> { new int[0] };
		Bounds _bounds;

		public Mesh() { name = ""; }

		// The getters give copies and the setters take copies, as Unity's.
		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])_normals.Clone(); }
			set { _normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])_uv.Clone(); }
			set { _uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public int vertexCount { get { return _vertices.Length; } }

		public int subMeshCount
		{
			get { return _submeshes.Count; }
			set
			{
				if (value < 0) value = 0;
				while (_submeshes.Count < value) _submeshes.Add(new int[0]);
				if (_submeshes.Count > value) _submeshes.RemoveRange(value, _submeshes.Count - value);
			}
		}

		// All submeshes' triangles; setting makes one submesh.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] s in _submeshes) all.AddRange(s);
				return all.ToArray();
			}
			set
			{
				subMeshCount = 1;
				_submeshes[0] = value == null ? new int[0] : (int[])value.Clone();
				RecalculateBounds();
			}
		}

		public int[] GetTriangles(int submesh)
		{
			if (submesh < 0 || submesh >= _submeshes.Count) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
			return (int[])_submeshes[submesh].Clone();
		}

		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
		{
			if (submesh < 0 || submesh >= _submeshes.Count)
			{
				Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
				return;
			}
			_submeshes[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
			if (calculateBounds) RecalculateBounds();
		}

		public Bounds bounds
		{
			get { return _bounds; }
			set { _bounds = value; }
		}

		// Each vertex gets the normalized sum of the (area weighted) normals of the triangles that use it.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[_vertices.Length];
			foreach (int[] tris in _submeshes)
			{
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					int a = tris[i], b = tris[i + 1], c = tris[i + 2];
					if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
					Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
					n[a] += face;
					n[b] += face;
					n[c] += face;
				}
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			_normals = n;
		}

		/// <summary>
		/// The body is empty, so tangents are never computed here; Unity fills the mesh's tangents
		/// from its normals and UVs.
		/// </summary>
		public void RecalculateTangents() { }

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				_bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = _vertices[0], max = _vertices[0];
			foreach (Vector3 v in _vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			_bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void Clear()
		{
			_vertices = new Vector3[0];
			_normals = new Vector3[0];
			_uv = new Vector2[0];
			_submeshes = new List<int[]> { new int[0] };
			_bounds = new Bounds(Vector3.zero, Vector3.zero);
		}
	}

	public sealed class MeshFilter : Component
	{
		// In this stand-in mesh and sharedMesh are the same object.
		public Mesh sharedMesh;

		public Mesh mesh
		{
			// Unity's getter instead makes a copy of the shared mesh the first time it is read and
			// gives that copy to this filter.
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}
}
