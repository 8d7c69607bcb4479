/*
 * In FixedUpdate, each body registered through addRigidbody is pulled toward the planet centre and
 * slowed by a drag term. The player body set by assignPlayerRB can take its gravity direction from
 * a gravity zone and gets friction that depends on height. With rotateUnderPlayer set, Update
 * translates the planet by the player's per-frame movement and rolls it by the matching arc angle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
public class mgPlanet : MonoBehaviour {
	public float mass = 1500000000f;
	public float radius = 20000f;
	public bool rotateUnderPlayer;
	public bool gravityEnabled;
	public float atmosphereHeight = 200f;
	[Range(0f, 1f)]
	public float atmosphereDensity = 0.1f;
	[HideInInspector]
	public float waterRadius;
	[System.NonSerialized]
	public float playerFrict;

	Rigidbody playerRB;
	float G = 6.67408f;
	Game g;
	[HideInInspector]
	public Transform planetTransform;
	List<Rigidbody> rbs;
	Vector3 prevPlayerPos;
	Vector3 origPlayerPos;

	void Awake () {
		g = Game.s;
		planetTransform = transform;
		rbs = new List<Rigidbody>();
	}
	
	void Start () {
		prevPlayerPos = g.client.tf.position;
		origPlayerPos = g.client.tf.position;
	}

	public void assignPlayerRB (Rigidbody _rb) {
		playerRB = _rb;
	}

	void doRotateUnderPlayer () {
		var playerPos = g.client.tf.position;
		float dist = (playerPos - planetTransform.position).magnitude;
		var move2D = (playerPos - prevPlayerPos).ClampY0();
		planetTransform.Translate(move2D, Space.World);
		var rollAxis = Vector3.Cross(move2D.normalized, Vector3.up);
		// The arc angle is the movement length divided by the distance to the centre, in radians,
		// converted to degrees. Moving 10 units at distance 20000 gives about 0.029 degrees.
		float angle = (move2D.magnitude / dist) * Mathf.Rad2Deg;
		planetTransform.RotateAround(planetTransform.position, rollAxis, angle);
		prevPlayerPos = g.client.tf.position;
	}

	public Vector3 getUpDir (Vector3 pos) {
		return (pos - planetTransform.position).normalized;
	}

	public void addRigidbody (Rigidbody rb) {
		if (rbs.Contains(rb)) return;
		rbs.Add(rb);
	}

	public void removeRigidbody (Rigidbody rb) {
		rbs.Remove(rb);
	}

	void Update () {
		if (rotateUnderPlayer) {
			doRotateUnderPlayer();
		}
	}

	void FixedUpdate () {
		if (!gravityEnabled) return;
		Vector3 planetPos = planetTransform.position;
		foreach (Rigidbody rb in rbs) {
			// Destroyed bodies stay in the list until removeRigidbody is called, and are skipped
			// here.
			if (rb == null) continue;
			if (rb.IsSleeping()) continue;
			Vector3 objectToPlanet = rb.position - planetPos;
			var grav = -objectToPlanet.normalized;
			float force = 0;
			// The force uses the surface radius rather than the body's distance, so it is constant
			// outside the radius. Inside, it shrinks linearly: a body at half the radius gets half
			// the force.
			force = G * (mass * rb.mass / radius / radius);
			if (objectToPlanet.magnitude <= radius) {
				force *= objectToPlanet.magnitude / radius;
			}
			if (playerRB == rb && g.client.drivingCar.inGravZone) {
				grav = -g.client.drivingCar.inGravZone.up.normalized;
			}
			rb.AddForce(grav * force);

			if (playerRB == rb) {
				if (atmosphereDensity > 0f) {
					float dist = g.client.drivingCar.distToPlanetSeaLevel;
					// Friction is 1 at sea level and falls to 0 at atmosphereHeight. A distance of
					// 50 with a height of 200 gives 0.75, and with density 0.1 the velocity is
					// multiplied by 0.99925 each step.
					playerFrict = Mathf.Clamp01(1f - dist / atmosphereHeight);
					if (playerFrict > 0) rb.velocity *= 1f - playerFrict * atmosphereDensity * 0.01f;
				}
			}
			else rb.velocity *= 1 - atmosphereDensity * 0.1f;
		}
	}
}
}
