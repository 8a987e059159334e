// Stand-in for the Unity engine: renderers (materials and bounds kept, nothing drawn), trails and gradients.
using System;

namespace UnityEngine
{
	public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }

	public enum LineAlignment { View = 0, TransformZ = 1 }

	public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] _materials = new Material[0];

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set
			{
				Material[] m = _materials.Length > 0 ? (Material[])_materials.Clone() : new Material[1];
				m[0] = value;
				_materials = m;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone(); }
			set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// As in Unity, material/materials give this renderer's own copies, made on first use.
		public Material material
		{
			get
			{
				if (_materials.Length == 0) return null;
				OwnInstance(0);
				return _materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < _materials.Length; i++) OwnInstance(i);
				return (Material[])_materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		void OwnInstance(int i)
		{
			Material m = _materials[i];
			if (m == null || ReferenceEquals(m.instanceOwner, this)) return;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			copy.instanceOwner = this;
			Material[] arr = (Material[])_materials.Clone();
			arr[i] = copy;
			_materials = arr;
		}

		// World box of the MeshFilter's mesh bounds through the transform; a point at the position without a mesh.
		public Bounds bounds
		{
			get
			{
				MeshFilter mf = GetComponent<MeshFilter>();
				Mesh mesh = mf != null ? mf.sharedMesh : null;
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds b = mesh.bounds;
				Vector3 c = b.center, e = b.size * 0.5f;
				Vector3 min = Vector3.zero, max = Vector3.zero;
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = transform.TransformPoint(new Vector3(
						c.x + ((i & 1) == 0 ? -e.x : e.x),
						c.y + ((i & 2) == 0 ? -e.y : e.y),
						c.z + ((i & 4) == 0 ? -e.z : e.z)));
					if (i == 0) { min = p; max = p; continue; }
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
		public float startWidth = 1f;
		public float endWidth = 1f;
		public float time = 5f;
		public LineTextureMode textureMode = LineTextureMode.Stretch;
		public LineAlignment alignment = LineAlignment.View;
		public Gradient colorGradient = new Gradient();
		public bool emitting = true;

		/// <summary>
		/// Does nothing, since this stub keeps no trail points; Unity's Clear removes all the
		/// points the trail has laid down so far.
		/// </summary>
		public void Clear() { }
	}

	public class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderMode renderMode = ParticleSystemRenderMode.Billboard;
		public Mesh mesh;
		public Material trailMaterial;
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	public class Gradient
	{
		GradientColorKey[] _colorKeys = { new GradientColorKey(new Color(1f, 1f, 1f, 1f), 0f), new GradientColorKey(new Color(1f, 1f, 1f, 1f), 1f) };
		GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])_colorKeys.Clone(); }
			set { _colorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone(); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])_alphaKeys.Clone(); }
			set { _alphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone(); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}
	}
}
