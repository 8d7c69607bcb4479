using System.Collections.Generic;
using UnityEngine;

namespace Renvofen {
public class TerraGen : MonoBehaviour {
	public static TerraGen s;

	// density of each grid point that has been dug into; untouched points are solid (1); a block at a point dug into is removed
	public Dictionary<Vector3, float> densities = new Dictionary<Vector3, float>();

	void Awake() {
		s = this;
	}

	public void subtractDensity(Vector3 pos, float radius, float amount) {
		int r = Mathf.CeilToInt(radius);
		Vector3 center = new Vector3(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z));
		for (int x = -r; x <= r; x++) {
			for (int y = -r; y <= r; y++) {
				for (int z = -r; z <= r; z++) {
					Vector3 p = center + new Vector3(x, y, z);
					float d = Vector3.Distance(p, pos);
					if (d > radius) {
						continue;
					}
					float density;
					if (!densities.TryGetValue(p, out density)) {
						density = 1;
					}
					densities[p] = Mathf.Max(0, density - amount * (1 - d / radius));
					if (density == 1 && densities[p] < 1 && UniCraft.s.getSolidBlock(p) != null) {
						ChunkManager.s.removeBlockAt(p, true);
					}
				}
			}
		}
	}
}
}
