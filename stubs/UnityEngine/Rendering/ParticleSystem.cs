// Stand-in for the Unity engine: ParticleSystem (play state and main module settings, no particles).
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool _playing;
		float _playStart;
		float _duration = 5f;
		bool _loop = true;
		MinMaxGradient _startColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));

		// A non-looping system stops by itself once its duration has passed.
		public bool isPlaying
		{
			get { return _playing && (_loop || Time.time < _playStart + _duration); }
		}

		public void Play(bool withChildren = true)
		{
			if (!isPlaying) _playStart = Time.time;
			_playing = true;
		}

		public void Stop(bool withChildren = true)
		{
			_playing = false;
		}

		public MainModule main { get { return new MainModule(this); } }

		// Writes straight into its system, as Unity's module structs do.
		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) { this.system = system; }

			public float duration
			{
				get { return system._duration; }
				set { system._duration = value; }
			}

			public bool loop
			{
				get { return system._loop; }
				set { system._loop = value; }
			}

			public MinMaxGradient startColor
			{
				get { return system._startColor; }
				set { system._startColor = value; }
			}
		}

		public struct MinMaxGradient
		{
			public Color color;

			public MinMaxGradient(Color color) { this.color = color; }

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}
	}
}
