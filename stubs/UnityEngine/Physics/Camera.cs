// Stand-in for the Unity engine: Camera (perspective projection on Screen or its target texture; looks down +forward).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// Every camera made, for Camera.main; destroyed ones are dropped as it meets them.
		static readonly List<Camera> all = new List<Camera>();

		public Camera() { all.Add(this); }

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				for (int i = 0; i < all.Count; i++)
				{
					Camera c = all[i];
					if (c == null)
					{
						all.RemoveAt(i--);
						continue;
					}
					if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public int cullingMask { get; set; } = -1;
		public float depth { get; set; }
		public bool forceIntoRenderTexture { get; set; }
		public RenderTexture targetTexture { get; set; }

		// Normalized viewport rectangle; what lies outside 0..1 is cut off, as Unity does.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public Rect pixelRect
		{
			get
			{
				float w, h;
				if (targetTexture != null) { w = targetTexture.width; h = targetTexture.height; }
				else { w = Screen.width; h = Screen.height; }
				Rect r = rect;
				float x0 = Mathf.Clamp01(r.xMin), x1 = Mathf.Clamp01(r.xMax);
				float y0 = Mathf.Clamp01(r.yMin), y1 = Mathf.Clamp01(r.yMax);
				return new Rect(x0 * w, y0 * h, Math.Max(0f, x1 - x0) * w, Math.Max(0f, y1 - y0) * h);
			}
		}
		public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
		public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

		float m_Aspect;
		bool m_AspectSet;
		public float aspect
		{
			get
			{
				if (m_AspectSet) return m_Aspect;
				Rect pr = pixelRect;
				return pr.height > 0f ? pr.width / pr.height : 1f;
			}
			set { m_Aspect = value; m_AspectSet = true; }
		}
		public void ResetAspect() { m_AspectSet = false; }

		// Screen x, y in pixels; z is the distance in front of the camera along its forward axis.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			if (Math.Abs(local.z) < 1E-07f) return Vector3.zero;
			float tanHalf = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			float nx = local.x / (local.z * tanHalf * aspect);
			float ny = local.y / (local.z * tanHalf);
			Rect pr = pixelRect;
			return new Vector3(pr.x + (1f + nx) * pr.width * 0.5f, pr.y + (1f + ny) * pr.height * 0.5f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			Rect pr = pixelRect;
			float nx = pr.width > 0f ? (position.x - pr.x) / pr.width * 2f - 1f : 0f;
			float ny = pr.height > 0f ? (position.y - pr.y) / pr.height * 2f - 1f : 0f;
			float tanHalf = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			float z = position.z;
			Vector3 local = new Vector3(nx * z * tanHalf * aspect, ny * z * tanHalf, z);
			return t.position + t.rotation * local;
		}

		// From the near plane through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(near, near - transform.position);
		}
	}
}
