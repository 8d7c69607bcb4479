/*
 * A body that floats while abducted: startGettingAbducted turns gravity off and
 * stopGettingAbducted turns it back on.
 */
using UnityEngine;

namespace Zalritor {
	[RequireComponent(typeof(Rigidbody))]
	public class Victim : MonoBehaviour {
		[HideInInspector] public Transform tf;
		[HideInInspector] public Rigidbody rb;

		void Awake () {
			tf = transform;
			rb = GetComponent<Rigidbody>();
		}

		public void startGettingAbducted () {
			rb.useGravity = false;
		}

		public void stopGettingAbducted () {
			rb.useGravity = true;
		}
	}
}
