// Stand-in for MapMagic's Matrix (MapMagic 1.x asset): a rectangle of float values read and written by map coordinates [x, z].
namespace MapMagic {
	public class Matrix {
		public Coord offset;
		public Coord size;
		public float[] array;

		public Matrix(Coord offset, Coord size) {
			this.offset = offset;
			this.size = size;
			array = new float[size.x * size.z];
		}

		public float this[int x, int z] {
			get { return array[(z - offset.z) * size.x + x - offset.x]; }
			set { array[(z - offset.z) * size.x + x - offset.x] = value; }
		}
	}
}
