// Stand-in for the engine's sound types (UnityEngine: AudioSource, AudioClip). Nothing is heard: a source holds
// its clip and settings and tracks its play state on the loop's unscaled clock (a clip of length 0, as the blank
// placeholders are, ends at once unless looping).
namespace UnityEngine {
	public class AudioClip : Object {
		public float length;
		public int samples, channels = 1, frequency = 44100;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float pitch = 1f;
		public bool loop, mute, playOnAwake = true;
		float volumeValue = 1f;
		bool playing, paused;
		float startedAt, offset;

		public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }
		float position { get { return offset + (paused ? 0f : (Time.unscaledTime - startedAt) * Mathf.Abs(pitch)); } }
		public float time {
			get { float p = position; return clip == null || clip.length <= 0f ? 0f : loop ? p % clip.length : Mathf.Min(p, clip.length); }
		}
		public bool isPlaying {
			get { return playing && !paused && (loop || (clip != null && position < clip.length)); }
		}

		public void Play() { playing = true; paused = false; offset = 0f; startedAt = Time.unscaledTime; }
		public void Stop() { playing = false; paused = false; offset = 0f; }
		public void Pause() { if (playing && !paused) { offset = position; paused = true; } }
		public void UnPause() { if (paused) { paused = false; startedAt = Time.unscaledTime; } }
		/// <summary>Plays a clip over this source's sound; changes nothing here.</summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}
