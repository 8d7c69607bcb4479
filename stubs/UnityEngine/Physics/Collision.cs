// Stand-in for Unity's Collision and ContactPoint (UnityEngine.PhysicsModule): what Physics hands to OnCollisionEnter/Stay/Exit.
namespace UnityEngine {
	public struct ContactPoint {
		Vector3 contactPoint;

		internal ContactPoint(Vector3 point) { contactPoint = point; }

		public Vector3 point { get { return contactPoint; } }
	}

	public class Collision {
		Collider other;
		ContactPoint[] contactPoints;

		// A collision with the collider `collider`, touching at `point`.
		internal Collision(Collider collider, Vector3 point) {
			other = collider;
			contactPoints = new ContactPoint[] { new ContactPoint(point) };
		}

		public Collider collider { get { return other; } }
		public ContactPoint[] contacts { get { return contactPoints; } }
		public Transform transform {
			get {
				if (other == null) return null;
				Rigidbody rb = other.attachedRigidbody;
				return rb != null ? rb.transform : other.transform;
			}
		}
	}
}
