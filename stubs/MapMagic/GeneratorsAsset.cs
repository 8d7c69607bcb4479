// Stand-in for MapMagic's GeneratorsAsset (MapMagic 1.x asset): the list of generators a MapMagic object runs.
using System.Collections.Generic;

namespace MapMagic {
	public class GeneratorsAsset {
		public List<Generator> list = new List<Generator>();

		// the stand-in has no biomes, so checkBiomes finds nothing more
		public IEnumerable<T> GeneratorsOfType<T>(bool onlyEnabled = true, bool checkBiomes = false) where T : Generator {
			foreach (Generator gen in list) {
				T found = gen as T;
				if (found != null && (!onlyEnabled || gen.enabled)) {
					yield return found;
				}
			}
		}
	}
}
