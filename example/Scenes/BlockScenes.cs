// Scene builders: the voxel block map (UniCraft with its block prefabs, the ChunkManager with its chunk prefab
// and terrain settings, MeshGen, the player carrying the main camera) and the prefab of a falling block.
using System.Collections.Generic;
using UnityEngine;
using Renvofen;
using Zalritor;

public static class BlockScenes {
	public const string blockMapName = "Map6";

	public static void register() {
		Host.RegisterScene(blockMapName, delegate { SharedScene.raceMode(ArenaMode.None); buildBlockMap(true); });
	}

	public static UniCraft buildBlockMap() {
		return buildBlockMap(false);
	}

	/// The block map: its Start (UniCraft) runs ChunkManager.init, which builds the chunks around the player; a
	/// falling block hangs above them. With the car: the game, its client's car (dropped above the origin, its wheels denting the ground)
	/// as the player the chunks follow (each pass builds all the missing ones, so the ground is there before a fast car), and TerraGen; else a bare player carrying the main camera.
	public static UniCraft buildBlockMap(bool withCar) {
		GameObject ucObj = new GameObject("UniCraft");
		UniCraft uc = ucObj.AddComponent<UniCraft>();
		uc.blockPrefabs = blockPrefabs();
		uc.worldTF = new GameObject("World").transform;
		uc.blockStateManager = ucObj.AddComponent<BlockStateManager>();
		ucObj.AddComponent<MeshGen>();

		GameObject cmObj = new GameObject("ChunkManager");
		ChunkManager cm = cmObj.AddComponent<ChunkManager>();
		cm.chunkPrefab = chunkPrefab();
		cm.tp = new TerrainProto();
		cm.renderDist = 6;
		cm.seed = 7;
		uc.chunkManager = cm;
		Object.Instantiate(fallingBlockPrefab(), new Vector3(2, 40, 2), Quaternion.identity);

		if (withCar) {
			cm.seed = 11;
			cm.updateWithDelay = false;
			Game g = SharedScene.buildGame();
			GameManagerRace gm = RoadScenes.raceManagers(g, new Vector3(0, 20, 400));
			foreach (GameObject car in gm.carPrefabs) {
				foreach (SuperWheel wheel in car.GetComponentsInChildren<SuperWheel>(true)) {
					wheel.pushTerrain = true;
					wheel.springPressureCoef = 3;
				}
			}
			new GameObject("TerraGen").AddComponent<TerraGen>();
			uc.uniPlayer = ucObj.AddComponent<UniPlayer>();
			return uc;
		}

		GameObject player = new GameObject("Player");
		player.tag = "Player";
		player.layer = LayerMask.NameToLayer("Player");
		player.transform.position = new Vector3(0, 15, 0);
		uc.uniPlayer = player.AddComponent<UniPlayer>();

		GameObject camObj = new GameObject("Main Camera");
		camObj.tag = "MainCamera";
		camObj.AddComponent<Camera>();
		camObj.transform.parent = player.transform;
		camObj.transform.localPosition = new Vector3(0, 2, -6);
		return uc;
	}

	public static GameObject chunkPrefab() {
		GameObject chunk = Host.Prefab("Chunk");
		chunk.tag = "Renvofen";
		chunk.layer = LayerMask.NameToLayer("Ground");
		chunk.AddComponent<Chunk>().hasMeshCollider = true;
		chunk.AddComponent<MeshCollider>();
		return chunk;
	}

	/// Indexed by BlockType: the four chunk-mesh shapes (cube, wedge, corner, tridge), then driver, wheel,
	/// axel and water, which are objects of their own.
	public static GameObject[] blockPrefabs() {
		GameObject[] prefabs = new GameObject[8];
		prefabs[0] = blockPrefab(BlockType.cube, cubeMesh());
		prefabs[1] = blockPrefab(BlockType.wedge, blockMesh(new int[] {0, 1, 5, 4}, new int[] {1, 3, 7, 5}, new int[] {0, 1, 3},
			new int[] {4, 5, 7}, new int[] {0, 3, 7, 4}));
		prefabs[2] = blockPrefab(BlockType.corner, blockMesh(new int[] {0, 1, 5, 4}, new int[] {1, 5, 7}, new int[] {4, 5, 7},
			new int[] {0, 1, 7}, new int[] {0, 7, 4}));
		prefabs[3] = blockPrefab(BlockType.tridge, blockMesh(new int[] {0, 1, 5, 4}, new int[] {1, 3, 7, 5}, new int[] {4, 5, 7, 6},
			new int[] {0, 4, 6}, new int[] {0, 1, 3}, new int[] {3, 7, 6}, new int[] {0, 3, 6}));
		for (int i = 4; i < prefabs.Length; i++) {
			prefabs[i] = Host.Prefab(((BlockType)i).ToString());
			BlockObj bObj = prefabs[i].AddComponent<BlockObj>();
			bObj.type = (BlockType)i;
			bObj.isChunkMesh = false;
		}
		return prefabs;
	}

	static GameObject blockPrefab(BlockType type, Mesh mesh) {
		GameObject block = Host.Prefab(type.ToString());
		block.AddComponent<BlockObj>().type = type;
		block.AddComponent<MeshFilter>().sharedMesh = mesh;
		block.AddComponent<MeshRenderer>();
		block.AddComponent<BoxCollider>();
		return block;
	}

	/// A falling block as its prefab holds it: a cube with a Rigidbody, a box collider and FallingBlock.
	public static GameObject fallingBlockPrefab() {
		GameObject block = blockPrefab(BlockType.cube, cubeMesh());
		block.name = "FallingBlock";
		block.AddComponent<Rigidbody>();
		block.AddComponent<FallingBlock>();
		return block;
	}

	static Mesh cubeMesh() {
		return blockMesh(new int[] {0, 1, 5, 4}, new int[] {2, 3, 7, 6}, new int[] {0, 2, 6, 4},
			new int[] {1, 3, 7, 5}, new int[] {0, 1, 3, 2}, new int[] {4, 5, 7, 6});
	}

	// A unit block's mesh centred on its origin. Each face lists unit-cube corners (bit 1 x, 2 y, 4 z) in
	// order around it, gets its own vertices and is wound to face away from the block's middle.
	static Mesh blockMesh(params int[][] faces) {
		Vector3 middle = Vector3.zero;
		int count = 0;
		foreach (int[] face in faces) {
			foreach (int c in face) {
				middle += corner(c);
				count++;
			}
		}
		middle /= count;
		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> tris = new List<int>();
		foreach (int[] face in faces) {
			int start = verts.Count;
			Vector3 faceMiddle = Vector3.zero;
			foreach (int c in face) {
				verts.Add(corner(c));
				uvs.Add(new Vector2(c & 1, (c >> 1) & 1));
				faceMiddle += corner(c) / face.Length;
			}
			bool flip = Vector3.Dot(Vector3.Cross(verts[start + 1] - verts[start], verts[start + 2] - verts[start]), faceMiddle - middle) < 0;
			for (int i = 1; i + 1 < face.Length; i++) {
				tris.Add(start);
				tris.Add(start + (flip ? i + 1 : i));
				tris.Add(start + (flip ? i : i + 1));
			}
		}
		Mesh mesh = new Mesh();
		mesh.vertices = verts.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.RecalculateNormals();
		return mesh;
	}

	static Vector3 corner(int c) {
		return new Vector3(c & 1, (c >> 1) & 1, (c >> 2) & 1) - Vector3.one * 0.5f;
	}
}
