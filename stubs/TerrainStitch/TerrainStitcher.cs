// Stand-in for the TerrainStitch asset's TerrainStitcher: terrains lying side by side get their shared edge rows set to the average of both sides.
using UnityEngine;

namespace TerrainStitch {
	public class TerrainStitcher {
		public void StitchTerrain(Terrain[] terrains) {
			for (int i = 0; i < terrains.Length; i++) {
				for (int j = i + 1; j < terrains.Length; j++) {
					stitchPair(terrains[i], terrains[j]);
				}
			}
		}

		void stitchPair(Terrain a, Terrain b) {
			if (a == null || b == null) {
				return;
			}
			TerrainData da = a.terrainData;
			TerrainData db = b.terrainData;
			int res = da.heightmapResolution;
			if (db.heightmapResolution != res || res < 2) {
				return;
			}
			Vector3 d = b.transform.position - a.transform.position;
			float w = da.size.x;
			float eps = w * 0.001f;
			bool alongX = Mathf.Abs(d.z) < eps && Mathf.Abs(Mathf.Abs(d.x) - w) < eps;
			bool alongZ = Mathf.Abs(d.x) < eps && Mathf.Abs(Mathf.Abs(d.z) - w) < eps;
			if (!alongX && !alongZ) {
				return;
			}
			if ((alongX && d.x < 0) || (alongZ && d.z < 0)) {
				Terrain t = a;
				a = b;
				b = t;
				da = a.terrainData;
				db = b.terrainData;
			}
			float[,] ha = da.GetHeights(0, 0, res, res);
			float[,] hb = db.GetHeights(0, 0, res, res);
			float ya = a.transform.position.y;
			float yb = b.transform.position.y;
			for (int k = 0; k < res; k++) {
				float worldA;
				float worldB;
				if (alongX) {
					worldA = ya + ha[k, res - 1] * da.size.y;
					worldB = yb + hb[k, 0] * db.size.y;
				} else {
					worldA = ya + ha[res - 1, k] * da.size.y;
					worldB = yb + hb[0, k] * db.size.y;
				}
				float avg = (worldA + worldB) / 2f;
				if (alongX) {
					ha[k, res - 1] = (avg - ya) / da.size.y;
					hb[k, 0] = (avg - yb) / db.size.y;
				} else {
					ha[res - 1, k] = (avg - ya) / da.size.y;
					hb[0, k] = (avg - yb) / db.size.y;
				}
			}
			da.SetHeights(0, 0, ha);
			db.SetHeights(0, 0, hb);
		}
	}
}
