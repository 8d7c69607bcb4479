/*
 * Spins the object each frame by axisSpeed degrees per second per axis.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {

	public Vector3 axisSpeed;

	void Update () { 
		transform.Rotate (axisSpeed * Time.deltaTime);
	}
}
