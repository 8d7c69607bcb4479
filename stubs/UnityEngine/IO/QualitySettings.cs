// Stand-in for Unity's QualitySettings: the six default quality levels (Very Low .. Ultra, starting at Ultra); changing level applies its LOD bias and shadow distance.
namespace UnityEngine {
	public static class QualitySettings {
		static readonly float[] levelLodBias = { 0.3f, 0.4f, 0.7f, 1f, 1.5f, 2f };
		static readonly float[] levelShadowDistance = { 15f, 20f, 20f, 40f, 70f, 150f };
		static int level = 5;
		static float bias = levelLodBias[5];
		static float shadows = levelShadowDistance[5];

		public static int GetQualityLevel() {
			return level;
		}

		public static void IncreaseLevel() {
			if (level < levelLodBias.Length - 1) setLevel(level + 1);
		}

		public static void DecreaseLevel() {
			if (level > 0) setLevel(level - 1);
		}

		static void setLevel(int index) {
			level = index;
			bias = levelLodBias[index];
			shadows = levelShadowDistance[index];
		}

		public static float lodBias {
			get { return bias; }
			set { bias = value; }
		}

		public static float shadowDistance {
			get { return shadows; }
			set { shadows = value; }
		}
	}
}
