/*
 * Marks a GameObject with a block type and whether it belongs to a chunk mesh, true by default.
 */
using UnityEngine;

namespace Renvofen {
public class BlockObj : MonoBehaviour {
	public bool isChunkMesh = true;
	public BlockType type;
}
}
