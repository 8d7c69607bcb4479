using System.Collections.Generic;

namespace Zalritor {
	/// <summary>
	/// The race path, in driving order; points[0] is the start and finish line.
	/// </summary>
	[System.Serializable]
	public class RacePaths {
		public List<Point> points = new List<Point>();
	}
}
