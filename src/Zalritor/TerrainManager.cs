/*
 * Holds one terrain tile's state and edits its ground. allHeights caches the heightmap and is
 * filled by applyTerrainDataToHeights; conformTerrain and push do nothing until it is filled, then
 * edit the cache and write all of it back. Road splines are BezierSpline components on this
 * GameObject, which paintRoadAndPlantTrees and placeTrees read to paint the road layer and keep
 * trees clear of it. setMeOnGround snaps an object to the ground and remembers it, so
 * applySolidHeights(true) can snap it again after the heights change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MapMagic;

namespace Zalritor {
public class TerrainManager : MonoBehaviour {
	[HideInInspector] public TilePos tilePos;
	[HideInInspector] public Terrain terrain;
	[HideInInspector] public Chunk chunk;
	[HideInInspector] public Renvofen.TerrainProto tp;
	/// <summary>
	/// Normalised heights from 0 to 1 of the terrain's height, indexed [z, x] as
	/// TerrainData.GetHeights returns them.
	/// </summary>
	[HideInInspector] public float[,] allHeights;
	[HideInInspector] public GameObject roadObj;
	[HideInInspector] public float[] edgeBankingAngles = new float[] { RoadPave.notAssigned, RoadPave.notAssigned };
	[HideInInspector] public int paveDir = 1;

	/// <summary>
	/// Set by ProcRoad.paveRoads and cleared in finishedPavingRoads. TerrainPair.stitch waits while
	/// it is set, and push does nothing.
	/// </summary>
	[HideInInspector] public bool isBusyBuilding;
	[HideInInspector] public bool buildingCompleted;
	[HideInInspector] public bool containsRoad;
	[HideInInspector] public bool hasPavedRoads;

	List<GameObject> setMeOnGroundObjs = new List<GameObject>();

	static int treesPerType = 12;
	static float treeRoadClearance = 25;
	static int roadSplatNum = 1;

	public void init(Terrain terrain, Chunk chunk) {
		this.terrain = terrain;
		this.chunk = chunk;
		tilePos = MapManager.s.getTilePosFor(terrain.transform);
		tp = new Renvofen.TerrainProto();
		Zone[] zones = MapManager.s.zones;
		if (zones != null && zones.Length > 0) {
			// Tiles with the same absolute value of x + z share a zone: tile (2, -5) with 2 zones
			// gives 3 % 2 = 1.
			tp.zone = zones[Mathf.Abs(tilePos.x + tilePos.z) % zones.Length];
		}
	}

	public static void fillPaintSplat(Terrain terrain, int splatNum) {
		TerrainData data = terrain.terrainData;
		// If the terrain lacks the layer, the splat map is left unchanged.
		if (splatNum >= data.alphamapLayers) {
			return;
		}
		int res = data.alphamapResolution;
		// A new array is all zeros, so this layer gets full weight everywhere and every other
		// layer gets none.
		float[,,] splat = new float[res, res, data.alphamapLayers];
		for (int z = 0; z < res; z++) {
			for (int x = 0; x < res; x++) {
				splat[z, x, splatNum] = 1;
			}
		}
		data.SetAlphamaps(0, 0, splat);
	}

	public void applyTerrainDataToHeights() {
		int res = terrain.terrainData.heightmapResolution;
		// Must run before conformTerrain or push. It must run again after anything writes the
		// TerrainData directly, as TerrainPair.stitch does.
		allHeights = terrain.terrainData.GetHeights(0, 0, res, res);
	}

	public void applySolidHeights(bool flush) {
		terrain.terrainData.SetHeights(0, 0, allHeights);
		if (flush) {
			// Remembered objects are snapped again, because the ground under them may have moved.
			applySetMeOnGroundObjs();
		}
	}

	public void stitchTerrainWithNeighbors() {
		// Only the four edge neighbours are queued; corner tiles are not.
		TilePos[] neighbors = {
			new TilePos(tilePos.x - 1, tilePos.z),
			new TilePos(tilePos.x + 1, tilePos.z),
			new TilePos(tilePos.x, tilePos.z - 1),
			new TilePos(tilePos.x, tilePos.z + 1)
		};
		foreach (TilePos neighborPos in neighbors) {
			TerrainManager neighbor = MapManager.s.getTerrainManagerAtTilePos(neighborPos);
			if (neighbor != null && neighbor != this) {
				MapManager.s.queueTerrainPairToStitch(new TerrainPair(this, neighbor));
			}
		}
	}

	// the road layer under every spline, as wide as the road; then the zone's trees clear of it
	public void paintRoadAndPlantTrees() {
		TerrainData data = terrain.terrainData;
		if (roadSplatNum < data.alphamapLayers) {
			int res = data.alphamapResolution;
			int layers = data.alphamapLayers;
			float[,,] splat = data.GetAlphamaps(0, 0, res, res);
			Vector3 origin = terrain.transform.position;
			// Alphamap cell size. It is taken from size.x for both axes, so the tile is treated as
			// square.
			float cell = data.size.x / res;
			// Cells on each side of a sample: width 12 on a 200-unit tile at res 128 gives cell
			// 1.5625 and radius ceil(3.84) = 4, so each sample stamps a 9 by 9 square of cells.
			int radius = Mathf.CeilToInt(ProcRoad.s.width / 2 / cell);
			foreach (BezierSpline spline in gameObject.GetComponents<BezierSpline>()) {
				if (spline.points.Length < 4) {
					continue;
				}
				// About two samples per cell along the straight distance between the spline's
				// ends: 200 units at cell 1.5625 gives 257 steps. A wobbling road is longer, so
				// its samples lie a little further apart.
				int steps = Mathf.CeilToInt(Vector3.Distance(spline.GetPoint(0), spline.GetPoint(1)) * 2 / cell) + 1;
				for (int i = 0; i <= steps; i++) {
					Vector3 p = spline.GetPoint(i / (float)steps) - origin;
					int cx = Mathf.FloorToInt(p.x / cell);
					int cz = Mathf.FloorToInt(p.z / cell);
					for (int z = Mathf.Max(0, cz - radius); z <= Mathf.Min(res - 1, cz + radius); z++) {
						for (int x = Mathf.Max(0, cx - radius); x <= Mathf.Min(res - 1, cx + radius); x++) {
							for (int l = 0; l < layers; l++) {
								// Setting the road layer to 1 and every other layer to 0 keeps
								// each cell's weights summing to 1.
								splat[z, x, l] = l == roadSplatNum ? 1 : 0;
							}
						}
					}
				}
			}
			data.SetAlphamaps(0, 0, splat);
		}
		placeTrees();
	}

	public void placeTrees() {
		if (tp == null || tp.zone == null || tp.zone.trees.Length == 0) {
			return;
		}
		Vector3 size = terrain.terrainData.size;
		Vector3 origin = terrain.transform.position;
		BezierSpline[] splines = gameObject.GetComponents<BezierSpline>();
		// Makes a fixed number of tries, treesPerType per prefab, so 3 prefabs give 36 tries. A
		// try too near a road is dropped, not retried, so tiles with roads get fewer trees.
		int count = treesPerType * tp.zone.trees.Length;
		for (int i = 0; i < count; i++) {
			Vector3 pos = origin + new Vector3(Random.value * size.x, 0, Random.value * size.z);
			if (isNearRoad(splines, pos)) {
				continue;
			}
			GameObject prefab = tp.zone.trees[Random.Range(0, tp.zone.trees.Length)];
			if (prefab == null) {
				continue;
			}
			GameObject tree = Instantiate(prefab, pos, Quaternion.identity);
			// Trees are parented to the tile, so setVisible and removeChildren cover them.
			tree.transform.parent = transform;
			setMeOnGround(tree);
		}
	}

	bool isNearRoad(BezierSpline[] splines, Vector3 pos) {
		foreach (BezierSpline spline in splines) {
			// Takes 33 samples per spline, at t = 0, 1/32 and so on up to 1. Distance is measured
			// in the horizontal plane only, and splines with fewer than four points are ignored.
			for (int i = 0; i <= 32 && spline.points.Length >= 4; i++) {
				Vector3 p = spline.GetPoint(i / 32f);
				if (new Vector2(p.x - pos.x, p.z - pos.z).magnitude < treeRoadClearance) {
					return true;
				}
			}
		}
		return false;
	}

	public void applySetMeOnGroundObjs() {
		// Walks backwards so RemoveAt does not skip the next entry. Unity's null check also
		// catches destroyed objects.
		for (int i = setMeOnGroundObjs.Count - 1; i >= 0; i--) {
			if (setMeOnGroundObjs[i] == null) {
				setMeOnGroundObjs.RemoveAt(i);
			} else {
				putOnGround(setMeOnGroundObjs[i]);
			}
		}
	}

	// the tile's road, lamps and trees are built hidden and shown together
	public void setVisible(bool visible) {
		terrain.enabled = visible;
		for (int i = 0; i < transform.childCount; i++) {
			transform.GetChild(i).gameObject.SetActive(visible);
		}
		// includeInactive is true, so renderers under children that are being switched on are
		// found too.
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) {
			r.enabled = visible;
		}
	}

	public void removeChildren() {
		transform.RemoveChildren();
		// The list is cleared along with the children, so no removed object is snapped again.
		setMeOnGroundObjs.Clear();
		roadObj = null;
	}

	public void setMeOnGround(GameObject obj) {
		// Registering an object twice keeps one entry, but the object is snapped on every call.
		if (!setMeOnGroundObjs.Contains(obj)) {
			setMeOnGroundObjs.Add(obj);
		}
		putOnGround(obj);
	}

	void putOnGround(GameObject obj) {
		Vector3 pos = obj.transform.position;
		pos.y = getGroundHeight(pos);
		obj.transform.position = pos;
	}

	// world height of the ground under pos
	public float getGroundHeight(Vector3 pos) {
		// SampleHeight is relative to the terrain's position, so the terrain's y is added.
		return terrain.transform.position.y + terrain.SampleHeight(pos);
	}

	public void finishedPavingRoads() {
		containsRoad = true;
		hasPavedRoads = true;
		// Clears the flag set in ProcRoad.paveRoads, so stitching and push can run on this tile,
		// then reports the tile to MapManager.
		isBusyBuilding = false;
		MapManager.s.mapMagicApplyCompleted(terrain, chunk);
	}

	public void conformTerrain(MeshCollider col, BezierSpline spline, bool exact, bool blend, bool isRoadBed) {
		conformTerrain(col, exact, blend);
		if (isRoadBed) {
			containsRoad = true;
		}
	}

	// heightmap points under the collider's mesh take its height; blend only moves them halfway there
	public void conformTerrain(MeshCollider col, bool exact, bool blend) {
		if (col == null || col.sharedMesh == null || allHeights == null) {
			return;
		}
		Vector3[] verts = col.sharedMesh.vertices;
		int[] tris = col.sharedMesh.triangles;
		for (int i = 0; i < verts.Length; i++) {
			verts[i] = col.transform.TransformPoint(verts[i]);
		}
		TerrainData data = terrain.terrainData;
		Vector3 origin = terrain.transform.position;
		int res = allHeights.GetLength(0);
		// res samples span the whole tile, so the spacing between them is size / (res - 1).
		float cellX = data.size.x / (res - 1);
		float cellZ = data.size.z / (res - 1);

		for (int t = 0; t + 2 < tris.Length; t += 3) {
			Vector3 a = verts[tris[t]] - origin;
			Vector3 b = verts[tris[t + 1]] - origin;
			Vector3 c = verts[tris[t + 2]] - origin;
			// The triangle's bounding box in heightmap samples, clamped to the map. Vertices were
			// made relative to the terrain origin first.
			int minX = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x)) / cellX));
			int maxX = Mathf.Min(res - 1, Mathf.CeilToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x)) / cellX));
			int minZ = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.z, Mathf.Min(b.z, c.z)) / cellZ));
			int maxZ = Mathf.Min(res - 1, Mathf.CeilToInt(Mathf.Max(a.z, Mathf.Max(b.z, c.z)) / cellZ));
			// Determinant of the barycentric weights seen from above. A triangle with almost no
			// area from above, such as a vertical wall, is skipped.
			float det = (b.z - c.z) * (a.x - c.x) + (c.x - b.x) * (a.z - c.z);
			if (Mathf.Abs(det) < 0.000001f) {
				continue;
			}
			for (int z = minZ; z <= maxZ; z++) {
				for (int x = minX; x <= maxX; x++) {
					float px = x * cellX;
					float pz = z * cellZ;
					float wa = ((b.z - c.z) * (px - c.x) + (c.x - b.x) * (pz - c.z)) / det;
					float wb = ((c.z - a.z) * (px - c.x) + (a.x - c.x) * (pz - c.z)) / det;
					float wc = 1 - wa - wb;
					// A sample outside the triangle has a negative weight. Where triangles
					// overlap, the later one wins.
					if (wa < 0 || wb < 0 || wc < 0) {
						continue;
					}
					// The interpolated height as a fraction of the terrain height: 150 on a
					// 600-high terrain gives 0.25, and blending with an old 0.15 gives 0.2. exact
					// turns blending off.
					float h = Mathf.Clamp01((wa * a.y + wb * b.y + wc * c.y) / data.size.y);
					if (blend && !exact) {
						h = (allHeights[z, x] + h) / 2f;
					}
					allHeights[z, x] = h;
				}
			}
		}
		data.SetHeights(0, 0, allHeights);
	}

	// dents (amount < 0) or raises the ground around pos, radius in heightmap cells
	public IEnumerator push(Vector3 pos, float amount, int radius) {
		// Does nothing while the cache is empty or while the tile is being built.
		if (allHeights == null || isBusyBuilding) {
			yield break;
		}
		TerrainData data = terrain.terrainData;
		Vector3 local = pos - terrain.transform.position;
		int res = allHeights.GetLength(0);
		int cx = Mathf.RoundToInt(local.x / data.size.x * (res - 1));
		int cz = Mathf.RoundToInt(local.z / data.size.z * (res - 1));
		for (int z = cz - radius; z <= cz + radius; z++) {
			for (int x = cx - radius; x <= cx + radius; x++) {
				if (x < 0 || z < 0 || x >= res || z >= res) {
					continue;
				}
				float d = Mathf.Sqrt((x - cx) * (x - cx) + (z - cz) * (z - cz));
				if (d > radius) {
					continue;
				}
				// amount is in normalised height and falls off linearly: the full amount at the
				// centre, amount / (radius + 1) at distance radius. With radius 3 and amount
				// -0.01, the rim gets -0.0025; results are clamped to 0..1.
				allHeights[z, x] = Mathf.Clamp01(allHeights[z, x] + amount * (1 - d / (radius + 1)));
			}
		}
		data.SetHeights(0, 0, allHeights);
		// Writes the heights at once, then waits a frame. Remembered objects are not snapped again
		// here.
		yield return null;
	}
}
}
