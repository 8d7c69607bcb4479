// Stand-in for Unity's AudioSource: keeps its pitch and the last one-shot clip (and the last clip played at a point); plays nothing.
namespace UnityEngine {
	public class AudioSource : Behaviour {
		// Host side: the clip PlayOneShot played last.
		public AudioClip lastOneShot { get; private set; }

		public float pitch { get; set; } = 1f;

		public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }

		// Host side: the clip PlayClipAtPoint played last.
		public static AudioClip lastClipAtPoint { get; private set; }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { lastClipAtPoint = clip; }
	}
}
