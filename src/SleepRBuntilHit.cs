/*
 * Keeps this rigidbody asleep and fully frozen until hit by something whose root has a Rigidbody,
 * then frees it and shows fx at the contact.
 */
using UnityEngine;

public class SleepRBuntilHit : MonoBehaviour {

	public GameObject fx;
	public float removeAfterSecs;

	Rigidbody rb;

	void Awake () {
		rb = GetComponent<Rigidbody>();
		rb.Sleep();
		rb.constraints = RigidbodyConstraints.FreezeAll;
	}

	void OnCollisionEnter (Collision col) {
		// if is player rigidbody
		if (col.transform.root.GetComponent<Rigidbody>() == null) { return; }
		rb.constraints = RigidbodyConstraints.None;

		if (fx && col.contacts.Length > 0) {
			GameObject fxObj = Instantiate(fx, col.contacts[0].point, Quaternion.identity);
			Destroy(fxObj, 2);
		}
		
		// Zero or less leaves the object in place.
		if (removeAfterSecs > 0) { Destroy(gameObject, removeAfterSecs); }
	} // OnCollisionEnter
}
