// Stand-in for Unity's MeshFilter: holds the mesh a renderer draws; reading mesh makes an empty one when none is set.
namespace UnityEngine {
	public sealed class MeshFilter : Component {
		public Mesh sharedMesh { get; set; }

		public Mesh mesh {
			get {
				if (sharedMesh == null) sharedMesh = new Mesh();
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}
}
