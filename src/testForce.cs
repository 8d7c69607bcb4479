/*
 * Pushes the Rigidbody with impulse dir each physics step, applied at position plus offset.
 */
using UnityEngine;

public class testForce : MonoBehaviour {

	public Vector3 dir;
	public Vector3 offset;


	// Use this for initialization
	void Start () {
	
	}
	
	void FixedUpdate () {
		GetComponent<Rigidbody>().AddForceAtPosition(dir, transform.position + offset, ForceMode.Impulse);
	}
}
