/*
 * Destroys this object after lifeTime seconds, less when far from the main camera.
 */
using UnityEngine;

public class WaitForDestroy : MonoBehaviour {

	public bool relativeToDistance = true;
	public float lifeTime = 2;

	void Awake () {
		if (relativeToDistance) {
			float dist = Vector3.Magnitude(transform.position - Camera.main.transform.position);
			
			if (dist > 40) {
				// At 1000 units, a lifeTime of 2 becomes 1.9.
				lifeTime -= dist * 0.0001f;
			}

			if (lifeTime < 1) {
				lifeTime = 0;
			}
		}

		Destroy(gameObject, lifeTime);
	} // Awake
}
