/*
 * Spawns one projectile from a gun toward its aim point, credits it to the gun's player, and gives
 * it projectileSpeed plus the gun's own velocity.
 */
using UnityEngine;

namespace Zalritor {
	public class WeaponLauncher : MonoBehaviour {
		public GameObject projectilePrefab;
		public float projectileSpeed = 300f;

		public void shoot (mgGun gun) {
			Transform firePoint = gun.firePoint ? gun.firePoint : gun.tf;
			Vector3 dir = gun.aimPos - firePoint.position;
			// An aim point on the fire point gives a zero direction, which LookRotation cannot
			// use.
			if (dir == Vector3.zero) dir = firePoint.forward;
			GameObject projObj = Instantiate(projectilePrefab, firePoint.position, Quaternion.LookRotation(dir));

			mgProjectile proj = projObj.GetComponent<mgProjectile>();
			if (proj) proj.player = gun.player;

			Rigidbody projRB = projObj.GetComponent<Rigidbody>();
			if (projRB) {
				projRB.velocity = dir.normalized * projectileSpeed;
				if (gun.rb) projRB.velocity += gun.rb.velocity;
			}
		}
	}
}
