// Stand-in for Unity's BoxCollider (UnityEngine.PhysicsModule), for the host's scenes: a box of size around center.
namespace UnityEngine {
	public class BoxCollider : Collider {
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds { get { return worldBounds(transform, center, size); } }
	}
}
