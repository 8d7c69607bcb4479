// Stand-in for Unity's SphereCollider (UnityEngine.PhysicsModule), for the host's scenes: a sphere of radius around center.
namespace UnityEngine {
	public class SphereCollider : Collider {
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;

		public override Bounds bounds { get { return sphereBounds(transform, center, radius); } }
	}
}
