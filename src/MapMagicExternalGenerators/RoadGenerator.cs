/*
 * Declares a MapMagic Generator subclass with no members of its own.
 */
namespace MapMagic {
	public class RoadGenerator : Generator {
	}
}
