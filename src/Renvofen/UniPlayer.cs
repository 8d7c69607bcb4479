using UnityEngine;

namespace Renvofen {
public class UniPlayer : MonoBehaviour {
	// a new int3 each time the player enters another chunk (ChunkManager compares the references)
	[HideInInspector] public int3 inChunkPos;

	void Awake() {
		inChunkPos = chunkPos();
	}

	void Update() {
		int3 cur = chunkPos();
		if (cur.x != inChunkPos.x || cur.y != inChunkPos.y || cur.z != inChunkPos.z) {
			inChunkPos = cur;
		}
	}

	int3 chunkPos() {
		Vector3 pos = ChunkManager.playerTF ? ChunkManager.playerTF.position : transform.position;
		return new int3(Mathf.FloorToInt(pos.x / Chunk.size), Mathf.FloorToInt(pos.y / Chunk.size), Mathf.FloorToInt(pos.z / Chunk.size));
	}
}
}
