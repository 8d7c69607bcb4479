/*
 * Flies the camera toward the origin while facing it: speed grows while z is negative, then decays
 * 2% per physics step, setting readyForLogo once z passes 10.
 */
using UnityEngine;

class mgMarsCamOrbit : MonoBehaviour {

	public GameObject mars;
	public GameObject flare;

	private Transform tf;
	private float vel = 0;

	[HideInInspector]
	public bool readyForLogo;

	void Start (){
		tf = transform;
	}

	void FixedUpdate (){
		if(tf.position.z < 0) vel+=0.0004f;
		else {
			if(tf.position.z > 10 ) readyForLogo=true;
			vel*=0.98f;
		}
		tf.LookAt(Vector3.zero);
		tf.Translate(vel,0,vel*4, Space.World);
		mars.transform.RotateAroundLocal(new Vector3(0.0f, 1.0f, 0.0f), (0.1f*Time.deltaTime));
	}
		
}
