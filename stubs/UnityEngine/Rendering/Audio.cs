// Stand-in for the Unity engine: AudioClip keeps its samples; AudioSource plays nothing, its play state follows Time.time.
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public sealed class AudioClip : Object
	{
		float[] data = new float[0];

		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }

		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		AudioClip() { }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
			if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
			if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
			return new AudioClip
			{
				name = name,
				samples = lengthSamples,
				channels = channels,
				frequency = frequency,
				data = new float[lengthSamples * channels]
			};
		}

		// offsetSamples counts sample frames; data is interleaved by channel.
		public bool SetData(float[] data, int offsetSamples)
		{
			if (data == null || offsetSamples < 0) return false;
			int start = offsetSamples * channels;
			if (start > this.data.Length) return false;
			Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
			return true;
		}

		public bool GetData(float[] data, int offsetSamples)
		{
			if (data == null || offsetSamples < 0) return false;
			int start = offsetSamples * channels;
			if (start > this.data.Length) return false;
			// Reading past the clip's end copies only the samples that are left. Unity's GetData
			// wraps round and reads the rest from the clip's start.
			Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
			return true;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public float pitch = 1f;
		public float spatialBlend;
		public float dopplerLevel = 1f;
		public bool bypassEffects;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

		bool _playing;
		AudioClip _playingClip;
		float _playEnd;
		float _oneShotEnd = float.NegativeInfinity;

		// Playing from Play until the clip's length (over the pitch) has passed; a looping source until Stop.
		public bool isPlaying
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy) return false;
				float now = Time.time;
				if (_playing && _playingClip != null && (loop || now < _playEnd)) return true;
				return now < _oneShotEnd;
			}
		}

		public void Play() { Play(0UL); }

		// The delay is in samples at 44.1 kHz, as Unity's.
		public void Play(ulong delay)
		{
			_playing = clip != null;
			_playingClip = clip;
			if (clip != null) _playEnd = Time.time + delay / 44100f + Duration(clip);
		}

		public void Stop()
		{
			_playing = false;
			_oneShotEnd = float.NegativeInfinity;
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			_oneShotEnd = Math.Max(_oneShotEnd, Time.time + Duration(clip));
		}

		float Duration(AudioClip c)
		{
			float p = Math.Abs(pitch);
			return p > 0f ? c.length / p : float.PositiveInfinity;
		}

		// Plays nothing and creates nothing.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}
}
