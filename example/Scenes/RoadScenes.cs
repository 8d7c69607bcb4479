// Scene builders: the road map, whose terrain tiles MapMagic generates and MapManager paves with roads, built on
// SharedScene's pieces, and the props its zones plant beside the roads.
using System;
using System.Reflection;
using UnityEngine;
using Zalritor;

public static class RoadScenes {
	public const string roadMapName = "Map2";
	public const int terrainSize = 2400;
	public const float waterY = 40;

	public static void register() {
		Host.RegisterScene(roadMapName, delegate { SharedScene.raceMode(ArenaMode.None); buildRoadMap(RoadType.Infinite); });
		Host.RegisterScene("Roads", delegate { SharedScene.raceMode(ArenaMode.None); buildRoadMap(RoadType.Set); });
	}

	/// The game's road map: Game with its Optimizer, a sun, water and a reflection probe, GameManagerRace with the
	/// cars, and the "World" root holding MapManager and ProcRoad, two zones (trees and lamps, each prop under a
	/// LodController) and MapMagic, which generates the tiles under itself. Set roads: MapMagic makes the single
	/// tile MapManager asks for, ringed by extension terrains; infinite roads: the tiles around the camera, the
	/// world recentred on the player past 1000.
	public static MapManager buildRoadMap(RoadType roadType) {
		Game g = SharedScene.buildGame();
		g.gameObject.AddComponent<Optimizer>();
		GameObject sun = new GameObject("Sun");
		sun.transform.rotation = Quaternion.Euler(50, -30, 0);
		sun.AddComponent<Light>().type = LightType.Directional;
		new GameObject("ReflectionProbe").AddComponent<ReflectionProbe>();
		g.water = water();
		g.worldHasWater = true;
		g.waterY = waterY;

		raceManagers(g, new Vector3(terrainSize / 2, 0, terrainSize / 2));
		// the single tile's path point goes on its crossing, at the ground's height once the tile is generated
		// (once: the handler takes itself off the static event, so loads of the map do not pile handlers up)
		MapMagic.MapMagic.ChangeEvent onTile = null;
		onTile = delegate(Terrain t, MapMagic.Chunk c) {
			MapMagic.MapMagic.OnApplyCompleted -= onTile;
			Vector3 centre = t.transform.position + t.terrainData.size / 2;
			if (g) g.paths.points[0] = new Point(new Vector3(centre.x, t.transform.position.y + t.SampleHeight(centre), centre.z), Quaternion.identity);
		};
		if (roadType == RoadType.Set) MapMagic.MapMagic.OnApplyCompleted += onTile;

		GameObject world = new GameObject("World");
		MapManager mm = world.AddComponent<MapManager>();
		mm.roadType = roadType;
		mm.centerOnPlayerDist = roadType == RoadType.Infinite ? 1000 : 0;
		mm.terrainHeight = 120;
		mm.terrainHeightRange = 40;
		ProcRoad road = world.AddComponent<ProcRoad>();
		road.roadMat = new Material();
		road.roadShape = new AnimationCurve(new Keyframe(0, -0.5f), new Keyframe(0.1f, 0), new Keyframe(0.5f, 0.15f), new Keyframe(0.9f, 0), new Keyframe(1, -0.5f));
		zone("ZoneForest", world.transform, prop("Pine", 8), prop("Lamp", 6));
		zone("ZoneTown", world.transform, prop("Oak", 6), prop("StreetLamp", 5));

		GameObject mapMagicObj = new GameObject("MapMagic");
		mapMagicObj.transform.parent = world.transform;
		MapMagic.MapMagic mapMagic = mapMagicObj.AddComponent<MapMagic.MapMagic>();
		mapMagic.terrainSize = terrainSize;
		mapMagic.resolution = 513;
		mapMagic.generateInfinite = roadType == RoadType.Infinite;
		mapMagic.splatPrototypes = new SplatPrototype[] {new SplatPrototype(), new SplatPrototype()};
		return mm;
	}

	/// GameManagerRace with the cars and a BotManager with no bots, the one path point the client starts at.
	public static GameManagerRace raceManagers(Game g, Vector3 start) {
		GameObject managers = new GameObject("GameManager");
		GameManagerRace gm = managers.AddComponent<GameManagerRace>();
		g.gameManager = gm;
		gm.carPrefabs = SharedScene.carPrefabs();
		gm.customSkin = SharedScene.skin();
		gm.bgResultsRace = new Texture2D(600, 400);
		gm.raceStartObj = Host.Prefab("RaceStart");
		gm.raceFinishObj = Host.Prefab("RaceFinish");
		gm.stoplight = new GameObject("Stoplight").AddComponent<Stoplight>();
		gm.stoplight.flagGirl = new GameObject("FlagGirl");
		gm.stoplight.lights = new GameObject[] {new GameObject("Light1"), new GameObject("Light2"), new GameObject("Light3")};
		gm.botManager = managers.AddComponent<BotManager>();
		gm.botManager.totalBots = 0;
		g.paths.points.Add(new Point(start, Quaternion.identity));
		return gm;
	}

	static Zone zone(string name, Transform world, GameObject tree, GameObject lamp) {
		GameObject go = new GameObject(name);
		go.transform.parent = world;
		Zone z = go.AddComponent<Zone>();
		z.trees = new GameObject[] {tree};
		z.lamps = new GameObject[] {lamp};
		return z;
	}

	/// A prop of the given height with a blank model that a LodController hides when far from the camera; it
	/// stands asleep until something hits it.
	public static GameObject prop(string name, float height) {
		GameObject go = Host.Prefab(name);
		go.AddComponent<MeshFilter>().sharedMesh = boxMesh(new Vector3(0.5f, height, 0.5f));
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		go.AddComponent<Rigidbody>();
		BoxCollider trunk = go.AddComponent<BoxCollider>();
		trunk.center = new Vector3(0, height / 2, 0);
		trunk.size = new Vector3(0.5f, height, 0.5f);
		go.AddComponent<SleepRBuntilHit>();
		GameObject top = new GameObject("Top");
		top.transform.SetParent(go.transform, false);
		top.transform.localPosition = Vector3.up * height;
		top.AddComponent<MeshFilter>().sharedMesh = boxMesh(Vector3.one);
		top.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		go.AddComponent(lodControllerType());
		return go;
	}

	/// LodController is internal to the game's scripts, as Unity allows for a component.
	public static Type lodControllerType() {
		return typeof(Game).Assembly.GetType("Zalritor.LodController");
	}

	/// The optimizer's runtime debugging switch is a private field the inspector sets.
	public static void allowRuntimeDebugging(Optimizer optimizer) {
		typeof(Optimizer).GetField("allowRuntimeDebugging", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(optimizer, true);
	}

	static GameObject water() {
		GameObject go = new GameObject("Water");
		go.tag = "Water";
		go.layer = LayerMask.NameToLayer("Water");
		go.transform.position = new Vector3(0, waterY, 0);
		go.AddComponent<UnityStandardAssets.Water.WaterBase>();
		go.AddComponent<UnityStandardAssets.Water.PlanarReflection>();
		return go;
	}

	static Mesh boxMesh(Vector3 size) {
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] {new Vector3(-size.x / 2, 0, -size.z / 2), new Vector3(size.x / 2, size.y, size.z / 2)};
		mesh.RecalculateBounds();
		return mesh;
	}
}
