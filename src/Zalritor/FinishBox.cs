/*
 * finish disables every Collider found on this object and its children.
 */
using UnityEngine;

namespace Zalritor {
	public class FinishBox : MonoBehaviour {
		public void finish () {
			foreach (Collider col in GetComponentsInChildren<Collider>()) {
				col.enabled = false;
			}
		}
	}
}
