using UnityEngine;

public class WorldspaceOnStart : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Detaching keeps the world position, then only this component is removed.
		transform.parent = null;

		Destroy(this);
	}
}
