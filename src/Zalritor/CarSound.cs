using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// The car's sounds. A skid replays the skid clip at most every skidInterval seconds, pitched up
	/// with its strength.
	/// </summary>
	public class CarSound : MonoBehaviour {
		public AudioClip skidClip;
		public float skidInterval = 0.25f;

		AudioSource audioSrc;
		float timeOfLastSkid = -100f;

		void Awake() {
			audioSrc = GetComponent<AudioSource>();
		}

		/// <summary>
		/// amount runs from 0 (no skid) to 1 (full skid).
		/// </summary>
		public void Skid(float amount) {
			if (amount <= 0f || !audioSrc || !skidClip) {
				return;
			}
			if (Time.time - timeOfLastSkid < skidInterval) {
				return;
			}
			audioSrc.pitch = 0.8f + amount * 0.4f;
			audioSrc.PlayOneShot(skidClip);
			timeOfLastSkid = Time.time;
		}
	}
}
