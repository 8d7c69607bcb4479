/*
 * Per-jet tuning values and runway state read by other components. In Start, the local client's
 * jet starts on the runway outside race mode, and its trails get a 0.3 s lifetime. explode clears
 * every listed trail.
 */
using UnityEngine;

namespace Zalritor {
    public class JetParams : MonoBehaviour {
        [HideInInspector] public AircraftCarrier aircraftCarrier;
        public TrailRenderer[] trailRenderers;

        /// <summary>
        /// Set and cleared by AircraftCarrier's trigger callbacks; while true, the carrier locks
        /// the jet's rotation to its spawn point.
        /// </summary>
        public bool isOnRunway;
        public bool cockpitEnabled = true;
        public Vector2 mouseSensitivity = new Vector2(0.2f, 0.2f);
        public Vector2 bankingClamp = new Vector2(70, 50);
        
        [HideInInspector] public float timeSinceRunway;
        
        public bool useWorldY = true;
        public float jetRotSpeed = 2.5f;
        public float rotSpeedToVelCoef = 1f;
        public float jetBankXCoef = 0.02f;
        public float jetBankZCoef = 0.02f;
        public float jetThrottleRate = 0.5f;
        public float jetLiftCoef = 2f;
        public float lift = 0.002f;
        public float groundedLiftCoef = 300f;
        public float underwaterFrict = 0.95f;
        public float underwaterSteerFrict = 0.5f;
        public float aerodynamicEffect = 0.02f;
        public float wheelDmgThresh = 0.5f;
        public float wheelDmgCoef = 0.5f;
        public bool autoTurboOnRunway = true;

        [HideInInspector] public Quaternion exitRunwayRot;
        
        void Start() {
            mgCar car = transform.root.GetComponent<mgCar>();
            // Outside race mode, the local jet begins on the runway so the carrier can hold its
            // heading from the first frame.
            if(car.player != null && car.player.isClient && Game.playMode != PlayMode.Race) {
                this.isOnRunway = true;
            }
          
            if(car.player != null && trailRenderers != null && car.player.isClient) {
                foreach(var tr in trailRenderers) {
                    // The short lifetime only applies to the local client's jet; other jets keep
                    // their configured trail time.
                    tr.time = 0.3f;
                }
            }
        }
        
        public void explode() {
            if(trailRenderers != null) {
                foreach(var tr in trailRenderers) {
                    // Clear removes the trail points already drawn, so no trail hangs where the
                    // jet exploded.
                    tr.Clear();
                }
            }
        }
    }
}
