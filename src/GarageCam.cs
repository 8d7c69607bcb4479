/*
 * Eases the main camera toward targetPosition, each physics step covering deltaTime*0.2 of the
 * remaining gap, so it slows as it nears.
 */
using UnityEngine;

public class GarageCam : MonoBehaviour {

	private Transform camT;
	public Vector3 targetPosition = new Vector3(-2,5, -10);

	// Use this for initialization
	void Start () {
		camT = Camera.main.transform;
	}
	
	void FixedUpdate () {
		camT.position = Vector3.Lerp(camT.position, targetPosition, Time.deltaTime*0.2f);
	}
}
