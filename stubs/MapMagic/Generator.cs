// Stand-in for MapMagic's Generator (MapMagic 1.x asset): the base of the nodes a generators asset holds.
namespace MapMagic {
	public class Generator {
		public bool enabled = true;
	}
}
