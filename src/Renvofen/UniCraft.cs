using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen {
public class UniCraft : MonoBehaviour {
	public static UniCraft s;

	public GameObject[] blockPrefabs;	// indexed by (int)BlockType
	public Transform worldTF;
	public UniPlayer uniPlayer;
	public ChunkManager chunkManager;
	public BlockStateManager blockStateManager;

	public Dictionary<Vector3, Block> blocks = new Dictionary<Vector3, Block>();

	public bool buildMeshes = true;
	public bool buildSurfaceGroundOnly = true;
	public bool groundHasCubesOnly;
	public bool worldIsInfinite = true;
	public int worldSizeLimit = 4;

	Dictionary<Vector2, int> alteredHeights = new Dictionary<Vector2, int>();

	void Awake() {
		s = this;
		if (worldTF == null) {
			worldTF = transform;
		}
		if (chunkManager == null) {
			chunkManager = FindObjectOfType<ChunkManager>();
		}
		if (uniPlayer == null) {
			uniPlayer = FindObjectOfType<UniPlayer>();
		}
		if (blockStateManager == null) {
			blockStateManager = FindObjectOfType<BlockStateManager>();
		}
	}

	// a frame later, so MeshGen has cached the block meshes in its Start
	IEnumerator Start() {
		yield return null;
		chunkManager.init();
	}

	public Block getBlockAt(Vector3 pos) {
		Block block;
		blocks.TryGetValue(gridPos(pos), out block);
		return block;
	}

	// a non-transparent block at pos, held by its chunk, or registered where no chunk is
	public Block getSolidBlock(Vector3 pos) {
		pos = gridPos(pos);
		Block block;
		Chunk chunk = chunkManager.getChunkContaining(pos);
		if (chunk != null && chunk.blocks != null) {
			Vector3 local = pos - chunk.pos.v();
			block = chunk.blocks[(int)local.x, (int)local.y, (int)local.z];
		} else {
			block = getBlockAt(pos);
		}
		if (block != null && block.isTransparent) {
			return null;
		}
		return block;
	}

	public Block getSolidBlockBelow(Vector3 pos) {
		return getSolidBlock(pos + Vector3.down);
	}

	public int getHeight(Vector2 xz) {
		return getHeight(Mathf.RoundToInt(xz.x), Mathf.RoundToInt(xz.y));
	}

	// altered heights first, else two octaves of Perlin noise offset by the seed: wavelength perlinIterations blocks, amplitude altitudeCoef * perlinScale
	public int getHeight(int x, int z) {
		int height;
		if (alteredHeights.TryGetValue(new Vector2(x, z), out height)) {
			return height;
		}
		TerrainProto tp = chunkManager.tp;
		float wave = Mathf.Max(1, tp.perlinIterations);
		int seed = chunkManager.seed;
		float n = Mathf.PerlinNoise(x / wave + seed, z / wave + seed) + Mathf.PerlinNoise(x * 2 / wave + seed, z * 2 / wave + seed) * 0.5f;
		return Mathf.RoundToInt(n / 1.5f * tp.altitudeCoef * tp.perlinScale);
	}

	public void alterHeightAt(Vector2 xz, int height) {
		alteredHeights[new Vector2(Mathf.RoundToInt(xz.x), Mathf.RoundToInt(xz.y))] = height;
	}

	// raises the ground under pos so it reaches up to the cell below pos
	public void alterHeightToTouch(Vector3 pos) {
		Vector2 xz = new Vector2(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z));
		int touch = Mathf.RoundToInt(pos.y) - 1;
		if (getHeight(xz) < touch) {
			alterHeightAt(xz, touch);
		}
	}

	public void insertIntoBlocks(Vector3 pos, Block block) {
		blocks[gridPos(pos)] = block;
	}

	public void addTerrainBlock(Vector3 pos, Quaternion rot, Block block, Chunk chunk) {
		block.pos = pos;
		block.rot = rotIndex(rot);
		insertIntoBlocks(pos, block);
		chunk.addBlockAt(pos, block, false);
	}

	// keepExisting hands back the block already at pos instead of placing this one
	public void addBlock(Vector3 pos, Quaternion rot, ref Block block, bool redraw, bool keepExisting) {
		pos = gridPos(pos);
		if (keepExisting) {
			Block existing = getBlockAt(pos);
			if (existing != null) {
				block = existing;
				return;
			}
		}
		block.pos = pos;
		block.rot = rotIndex(rot);
		chunkManager.addBlockAt(pos, block, chunkManager.getChunkContaining(pos), redraw);
		insertIntoBlocks(pos, block);
	}

	static Vector3 gridPos(Vector3 pos) {
		return new Vector3(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z));
	}

	static byte rotIndex(Quaternion rot) {
		int quarter = Mathf.RoundToInt(rot.eulerAngles.y / 90f) % Block.RotationTypes.Length;
		if (quarter < 0) {
			quarter += Block.RotationTypes.Length;
		}
		return (byte)quarter;
	}
}
}
