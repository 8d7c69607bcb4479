// Stand-in for Unity's MeshCollider (UnityEngine.PhysicsModule): bounded by its mesh (the MeshFilter's while none is set).
namespace UnityEngine {
	public class MeshCollider : Collider {
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }

		public override Bounds bounds {
			get {
				Mesh m = sharedMesh;
				if (m == null) {
					MeshFilter mf = GetComponent<MeshFilter>();
					if (mf != null) m = mf.sharedMesh;
				}
				if (m == null) return base.bounds;
				return worldBounds(transform, m.localBounds.center, m.localBounds.size);
			}
		}
	}
}
