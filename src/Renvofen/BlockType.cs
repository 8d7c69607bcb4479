/*
 * Enumerates block shapes and kinds, with fixed values from 0 to 7.
 */
namespace Renvofen {
public enum BlockType {
	cube = 0,
	wedge = 1,
	corner = 2,
	tridge = 3,
	driver = 4,
	wheel = 5,
	axel = 6,
	water = 7
}
}
