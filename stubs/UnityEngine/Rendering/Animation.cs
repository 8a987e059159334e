// Stand-in for the Unity engine: legacy Animation, AnimationState and AnimationClip; Sample applies curves to transforms.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public sealed class AnimationClip : Object
	{
		public bool legacy;
		public WrapMode wrapMode = WrapMode.Default;
		public float frameRate = 60f;

		// Curves of one transform property (localPosition, localRotation, localScale, localEulerAngles), by component.
		internal sealed class Group
		{
			public string path;
			public int kind;
			public AnimationCurve[] curves = new AnimationCurve[4];
		}

		internal readonly List<Group> groups = new List<Group>();

		public AnimationClip() { name = ""; }

		// Last key time over all curves.
		public float length
		{
			get
			{
				float len = 0f;
				foreach (Group g in groups)
					foreach (AnimationCurve c in g.curves)
						if (c != null && c.length > 0) len = Math.Max(len, c.lastTime);
				return len;
			}
		}

		// Takes "localPosition.x", "m_LocalPosition.x", "localRotation.w", "localScale.y", "localEulerAngles.z"...
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			// Only the transform properties listed above are kept, and the type argument is
			// ignored. Unity's SetCurve can also animate fields of other components.
			if (propertyName == null) return;
			int dot = propertyName.LastIndexOf('.');
			if (dot < 0) return;
			string prop = propertyName.Substring(0, dot).ToLowerInvariant();
			if (prop.StartsWith("m_")) prop = prop.Substring(2);
			int kind;
			if (prop == "localposition") kind = 0;
			else if (prop == "localrotation") kind = 1;
			else if (prop == "localscale") kind = 2;
			else if (prop.StartsWith("localeulerangles")) kind = 3;
			else return;
			int comp = "xyzw".IndexOf(propertyName.Substring(dot + 1).ToLowerInvariant());
			if (comp < 0 || propertyName.Length - dot != 2 || (comp == 3 && kind != 1)) return;
			string path = relativePath ?? "";
			Group grp = groups.Find(x => x.path == path && x.kind == kind);
			if (grp == null)
			{
				if (curve == null) return;
				grp = new Group { path = path, kind = kind };
				groups.Add(grp);
			}
			grp.curves[comp] = curve;
		}
	}

	public sealed class AnimationState
	{
		public bool enabled;
		public float weight;
		public float time;
		public float speed = 1f;
		public WrapMode wrapMode;
		public string name;
		public AnimationClip clip { get; internal set; }

		public float length { get { return clip != null ? clip.length : 0f; } }

		public float normalizedTime
		{
			get { float len = length; return len > 0f ? time / len : 0f; }
			set { time = value * length; }
		}

		internal float SampleTime()
		{
			float len = length;
			if (len <= 0f) return 0f;
			WrapMode mode = wrapMode == WrapMode.Default && clip != null ? clip.wrapMode : wrapMode;
			if (mode == WrapMode.Loop)
			{
				float t = time % len;
				return t < 0f ? t + len : t;
			}
			if (mode == WrapMode.PingPong)
			{
				float t = time % (2f * len);
				if (t < 0f) t += 2f * len;
				return t > len ? 2f * len - t : t;
			}
			return Math.Max(0f, Math.Min(len, time));
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public WrapMode wrapMode = WrapMode.Default;
		List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name]
		{
			get { return states.Find(s => s.name == name); }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			// The legacy flag is not checked here, while Unity refuses a clip that is not marked
			// legacy and logs an error.
			if (clip == null) throw new NullReferenceException();
			AnimationState state = this[newName];
			if (state == null)
			{
				state = new AnimationState { name = newName };
				states.Add(state);
			}
			state.clip = clip;
			state.wrapMode = clip.wrapMode;
			if (this.clip == null) this.clip = clip;
		}

		public IEnumerator GetEnumerator() { return states.GetEnumerator(); }

		sealed class Acc
		{
			public Transform target;
			public int kind;
			public float[] sum = new float[4];
			public float weight;
			public float[] first;
		}

		// Applies the enabled states' curves at their time. States animating the same property are averaged by
		// weight (all equally when every weight is 0); rotations are blended as quaternions and normalized.
		public void Sample()
		{
			// Unity advances the time of playing states and applies them every frame on its own.
			// Here nothing moves until the caller sets the time and calls Sample.
			List<AnimationState> active = states.FindAll(s => s.enabled && s.clip != null);
			if (active.Count == 0) return;
			bool equal = true;
			foreach (AnimationState s in active)
				if (s.weight > 0f) equal = false;
			List<Acc> accs = new List<Acc>();
			Dictionary<string, Transform> found = new Dictionary<string, Transform>();
			foreach (AnimationState s in active)
			{
				float w = equal ? 1f : s.weight;
				if (w <= 0f) continue;
				float t = s.SampleTime();
				foreach (AnimationClip.Group g in s.clip.groups)
				{
					Transform target;
					if (!found.TryGetValue(g.path, out target)) found[g.path] = target = Find(g.path);
					if (target == null) continue;
					float[] v = Current(target, g.kind);
					for (int c = 0; c < 4; c++)
						if (g.curves[c] != null && g.curves[c].length > 0) v[c] = g.curves[c].Evaluate(t);
					Acc acc = accs.Find(a => a.target == target && a.kind == g.kind);
					if (acc == null)
					{
						acc = new Acc { target = target, kind = g.kind, first = v };
						accs.Add(acc);
					}
					float sign = 1f;
					if (g.kind == 1 && v[0] * acc.first[0] + v[1] * acc.first[1] + v[2] * acc.first[2] + v[3] * acc.first[3] < 0f) sign = -1f;
					for (int c = 0; c < 4; c++) acc.sum[c] += sign * w * v[c];
					acc.weight += w;
				}
			}
			foreach (Acc acc in accs)
			{
				float[] v = acc.sum;
				for (int c = 0; c < 4; c++) v[c] /= acc.weight;
				switch (acc.kind)
				{
					case 0: acc.target.localPosition = new Vector3(v[0], v[1], v[2]); break;
					case 1:
						float m = (float)Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2] + v[3] * v[3]);
						if (m > 1e-6f) acc.target.localRotation = new Quaternion(v[0] / m, v[1] / m, v[2] / m, v[3] / m);
						break;
					case 2: acc.target.localScale = new Vector3(v[0], v[1], v[2]); break;
					case 3: acc.target.localEulerAngles = new Vector3(v[0], v[1], v[2]); break;
				}
			}
		}

		static float[] Current(Transform t, int kind)
		{
			switch (kind)
			{
				case 0: { Vector3 p = t.localPosition; return new[] { p.x, p.y, p.z, 0f }; }
				case 1: { Quaternion q = t.localRotation; return new[] { q.x, q.y, q.z, q.w }; }
				case 2: { Vector3 s = t.localScale; return new[] { s.x, s.y, s.z, 0f }; }
				default: { Vector3 e = t.localEulerAngles; return new[] { e.x, e.y, e.z, 0f }; }
			}
		}

		// A path of child names under this transform, "" for the transform itself.
		Transform Find(string path)
		{
			Transform t = transform;
			if (string.IsNullOrEmpty(path)) return t;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t)
				{
					if (child.name == part) { next = child; break; }
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}
	}
}
