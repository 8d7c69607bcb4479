// Stand-in for MapMagic's main component (MapMagic 1.x asset): holds the world settings and chunks, generates one pending chunk a frame
// (around the main camera within generateRange while generateInfinite) and raises OnPrepareStarted / OnApplyCompleted around each.
using System.Collections.Generic;
using UnityEngine;

namespace MapMagic {
	public class MapMagic : MonoBehaviour {
		public delegate void ChangeEvent(Terrain terrain, Chunk chunk);

		public static event ChangeEvent OnPrepareStarted;
		public static event ChangeEvent OnApplyCompleted;

		public static MapMagic instance;

		public int terrainSize = 1000;
		public int resolution = 129;
		public int seed = 12345;
		public int terrainHeight = 200;
		public int generateRange = 350;
		public bool generateInfinite = true;
		public ChunkGrid<Chunk> chunks = new ChunkGrid<Chunk>();
		public GeneratorsAsset gens = new GeneratorsAsset();
		// The layers its splat output paints each tile with; the first covers the whole tile.
		public SplatPrototype[] splatPrototypes = new SplatPrototype[0];

		internal float noiseSize = 400;

		void Awake() {
			instance = this;
		}

		void OnDestroy() {
			if (instance == this) {
				instance = null;
			}
		}

		void Update() {
			if (generateInfinite && Camera.main != null) {
				Vector3 camPos = Camera.main.transform.position - transform.position;
				int minX = Mathf.FloorToInt((camPos.x - generateRange) / terrainSize);
				int maxX = Mathf.FloorToInt((camPos.x + generateRange) / terrainSize);
				int minZ = Mathf.FloorToInt((camPos.z - generateRange) / terrainSize);
				int maxZ = Mathf.FloorToInt((camPos.z + generateRange) / terrainSize);
				if ((maxX - minX + 1) * (maxZ - minZ + 1) <= 64) {
					for (int x = minX; x <= maxX; x++) {
						for (int z = minZ; z <= maxZ; z++) {
							chunks.Create(new Coord(x, z), this, false);
						}
					}
				}
			}

			foreach (Chunk chunk in new List<Chunk>(chunks.grid.Values)) {
				if (!chunk.generated) {
					chunk.generate();
					break;
				}
			}
		}

		internal static void raisePrepareStarted(Terrain terrain, Chunk chunk) {
			if (OnPrepareStarted != null) {
				OnPrepareStarted(terrain, chunk);
			}
		}

		internal static void raiseApplyCompleted(Terrain terrain, Chunk chunk) {
			if (OnApplyCompleted != null) {
				OnApplyCompleted(terrain, chunk);
			}
		}
	}
}
