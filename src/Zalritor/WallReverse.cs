using UnityEngine;

namespace Zalritor {
	public class WallReverse : MonoBehaviour {
		public Transform pointAt;
		public bool affectPlayerOnly = true;		// does this trigger only affect the player, or anything?
		

		void OnTriggerEnter (Collider col) {
			// dest is not normalized again after y is cleared, so the horizontal speed drops below
			// 130 when pointAt is higher or lower than the object.
			Vector3 dest = (pointAt.position - col.transform.position).normalized;
			
			// remove vertical vector
			dest.y = 0;
			
			// if is a player
			if (affectPlayerOnly) {
				PlayerEntity player = col.transform.root.GetComponent<PlayerEntity>();
				// Only a PlayerEntity whose player is the client is turned and pushed; everything
				// else passes through.
				if (player && player.player.isClient) {
					player.tf.LookAt(pointAt.position);
					
					player.rb.velocity = 130 * dest;
				}
			}
			// if can apply to anything else
			else {
				Rigidbody rb = col.transform.root.GetComponent<Rigidbody>();
				// Falls back to the collider's own object when the root has no rigidbody.
				if (!rb) { rb = col.transform.GetComponent<Rigidbody>(); }
				
				if (rb != null) {
					rb.velocity = 130 * dest;
				}
			}
		} // OnTriggerEnter
	}

} // Zalritor
