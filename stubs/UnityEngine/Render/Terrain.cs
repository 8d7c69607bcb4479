// Stand-in for Unity's Terrain: keeps its TerrainData and detail settings; SampleHeight reads the heightmap; draws nothing.
// CreateTerrainGameObject gives it its TerrainCollider, as Unity's does.
namespace UnityEngine {
	public class Terrain : Behaviour {
		public TerrainData terrainData { get; set; }
		public bool castShadows { get; set; } = true;
		public bool drawTreesAndFoliage { get; set; } = true;
		public float basemapDistance { get; set; } = 1000f;
		public float detailObjectDensity { get; set; } = 1f;
		public float detailObjectDistance { get; set; } = 80f;
		public float heightmapPixelError { get; set; } = 5f;
		public float treeBillboardDistance { get; set; } = 50f;
		public float treeDistance { get; set; } = 5000f;

		public static GameObject CreateTerrainGameObject(TerrainData assignTerrain) {
			GameObject go = new GameObject("Terrain");
			go.AddComponent<Terrain>().terrainData = assignTerrain;
			go.AddComponent<TerrainCollider>().terrainData = assignTerrain;
			return go;
		}

		// The terrain's height under worldPosition, relative to the terrain's own position.
		public float SampleHeight(Vector3 worldPosition) {
			if (terrainData == null) return 0f;
			Vector3 local = worldPosition - transform.position;
			Vector3 size = terrainData.size;
			float u = size.x != 0f ? local.x / size.x : 0f;
			float v = size.z != 0f ? local.z / size.z : 0f;
			return terrainData.interpolatedHeight(u, v);
		}
	}
}
