/*
 * Carries a Player reference, hidden from the inspector, with no behaviour of its own.
 */
using UnityEngine;

namespace Zalritor {
	public class mgSoldier : MonoBehaviour {
		[HideInInspector] public Player player;
	}
}
