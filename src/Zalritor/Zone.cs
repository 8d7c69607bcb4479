/*
 * Prefab lists for each zone; TerrainManager.placeTrees draws its trees from here.
 */
using UnityEngine;

namespace Zalritor {
public class Zone : MonoBehaviour {
	public GameObject[] trees = new GameObject[0];
	public GameObject[] lamps = new GameObject[0];
}
}
