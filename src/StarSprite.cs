using UnityEngine;

public class StarSprite : MonoBehaviour {
	Transform target;
	Transform tf;
	
	void Awake () {
		target = Camera.main.transform;
		tf = transform;
	}
	
	void Update () {
		Vector3 parentPos = tf.parent.position;
		Vector3 parentPosScreen = Camera.main.WorldToScreenPoint(parentPos);
		// Keeps the sprite 2000 units from the camera, along the direction from the camera to the
		// screen round-trip of the parent's position, facing the camera.
		tf.position = Camera.main.transform.position + (Camera.main.ScreenToWorldPoint(parentPosScreen) - Camera.main.transform.position).normalized * 2000f;
		tf.LookAt(target);
	}
}
