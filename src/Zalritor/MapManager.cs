/*
 * Wraps each Unity Terrain that MapMagic generates in a TerrainManager, registers it by tile
 * position, and drives road paving, stitching, tree placement and visibility for it. Awake
 * publishes the instance through s and fixes worldTF. Start seeds Random, sizes the MapMagic
 * terrain, creates the lookup collections and schedules slowUpdate every half second. The MapMagic
 * prepare and apply events then run mapMagicGenerateStarted and mapMagicApplyCompleted for each
 * terrain. Tile positions divide by terrainSize, so they are only meaningful once Start has copied
 * it from MapMagic.
 */
#pragma warning disable CS0168 // (DEBUGGING) declared but never used
#pragma warning disable CS0219 // (DEBUGGING) assigned but its value never used
using System.Collections.Generic;
using UnityEngine;

using MapMagic;
using System;
using System.Linq;

namespace Zalritor {
public class MapManager : MonoBehaviour {
	public  GameObject groundPlaneDB;
	/// <summary>
	/// Copied into enabled in Awake; when false, groundPlaneDB is switched on instead and none of
	/// the setup in Awake runs.
	/// </summary>
	public  bool isEnabled = true;

	public  bool startInEditMode;
	public  bool logBenchmarks;
	/// <summary>
	/// Starts as startInEditMode; while true, newly added terrains get no roads and are not
	/// finished or made visible by mapMagicApplyCompleted.
	/// </summary>
	[HideInInspector] public bool inEditMode;

	// other
	public  int   fillPaintSplatNum;

	// ========================================================
	[Space(25)] public bool  extendSingleTerrain = true;

	/// <summary>
	/// In Start this widens MapMagic's generateRange to 100000; finished terrains go to one planet
	/// keyed at Vector3.zero and are never stitched.
	/// </summary>
	[Space(10)] public bool  planetMode;

	/// <summary>
	/// The final MapMagic height adds a random share of terrainHeightRange: with Random.value 0.5,
	/// 300 + round(75) = 375.
	/// </summary>
	public int terrainHeight = 300;
	public int terrainHeightRange = 150;
	/// <summary>
	/// Zero or less turns off recentering; otherwise slowUpdate recenters once the player's XZ
	/// distance from the origin exceeds this value.
	/// </summary>
	public float centerOnPlayerDist;

	// testing
	public Texture2D heightBrush;

	public  int gridSize  = 64;
	[HideInInspector] public ProcRoad procRoad;
	[HideInInspector] public TerrainStitch.TerrainStitcher terrainStitcher;

	public  float buildingMinElbowRoom = 50;

	public  RoadType roadType = RoadType.Infinite;
	public  bool buildingsEnabled = true;

	[HideInInspector] public Zone[] zones;

	[HideInInspector] public Transform worldTF;
	/// <summary>
	/// Copied from MapMagic in Start and used as the divisor in every tile conversion.
	/// </summary>
	[HideInInspector] public float terrainSize;
	[HideInInspector] public int terrainResolution;
	/// <summary>
	/// 0 picks a fresh seed in 0..99999 at Start; any other value is used as the Unity Random seed.
	/// </summary>
	public		int	 randomSeed = 0;

	Vector3 camposXZ;
	/// <summary>
	/// Tile under the main camera, rewritten every FixedUpdate by updateCurTilePos.
	/// </summary>
	TilePos curTilePos;
	TilePos prevTilePos;

	/// <summary>
	/// Unit offsets on the XZ plane for the centre tile and its eight neighbours;
	/// buildTerrainExtensions scales them by the terrain width.
	/// </summary>
	Vector3[] flatDirection9Vs = new Vector3[] {
		Vector3.zero,
		Vector3.back,
		Vector3.forward,
		Vector3.left,
		Vector3.right,
		Vector3.back + Vector3.left,
		Vector3.back + Vector3.right,
		Vector3.forward + Vector3.left,
		Vector3.forward + Vector3.right
	};

	// ========================================================
	// PUBLIC =============================================
	// ========================================================
	// STATICS ============================================
	// ========================================================
	public static MapManager s;

	/// <summary>
	/// Keyed by TilePos.v(), so each tile holds at most one manager; addTerrainManager replaces an
	/// existing one.
	/// </summary>
	public		Dictionary<Vector3,TerrainManager>	terrains;
	public		Dictionary<Vector3, PlanetManager>	planets;
	/// <summary>
	/// Keys are pos.ClampY0(), so every lookup must clamp the same way, as nodeExistsAt and
	/// getNodeAtPos do.
	/// </summary>
	public		Dictionary<Vector3,MapNode>			mapNodes;

	/// <summary>
	/// Worked first-in first-out by slowUpdate, one pair per tick; a pair leaves only when its
	/// stitch succeeds.
	/// </summary>
	public		List<TerrainPair>					queueStitchTerrainPairs;

	// ========================================================
	// PRIVATE ============================================
	// ========================================================
	Game										g;
	/// <summary>
	/// Makes the extension ring around the first applied terrain get built only once.
	/// </summary>
	bool										hasBuiltTerrainExtensions;

	/// <summary>
	/// The handlers hang on static MapMagic events, so OnDisable must remove them again or a
	/// disabled manager would still receive calls.
	/// </summary>
	private void OnEnable() {
		MapMagic.MapMagic.OnPrepareStarted += mapMagicGenerateStarted;
		MapMagic.MapMagic.OnApplyCompleted += mapMagicApplyCompleted;
	}

	private void OnDisable() {
		MapMagic.MapMagic.OnPrepareStarted -= mapMagicGenerateStarted;
		MapMagic.MapMagic.OnApplyCompleted -= mapMagicApplyCompleted;
	}

	void Awake () {
		enabled = isEnabled;
		if (!enabled) {
			if (groundPlaneDB) {
				groundPlaneDB.SetActive(true);
			}
			print ("MapManager disabled, therfore enabing groundPlaneDB");
			return;
		}

		s        = this;
		worldTF  = transform.root;
		inEditMode = startInEditMode;
	} // awake

	// ------------------------------------------------------------------
	//				S T A R T
	// ------------------------------------------------------------------
    void Start () {
		g = Game.s;
		if (ClientData.s != null && MapMagic.MapMagic.instance != null) { 
			// Level size grows by 300 per map ID: chosenMapID 2 gives 2400 + 100 * 6 = 3000.
			var curLevelSize = 2400 + 100 * (ClientData.chosenMapID * 3);
			MapMagic.MapMagic.instance.terrainSize = curLevelSize;
			print("terrainSize=" + MapMagic.MapMagic.instance.terrainSize);
		}

		if (randomSeed == 0) { // randomize
			int rndSeed = UnityEngine.Random.Range(0, 100000);
			UnityEngine.Random.InitState(rndSeed);
			print ("Random seed=" + rndSeed);
		} else {
			UnityEngine.Random.InitState(randomSeed);
			print ("Random seed=" + randomSeed);
		}


		// Created before the MapMagic check so updateCurTilePos in FixedUpdate always has objects
		// to write into.
		curTilePos = new TilePos();
		prevTilePos = curTilePos.clone ();

		// Without a MapMagic instance no collections are created and slowUpdate is not scheduled.
		if (MapMagic.MapMagic.instance == null) return;

		terrainSize 	 = MapMagic.MapMagic.instance.terrainSize;
		terrainResolution = MapMagic.MapMagic.instance.resolution;

		procRoad 	= GetComponent<ProcRoad>();
		terrainStitcher = new TerrainStitch.TerrainStitcher();

		mapNodes	= new Dictionary<Vector3, MapNode>();
		terrains	= new Dictionary<Vector3, TerrainManager>();
		planets		= new Dictionary<Vector3, PlanetManager>();
		queueStitchTerrainPairs = new List<TerrainPair> ();

		zones	   	= transform.GetComponentsInChildren<Zone>();

		InvokeRepeating ("slowUpdate", 0.5f, 0.5f);

		if (MapMagic.MapMagic.instance == null) return;

		var mapMagic 		= MapMagic.MapMagic.instance;
		mapMagic.seed			= UnityEngine.Random.seed; // store random seed
		print ("MapMagic.MapMagic.instance.seed: " + MapMagic.MapMagic.instance.seed);
		mapMagic.terrainHeight 	= terrainHeight + Mathf.RoundToInt (UnityEngine.Random.value * terrainHeightRange);
		print ("mapMagic.terrainHeight=" + mapMagic.terrainHeight);

		if (planetMode) {
			print ("LET'S TRY CREATE PLANET:");
			mapMagic.generateRange = 100000; 
		} else if (roadType != RoadType.Infinite || !mapMagic.generateInfinite) {
			if (mapMagic.chunks.grid.Count == 0) {
				mapMagic.chunks.Create(new MapMagic.Coord(0, 0), MapMagic.MapMagic.instance, true);
			}
		}
	} // start


	/// <summary>
	/// If MapMagic reuses a terrain object that still holds a manager for another tile, that
	/// manager is unregistered and destroyed before generation begins.
	/// </summary>
	public void mapMagicGenerateStarted (Terrain terrain, Chunk chunk) {
		print(">>>> mapMagicGenerateStarted: " + terrain.gameObject);
		if (chunk != null) {
			print (">>>> chunk: " + chunk.ToString());
		}
		TilePos tilePos = getTilePosFor (terrain.transform);
		TerrainManager curTerrainManager = terrain.gameObject.GetComponent<TerrainManager>();

		if (curTerrainManager != null && tilePos != curTerrainManager.tilePos) {
			// something has changed
			removeTerrainAt (curTerrainManager.tilePos);
			Destroy (curTerrainManager);
		}
	} // mapMagicGenerateStarted


	/// <summary>
	/// The first apply for a tile adds and registers a new TerrainManager and starts paving; a
	/// later apply for the same tile, once not busy and not complete, applies solid heights,
	/// stitches, paints roads and trees, and makes the terrain visible.
	/// </summary>
	public void mapMagicApplyCompleted (Terrain terrain, Chunk chunk) {
		print(">>>> mapMagicApplyCompleted: " + terrain.gameObject);
		if (chunk != null) {
			print (">>>> chunk: " + chunk.ToString());
		}



		// Runs on the very first applied terrain, which then becomes the centre of the ring.
		if (!hasBuiltTerrainExtensions && extendSingleTerrain) {
			buildTerrainExtensions (terrain);
		}


		TerrainManager curTerrainManager = terrain.GetComponent<TerrainManager>();
		print ("terrainManager=" + curTerrainManager);
		print (terrain.transform.name + ":" + terrain.transform.root.gameObject);
		if (curTerrainManager != null) { // found tm
			if (curTerrainManager.isBusyBuilding) {
				Debug.LogError ("OOPS: Attempting to replace a terrain Obj WHILE it is still building!  This should not be possible!");
			} else {
				TilePos tilePos = getTilePosFor (terrain.transform);
				if (curTerrainManager.tilePos == tilePos) {
					if (curTerrainManager.buildingCompleted) {
						print("finished building: " + tilePos);
						return;
					}
					// A road terrain that has not been paved returns without being marked
					// complete, so a later apply can still finish it.
					if (curTerrainManager.containsRoad) {
						if (!curTerrainManager.hasPavedRoads) {
							Debug.LogError ("OOPS! terrain containsRoad but not hasPavedRoads yet!");
							return;
						}
						curTerrainManager.applySolidHeights(true);
						// stitch
						if (!planetMode && terrains.Count > 1) { // don't stitch planetMode terrains 
							curTerrainManager.stitchTerrainWithNeighbors ();
						}
						curTerrainManager.paintRoadAndPlantTrees ();
					}
					if (planetMode) {
						if (planets.Count == 0) {
							print ("TEMP: Adding one single planet for now!");
							planets.Add (Vector3.zero, new GameObject("Planet 0,0").AddComponent<PlanetManager>());
						}
						planets[Vector3.zero].addTerrainManager(curTerrainManager);
					}

					// Place car, start the game and its optimizer once
					if (!ProcRoad.s.hasSetCarPos) {
						// Happens once per game: the car is put 10 units above a random point on
						// this terrain's BezierSpline, faced along the spline, unfrozen, and then
						// the game and any Optimizer are started.
						print ("Placing Player Car on Terrain: " + curTerrainManager.name);
						float rndPos = UnityEngine.Random.value;
						mgCar car = Game.s.client.drivingCar;
						car.tf.position = curTerrainManager.GetComponent<BezierSpline>().GetPoint(rndPos) + Vector3.up*10;
						car.tf.LookAt(car.tf.position + curTerrainManager.GetComponent<BezierSpline>().GetDirection(rndPos));
						car.rb.constraints = RigidbodyConstraints.None;

						ProcRoad.s.hasSetCarPos = true;
						Game.s.gameManager.startGame();
						Optimizer optimizer = FindObjectOfType<Optimizer>();
						if (optimizer) optimizer.startOptimizer(curTerrainManager.terrain);
					}
					curTerrainManager.buildingCompleted = true;
					terrainIsReadyToBeVisible (curTerrainManager);
					return;
				}
			}
			// remove, replace...
			removeTerrainAt(curTerrainManager.tilePos);
			// A busy manager, or one left from another tile, is unregistered and destroyed before
			// a fresh manager is added below.
			Destroy(curTerrainManager);
		}

		TilePos tp = getTilePosFor(terrain.transform);
		// Another manager already registered at this tile is removed too; otherwise leftover child
		// objects on the terrain are cleared.
		TerrainManager tm = getTerrainManagerAtTilePos(tp);
		if (tm != null) {
			print ("REPLACING: (removing existing terrainManager at): " + tp);
			removeTerrainAt(tm.tilePos);
			Destroy(tm);
		} else if (terrain.transform.childCount > 0) { // get rid of any children...
			print (terrain.transform.childCount + " children found on : " + terrain);
			terrain.transform.RemoveChildren();

		}
		print ("Adding TerrainManager!");
		curTerrainManager = terrain.gameObject.AddComponent<TerrainManager>();
		curTerrainManager.init (terrain, chunk); //can't call awake...
		curTerrainManager.name = string.Empty + curTerrainManager.tilePos;
		curTerrainManager.applyTerrainDataToHeights();

		// Registering replaces any entry still stored under the same tile key.
		addTerrainManager (curTerrainManager);


		if (inEditMode) {
			print ("inEditMode!");
		} else {
	    	switch (roadType) {
				// Set paves every terrain; Infinite paves only columns whose x is a multiple of 3
				// (-3, 0, 3, 6 and so on) and finishes all others at once without roads.
				case RoadType.Set:
					procRoad.paveRoads (curTerrainManager);
					break;
				case RoadType.Infinite:
					if (curTerrainManager.tilePos.x % 3 == 0) {
						procRoad.paveRoads (curTerrainManager);
					} else {
						curTerrainManager.buildingCompleted = true;
						terrainIsReadyToBeVisible (curTerrainManager);
					}
					break;
				default:
					RoadGenerator roadGen = MapMagic.MapMagic.instance.gens.GeneratorsOfType<RoadGenerator>(true, true).FirstOrDefault();
					if (roadGen != null) {
						Chunk.Results results = new Chunk.Results();
						print ("RoadGenerator: figure out how to call Generate!");
					}
					break;
			}
		}
	} // mapMagicApplyCompleted


	void terrainIsReadyToBeVisible (TerrainManager tm) {
		// Road terrains are skipped here because paintRoadAndPlantTrees already plants them.
		if (tm.tp.zone.trees.Length > 0 && !tm.containsRoad) {
			tm.placeTrees();
		}
		tm.applySetMeOnGroundObjs ();
		tm.setVisible (true);
	}


	// Creates neighboring terrains around the main terrain, and stitches them
	public void buildTerrainExtensions(Terrain centerTerrain) {
		// Set first so that later apply events cannot build the ring again.
		hasBuiltTerrainExtensions = true;

		List<Terrain> terrainsToStitch = new List<Terrain>();
		terrainsToStitch.Add(centerTerrain);

		foreach (Vector3 dir in flatDirection9Vs) {
			if (dir == Vector3.zero)
			{
				continue;
			}

			// Each neighbour gets an empty TerrainData with the centre's resolution and size, so
			// only the splat fill, tag, layer and pixel error are copied, never heights.
			GameObject newGameTerrain    = Terrain.CreateTerrainGameObject(new TerrainData());
			Terrain newTerrain 			 = newGameTerrain.GetComponent<Terrain>();
			newTerrain.Resize(centerTerrain.terrainData.heightmapResolution, centerTerrain.terrainData.size);

			newGameTerrain.tag			 = centerTerrain.gameObject.tag;
			newGameTerrain.layer		 = centerTerrain.gameObject.layer;
			// The offset is in world space: with width 3000, forward + left puts the tile at
			// (-3000, 0, 3000).
			newGameTerrain.transform.position = dir * centerTerrain.terrainData.size.x;

			newTerrain.terrainData.splatPrototypes = centerTerrain.terrainData.splatPrototypes;
			TerrainManager.fillPaintSplat(newTerrain, fillPaintSplatNum);
			// set pixel error
			newTerrain.heightmapPixelError = centerTerrain.heightmapPixelError;
			terrainsToStitch.Add(newTerrain);
		}
		// All nine terrains are stitched in one call, centre first; the neighbours are not added
		// to terrains.
		terrainStitcher.StitchTerrain(terrainsToStitch.ToArray());
	}


	public void queueTerrainPairToStitch(TerrainPair terrainPair, OnStitchComplete callback = null) {
		// Duplicates are found through TerrainPair's equality, so only the first enqueue's
		// callback is kept.
		if (!queueStitchTerrainPairs.Contains (terrainPair)) {
			terrainPair.stitchCallback = callback;
			queueStitchTerrainPairs.Add (terrainPair);
		}
	}

	public delegate void OnStitchComplete(TerrainPair terrainPair);



	public float[,] getHeightsFor (TilePos tilePos) {
		TerrainManager tm = getTerrainManagerAtTilePos (tilePos);
		if (tm != null) {
			return terrains[tilePos.v()].allHeights;
		}
		return null;
	}
	public TilePos getTilePosFor (Transform terrainTF) {
		// Measured from worldTF, so translating the world root in centerWorldOnPlayer leaves the
		// indices of objects under it unchanged.
		Vector3 relativePos = terrainTF.position - worldTF.position;
		// Position is divided by terrainSize: with terrainSize 1000, x = 1000 gives tile 1.
		return new TilePos(Mathf.RoundToInt(relativePos.x/terrainSize), Mathf.RoundToInt(relativePos.z/terrainSize));
	}


	public TilePos getTilePosAtWorldPos (Vector3 worldPos) {
		worldPos -= worldTF.position;
		// Rounds to the nearest index: with terrainSize 1000, a point at x = 1600 gives tile 2.
		return new TilePos(Mathf.RoundToInt(worldPos.x/terrainSize), Mathf.RoundToInt(worldPos.z/terrainSize));
	}
	public TerrainManager getTerrainManagerAtWorldPos (Vector3 worldPos) {
		return getTerrainManagerAtTilePos (getTilePosAtWorldPos (worldPos));
	}


	// NODES -------------------------------------------------------
	public bool nodeExistsAt (Vector3 pos) {
		pos = pos.ClampY0();
		return mapNodes.ContainsKey (pos);
	}
	/// <summary>
	/// Linear scan using full 3D distance: node sizes 10 and 5 with minDist 50 report true for any
	/// node closer than 65.
	/// </summary>
	public bool nodeExistsWithinRange (Vector3 pos, float size, float minDist) {
		foreach (KeyValuePair<Vector3, MapNode> pair in mapNodes) {
			if ((pos - pair.Value.pos).magnitude < size + pair.Value.size + minDist) {
				return true;
			}
		}
		return false;
	}
	public void addMapNode (MapNode mapNode) {
		// The first node at a clamped position wins; later ones are dropped silently.
		if (nodeExistsAt (mapNode.pos)) return;
		mapNodes.Add(mapNode.pos.ClampY0(), mapNode);
	}
	public MapNode getNodeAtPos (Vector3 pos) {
		if (nodeExistsAt(pos)) {
			return mapNodes[pos.ClampY0()];
		}
		return null;
	}

	// TERRAINS  ----------------------------------------------------
	void removeFromStitchQueueTerrainPairsContaining (TerrainManager removeTerrainManager) {
		// Matches are collected first because removing from the list inside its own foreach would
		// throw.
		List<TerrainPair> removeThese = new List<TerrainPair>();
		foreach (TerrainPair pair in queueStitchTerrainPairs) {
			if (pair.contains(removeTerrainManager)) {
				removeThese.Add (pair);
			}
		}
		foreach (TerrainPair pair in removeThese) {
			queueStitchTerrainPairs.Remove(pair);
		}
	}

	public void removeTerrainAt(TilePos tilePos) {
		TerrainManager tm = getTerrainManagerAtTilePos(tilePos);
		if (tm != null) {
			tm.removeChildren();
			removeFromStitchQueueTerrainPairsContaining(tm);
		} else {
			Debug.Log("WARNING: TerrainManager not found at :" + tilePos);
		}
		// The key is always removed, even when no manager was found; destroying the component is
		// left to the caller.
		terrains.Remove(tilePos.v());
	}
	public bool terrainExistsAt(TilePos tilePos) {
		return terrains.ContainsKey(tilePos.v());
	}

	public void addTerrainManager(TerrainManager tm) {
		if (terrainExistsAt(tm.tilePos)) {
			TerrainManager oldTM = getTerrainManagerAtTilePos(tm.tilePos);
			removeTerrainAt(oldTM.tilePos);
			Destroy (oldTM);
		}
		terrains.Add(tm.tilePos.v(), tm);
	}

	public TerrainManager getTerrainManagerAtTilePos(TilePos tilePos) {
		if (terrainExistsAt(tilePos)) {
			return terrains[tilePos.v()];
		}
		return null;
	}

	void slowUpdate() {
		if (centerOnPlayerDist > 0) {
			Vector3 posXZ;
			Vector3 curPos = g.client.tf.position;
			posXZ = new Vector3 (curPos.x, 0, g.client.tf.position.z);

			if (posXZ.magnitude > centerOnPlayerDist) {
				centerWorldOnPlayer();
			}
		}



		if (queueStitchTerrainPairs != null && queueStitchTerrainPairs.Count > 0) {
			// A stitch that returns false stays at the head and blocks the rest of the queue until
			// a later tick succeeds.
			if (queueStitchTerrainPairs.ElementAt(0).stitch()) {
				queueStitchTerrainPairs.Remove(queueStitchTerrainPairs.ElementAt(0));
			}
		}

		// terrain boundary
		if (terrains.Count == 1 && extendSingleTerrain) {
			// Runs only while one terrain is registered, and expects it under key zero, the case
			// where the extension ring stands in for neighbours.
			Terrain terrain = terrains[Vector3.zero].terrain;
			Player player = Game.s.client;
			float radius = terrain.terrainData.size.x / 2f;
			Vector3 terrainCenter = terrain.terrainData.size.ClampY0() / 2f;
			float distanceFromCenter = (terrainCenter - Game.s.client.tf.position.ClampY0()).magnitude;
			// Subtracts half the tile's diagonal: width 3000 gives radius 1500 and about 2121, so
			// a player 2500 from the centre is about 379 outside.
			float distanceFromBoundary = distanceFromCenter - Mathf.Sqrt ((radius)*(radius) + (radius)*(radius));
			float dotProduct = Vector3.Dot (player.tf.forward, (terrainCenter - player.tf.position).normalized);
			// Outside the boundary the player loses 5 health per tick when facing away (dot below
			// 0.2) or when more than 512 units out.
			if (distanceFromBoundary > 0 && (dotProduct < 0.2f || distanceFromBoundary > 64*8)) {
				player.curEntity.addHealth(-5 , PlayerEntity.InjuryCause.None);
				player.isOutOfBounds = true;
			} else {
				player.isOutOfBounds = false;
			}
		}


	} // slowUpdate

	/// <summary>
	/// Moves the player to the XZ origin (or the full origin when g.hasPlanet) and shifts worldTF
	/// the opposite way: a player at (1200, 5, -300) ends at (0, 5, 0) with the world moved by
	/// (-1200, 0, 300). The camera keeps its offset from the player.
	/// </summary>
	void centerWorldOnPlayer () {
		Vector3 camOffset = Camera.main.transform.position - g.client.tf.position;
		Vector3 posXZ = Vector3.zero;
		if (!g.hasPlanet) {
			posXZ = new Vector3 (g.client.tf.position.x, 0, g.client.tf.position.z);
			g.client.tf.position = new Vector3 (0, g.client.tf.position.y, 0);
		} else {
			posXZ = g.client.tf.position;
			g.client.tf.position = Vector3.zero;
		}
		g.client.curEntity.tf.position = g.client.tf.position;
		worldTF.Translate(-posXZ);
		Camera.main.transform.position = g.client.tf.position + camOffset;
	}

	void updateCurTilePos() {
		// Camera position relative to the world root with Y dropped, so recentering does not
		// change the tile index.
		camposXZ = -worldTF.position + new Vector3 (Camera.main.transform.position.x, 0, Camera.main.transform.position.z);
		curTilePos.z = Mathf.RoundToInt (camposXZ.z/terrainSize);
		curTilePos.x = Mathf.RoundToInt (camposXZ.x/terrainSize);
	}


	// UTILS ------------------------------------------------

	public static float[] convertToSingleDimensionalArray(float[,] array2D) {
		// The last row and column are dropped and the array is taken as square: a 513 x 513
		// heightmap gives 512 * 512 values, stored at x1 * 512 + y1.
		int w = array2D.GetLength(0) - 1;
		float[] flatHeights = new float [w*w];

		for (int x1 = 0; x1 < w; x1++) {
			for (int y1 = 0; y1 < w; y1++) {
				flatHeights[x1*w+y1] = array2D[x1,y1];
			}
		}
		return flatHeights;
	}

	private void FixedUpdate() {
		updateCurTilePos();
	}

} // MapManager
} // Zalritor
