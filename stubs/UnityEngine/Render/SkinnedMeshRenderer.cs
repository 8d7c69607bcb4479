// Stand-in for Unity's SkinnedMeshRenderer: a Renderer keeping its off-screen update flag.
namespace UnityEngine {
	public class SkinnedMeshRenderer : Renderer {
		public bool updateWhenOffscreen { get; set; }
	}
}
