// Stand-in for Unity's Light: keeps its type, intensity and spot angle; lights nothing.
namespace UnityEngine {
	public enum LightType { Directional = 1, Point = 2 }

	public class Light : Behaviour {
		public LightType type { get; set; } = LightType.Point;
		public float intensity { get; set; } = 1f;
		public float spotAngle { get; set; } = 30f;
	}
}
