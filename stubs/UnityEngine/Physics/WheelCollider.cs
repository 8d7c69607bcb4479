// Stand-in for Unity's WheelCollider and WheelHit (UnityEngine.VehiclesModule): GetGroundHit casts down through the wheel;
// each physics step the suspension spring and damper push the attached Rigidbody up off the ground it finds.
using System;

namespace UnityEngine {
	public struct WheelHit {
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float force { get; set; }
	}

	public class WheelCollider : Collider {
		// Unity's defaults for the suspension the game never sets.
		internal float suspensionDistance = 0.3f;
		internal float suspensionSpring = 35000f;
		internal float suspensionDamper = 4500f;

		public float radius { get; set; } = 0.5f;

		public override Bounds bounds { get { return sphereBounds(transform, Vector3.zero, radius); } }

		public bool GetGroundHit(out WheelHit hit) {
			hit = new WheelHit();
			if (!enabled || !gameObject.activeInHierarchy) return false;
			Rigidbody rb = attachedRigidbody;
			Transform own = rb != null ? rb.transform : transform;
			float reach = radius + suspensionDistance;
			// Cast from the wheel's top, or the body's where that is higher, so ground that rises into the wheel or the
			// body, as the body's colliders would meet it, still holds the wheel.
			Vector3 up = transform.up;
			float above = radius;
			foreach (Collider c in own.GetComponentsInChildren<Collider>())
				if (!(c is WheelCollider) && !c.isTrigger) above = Math.Max(above, Vector3.Dot(c.bounds.max - transform.position, up));
			RaycastHit rh;
			if (!Physics.cast(transform.position + up * above, -up, reach + above, -1, own, out rh)) return false;
			hit.collider = rh.collider;
			hit.point = rh.point;
			hit.normal = rh.normal;
			// The spring is at most fully compressed; ground above the wheel's centre is for the bottoming out.
			hit.force = Math.Min(reach + above - rh.distance, reach) * suspensionSpring;
			return true;
		}

		// Called by Physics.Simulate before the bodies integrate: the ground pushes, never pulls.
		internal void suspend() {
			Rigidbody rb = attachedRigidbody;
			if (rb == null || rb.isKinematic || rb.IsSleeping()) return;
			WheelHit hit;
			if (!GetGroundHit(out hit)) return;
			Vector3 up = transform.up;
			float force = hit.force - suspensionDamper * Vector3.Dot(rb.GetPointVelocity(transform.position), up);
			if (force > 0f) rb.AddForce(up * force);
			// Bottoming out: the wheel's centre stops at the ground, as the car's body would on its colliders; a wheel
			// sunk into rising ground lifts the body onto it without flinging it up.
			float gap = Vector3.Dot(transform.position - hit.point, up);
			if (gap < 0f) rb.position += up * -gap;
			gap = Math.Max(gap, 0f);
			float down = -Vector3.Dot(rb.velocity, up);
			if (down * Time.fixedDeltaTime > gap) rb.velocity += up * (down - gap / Time.fixedDeltaTime);
		}
	}
}
