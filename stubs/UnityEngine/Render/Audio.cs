// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener. Nothing is heard; a playing source's time
// runs on with the real (unscaled) clock at its pitch and the source stops at the clip's end.
using System;

namespace UnityEngine {
	public enum AudioDataLoadState { Loaded = 2 }

	public sealed class AudioClip : Object {
		private float clipLength;

		internal AudioClip() { }
		internal AudioClip(string name, float length) { this.name = name; clipLength = length; }

		public float length => clipLength;
		// Placeholder clips are held in memory from the start.
		public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
	}

	public sealed class AudioListener : Behaviour { }

	public sealed class AudioSource : Behaviour {
		private const float SampleRate = 44100f;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;

		[NonSerialized] private bool playing;
		[NonSerialized] private float offset;      // clip time at clockStart
		[NonSerialized] private float clockStart;  // unscaled time from which the clip time runs on
		private float pitchValue = 1f;

		private float Elapsed => Math.Max(0f, Time.unscaledTime - clockStart) * pitchValue;

		// Ends the playback once the clip time has passed the clip's length.
		private void Advance() {
			if (playing && (clip == null || offset + Elapsed >= clip.length)) { playing = false; offset = 0f; }
		}

		public bool isPlaying { get { Advance(); return playing; } }

		public float time {
			get { Advance(); return playing ? offset + Elapsed : offset; }
			set { offset = Math.Max(0f, value); clockStart = Time.unscaledTime; }
		}

		public float pitch {
			get => pitchValue;
			set { var t = time; pitchValue = value; time = t; }
		}

		public void Play() => Play(0);

		// The delay is counted in samples at 44.1 kHz.
		public void Play(ulong delay) {
			Advance();
			if (clip == null) return;
			if (offset >= clip.length) offset = 0f;
			playing = true;
			clockStart = Time.unscaledTime + delay / SampleRate;
		}

		public void Pause() {
			var t = time;
			playing = false;
			offset = t;
		}

		public void Stop() {
			playing = false;
			offset = 0f;
		}
	}
}
