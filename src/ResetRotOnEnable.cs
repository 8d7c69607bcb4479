/*
 * Records the starting rotation in Awake and restores it on every enable and disable, in local or
 * world space according to useLocal.
 */
using UnityEngine;

// sets rotation to original values when disabled or enabled
public class ResetRotOnEnable : MonoBehaviour {
	[SerializeField]
	bool useLocal = true;

	Quaternion origRot;

	void Awake () {
		origRot = ( useLocal ) ? transform.localRotation : transform.rotation;
	}

	void OnEnable () {
		if (useLocal) { transform.localRotation = origRot; }
		else { transform.rotation = origRot; }
	}

	void OnDisable () {
		if (useLocal) { transform.localRotation = origRot; }
		else { transform.rotation = origRot; }
	}
}
