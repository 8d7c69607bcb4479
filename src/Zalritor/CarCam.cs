/*
 * Chase camera for the local player's vehicle. init caches the main camera, its optional farcam,
 * arrowPointer, eventCam and HealthBar children, and the original fog and clip values; the view
 * stays blank until startCam. FixedUpdate handles the capture-the-flag result shots and the
 * objective arrow, then eases the camera to a goal position and look target behind the car, with
 * separate cases for planets, jets and ground vehicles, plus loop and shake overrides. LateUpdate
 * runs after this and applies underwater fog and the cockpit and gun-aimed views, which override
 * FixedUpdate's placement. This class only reads viewModeCockpit and viewModeAimed.
 */
using UnityEngine;

namespace Zalritor {
    public class CarCam : MonoBehaviour {
        public static bool viewModeCockpit;
        public static bool viewModeAimed;
        public static bool insideUnderwaterTunnel;
        public static Transform camHealthBarGreenTF;
      
        [HideInInspector] public Transform carTF;
        [HideInInspector] public bool isUnderWater;
       
        private Game g;
        private bool viewModeInfantry;
        public float lerpToAimPos;
        /// <summary>
        /// When set, field of view grows with forward speed relative to the saved base fov.
        /// </summary>
        public bool relative_FOV_enabled;
        public bool shakeEnabled;
        public float heightLerp = 0.2f;
        public float verticalAimSpeed = 0.2f;
        public float lookUp = 2;
        public float dist = 2;
        public float height = 6;
        public float approachSpeed = 5;
        public float expandFarClipCoef = 3;
        public float fovSensitivity = 0.07f;
        public float lookAhead = 2;
        public float rotateSpeed = 0.2f;
        public float seaLevelFarClipPlane = 4000;
        public float aimedModeDist = 8.0f;
        public float aimedModeHeight = 6.0f;
        public float deathCamSpeed = 0.5f;
        public float deathCamDist = 10;
        /// <summary>
        /// Scales how fast shakeDuration runs down; at 1 it falls by one second per second.
        /// </summary>
        private float decreaseFactor = 1f;
        
        [HideInInspector] public Transform bossT;
        private Camera eventCam;
        private float fov;
        public Color underwaterFogColor;
        public float underwaterFogEnd;
        private Color fogColorOrig;
        private float fogEndOrig;
        private float farClipPlane;
        private Camera cam;
        private Camera farcam;
        private Transform camT;
        private Vector3 goalPos;
        private Vector3 prevGoalPos;
        private Vector3 newTargetPosition;
        private mgCar car;
        private mgPlanet planet;
        private bool usePlanetY;
        private bool useLocalY;
        private float prevY;
        private Quaternion prevRot;
        
        public GameObject arrowPointer;
        
        Vector3 arrowPointAtPos;
        
        public GameObject healthBar;
        
        /// <summary>
        /// Counts physics steps spent in FlagCaptured; 1 marks the first step, when the winning
        /// base is looked up.
        /// </summary>
        private int cFinishDelay;
        private Transform winningBaseT;
        private bool inited;
        
        /// <summary>
        /// Base follow distance, taken from dist in init; dist is reset to it while the client is
        /// alive.
        /// </summary>
        private float origDist;
        private float deathTime;
        public AnimationCurve deathCam;
        [HideInInspector] public float nearClip;
        /// <summary>
        /// Current shake offset, kicked randomly and decayed each step; zero means a new kick is
        /// due.
        /// </summary>
        private Vector3 shakePos = Vector3.zero;
        private AudioListener audioListener;
        private bool started;
        private float shakeDuration;
        private float shakeAmount;
        
        void Awake() {
            if(Game.s.isInGarage) {
                Destroy(this);
            }
        }
        
        void Start() {
            // Skips init if it was already called from outside before Start, so setup does not run
            // twice.
            if(g == null && !inited) {
                init();
            }
        }

        public void init() {
            inited = true;
            g = Game.s;
            if(g) {
                g.cam = this;    
            }
            
            cam = Camera.main;
            
            nearClip = cam.nearClipPlane;
            
            farClipPlane = cam.farClipPlane;
            // With the far plane just past the near plane almost nothing renders, until startCam
            // restores the saved value.
            cam.farClipPlane = cam.nearClipPlane + 0.1f;
            
            if(cam.transform.Find("farcam")) {
                farcam = cam.transform.Find("farcam").GetComponent<Camera>();    
            }
            
            origDist = dist;
            
            fov = cam.fieldOfView;
            
            camT = cam.transform;
            carTF = transform;
            car = GetComponent<mgCar>();
            
            fogColorOrig = RenderSettings.fogColor;
            fogEndOrig = RenderSettings.fogEndDistance;
            
            // Without an mgCar the camera runs in infantry mode: FixedUpdate stops after the arrow
            // logic and LateUpdate only handles fog.
            if(car == null) {
                viewModeInfantry = true;
            }
            
            planet = FindObjectOfType<mgPlanet>();
            // A planet makes both usePlanetY and useLocalY true, so the camera follows the car's
            // own up axis.
            usePlanetY = planet != null;
            if(usePlanetY) {
                useLocalY = true;
            }
            
            if(this.camT.Find("arrowPointer")) {
                arrowPointer = this.camT.Find("arrowPointer").gameObject;
                arrowPointer.SetActive(false);
            }
            
            if(this.camT.Find("eventCam") != null) {
                eventCam = camT.Find("eventCam").GetComponent<Camera>();
                eventCam.enabled = false;
            }
            
            if(this.camT.Find("HealthBar") != null) {
                healthBar = camT.Find("HealthBar").gameObject;
                if(g.client) {
                    camHealthBarGreenTF = healthBar.transform.Find("HealthGreen");
                }
                
                healthBar.SetActive(false);
            }
            
            // Seeds the values that the first rotation and height easing step starts from.
            prevY = camT.position.y;
            prevRot = camT.rotation;
        }
     
        /// <summary>
        /// Shows the arrow, restores the far clip plane hidden in init, and unpauses audio;
        /// FixedUpdate does nothing before this.
        /// </summary>
        public void startCam() {
            started = true;
            if(arrowPointer) {
                arrowPointer.SetActive(true);
            }
            cam.farClipPlane = farClipPlane;
            AudioListener.pause = false;
        }
        
          void FixedUpdate(){
            if(!started) {
                return;
            }

            if(Game.arenaMode == ArenaMode.CaptureTheFlag) {
                if(g.gameState == GameState.FlagCaptured) {
                    cFinishDelay++;
              
                    // The base is found by the name "BaseTeam-" plus the winning team, once per
                    // capture.
                    if(cFinishDelay == 1) {
                        winningBaseT = GameObject.Find("BaseTeam-" + g.winningTeam).transform;
                  }
                }
                else if(g.gameState == GameState.Results) {
                    // In Results the main camera holds a fixed shot of the winning base, and the
                    // return skips all following movement.
                    if(g.winningTeam.Length > 0) {
                      if(g.winningBase.transform != null) {
                        // The offset direction is 100 up against 450 to the base's left,
                        // normalised and scaled by eventCamDist; the camera aims at a point a
                        // quarter of that distance above the base.
                        camT.position = g.winningBase.transform.position + (Vector3.up * 100 - g.winningBase.transform.right * 450).normalized * GameData.s.settings.eventCamDist;
                        camT.LookAt(g.winningBase.transform.position + (Vector3.up * GameData.s.settings.eventCamDist * 0.25f));
                     }
                  }
                    
                    return;
                }
                else if(cFinishDelay > 0) {
                    if(eventCam != null) {
                        eventCam.enabled = false;
                    }
                    
                    cFinishDelay = 0;
                }
                
            }
            
            if(Game.playMode == PlayMode.Defend) {
                bool showArrow = false;
                // The arrow points at the escape vehicle spawn while passengers are aboard or the
                // client is out of bounds. Otherwise, before any rescue and with no passengers,
                // the prompt is re-sent every step.
                if((g.client.drivingCar.passengers.Count > 0 || g.client.isOutOfBounds) && GameManagerDefend.s.escapeVehicleSpawnTF) {
                    Vector3 goalPointAt = GameManagerDefend.s.escapeVehicleSpawnTF.position;
                    arrowPointAtPos = Vector3.Lerp(arrowPointAtPos, goalPointAt, Time.deltaTime * 10);
                    
                    arrowPointer.transform.LookAt(arrowPointAtPos);
                    showArrow = true;
                } else if(GameManagerDefend.s.numVictimsRescued == 0 && g.client.drivingCar.passengers.Count == 0) {
                    Game.s.informBottom("Go Get a " + GameManagerDefend.s.victimName + "!", 10f);
                }
                
                // The arrow is always hidden while the client is inactive.
                if(!g.client.isActive) {
                    showArrow = false;
                }
                
                if(showArrow) {
                    if(!arrowPointer.gameObject.GetActive()) {
                        arrowPointer.gameObject.SetActive(true);
                    }
                }
                else {
                    if(arrowPointer.gameObject.GetActive()) {
                        arrowPointer.gameObject.SetActive(false);
                    }
                }
            }
            else if(arrowPointer && arrowPointer.GetActive()) {
                // With no objective the arrow eases toward the world origin.
                Vector3 goalPointAt = Vector3.zero;
                if(g.gameState == GameState.Racing && Game.s.paths.points.Count > 0) {
                    if(Game.chosenPhase == Game.kPhaseKillBoss && bossT != null) {
                        goalPointAt = bossT.position;
                    }
                    else {
                        // While racing, the arrow targets the car's current path point, or the
                        // boss in the kill-boss phase.
                        goalPointAt = Game.s.paths.points[g.client.drivingCar.goalPathNum].position;
                    }
                }
                else if(Game.arenaMode == ArenaMode.CaptureTheFlag) {
                    // In capture the flag, the arrow leads to the enemy flag, or home to the
                    // team's own base trigger while a flag is attached.
                    if(g.client.teamNameEnum == TeamName.Blue) {
                        if(g.client.drivingCar != null && g.client.drivingCar.flagAttached != null) {
                              goalPointAt = g.baseTrigBluePos;
                        }
                        else {
                            goalPointAt = g.flagRed.tf.position;   
                        }
                    }
                    else {
                        if(g.client.drivingCar != null && g.client.drivingCar.flagAttached != null) {
                              goalPointAt = g.baseTrigRedPos;
                        }
                        else {
                            goalPointAt = g.flagBlue.tf.position;   
                        }
                    }
                }
                
                // The blend factor is deltaTime × 10, so with a 0.02 s step the aim point covers
                // 20% of the remaining gap each step.
                arrowPointAtPos = Vector3.Lerp(arrowPointAtPos, goalPointAt, Time.deltaTime * 10);
                arrowPointer.transform.LookAt(arrowPointAtPos);
            }
            
            // The aimed view is placed in LateUpdate, so the follow logic below is skipped for it.
            if(viewModeInfantry || viewModeAimed) {
                return;
            }
            
            // Speed up / slow down fov
            if(relative_FOV_enabled) {
                // Example: base fov 60, forward relative velocity 50 and sensitivity 0.07 give a
                // field of view of 63.5.
                this.cam.fieldOfView = this.fov + (this.car.relativeVelocity.z * this.fovSensitivity);
            }
            
            if(g.client.isActive) {
                deathTime = 0;
                dist = origDist;
            } else {
                deathTime += Time.deltaTime;
                // While the client is dead the camera pulls back along the curve: a curve value of
                // 1 with the defaults gives 2 + 1 × 10 = 12 units.
                dist = origDist + deathCam.Evaluate(deathTime * deathCamSpeed) * deathCamDist;
            }
            
            // Position
            if(this.useLocalY){
                // Planet case: the camera sits behind the car and above it along the car's own up
                // axis.
                this.goalPos = carTF.position - (carTF.forward * dist) + (carTF.up * height);
            } else if (car.carType == CarType.Jet) {
                // Jets keep height along world up, so rolling doesn't swing the camera.
                this.goalPos = carTF.position - (carTF.forward * dist) + (Vector3.up * height);
            } else {
                // Ground vehicles use the ClampY0 forms of position and forward, and height is
                // then set from the car's real y.
                this.goalPos = carTF.position.ClampY0() - (carTF.forward.ClampY0().normalized * dist);
                goalPos.y = carTF.position.y + height;

                // Gaps under 20 units are eased twice. From camera y 0 toward 10 with factor 0.2,
                // the goal becomes 2 and then 0.4, while a 30 unit gap only eases once, to 6. Jump
                // frames raise the factor: cJumpFrames 2 makes it 0.6.
                if (Mathf.Abs(this.camT.position.y - this.goalPos.y) < 20) {
                    this.goalPos.y = Mathf.Lerp(this.camT.position.y, this.goalPos.y, heightLerp * (1.0f + car.cJumpFrames));
                }

                this.goalPos.y = Mathf.Lerp(this.camT.position.y, this.goalPos.y, heightLerp * (1.0f + car.cJumpFrames));
            }
            
            // A dead car's camera never sinks below the death point; the goal height is frozen at
            // the camera's current height.
            if(!this.car.isActive && this.goalPos.y < this.car.deathPos.y){
                this.goalPos.y = this.camT.position.y;
            }
            
            // Move
            camT.position = Vector3.Lerp(this.camT.position, this.goalPos, this.approachSpeed * Time.deltaTime);
            
            // Rotation
            if(useLocalY){   
                // The look target is lookUp above the car and lookAhead in front of it.
                this.newTargetPosition = carTF.position + (carTF.up * this.lookUp) + (carTF.forward * this.lookAhead);
            } else {
                this.newTargetPosition = carTF.position + (Vector3.up * this.lookUp) + (carTF.forward * this.lookAhead);
            }
            
            // Lerp to Gun's Aim Position
            if(this.lerpToAimPos > 0.0f) {
                // The blend toward the gun's aim point grows with banking: lerpToAimPos 0.3 with
                // bank 0.5 gives 0.3 + 0.15 = 0.45.
                this.newTargetPosition = Vector3.Lerp(this.newTargetPosition, this.car.gun.aimPos, this.lerpToAimPos + Mathf.Abs(this.car.bank * this.lerpToAimPos));
            }

            if(usePlanetY){
                // Up is away from the planet centre, unless the car is in a gravity zone, whose up
                // axis wins.
                Vector3 upDir = (this.camT.position - g.planet.planetTransform.position).normalized;
                if(g.client.drivingCar.inGravZone) {
                    upDir = g.client.drivingCar.inGravZone.transform.up;
                }
                
                camT.LookAt(newTargetPosition, upDir);
                if(farcam) {
                    // Each branch only runs on a state change. Below 100 units from sea level the
                    // main camera alone draws to 2000 with skybox. Above that, it draws depth-only
                    // to 100 and farcam covers 100 to 10000.
                    if(farcam.enabled && g.client.drivingCar.distToPlanetSeaLevel < 100) {
                        cam.clearFlags = CameraClearFlags.Skybox;
                        cam.nearClipPlane = 1;
                        cam.farClipPlane = 2000;
                        farcam.enabled = false;
                    }
                    else if(!farcam.enabled && g.client.drivingCar.distToPlanetSeaLevel >= 100) {
                        cam.clearFlags = CameraClearFlags.Depth;
                        cam.nearClipPlane = 1;
                        cam.farClipPlane = 100;
                        farcam.enabled = true;
                        farcam.nearClipPlane = 100;
                        farcam.farClipPlane = 10000;
                    }
                }
                else {
                    // Without farcam the far plane grows with altitude: 4000 + 500 × 3 gives 5500.
                    cam.farClipPlane = seaLevelFarClipPlane + g.client.drivingCar.distToPlanetSeaLevel * expandFarClipCoef;
                }
            } else if(useLocalY){
                camT.LookAt(newTargetPosition, carTF.up);
            } else {
                // The target height is eased from the camera's height at the previous step, which
                // damps vertical aim swings.
                this.newTargetPosition.y = Mathf.Lerp(this.prevY, this.newTargetPosition.y, verticalAimSpeed);
                camT.LookAt(newTargetPosition);
            }

            // With rotateSpeed 0.2, the rotation moves 20% of the way from last step's rotation
            // toward the new look rotation.
            camT.rotation = Quaternion.Lerp(this.prevRot, camT.rotation, this.rotateSpeed);
            prevY = camT.position.y;
            prevRot = camT.rotation;
    
            // Rising above the water object's height clears the shared underwater tunnel flag.
            if(g.water != null && camT.position.y > g.water.transform.position.y) {
                insideUnderwaterTunnel = false;
            }
            
            if(viewModeInfantry) {
                return;
            }
            
            if(car.insideLoop) {
                // Inside a loop the smoothed placement is replaced: the camera is placed dist
                // behind and dist above along the car's up axis and looks at a point 10 above the
                // car.
                Vector3 carCamPosInsideLoop = car.tf.position - car.tf.forward * this.dist + car.tf.up * this.dist;
                camT.position = carCamPosInsideLoop;
                camT.LookAt(car.tf.position + (car.tf.up * 10), car.tf.up);
            }

            // This depends on winningBaseT, which is set at the first FlagCaptured step earlier in
            // this method.
            if(Game.s.gameState == GameState.FlagCaptured && Game.s.winningTeam.Length > 0 && eventCam != null) {
                    showEventCam ();
            }
            
            
            
            
            if (this.shakeEnabled) {
                    if (shakeDuration > 0)
                    {
                        // A new random kick comes when the offset is zero or on about a tenth of
                        // steps. It scales with shakeAmount and the remaining duration, then
                        // decays by 5% per step.
                        if (shakePos == Vector3.zero || UnityEngine.Random.value > 0.9f) shakePos += UnityEngine.Random.insideUnitSphere * shakeAmount * shakeDuration;
                        shakePos *= 0.95f;
                        camT.position += shakePos;
                        shakeDuration -= Time.deltaTime * decreaseFactor;
                        camT.localRotation = prevRot;
                    }
                    else
                    {
                        shakeDuration = 0f;
                    }
            }
            
            
        }
        
        /// <summary>
        /// Runs after FixedUpdate's placement, so the cockpit and aimed views here take precedence.
        /// </summary>
        void LateUpdate() {
            if(viewModeCockpit) {
                this.updateCockpitPos();
            }
            
            if(g.worldHasWater) {
                if(camT.position.y < g.waterY) {
                    // The underwater colour is applied every frame, but the fog range is set only
                    // on entering. Leaving restores the saved colour and end distance, with the
                    // start distance set to 0.
                    RenderSettings.fogColor = this.underwaterFogColor;
                    
                    if(!isUnderWater) {
                        isUnderWater = true;
                        RenderSettings.fogStartDistance = -underwaterFogEnd;
                        RenderSettings.fogEndDistance = underwaterFogEnd;
                    }
                }
                else if(isUnderWater) {
                    isUnderWater = false;
                    RenderSettings.fogColor = fogColorOrig;
                    RenderSettings.fogStartDistance = 0;
                    RenderSettings.fogEndDistance = fogEndOrig;
                }
            }
            
            if(viewModeInfantry) {
                return;
            }
            
            if(viewModeAimed) {
                // View from behind the guns
                Transform gtf = this.car.gun.tf;
                // Aimed view: the camera sits aimedModeHeight above and aimedModeDist behind the
                // gun, copies the gun's rotation and narrows the field of view to 40.
                camT.position = gtf.position + (gtf.up * this.aimedModeHeight) - gtf.forward * this.aimedModeDist;
                camT.rotation = gtf.rotation;
                
                this.cam.fieldOfView = 40;

                if(this.farcam) {
                    farcam.fieldOfView = 40;
                }
                
                return;
            }
            
            // A field of view of exactly 40 is read as the aimed view having ended, and the saved
            // fov is put back on both cameras.
            if(this.cam.fieldOfView == 40) {
                this.cam.fieldOfView = this.fov;
                
                if(this.farcam) {
                    this.farcam.fieldOfView = this.fov;
                }
            }
        }
        
        public void updateCockpitPos() {
            camT.position = car.cockpitCamPos.position;
            camT.rotation = car.cockpitCamPos.rotation;
        }
        
        private void showEventCam() {
            eventCam.enabled = true;
            
            // Same framing as the Results shot, but on the event camera and the base found at
            // capture time.
            eventCam.transform.position = winningBaseT.position + (Vector3.up * 100 - winningBaseT.right * 450).normalized * GameData.s.settings.eventCamDist;
            eventCam.transform.LookAt(winningBaseT.position + (Vector3.up * GameData.s.settings.eventCamDist * 0.25f));
        }
        
        void toggleVisibleOptionMenu() {
            Game.optionsMenuVisible = !Game.optionsMenuVisible;
        }

        /// <summary>
        /// Duration is clamp01(amount) × 0.5, so at most half a second: 0.4 gives 0.2 s at
        /// magnitude 0.4. Resetting shakePos forces a fresh kick on the next step. This call does
        /// nothing while shaking is disabled.
        /// </summary>
        public void shakeCam(float amount) {
            if(!shakeEnabled) {
                return;
            }
            
            shakeDuration = Mathf.Clamp01(amount) * 0.5f;
            
            shakeAmount = amount;
            shakePos = Vector3.zero;
        }
    }
}
