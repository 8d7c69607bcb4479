/*
 * recoilTurret pushes recoilTF back by recoilDist along its own back axis. Update then eases it
 * toward the rest position stored in Awake.
 */
using UnityEngine;

namespace Zalritor {
	public class GunTurret : MonoBehaviour {
		public Transform aimDummyTF;
		public Transform recoilTF;
		public float recoilDist = 0.5f;
		public float recoilReturnSpeed = 10f;

		Vector3 restPos;

		void Awake () {
			if (recoilTF) restPos = recoilTF.localPosition;
		}

		public void recoilTurret () {
			if (!recoilTF) return;
			recoilTF.localPosition = restPos + recoilTF.localRotation * Vector3.back * recoilDist;
		}

		void Update () {
			if (!recoilTF) return;
			// The factor is deltaTime times speed: 0.016 × 10 closes 0.16 of the gap each frame.
			recoilTF.localPosition = Vector3.Lerp(recoilTF.localPosition, restPos, Time.deltaTime * recoilReturnSpeed);
		}
	}
}
