/*
 * Teleports the root of whatever enters this trigger to resetPos.
 */
using UnityEngine;

public class ResetBoundary : MonoBehaviour {
	public Transform resetPos;

	void OnTriggerEnter (Collider col) {
		col.transform.root.position = resetPos.position;
	} // OnTriggerEnter
}
