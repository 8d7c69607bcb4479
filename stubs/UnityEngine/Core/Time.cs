// Stand-in for Unity's Time: advanced deterministically by the host's frame loop.
namespace UnityEngine {
	public static class Time {
		internal static float t, dt, fixedDt = 0.02f, levelLoadTime;
		internal static int frames;

		public static float time { get { return t; } }
		public static float deltaTime { get { return dt; } }
		public static float fixedDeltaTime { get { return fixedDt; } set { fixedDt = value; } }
		public static float timeSinceLevelLoad { get { return t - levelLoadTime; } }
	}
}
