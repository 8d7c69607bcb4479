/*
 * Holds a canvas's Infotags reference and its clock text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class CanvasGame : MonoBehaviour {
		public Infotags infotags;
		public Text txtClock;
	}
}
