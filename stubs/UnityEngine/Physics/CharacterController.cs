// Stand-in for Unity's CharacterController (UnityEngine.PhysicsModule): a collider of Unity's default capsule size (radius 0.5, height 2).
namespace UnityEngine {
	public class CharacterController : Collider {
		public override Bounds bounds { get { return worldBounds(transform, Vector3.zero, new Vector3(1f, 2f, 1f)); } }
	}
}
