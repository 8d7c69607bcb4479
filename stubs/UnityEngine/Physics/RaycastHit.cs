// Stand-in for Unity's RaycastHit (UnityEngine.PhysicsModule): the hit a Physics.Raycast fills.
namespace UnityEngine {
	public struct RaycastHit {
		Collider hitCollider;
		internal Vector3 normal;
		internal float distance;

		public Vector3 point { get; set; }
		public Collider collider { get { return hitCollider; } }

		internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance) {
			hitCollider = collider;
			this.point = point;
			this.normal = normal;
			this.distance = distance;
		}
	}
}
