using UnityEngine;

public class Orbit : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		float speed = 1f;
		// Circles at radius 1 in local XZ at one radian per second, keeping the current height.
		float xPos = Mathf.Sin(Time.time * speed);
		float oldY = transform.localPosition.y;
		float zPos = Mathf.Cos(Time.time * speed);
		transform.localPosition = new Vector3(xPos, oldY, zPos);
	}
}
