/*
 * A pair of side-by-side tiles waiting to have their shared edge stitched. Equals and GetHashCode
 * ignore order, so (a, b) and (b, a) count as the same pair.
 */
namespace Zalritor {
public class TerrainPair {
	public TerrainManager a;
	public TerrainManager b;
	public MapManager.OnStitchComplete stitchCallback;

	public TerrainPair(TerrainManager a, TerrainManager b) {
		this.a = a;
		this.b = b;
	}

	public bool contains(TerrainManager tm) {
		return a == tm || b == tm;
	}

	// true when the pair is done with (stitched, or one side is gone); false to try again later
	public bool stitch() {
		if (a == null || b == null) {
			return true;
		}
		if (a.isBusyBuilding || b.isBusyBuilding) {
			return false;
		}
		MapManager.s.terrainStitcher.StitchTerrain(new UnityEngine.Terrain[] { a.terrain, b.terrain });
		// The stitcher writes the TerrainData directly, so both caches are reloaded. Otherwise the
		// next applySolidHeights would write the old edges back.
		a.applyTerrainDataToHeights();
		b.applyTerrainDataToHeights();
		if (stitchCallback != null) {
			stitchCallback(this);
		}
		return true;
	}

	public override bool Equals(object obj) {
		TerrainPair other = obj as TerrainPair;
		if (other == null) return false;
		return (a == other.a && b == other.b) || (a == other.b && b == other.a);
	}

	public override int GetHashCode() {
		return (a == null ? 0 : a.GetHashCode()) ^ (b == null ? 0 : b.GetHashCode());
	}
}
}
