// Stand-in for the engine's sound types (UnityEngine: AudioSource, AudioClip). Nothing is heard: a source holds
// its clip and settings.
namespace UnityEngine {
	public class AudioClip : Object { }

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float pitch = 1f;
		float volumeValue = 1f;

		public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }

		public void Play() { }
		public void Stop() { }
		public void Pause() { }
	}
}
