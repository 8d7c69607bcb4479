// Stand-in for MapMagic's Chunk (MapMagic 1.x asset): one terrain tile; generate() makes its Terrain, fills its heights from seeded noise, its splat map with its first layer, and announces it.
using UnityEngine;

namespace MapMagic {
	public class Chunk {
		public class Results {
		}

		public Coord coord;
		public bool pinned;
		public bool locked;
		public Terrain terrain;
		internal MapMagic mapMagic;
		internal bool generated;

		/// <summary>
		/// This stub runs to the end within this one call. MapMagic's own chunks generate through
		/// their generator graph and can run on worker threads.
		/// </summary>
		internal void generate() {
			MapMagic mm = mapMagic;
			if (terrain == null) {
				GameObject obj = Terrain.CreateTerrainGameObject(new TerrainData());
				obj.name = "Terrain " + coord.x + "," + coord.z;
				obj.transform.parent = mm.transform;
				terrain = obj.GetComponent<Terrain>();
			}
			terrain.transform.position = mm.transform.position + new Vector3(coord.x * mm.terrainSize, 0, coord.z * mm.terrainSize);

			MapMagic.raisePrepareStarted(terrain, this);

			locked = true;
			int res = mm.resolution;
			TerrainData data = terrain.terrainData;
			data.heightmapResolution = res;
			data.size = new Vector3(mm.terrainSize, mm.terrainHeight, mm.terrainSize);
			float[,] heights = new float[res, res];
			float step = (float)mm.terrainSize / (res - 1);
			for (int z = 0; z < res; z++) {
				for (int x = 0; x < res; x++) {
					float wx = coord.x * mm.terrainSize + x * step;
					float wz = coord.z * mm.terrainSize + z * step;
					heights[z, x] = Noise.fractal(mm.seed, wx / mm.noiseSize, wz / mm.noiseSize);
				}
			}
			data.SetHeights(0, 0, heights);
			data.alphamapResolution = res - 1;
			data.splatPrototypes = mm.splatPrototypes;
			if (data.alphamapLayers > 0) {
				float[,,] splat = new float[res - 1, res - 1, data.alphamapLayers];
				for (int z = 0; z < res - 1; z++) {
					for (int x = 0; x < res - 1; x++) splat[z, x, 0] = 1;
				}
				data.SetAlphamaps(0, 0, splat);
			}
			locked = false;
			generated = true;

			MapMagic.raiseApplyCompleted(terrain, this);
		}

		public override string ToString() {
			return "Chunk " + coord + (locked ? " locked" : "");
		}
	}
}
