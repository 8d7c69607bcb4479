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

	RoadPave roadPave;

	void Awake() {
		s = this;
		roadPave = new RoadPave();
	}

	// lays a spline across the tile along z (ends on the tile's middle line, so the roads of a column meet) and paves it
	public void paveRoads(TerrainManager tm) {
		tm.isBusyBuilding = true;
		roadPave.roadMat = roadMat;
		BezierSpline spline = tm.GetComponent<BezierSpline>();
		if (spline == null) {
			spline = tm.gameObject.AddComponent<BezierSpline>();
		}

		Vector3 size = tm.terrain.terrainData.size;
		Vector3 origin = tm.terrain.transform.position;
		Vector3[] keys = new Vector3[keyPointsPerTile];
		for (int i = 0; i < keys.Length; i++) {
			float along = (float)i / (keys.Length - 1);
			float across = 0.5f;
			if (i > 0 && i < keys.Length - 1) {
				across += Random.Range(-wobble, wobble);
			}
			Vector3 worldPos = origin + new Vector3(across * size.x, 0, along * size.z);
			worldPos.y = tm.getGroundHeight(worldPos);
			keys[i] = tm.transform.InverseTransformPoint(worldPos);
		}
		spline.setKeyPoints(keys);

		RoadPaveProps paveProps = new RoadPaveProps();
		paveProps.terrainManager = tm;
		paveProps.spline = spline;
		paveProps.roadShape = roadShape;
		paveProps.width = width;
		paveProps.splineSteps = splineSteps;
		paveProps.lampDist = lampDist;
		paveProps.connectedTerrains = new TerrainManager[] {
			MapManager.s.getTerrainManagerAtTilePos(new TilePos(tm.tilePos.x, tm.tilePos.z + 1)),
			MapManager.s.getTerrainManagerAtTilePos(new TilePos(tm.tilePos.x, tm.tilePos.z - 1))
		};
		StartCoroutine(roadPave.createRoad(paveProps));
	}
}
}
