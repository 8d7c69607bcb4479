/*
 * Lays out one terrain tile's roads. paveRoads chooses a straight road or a crossing from the
 * tile's row. laySpline adds the wobbling spline a road follows to the tile's GameObject, and
 * roadProps packs the shared settings for RoadPave. paveRoads needs the RoadPave made in Awake,
 * and it marks the tile busy.
 */
using System.Collections;
using UnityEngine;

namespace Zalritor {
public class ProcRoad : MonoBehaviour {
	public static ProcRoad s;

	[HideInInspector] public bool hasSetCarPos;

	public Material roadMat;
	public AnimationCurve roadShape;
	public int keyPointsPerTile = 5;
	public float wobble = 0.15f;
	public float width = 12;
	public int splineSteps = 64;
	public float lampDist = 60;
	public float isectSize = 40;

	RoadPave roadPave;

	void Awake() {
		s = this;
		roadPave = new RoadPave();
	}

	// a road along z across the tile (ends on the tile's middle line, so the roads of a column meet); on every third
	// row a road along x crosses it at an intersection in the middle of the tile
	public void paveRoads(TerrainManager tm) {
		tm.isBusyBuilding = true;
		roadPave.roadMat = roadMat;
		Vector3 size = tm.terrain.terrainData.size;
		Vector3 centre = tm.terrain.transform.position + new Vector3(size.x / 2, 0, size.z / 2);
		centre.y = tm.getGroundHeight(centre);

		// C# keeps the sign of a remainder, but multiples of 3 still give 0, so rows -3, 0 and 3
		// get crossings and rows -1 or 4 get a plain road.
		if (tm.tilePos.z % 3 != 0) {
			RoadPaveProps paveProps = roadProps(tm, laySpline(tm, centre + Vector3.back * size.z / 2, centre + Vector3.forward * size.z / 2));
			paveProps.connectedTerrains = new TerrainManager[] {
				MapManager.s.getTerrainManagerAtTilePos(new TilePos(tm.tilePos.x, tm.tilePos.z + 1)),
				MapManager.s.getTerrainManagerAtTilePos(new TilePos(tm.tilePos.x, tm.tilePos.z - 1))
			};
			StartCoroutine(roadPave.createRoad(paveProps));
			return;
		}

		StartCoroutine(paveCrossing(tm, centre, size));
	}

	IEnumerator paveCrossing(TerrainManager tm, Vector3 centre, Vector3 size) {
		// Waits one frame first; a tile destroyed in the meantime compares equal to null, and then
		// nothing is built.
		yield return null;
		if (tm == null) {
			yield break;
		}
		Intersection isect = new Intersection(centre, tm, isectSize, roadShape, 1, roadMat);
		MapManager.s.addMapNode(isect);
		foreach (Vector3 dir in MapNode.ConnectionDirs) {
			// edge is where an arm meets the tile border and near is the crossing's rim: size 200
			// and isectSize 40 with dir (1,0,0) put them 100 and 20 units east of the centre.
			Vector3 edge = centre + Vector3.Scale(dir, size) / 2;
			Vector3 near = centre + dir * isectSize / 2;
			MapNode.Dir side = isect.addConnection(new Intersection(edge, tm, 0, roadShape, 1, roadMat));
			// Arms with dir.x + dir.z > 0 run outward and the others run inward, so every spline
			// runs toward higher x or z.
			BezierSpline spline = dir.x + dir.z > 0 ? laySpline(tm, near, edge) : laySpline(tm, edge, near);
			isect.replaceConnectedRoad(side, roadPave.createIsectRoad(roadProps(tm, spline)));
		}
		roadPave.createIntersection(isect);
		tm.finishedPavingRoads();
	}

	BezierSpline laySpline(TerrainManager tm, Vector3 from, Vector3 to) {
		BezierSpline spline = tm.gameObject.AddComponent<BezierSpline>();
		// Horizontal and perpendicular to the road, with the road's length times wobble: a
		// 200-unit road with wobble 0.15 lets inner key points shift up to 30 units.
		Vector3 across = Vector3.Cross(Vector3.up, to - from) * wobble;
		Vector3[] keys = new Vector3[keyPointsPerTile];
		for (int i = 0; i < keys.Length; i++) {
			// keyPointsPerTile must be at least 2. The two end points are never shifted, so
			// neighbouring roads meet.
			Vector3 worldPos = Vector3.Lerp(from, to, (float)i / (keys.Length - 1));
			if (i > 0 && i < keys.Length - 1) {
				worldPos += across * Random.Range(-1f, 1f);
			}
			worldPos.y = tm.getGroundHeight(worldPos);
			keys[i] = tm.transform.InverseTransformPoint(worldPos);
		}
		spline.setKeyPoints(keys);
		return spline;
	}

	RoadPaveProps roadProps(TerrainManager tm, BezierSpline spline) {
		RoadPaveProps paveProps = new RoadPaveProps();
		paveProps.terrainManager = tm;
		paveProps.spline = spline;
		paveProps.roadShape = roadShape;
		paveProps.width = width;
		paveProps.splineSteps = splineSteps;
		paveProps.lampDist = lampDist;
		// A zone missing from the list gives -1, which Max turns into 0.
		paveProps.zoneID = Mathf.Max(0, System.Array.IndexOf(MapManager.s.zones, tm.tp.zone));
		return paveProps;
	}
}
}
