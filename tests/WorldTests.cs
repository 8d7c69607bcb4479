/*
 * Builds the road map through RoadScenes or by loading its scene, lets MapMagic generate tiles,
 * and checks what MapManager, the tile TerrainManagers, road paving, the Optimizer and the LOD
 * controller produce as frames run. Tiles are looked up by TilePos through the shared mm field,
 * which each test sets by building the map. Roads are found as named children of a tile, and their
 * course through the tile's BezierSpline components. Static game choices and quality settings are
 * set before a build and restored in finally blocks wherever a test changes them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Zalritor;

// The road map generated, paved and run by the frame loop: MapManager, map nodes, RoadPave, Optimizer, LodController.
public class WorldTests : EngineTest {
	/// <summary>
	/// Set by buildRoadMap or taken from MapManager.s; tile() depends on it.
	/// </summary>
	MapManager mm;

	// the last test's map is gone as a scene unload leaves it: its MapManager no longer hears MapMagic
	public WorldTests() {
		// ReferenceEquals is used because Unity's == reports a destroyed object as null, and the
		// leftover instance must still be reached to call its private OnDisable.
		if (!ReferenceEquals(MapManager.s, null)) {
			typeof(MapManager).GetMethod("OnDisable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MapManager.s, null);
		}
	}

	void buildRoadMap(RoadType roadType, Action tweak = null) {
		Game.isSinglePlayer = true;
		Game.playMode = PlayMode.Race;
		Game.arenaMode = ArenaMode.None;
		Game.chosenPhase = 1;
		Game.chosenCarNum = 1;
		// The seed and any tweak are applied inside the build, so the log reports seed 7; the test
		// then waits up to 100 frames for the car to be placed.
		Host.Build(() => {
			mm = RoadScenes.buildRoadMap(roadType);
			mm.randomSeed = 7;
			if (tweak != null) tweak();
		});
		Assert.True(Host.RunUntil(() => ProcRoad.s.hasSetCarPos, 100));
	}

	TerrainManager tile(int x, int z) {
		return mm.getTerrainManagerAtTilePos(new TilePos(x, z));
	}

	static List<GameObject> children(TerrainManager tm, string name) {
		List<GameObject> list = new List<GameObject>();
		foreach (Transform t in tm.transform) if (t.name == name) list.Add(t.gameObject);
		return list;
	}

	static float distToRoad(TerrainManager tm, Vector3 pos) {
		float best = float.MaxValue;
		foreach (BezierSpline spline in tm.gameObject.GetComponents<BezierSpline>()) {
			// Samples each spline at 1001 evenly spaced t values and keeps the nearest, so the
			// result can exceed the true distance by up to half a sample spacing.
			for (int i = 0; i <= 1000; i++) best = Mathf.Min(best, Vector3.Distance(spline.GetPoint(i / 1000f), pos));
		}
		return best;
	}

	[Fact]
	public void RoadMapGeneratesItsTilePavesTheCrossingAndPlacesTheCarOnTheRoad() {
		// chosenMapID 1 is set only around the build and reset in finally, so later tests don't
		// inherit it.
		Host.Build(() => new GameObject("ClientData").AddComponent<ClientData>());
		ClientData.chosenMapID = 1;
		try {
			buildRoadMap(RoadType.Set);
		} finally {
			ClientData.chosenMapID = 0;
		}
		Assert.Contains("Random seed=7", Host.log);
		Assert.Equal(2700, MapMagic.MapMagic.instance.terrainSize);
		Assert.Equal(9, Host.AllComponents<Terrain>().Count);

		TerrainManager tm = tile(0, 0);
		// The first tile holds four road meshes on Collider_Road tagged Concrete, plus a crossing
		// that uses ProcRoad's road material and the same mesh for drawing and collision.
		Assert.True(tm.containsRoad && tm.hasPavedRoads && tm.buildingCompleted && !tm.isBusyBuilding);
		Assert.Equal(4, children(tm, "Road").Count);
		foreach (GameObject road in children(tm, "Road")) {
			Assert.Equal(LayerMask.NameToLayer("Collider_Road"), road.layer);
			Assert.Equal("Concrete", road.tag);
			Assert.True(road.GetComponent<MeshRenderer>().enabled);
		}
		Assert.Same(ProcRoad.s.roadMat, children(tm, "Road-Intersection")[0].GetComponent<MeshRenderer>().material);
		GameObject crossing = children(tm, "Road-Intersection")[0];
		Assert.Same(crossing.GetComponent<MeshFilter>().sharedMesh, crossing.GetComponent<MeshCollider>().sharedMesh);
		Assert.NotEmpty(children(tm, "Lamp(Clone)"));

		mgCar car = Game.s.client.drivingCar;
		// A point 10 below the car must lie within 2 of a spline, and StartGame must be logged
		// exactly once.
		Assert.InRange(distToRoad(tm, car.tf.position - Vector3.up * 10), 0, 2);
		Assert.Single(Host.log.FindAll(l => l == "GameManagerRace:StartGame()"));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheSingleRoadTilesRaceFinishesAtItsCrossing() {
		Game.isSinglePlayer = true;
		Game.chosenPhase = 1;
		Game.chosenCarNum = 1;
		RoadScenes.register();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Roads");
		Host.Frame();
		// drive() is called every frame until the first-place message is logged, for up to 5000
		// frames.
		Assert.True(Host.RunUntil(delegate {
			RaceTests.drive();
			return Host.log.Contains("inform: You finished 1st place!");
		}, 5000));
	}

	[Fact]
	public void MapNodesAreKeyedWithoutHeightAndTheCrossingFilesItsRoadsByDirection() {
		buildRoadMap(RoadType.Set);
		TerrainManager tm = tile(0, 0);
		Vector3 centre = new Vector3(1200, 0, 1200);
		// Lookups ignore height: a position 50 above or 3 below the centre still finds the
		// crossing.
		Intersection isect = mm.getNodeAtPos(centre + Vector3.up * 50) as Intersection;
		Assert.NotNull(isect);
		Assert.True(mm.nodeExistsAt(centre + Vector3.down * 3));
		Assert.True(mm.nodeExistsWithinRange(isect.pos + Vector3.right * 45, 10, 0));
		Assert.False(mm.nodeExistsWithinRange(isect.pos + Vector3.right * 55, 10, 0));

		// A second building at the same x and z, 1 higher, does not displace the first; the lookup
		// still returns home.
		MapBuilding home = new MapBuilding(centre + Vector3.forward * 100, null, 1, tm);
		new MapBuilding(centre + Vector3.forward * 100 + Vector3.up, null, 2, tm);
		Assert.Same(home, mm.getNodeAtPos(centre + Vector3.forward * 100));

		// Each direction slot holds a neighbouring crossing more than 1000 away along the matching
		// axis.
		Assert.True(isect.connectedSects[(int)MapNode.Dir.Left].pos.x < centre.x - 1000);
		Assert.True(isect.connectedSects[(int)MapNode.Dir.Right].pos.x > centre.x + 1000);
		Assert.True(isect.connectedSects[(int)MapNode.Dir.Back].pos.z < centre.z - 1000);
		Assert.True(isect.connectedSects[(int)MapNode.Dir.Forward].pos.z > centre.z + 1000);
		GameObject oldRoad = isect.connectedRoads[(int)MapNode.Dir.Forward];
		GameObject newRoad = new GameObject("Road");
		// Replacing a connected road destroys the old one by the next frame.
		isect.replaceConnectedRoad(MapNode.Dir.Forward, newRoad);
		Host.Frame();
		Assert.True(oldRoad == null);
		Assert.Same(newRoad, isect.connectedRoads[(int)MapNode.Dir.Forward]);

		// With the world shifted to (−4800, 0, 2400), tiles keep their own coordinates; world
		// point (−7200, 0, 7200) maps to ((−7200 + 4800) / 2400, (7200 − 2400) / 2400) = (−1, 2).
		mm.worldTF.position = new Vector3(-4800, 0, 2400);
		Assert.Equal(new TilePos(0, 0), mm.getTilePosFor(tm.transform));
		Assert.Equal(new TilePos(0, 0), mm.getTilePosAtWorldPos(tm.transform.position));
		Assert.Equal(new TilePos(-1, 2), mm.getTilePosAtWorldPos(new Vector3(-7200, 0, 7200)));
		// Heights come only from built tiles, so tile (1, 0) gives null.
		Assert.Same(tm.allHeights, mm.getHeightsFor(new TilePos(0, 0)));
		Assert.Null(mm.getHeightsFor(new TilePos(1, 0)));
		float[,] heights = { {1, 2, 3}, {4, 5, 6}, {7, 8, 9} };
		// The 3 × 3 array becomes the four values of its first two rows and columns, read row by
		// row.
		Assert.Equal(new float[] {1, 2, 4, 5}, MapManager.convertToSingleDimensionalArray(heights));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void NewTilesArePavedOnConformedGroundContinuingTheBankingAndStitchedToTheirNeighbours() {
		buildRoadMap(RoadType.Set);
		MapMagic.MapMagic mapMagic = MapMagic.MapMagic.instance;
		// Tiles (0, 1) and (0, 2) are created one after the other, each given up to 200 frames to
		// finish.
		mapMagic.chunks.Create(new MapMagic.Coord(0, 1), mapMagic, true);
		Assert.True(Host.RunUntil(() => tile(0, 1) != null && tile(0, 1).buildingCompleted, 200));
		mapMagic.chunks.Create(new MapMagic.Coord(0, 2), mapMagic, true);
		Assert.True(Host.RunUntil(() => tile(0, 2) != null && tile(0, 2).buildingCompleted, 200));

		TerrainManager tm = tile(0, 2);
		Assert.Single(children(tm, "meshCol-Wide 0,2"));
		Assert.Single(children(tm, "meshCol-Short 0,2"));
		GameObject road = children(tm, "Road")[0];
		Assert.Equal(LayerMask.NameToLayer("Collider_Road"), road.layer);
		Assert.True(road.isStatic);
		Assert.Same(road, tm.roadObj);
		BezierSpline spline = tm.GetComponent<BezierSpline>();
		// At t 0.1, 0.3, 0.5, 0.7 and 0.9, the road lies within 1.5 of the conformed ground.
		for (float t = 0.1f; t < 1; t += 0.2f) {
			Vector3 p = spline.GetPoint(t);
			Assert.InRange(tm.getGroundHeight(p) - p.y, -1.5f, 1.5f);
		}
		// The new tile's entry banking equals the previous tile's exit banking.
		Assert.Equal(tile(0, 1).edgeBankingAngles[0], tm.edgeBankingAngles[1]);
		Assert.NotEmpty(children(tile(0, 1), "StreetLamp(Clone)"));
		List<GameObject> lamps = children(tm, tm.tp.zone.lamps[0].name + "(Clone)");
		// There must be 20 to 45 lamps of the zone's first kind, spaced more than lampDist apart.
		Assert.InRange(lamps.Count, 20, 45);
		Assert.True(Vector3.Distance(lamps[0].transform.position, lamps[1].transform.position) > ProcRoad.s.lampDist);

		// After 2 s, the top row of tile (0, 1) matches the bottom row of tile (0, 2) at every
		// 16th column, and no stitch pairs remain queued.
		Host.RunSeconds(2);
		int res = tm.terrain.terrainData.heightmapResolution;
		float[,] below = tile(0, 1).terrain.terrainData.GetHeights(0, 0, res, res);
		float[,] above = tm.terrain.terrainData.GetHeights(0, 0, res, res);
		for (int k = 0; k < res; k += 16) Assert.Equal(below[res - 1, k], above[0, k], 4);
		Assert.Empty(mm.queueStitchTerrainPairs);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ARoadPavedBackwardsWithNoTileAboveTakesItsFirstBankingFromItsHeading() {
		buildRoadMap(RoadType.Set);
		TerrainManager tm = tile(0, 0);
		RoadPaveProps props = new RoadPaveProps();
		props.terrainManager = tm;
		props.spline = tm.GetComponent<BezierSpline>();
		props.roadShape = ProcRoad.s.roadShape;
		// paveDir −1 paves the spline backwards; with no tile above, the first banking angle comes
		// out within ±1, and the middle vertex v[2] rises above the edge vertices v[0] and v[4].
		props.paveDir = -1;
		Vector3[] v = new RoadPave().createIsectRoad(props).GetComponent<MeshFilter>().sharedMesh.vertices;
		Assert.InRange(tm.edgeBankingAngles[0], -1, 1);
		Assert.True(v[2].y > v[0].y && v[2].y > v[4].y);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void InfiniteRoadsPaveEveryThirdColumnAndTheWorldRecentresOnThePlayer() {
		buildRoadMap(RoadType.Infinite);
		// Waits until tile (0, −1) is built and (−1, −1) exists; (0, 0) and (0, −1) carry roads,
		// while (−1, 0) is built without one.
		Assert.True(Host.RunUntil(() => tile(0, -1) != null && tile(0, -1).buildingCompleted && tile(-1, -1) != null, 200));
		Assert.True(tile(0, 0).containsRoad && tile(0, -1).containsRoad);
		Assert.True(tile(-1, 0).buildingCompleted && !tile(-1, 0).containsRoad);
		Assert.Single(Host.log.FindAll(l => l == "GameManagerRace:StartGame()"));

		Transform car = Game.s.client.drivingCar.tf;
		// The car is made kinematic so it stays put; within 0.6 s the world shifts so the car sits
		// at x and z 0, while its offset from tile (0, 0) changes by less than 0.5.
		Game.s.client.drivingCar.rb.isKinematic = true;
		Vector3 onTile = car.position - tile(0, 0).transform.position;
		Host.RunSeconds(0.6f);
		Assert.Equal(0, car.position.x, 3);
		Assert.Equal(0, car.position.z, 3);
		Assert.True(Vector3.Distance(onTile, car.position - tile(0, 0).transform.position) < 0.5f);
		Assert.Equal(new TilePos(0, 0), mm.getTilePosFor(tile(0, 0).transform));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheRoadMapRecentresAsTheCarDrivesOnAndPaintsTheRoadLayerUnderItsNewTilesRoads() {
		Game.isSinglePlayer = true;
		Game.chosenCarNum = 1;
		RoadScenes.register();
		UnityEngine.SceneManagement.SceneManager.LoadScene(RoadScenes.roadMapName);
		mm = MapManager.s;
		Assert.True(Host.RunUntil(() => ProcRoad.s.hasSetCarPos, 300));
		List<TerrainManager> first = Host.AllComponents<TerrainManager>();
		Vector3 world = mm.transform.position;
		Transform car = Game.s.client.drivingCar.tf;
		Input.SetAxis("Vertical", 1);
		// Throttle runs for up to 3000 frames until the map recentres; the car then sits within
		// 100 of the origin and no more than 2 below the ground.
		Assert.True(Host.RunUntil(() => mm.transform.position != world, 3000));
		Assert.True(new Vector2(car.position.x, car.position.z).magnitude < 100);
		Assert.True(car.position.y > tile(0, 0).terrain.SampleHeight(car.position) - 2);

		TerrainManager paved = null;
		// Waits for a tile that was not among the first ones and holds a finished road.
		Assert.True(Host.RunUntil(delegate {
			foreach (TerrainManager tm in Host.AllComponents<TerrainManager>()) {
				if (!first.Contains(tm) && tm.containsRoad && tm.buildingCompleted) paved = tm;
			}
			return paved != null;
		}, 1500));
		TerrainData data = paved.terrain.terrainData;
		float[,,] splat = data.GetAlphamaps(0, 0, data.alphamapResolution, data.alphamapResolution);
		// One alphamap cell spans size / resolution; the spline midpoint's cell must be fully
		// layer 1, and the cell 8 further in both x and z fully layer 0.
		float cell = data.size.x / data.alphamapResolution;
		Vector3 onRoad = paved.gameObject.GetComponents<BezierSpline>()[0].GetPoint(0.5f) - paved.transform.position;
		int x = (int)(onRoad.x / cell), z = (int)(onRoad.z / cell);
		Assert.Equal(1, splat[z, x, 1]);
		Assert.Equal(0, splat[z, x, 0]);
		Assert.Equal(1, splat[z + 8, x + 8, 0]);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheCarDrivesOnTheRoadAndTheTerrainUntilItLeavesTheMap() {
		buildRoadMap(RoadType.Set);
		Player client = Game.s.client;
		mgCar car = client.drivingCar;
		Input.SetAxis("Vertical", 1);
		float lowest = float.MaxValue, travelled = 0;
		Vector3 start = car.tf.position;
		// Each frame, for every terrain whose area holds the car, the car's height above the
		// sampled ground is tracked; the lowest value must stay above −1, and the car must get
		// more than 500 from its start before going out of bounds.
		Assert.True(Host.RunUntil(delegate {
			foreach (Terrain t in Host.AllComponents<Terrain>()) {
				Vector3 local = car.tf.position - t.transform.position;
				if (local.x < 0 || local.z < 0 || local.x > t.terrainData.size.x || local.z > t.terrainData.size.z) continue;
				lowest = Mathf.Min(lowest, car.tf.position.y - t.transform.position.y - t.SampleHeight(car.tf.position));
			}
			travelled = Mathf.Max(travelled, Vector3.Distance(start, car.tf.position));
			return client.isOutOfBounds;
		}, 4000));
		Assert.True(lowest > -1);
		Assert.True(travelled > 500);
		Assert.Contains("Get Back to Battle!", GUI.drawn);
	}

	[Fact]
	public void APlayerStrayingOutsideTheSingleTileIsHurtAndToldToGetBack() {
		buildRoadMap(RoadType.Set);
		Player client = Game.s.client;
		// Placed far outside the tile and facing back, one second out of bounds costs 10 health
		// and shows the warning; back at the tile centre it is in bounds and loses nothing more.
		client.drivingCar.tf.position = new Vector3(-2000, 300, -2000);
		client.drivingCar.tf.rotation = Quaternion.LookRotation(Vector3.back);
		Host.RunSeconds(1);
		Assert.True(client.isOutOfBounds);
		Assert.Equal(90, client.curEntity.health);
		Assert.Contains("Get Back to Battle!", GUI.drawn);

		client.drivingCar.tf.position = new Vector3(1200, 300, 1200);
		Host.RunSeconds(1);
		Assert.False(client.isOutOfBounds);
		Assert.Equal(90, client.curEntity.health);
	}

	[Fact]
	public void ATerrainMovedToAnotherTileGetsAFreshManagerThere() {
		buildRoadMap(RoadType.Set);
		TerrainManager old = tile(0, 0);
		Terrain terrain = old.terrain;
		terrain.transform.position += new Vector3(2400, 0, 0);
		// A generate start for the moved terrain drops its manager from tile (0, 0); the apply
		// completion then builds a fresh manager at (1, 0) and destroys the old one.
		mm.mapMagicGenerateStarted(terrain, old.chunk);
		Assert.Null(tile(0, 0));
		mm.mapMagicApplyCompleted(terrain, old.chunk);
		Assert.True(Host.RunUntil(() => tile(1, 0) != null && tile(1, 0).buildingCompleted, 20));
		Assert.True(old == null);
		Assert.Same(terrain.GetComponent<TerrainManager>(), tile(1, 0));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void OptimizerLowersDetailWhileFramesAreSlowAndRestoresItNoHigherThanAtItsStart() {
		// The test starts one level below the top. 0.05 s frames for 3.9 s leave level 4; 8 s more
		// lowers the level and cuts terrain detail, shadows, planar reflection and the probe.
		QualitySettings.DecreaseLevel();
		try {
			buildRoadMap(RoadType.Set);
			Terrain t = tile(0, 0).terrain;
			UnityStandardAssets.Water.PlanarReflection reflection = Game.s.water.GetComponent<UnityStandardAssets.Water.PlanarReflection>();
			ReflectionProbe probe = UnityEngine.Object.FindObjectOfType<ReflectionProbe>();
			Host.deltaTime = 0.05f;
			Host.RunSeconds(3.9f);
			Assert.Equal(4, QualitySettings.GetQualityLevel());
			Host.RunSeconds(8);
			Assert.True(QualitySettings.GetQualityLevel() < 4);
			Assert.True(t.detailObjectDistance < 80 && t.treeDistance < 5000 && t.heightmapPixelError > 5);
			Assert.False(t.castShadows);
			Assert.Equal(0, (int)reflection.reflectionMask);
			Assert.False(probe.enabled);

			// At 0.0125 s frames for 25 s everything comes back, but only up to level 4, the
			// starting level.
			Host.deltaTime = 0.0125f;
			Host.RunSeconds(25);
			Assert.Equal(4, QualitySettings.GetQualityLevel());
			Assert.True(t.castShadows && probe.enabled);
			Assert.Equal(-1, (int)reflection.reflectionMask);
			Assert.True(t.detailObjectDistance >= 50);
			Assert.Empty(Host.exceptions);
		} finally {
			// Restores the frame step and the top quality level, 5, whatever the test changed.
			Host.deltaTime = 0.02f;
			while (QualitySettings.GetQualityLevel() < 5) QualitySettings.IncreaseLevel();
		}
	}

	[Fact]
	public void OptimizerGoesOnOverWaterWithNoPlanarReflection() {
		// The planar reflection is destroyed inside the build; slow frames must still turn the
		// probe off without throwing.
		buildRoadMap(RoadType.Set, () => UnityEngine.Object.DestroyImmediate(GameObject.FindGameObjectWithTag("Water").GetComponent<UnityStandardAssets.Water.PlanarReflection>()));
		ReflectionProbe probe = UnityEngine.Object.FindObjectOfType<ReflectionProbe>();
		try {
			Host.deltaTime = 0.05f;
			Host.RunSeconds(8);
			Assert.False(probe.enabled);
			Assert.Empty(Host.exceptions);
		} finally {
			Host.deltaTime = 0.02f;
			while (QualitySettings.GetQualityLevel() < 5) QualitySettings.IncreaseLevel();
		}
	}

	[Fact]
	public void OptimizerDigitKeysToggleDebugObjectsAndWithShiftDebugComponents() {
		buildRoadMap(RoadType.Set);
		Optimizer optimizer = Game.s.GetComponent<Optimizer>();
		// Key 1 toggles the first debug object, the water; with Shift held, it toggles the first
		// debug component instead and leaves the water off.
		RoadScenes.allowRuntimeDebugging(optimizer);
		optimizer.dbActiveObjs = new GameObject[] {Game.s.water};
		optimizer.dbEnabledComponents = new MonoBehaviour[] {Game.s.debriManager};
		Input.PressKey("1");
		Host.RunFrames(2);
		Assert.False(Game.s.water.activeSelf);
		Input.SetKey(KeyCode.LeftShift, true);
		Input.PressKey("1");
		Host.RunFrames(2);
		Assert.False(Game.s.water.activeSelf);
		Assert.False(Game.s.debriManager.enabled);
	}

	[Fact]
	public void LodControllerShowsOnlyPropsNearTheCameraOnceItMovesAndDropsDestroyedModels() {
		buildRoadMap(RoadType.Set);
		// The game camera is disabled so the test can move the main camera itself; from 5000 up,
		// every LOD prop renderer is off.
		Game.s.cam.enabled = false;
		Host.Frame();
		Transform cam = Camera.main.transform;
		cam.position = new Vector3(0, 5000, 0);
		Host.RunSeconds(1);
		List<Renderer> props = new List<Renderer>();
		foreach (Component lod in Host.AllComponents<Component>()) {
			if (lod.GetType() == RoadScenes.lodControllerType()) props.AddRange(lod.GetComponentsInChildren<Renderer>());
		}
		Assert.NotEmpty(props);
		Assert.DoesNotContain(props, r => r.enabled);

		Renderer near = props[0];
		Rigidbody body = near.GetComponent<Rigidbody>();
		Assert.True(body.IsSleeping());
		// Once the camera is 20 from a prop whose Top child was destroyed, that prop is shown
		// again with its body still asleep, while distant props stay hidden; the null check skips
		// renderers destroyed along with Top.
		UnityEngine.Object.Destroy(near.transform.Find("Top").gameObject);
		cam.position = near.transform.position + new Vector3(20, 2, 0);
		Host.RunSeconds(1);
		Assert.True(near.enabled);
		Assert.True(body.IsSleeping());
		Assert.Contains(props, r => r != null && !r.enabled);
		Assert.Empty(Host.exceptions);
	}
}
