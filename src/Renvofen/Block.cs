/*
 * A single cell of the block world holds its position, shape, rotation index, material, brightness
 * and flags. Static tables give the four quarter turns and the six face directions, and two
 * helpers set or test one bit of a byte. buildMesh looks up the chunk containing the block through
 * ChunkManager.s and passes both to MeshGen.getData.
 */
using UnityEngine;

namespace Renvofen {
public class Block {
	// rot indexes these: quarter turns about y
	public static Quaternion[] RotationTypes = {
		Quaternion.Euler(0, 0, 0),
		Quaternion.Euler(0, 90, 0),
		Quaternion.Euler(0, 180, 0),
		Quaternion.Euler(0, 270, 0)
	};
	// face directions; MeshGen's cull mask uses bit (index + 1)
	public static Vector3[] directionVs = {
		Vector3.up,
		Vector3.down,
		Vector3.left,
		Vector3.right,
		Vector3.forward,
		Vector3.back
	};
	public static int uvTileSize = 4;	// atlas tiles per row

	public Vector3 pos;
	public BlockType type;
	public byte rot;
	public byte material;
	public byte brightness = 255;
	public bool isPlayerCreated;
	public bool isSupport;
	public bool isSurface;
	public bool isAboveSurface;
	public bool isInvincible;

	public Block() {}

	public Block(byte material, BlockType type) {
		this.material = material;
		this.type = type;
	}

	public bool isTransparent {
		get { return type == BlockType.water; }
	}

	/// <summary>
	/// For example, setting bit 2 on 0b0001 gives 0b0101, and clearing it again gives 0b0001.
	/// </summary>
	public static void setBit(ref byte bits, int bit, bool value) {
		if (value) {
			bits = (byte)(bits | (1 << bit));
		} else {
			bits = (byte)(bits & ~(1 << bit));
		}
	}

	public static bool getBit(byte bits, int bit) {
		return (bits & (1 << bit)) != 0;
	}

	/// <summary>
	/// buildMesh returns null when no chunk contains pos or that chunk's blocks are null.
	/// </summary>
	public ChunkMeshData buildMesh() {
		Chunk chunk = ChunkManager.s.getChunkContaining(pos);
		if (chunk == null || chunk.blocks == null) {
			return null;
		}
		return MeshGen.getData(this, chunk);
	}
}
}
