/*
 * Spawns a jet at the carrier root's spawnPos child and keeps the jet's rotation pinned there
 * while its runway flag is set. Nothing happens until init runs. The trigger callbacks only react
 * to the local client's jet, and only to its netSphereCol. They set the flag while that collider
 * stays inside and clear it when the collider leaves.
 */
using UnityEngine;

namespace Zalritor {
    public class AircraftCarrier : MonoBehaviour {
        public TeamName teamName;
        
        private mgCar playerCar;
        private Rigidbody rb;
        private Rigidbody playerRB;
        private Transform playerTF;
        private Transform spawnPosTF;
        private bool inited;
        private bool isPlayer;
        
        private void Awake() {
            if(teamName == TeamName.None) {
                Debug.LogError("Aircraft Carrier requires a TeamName!");
            }
      
            // Both lookups go through the hierarchy root, so spawnPos must be a direct child of
            // the root object.
            rb = this.transform.root.GetComponent<Rigidbody>();
            spawnPosTF = this.transform.root.Find("spawnPos");
        }
      
        public void init(mgCar jet) {
            isPlayer = jet.player.isClient;
            playerCar = jet;
            playerRB = playerCar.rb;
            playerTF = playerCar.tf;
            
            playerTF.position = spawnPosTF.position;
            playerTF.rotation = spawnPosTF.rotation;
            
            inited = true;
        }
        
        private void LateUpdate() {
            if(!inited) {
                return;
            }
            
            // Only rotation is locked, so the jet can still roll along the deck while it faces the
            // spawn heading.
            if(playerCar.jetParams.isOnRunway) {
                playerTF.rotation = spawnPosTF.rotation;
            }
      }
      
        private void OnTriggerStay(Collider col) {
            if(!inited || !isPlayer) {
                return;
            }

            if(col != playerCar.netSphereCol) {
                return;
            }

            playerCar.jetParams.isOnRunway = true;
        }

        private void OnTriggerExit(Collider col) {
            if(!inited || !isPlayer) {
                return;
            }

            if(col != playerCar.netSphereCol) {
                return;
            }

            playerCar.jetParams.isOnRunway = false;
            // Clearing inited stops both the rotation lock and these trigger handlers, so
            // re-entering the trigger has no effect until init is called again.
            inited = false;
        }
    }
}
