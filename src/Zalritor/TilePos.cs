/*
 * Integer tile coordinate compared by value, so equal coordinates match with ==, with Equals and
 * as hash keys.
 */
using UnityEngine;

namespace Zalritor {
public class TilePos {
	public int x;
	public int y;
	public int z;

	public static TilePos CubeLeft    = new TilePos(-1, 0, 0);
	public static TilePos CubeForward = new TilePos(0, 0, 1);
	public static TilePos CubeRight   = new TilePos(1, 0, 0);
	public static TilePos CubeBack    = new TilePos(0, 0, -1);
	public static TilePos CubeUp      = new TilePos(0, 1, 0);
	public static TilePos CubeDown    = new TilePos(0, -1, 0);

	public TilePos() {}

	public TilePos(int x, int z) {
		this.x = x;
		this.z = z;
	}

	public TilePos(int x, int y, int z) {
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public TilePos clone() {
		return new TilePos(x, y, z);
	}

	public Vector3 v() {
		return new Vector3(x, y, z);
	}

	public static bool operator ==(TilePos a, TilePos b) {
		// ReferenceEquals avoids calling this operator again. Two nulls are equal; one null and
		// one position are not.
		if (ReferenceEquals(a, b)) return true;
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
		return a.x == b.x && a.y == b.y && a.z == b.z;
	}

	public static bool operator !=(TilePos a, TilePos b) {
		return !(a == b);
	}

	public override bool Equals(object obj) {
		return this == (obj as TilePos);
	}

	public override int GetHashCode() {
		// Equal positions give equal hashes. Changing x, y or z of a position already used as a
		// key makes it unfindable.
		return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
	}

	public override string ToString() {
		// y is shown only when it is not 0: (2, 0, -5) gives "2,-5", and (2, 1, -5) gives
		// "2,1,-5".
		if (y != 0) {
			return x + "," + y + "," + z;
		}
		return x + "," + z;
	}
}
}
