// Stand-in for Unity's MeshRenderer: the Renderer of a MeshFilter's mesh.
namespace UnityEngine {
	public class MeshRenderer : Renderer {
	}
}
