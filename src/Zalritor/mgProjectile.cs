using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// A shot in flight. Each step it checks the stretch it has just flown: a player entity met there
	/// takes damage through the shooter's doDamage (only where the shooter is simulated: the client and
	/// bots), a building through its addHealth, an mgNetBall is hit, and the shot explodes with the
	/// velocity of the body it hit.
	/// </summary>
	public class mgProjectile : MonoBehaviour {
		[HideInInspector] public Player player;
		public float damage = 10f;
		public GameObject explosionPrefab;

		Transform tf;
		Vector3 prevPos;
		int layerMask;

		void Awake () {
			tf = transform;
			prevPos = tf.position;
			layerMask = ~((1 << LayerMask.NameToLayer("Projectile")) | (1 << LayerMask.NameToLayer("Ignore Raycast")));
		}

		void FixedUpdate () {
			Vector3 step = tf.position - prevPos;
			float stepDist = step.magnitude;
			if (stepDist > 0) {
				RaycastHit hit;
				if (Physics.Raycast(new Ray(prevPos, step), out hit, stepDist, layerMask) && !isShooter(hit.collider.transform.root)) {
					hitObj(hit);
					return;
				}
			}
			prevPos = tf.position;
		}

		bool isShooter (Transform root) {
			return player && (root == player.tf || (player.curEntity && root == player.curEntity.tf));
		}

		void hitObj (RaycastHit hit) {
			Transform root = hit.collider.transform.root;
			PlayerEntity pentity = root.GetComponent<PlayerEntity>();
			if (pentity && pentity.player && player && (player.isClient || player.isBot)) {
				player.doDamage(pentity.player, -damage, hit.point - root.position);
			}
			Building building = root.GetComponent<Building>();
			if (building) {
				building.addHealth(-damage);
			}
			mgNetBall ball = root.GetComponent<mgNetBall>();
			if (ball) {
				ball.hit(this);
			}
			if (explosionPrefab) {
				Explosion explosion = Instantiate(explosionPrefab, hit.point, Quaternion.identity).GetComponent<Explosion>();
				Rigidbody hitRB = root.GetComponent<Rigidbody>();
				if (explosion && hitRB) {
					explosion.Initialize(explosion.force, explosion.playerForceCoef, explosion.radius, explosion.damageCoef, hitRB.velocity);
				}
			}
			enabled = false;
			Destroy(gameObject);
		}
	}
}
