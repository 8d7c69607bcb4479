using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// One player's row on the race results board.
	/// </summary>
	public class CarInfo : MonoBehaviour {
		public int actorID;
		public int killsWon;
		// 999 until the player finishes, so unfinished rows sort last.
		public int rankWon = 999;
		public double rankWonElapsedTime;
		public int xpEarned;
		public int curXP;
		public int curLevel;
		public string nickname = string.Empty;
		public bool isBot;
		public bool isClient;
	}
}
