// Stand-in for MapMagic's Coord (MapMagic 1.x asset): an integer x/z pair naming a chunk or a map cell.
namespace MapMagic {
	public struct Coord {
		public int x;
		public int z;

		public Coord(int x, int z) {
			this.x = x;
			this.z = z;
		}

		public override string ToString() {
			return "(" + x + "," + z + ")";
		}
	}
}
