// Stand-in for Unity's AudioSource: keeps its pitch and the last one-shot clip; plays nothing.
namespace UnityEngine {
	public class AudioSource : Behaviour {
		internal AudioClip lastOneShot;

		public float pitch { get; set; } = 1f;

		public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}
}
