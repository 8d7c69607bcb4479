// Stand-in for Unity's LayerMask over a fixed table of the layer names the game uses.
namespace UnityEngine {
	/// <summary>
	/// Unlike Unity's LayerMask, this one has no GetMask, so masks must be built by shifting
	/// NameToLayer results.
	/// </summary>
	public struct LayerMask {
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Ground", "Player", "Projectile", "TrackWall", "Collider_Road", "UniShape" };
		int mask;

		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int i) { LayerMask m; m.mask = i; return m; }

		public static int NameToLayer(string layerName) {
			for (int i = 0; i < names.Length; i++) if (names[i] != "" && names[i] == layerName) return i;
			return -1;
		}
		public static string LayerToName(int layer) {
			return layer >= 0 && layer < names.Length ? names[layer] : "";
		}
	}
}
