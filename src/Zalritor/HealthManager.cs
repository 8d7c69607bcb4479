/*
 * Sets the bar's x scale to health over maxHealth, clamped to 0..1, so 50 of 100 gives 0.5.
 */
using UnityEngine;

namespace Zalritor {
	public class HealthManager : MonoBehaviour {
		public Transform healthBar;
		public float maxHealth = 100f;

		public void updateHealth (float health) {
			if (!healthBar) return;
			Vector3 scale = healthBar.localScale;
			scale.x = Mathf.Clamp01(health / maxHealth);
			healthBar.localScale = scale;
		}
	}
}
