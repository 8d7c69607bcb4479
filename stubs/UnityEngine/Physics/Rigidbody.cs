// Stand-in for Unity's Rigidbody (UnityEngine.PhysicsModule): keeps velocity, mass, constraints and sleep state; Physics.Simulate integrates it each fixed step.
using System;

namespace UnityEngine {
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

	public class Rigidbody : Component {
		const int freezePositionX = 2, freezePositionY = 4, freezePositionZ = 8;
		const int freezeRotationX = 16, freezeRotationY = 32, freezeRotationZ = 64;
		// No collider shapes feed an inertia tensor here: the body is taken as a unit cube of its mass.
		const float inertiaPerMass = 1f / 6f;
		/// <summary>
		/// Angular drag is fixed at Unity's default of 0.05 here, while Unity's Rigidbody lets it
		/// be set per body.
		/// </summary>
		const float angularDrag = 0.05f;

		Vector3 vel = Vector3.zero;
		Vector3 angVel = Vector3.zero;
		bool sleeping;

		public float mass { get; set; } = 1f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		public float maxAngularVelocity { get; set; } = 7f;
		public RigidbodyConstraints constraints { get; set; }

		public Vector3 velocity {
			get { return vel; }
			set { vel = value; sleeping = false; }
		}
		public Vector3 angularVelocity {
			get { return angVel; }
			set { angVel = value; sleeping = false; }
		}
		public Vector3 position {
			get { return transform.position; }
			set { transform.position = value; }
		}

		public void Sleep() {
			sleeping = true;
			vel = Vector3.zero;
			angVel = Vector3.zero;
		}
		public bool IsSleeping() { return sleeping; }
		internal void wakeUp() { sleeping = false; }

		public Vector3 GetPointVelocity(Vector3 worldPoint) {
			return vel + Vector3.Cross(angVel, worldPoint - transform.position);
		}

		public void AddForce(Vector3 force) { applyForce(force, ForceMode.Force); }
		public void AddForce(float x, float y, float z) { applyForce(new Vector3(x, y, z), ForceMode.Force); }

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) {
			if (!applyForce(force, mode)) return;
			Vector3 torque = Vector3.Cross(position - transform.position, force);
			float inertia = inertiaPerMass;
			if (mode == ForceMode.Force || mode == ForceMode.Impulse) inertia *= Math.Max(mass, 1e-7f);
			angVel += velocityChange(torque, mode) / inertia;
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) {
			Vector3 centre = transform.position;
			float dist = Vector3.Distance(centre, explosionPosition);
			if (explosionRadius > 0f && dist > explosionRadius) return;
			Vector3 dir = (centre - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
			float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
			applyForce(dir * (explosionForce * falloff), ForceMode.Force);
		}

		// Velocity change a force gives by mode, before dividing by mass where the mode does.
		static Vector3 velocityChange(Vector3 f, ForceMode mode) {
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration) return f * Time.fixedDeltaTime;
			return f;
		}

		bool applyForce(Vector3 f, ForceMode mode) {
			if (isKinematic) return false;
			Vector3 dv = velocityChange(f, mode);
			if (mode == ForceMode.Force || mode == ForceMode.Impulse) dv = dv / Math.Max(mass, 1e-7f);
			vel += dv;
			if (f.sqrMagnitude > 0f) sleeping = false;
			return true;
		}

		bool frozen(int bit) { return ((int)constraints & bit) != 0; }

		internal void integrate(float dt, Vector3 gravity) {
			// No linear drag is applied, which matches Unity only while its drag is left at the
			// default of 0.
			if (useGravity) vel += gravity * dt;
			vel = new Vector3(frozen(freezePositionX) ? 0f : vel.x, frozen(freezePositionY) ? 0f : vel.y, frozen(freezePositionZ) ? 0f : vel.z);
			angVel = angVel * Math.Max(0f, 1f - angularDrag * dt);
			if (angVel.magnitude > maxAngularVelocity) angVel = angVel.normalized * maxAngularVelocity;
			angVel = new Vector3(frozen(freezeRotationX) ? 0f : angVel.x, frozen(freezeRotationY) ? 0f : angVel.y, frozen(freezeRotationZ) ? 0f : angVel.z);
			Transform t = transform;
			t.position = t.position + vel * dt;
			float speed = angVel.magnitude;
			if (speed > 0f) t.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angVel / speed) * t.rotation;
		}
	}
}
