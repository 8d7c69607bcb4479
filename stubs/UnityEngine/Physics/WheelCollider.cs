// Stand-in for Unity's WheelCollider and WheelHit (UnityEngine.VehiclesModule): GetGroundHit casts down from the wheel centre.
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

		public float radius { get; set; } = 0.5f;

		public override Bounds bounds { get { return sphereBounds(transform, Vector3.zero, radius); } }

		public bool GetGroundHit(out WheelHit hit) {
			hit = new WheelHit();
			if (!enabled || !gameObject.activeInHierarchy) return false;
			Rigidbody rb = attachedRigidbody;
			Transform own = rb != null ? rb.transform : transform;
			float reach = radius + suspensionDistance;
			RaycastHit rh;
			if (!Physics.cast(transform.position, -transform.up, reach, -1, own, out rh)) return false;
			hit.collider = rh.collider;
			hit.point = rh.point;
			hit.normal = rh.normal;
			hit.force = (reach - rh.distance) * suspensionSpring;
			return true;
		}
	}
}
