// Stand-in for Unity's TrailRenderer: keeps its trail settings; draws nothing.
namespace UnityEngine {
	public class TrailRenderer : Renderer {
		public float time { get; set; } = 5f;
		public float minVertexDistance { get; set; } = 0.1f;
		public float widthMultiplier { get; set; } = 1f;

		public void Clear() { }
	}
}
