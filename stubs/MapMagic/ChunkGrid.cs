// Stand-in for MapMagic's chunk grid (MapMagic 1.x asset): the chunks a MapMagic object holds, keyed by chunk coordinate.
using System.Collections.Generic;

namespace MapMagic {
	public class ChunkGrid<T> where T : Chunk, new() {
		public Dictionary<Coord, T> grid = new Dictionary<Coord, T>();

		public T Create(Coord coord, MapMagic mapMagic, bool pin) {
			T chunk;
			if (!grid.TryGetValue(coord, out chunk)) {
				chunk = new T();
				chunk.coord = coord;
				chunk.mapMagic = mapMagic;
				grid.Add(coord, chunk);
			}
			chunk.pinned = chunk.pinned || pin;
			return chunk;
		}
	}
}
