// Stand-in for Unity's AudioClip: a blank placeholder for a sound.
namespace UnityEngine {
	public sealed class AudioClip : Object {
		// Host side: a blank clip.
		public AudioClip() { }
	}
}
