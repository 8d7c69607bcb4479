/*
 * Hands Photon ownership of a networked ball to the player whose car touches it or whose
 * projectile hits it, and damps its velocity while in contact.
 */
using UnityEngine;

namespace Zalritor {
	public class mgNetBall : Photon.MonoBehaviour {
		Game g;
		Transform tf;
		Rigidbody rb;
		int cFramesSinceOwnershipTransfer = 0;
		float groundFrict = 0.98f;
		void Awake () {
			g = Game.s;
			tf = transform;
			rb = GetComponent<Rigidbody>();
		}
		void OnCollisionEnter (Collision col) {
			if (Game.isSinglePlayer) return;
			NetCar netCar = col.transform.root.GetComponent<NetCar>();
			if (netCar) {
				if (netCar.netPlayer) {
					transferOwnerMaybe(netCar.netPlayer.photonView.owner.ID);
				}
			}
		}
		void OnCollisionStay (Collision col) {
			// Each physics step in contact scales velocity by 0.98.
			rb.velocity *= groundFrict;
		}
		public void hit (mgProjectile mgProj) {			
			if (Game.isSinglePlayer) return;
			transferOwnerMaybe(mgProj.player.netPlayer.photonView.owner.ID);
		}
		void transferOwnerMaybe (int id) {
			// FixedUpdate counts steps, so transfers happen at most once per 10 physics steps, and
			// a request for the current owner leaves the counter unchanged.
			if (cFramesSinceOwnershipTransfer < 10) return;
			if (photonView.ownerId == id) return;
			photonView.TransferOwnership(id);
			cFramesSinceOwnershipTransfer = 0;
		}
		void FixedUpdate () {
			cFramesSinceOwnershipTransfer++;
		}
	}

}
