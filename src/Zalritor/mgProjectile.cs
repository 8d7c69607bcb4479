using UnityEngine;

namespace Zalritor {
	public class mgProjectile : MonoBehaviour {
		[HideInInspector] public Player player;
	}
}
