/*
 * Trigger zone that applies ramming damage from the local client's car to other player entities it
 * touches. On any other car the collider switches itself off at first contact. Damage only applies
 * between different teams or when either side is neutral, never within 10 seconds of either side's
 * death. The negative damage value grows with speed, speed advantage and downward closing speed,
 * is passed to doDamage, and the returned amount is shown as a hit marker and a message.
 */
using UnityEngine;

namespace Zalritor {
    internal class CarDmgZone : MonoBehaviour {
        private mgCar car;
        private Game g;
      
        private void Start() {
            this.g = FindObjectOfType<Game>();
            this.car = this.transform.root.GetComponent<mgCar>();
        }
      
        public float dmgCoef = 1;
      
        private void OnTriggerEnter(Collider col) {
            if(this.car == null || this.car.player != this.g.client) {
                GetComponent<Collider>().enabled = false;
                return;
            }
            
            // Beam detector colliders are ignored.
            if(col.GetComponent<BeamDetector>() != null) {
                return;
            }
            
            PlayerEntity enemyPentity = col.gameObject.transform.root.GetComponent<PlayerEntity>();
            if(!enemyPentity) {
                return;
            }
            
            if(this.car.player.teamName == "neutral" || enemyPentity.player.teamName != this.car.player.teamName || enemyPentity.player.teamName == "neutral") {
                // Spawn protection: no damage while either player was killed under 10 seconds ago.
                if(enemyPentity.player.secsSinceKilled < 10 || this.car.player.secsSinceKilled < 10) {
                    Debug.Log("No Damage during SPAWN!");
                    return;
                }
                else if(enemyPentity == this.car) {
                    Debug.Log("ABORT enemy and car are the same!");
                    return;
                }
                
                // Example: speeds 30 and 10 with no vertical term give -3 - 4 = -7, then × dmgCoef
                // 1 × 0.4 = -2.8.
                float dmg = -this.car.curVelocityMag * .1f;
                if(this.car.curVelocityMag > enemyPentity.curVelocityMag) {
                  dmg -= (this.car.curVelocityMag - enemyPentity.curVelocityMag) * 0.2f;
                }
                // The vertical term only applies when this car is higher and closing downward, and
                // it makes the value more negative.
                if(this.car.rb.position.y > enemyPentity.rb.position.y && this.car.rb.velocity.y - enemyPentity.rb.velocity.y < 0) {
                  dmg += (this.car.rb.velocity.y - enemyPentity.rb.velocity.y) * 0.5f;
                }
                
                dmg *= this.dmgCoef;
                dmg *= 0.4f;
                // Points from the other entity's root toward this zone.
                Vector3 hitDir = transform.position - col.transform.root.position;
                
                float amountOfDamage = this.car.player.doDamage(enemyPentity.player, dmg, hitDir);
                  
                  g.informDmg(Mathf.RoundToInt (amountOfDamage), enemyPentity.tf.position, enemyPentity.rb.velocity);
                  g.inform ("CRUSH  " + Mathf.RoundToInt (-amountOfDamage) + " !");
            }
        }
    }
}
