// Stand-in for Unity's WheelCollider and WheelHit (UnityEngine.VehiclesModule): GetGroundHit casts down through the wheel;
// each physics step the suspension spring and damper push the attached Rigidbody up off the ground it finds.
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
			RaycastHit rh;
			// Cast from the wheel's top, so a wheel sunk into rising ground still finds it.
			if (!Physics.cast(transform.position + transform.up * radius, -transform.up, reach + radius, -1, own, out rh)) return false;
			hit.collider = rh.collider;
			hit.point = rh.point;
			hit.normal = rh.normal;
			hit.force = (reach + radius - rh.distance) * suspensionSpring;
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
			// Bottoming out: the wheel's centre stops at the ground, as the car's body would on its colliders.
			float gap = radius + suspensionDistance - hit.force / suspensionSpring;
			float down = -Vector3.Dot(rb.velocity, up);
			if (down * Time.fixedDeltaTime > gap) rb.velocity += up * (down - gap / Time.fixedDeltaTime);
		}
	}
}
