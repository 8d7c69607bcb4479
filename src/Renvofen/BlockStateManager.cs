/*
 * Tracks water per block position. Adding counts a missing entry as 0 and caps the total at 255.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen {
public class BlockStateManager : MonoBehaviour {
	// water left in each water block, 0..255
	public Dictionary<Vector3, int> water = new Dictionary<Vector3, int>();

	public void addWater(Block block, int amount) {
		int cur;
		water.TryGetValue(block.pos, out cur);
		water[block.pos] = Mathf.Min(255, cur + amount);
	}
}
}
