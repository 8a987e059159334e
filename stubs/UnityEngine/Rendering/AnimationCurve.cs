// Stand-in for the Unity engine: AnimationCurve (Hermite between keys, clamped outside) and Keyframe.
using System;
using System.Linq;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			inTangent = 0f;
			outTangent = 0f;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		// Keys are kept sorted by time.
		public Keyframe[] keys
		{
			get { return (Keyframe[])_keys.Clone(); }
			set { _keys = value == null ? new Keyframe[0] : value.OrderBy(k => k.time).ToArray(); }
		}

		public Keyframe this[int index] { get { return _keys[index]; } }

		public int length { get { return _keys.Length; } }

		internal float lastTime { get { return _keys.Length > 0 ? _keys[_keys.Length - 1].time : 0f; } }

		public int AddKey(Keyframe key)
		{
			foreach (Keyframe k in _keys)
				if (k.time == key.time) return -1;
			Keyframe[] arr = new Keyframe[_keys.Length + 1];
			_keys.CopyTo(arr, 0);
			arr[_keys.Length] = key;
			keys = arr;
			return Array.IndexOf(_keys, key);
		}

		/// <summary>
		/// The tangents are left at zero, so the key is flat. Unity's AddKey(time, value) computes
		/// smooth tangents for the new key instead.
		/// </summary>
		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }

		// Replaces the key at index and returns where it lands once sorted.
		public int MoveKey(int index, Keyframe key)
		{
			// Here a key may land on the same time as another key. Unity's MoveKey instead keeps
			// the old key's time when a key already exists at key.time.
			Keyframe[] arr = (Keyframe[])_keys.Clone();
			arr[index] = key;
			int[] order = Enumerable.Range(0, arr.Length).OrderBy(i => arr[i].time).ToArray();
			_keys = order.Select(i => arr[i]).ToArray();
			return Array.IndexOf(order, index);
		}

		public float Evaluate(float time)
		{
			int n = _keys.Length;
			if (n == 0) return 0f;
			if (time <= _keys[0].time) return _keys[0].value;
			if (time >= _keys[n - 1].time) return _keys[n - 1].value;
			int lo = 0, hi = n - 1;
			while (hi - lo > 1)
			{
				int mid = (lo + hi) / 2;
				if (_keys[mid].time <= time) lo = mid; else hi = mid;
			}
			Keyframe a = _keys[lo], b = _keys[hi];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}
	}
}
