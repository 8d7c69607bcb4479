/*
 * Sets this trail's width each physics step to a tenth of the root PlayerEntity's speed, so a
 * speed of 50 gives a width of 5.
 */
using UnityEngine;

namespace Zalritor {
    public class Contrail : MonoBehaviour {
        private PlayerEntity pentity;
        private TrailRenderer trailRenderer;
        
        private void Start() {
            this.pentity = this.transform.root.GetComponent<PlayerEntity>();
            this.trailRenderer = this.GetComponent<TrailRenderer>();
        }
        
        private void FixedUpdate() {
            this.trailRenderer.widthMultiplier = this.pentity.curVelocityMag * 0.1f;
        }
    }
}
