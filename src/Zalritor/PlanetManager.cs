/*
 * Keeps terrain managers in a list. addTerrainManager adds one only if the list does not already
 * hold it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
public class PlanetManager : MonoBehaviour {
	public List<TerrainManager> terrainManagers = new List<TerrainManager>();

	public void addTerrainManager(TerrainManager tm) {
		if (!terrainManagers.Contains(tm)) {
			terrainManagers.Add(tm);
		}
	}
}
}
