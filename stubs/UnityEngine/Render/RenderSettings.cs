// Stand-in for Unity's RenderSettings: the scene's fog settings, kept as state; each scene load starts from the defaults.
namespace UnityEngine {
	public static class RenderSettings {
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogStartDistance { get; set; } = 0f;
		public static float fogEndDistance { get; set; } = 300f;

		internal static void Reset() {
			fog = false;
			fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
			fogStartDistance = 0f;
			fogEndDistance = 300f;
		}
	}
}
