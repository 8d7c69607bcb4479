/*
 * Aims a player's or bot's gun and fires its current weapon, once init has set up the shared game,
 * aim transform, owner and raycast mask. Each frame, Update works out the shot delay and has
 * updateAim fill aimPos. For the local client, aimPos comes from a camera or panning ray; for a
 * tracking bot, it leads the client. While isFiring is set, Update calls shoot. After that,
 * LateUpdate turns the aim transform toward aimPos. shoot applies the delay before passing the
 * shot to the weapon, while showFire fires straight away at an aim point it is given.
 */
using UnityEngine;

namespace Zalritor
{
    public class mgGun : Photon.MonoBehaviour
    {
        /// <summary>
        /// Set from Game.s in init; most methods dereference it, so init has to run before Update
        /// does anything.
        /// </summary>
        internal Game g;

        public bool debugMode;
        public GameObject rotateObj;
        public Axis rotateObjAxis;
        /// <summary>
        /// True only when there is no GunTurret and rotateObj is set; LateUpdate then uses
        /// rotateObjAxis as the up hint.
        /// </summary>
        private bool useRotateObj;

        /// <summary>
        /// Used in place of the 1000-unit aim distance when the client drives a tank, and with no
        /// raycast.
        /// </summary>
        public float tankAimForwardDist = 100.0f;
        public float tankAimUpCoef = 0.5f;

        internal bool mouseAimEnabled = true;

        public float speedRot = 12.0f;
        public float panSensitivity = 20.0f;
        protected float aimPosLimitDownY = -10.0f;

        public Transform firePoint;

        [HideInInspector]
        public Vector2 mousePos = new Vector2(0.0f, 0.0f);
        [HideInInspector]
        protected Ray ray = new Ray();

        /// <summary>
        /// Recomputed in every Update that gets past the early returns, so shoot always sees the
        /// current upgrade level.
        /// </summary>
        private float shootDelay;
        [HideInInspector]
        public Player player;
        [HideInInspector]
        public Rigidbody rb;
        [HideInInspector]
        public float timeOfLastShowFire;
        /// <summary>
        /// Scales how far bots lead the client; it becomes 0 when the client moves slower than 2.
        /// </summary>
        public float enemyFireAheadCoef = 1.0f;

        public WeaponLauncher[] weapons;
        [HideInInspector]
        private int curWeaponNum;
        [HideInInspector]
        public Vector3 aimPos = new Vector3(0.0f, 0.0f, 0.0f);
        [HideInInspector]
        public PlayerEntity pentity;
        /// <summary>
        /// The transform being aimed: the turret's aim dummy, rotateObj's transform, or this
        /// object's own transform, in that order of preference.
        /// </summary>
        [HideInInspector]
        internal Transform tf;
        internal float xmove, ymove;
        [HideInInspector]
        public bool isFiring;
        [HideInInspector]
        public bool isPanning;

        public bool isPanningEnabled = true;

        [HideInInspector]
        protected float damageUpgrade;

        private bool isEnabled;

        /// <summary>
        /// Set only for non-bot players and left at 0 for bots; the aim raycast runs only for the
        /// client, so bots never use it.
        /// </summary>
        protected int layerMask;
        private GunTurret turret;

        private Quaternion targetRotation = new Quaternion();

        /// <summary>
        /// Only shoot compares against and updates this; showFire leaves it alone.
        /// </summary>
        protected float timeOfLastShot;

        public void init()
        {
            g = Game.s;
            turret = GetComponent<GunTurret>();
            if (turret)
            {
                tf = turret.aimDummyTF;
            }
            else
            {
                if (rotateObj != null)
                {
                    tf = rotateObj.transform;
                    useRotateObj = true;
                }
                else
                {
                    tf = transform;
                }
            }
            // The component removes itself outside play levels, after turret and tf have already
            // been picked.
            if (!g.isPlayLevel)
            {
                print("DESTROY!");
                Destroy(this);
                return;
            }
            // Without a PlayerEntity on the root, the root is expected to carry an mgSoldier and a
            // Rigidbody instead.
            pentity = tf.root.GetComponent<PlayerEntity>();
            if (pentity != null)
            {
                player = pentity.player;
                rb = pentity.rb;
            }
            else
            {
                player = tf.root.GetComponent<mgSoldier>().player;
                rb = tf.root.GetComponent<Rigidbody>();
            }
            if (player.isClient)
            {
                CarCam.viewModeCockpit = false;
            }

            if (!player.isBot)
            {
                // Shifting 1 by a layer index gives that layer's bit; the complement then keeps
                // every layer except these four.
                int playerLayer = 1 << LayerMask.NameToLayer("Player");
                int ignoreRaycastLayer = 1 << LayerMask.NameToLayer("Ignore Raycast");
                int projectileLayer = 1 << LayerMask.NameToLayer("Projectile");
                int trackWallLayer = 1 << LayerMask.NameToLayer("TrackWall");
                layerMask = ~(playerLayer | ignoreRaycastLayer | projectileLayer | trackWallLayer);
            }

            reset();

            setType(0);

            // With isEnabled false, Update returns at once, so pick-up entities and sessions with
            // no client never aim or fire.
            if (!g || !g.client || (pentity != null && pentity.isPickUp))
            {
                isEnabled = false;
            }
            else
                isEnabled = true;
        }

        void setType(int newTypeNum)
        {
            curWeaponNum = newTypeNum;
        }

        public void reset()
        {
            isFiring = false;
            if (pentity != null)
                if (player != null)
                    if (player.isClient)
                    {
                        // Only the client's own entity resets its panning and cursor: the cursor
                        // is freed in vehicles and locked otherwise.
                        setPanning(false);
                        if ((g == null) || (g.client == null))
                            Game.setCursor(true);
                        else if (pentity.isVehicle)
                        {
                            Screen.lockCursor = false;
                        }
                        else
                            Screen.lockCursor = true;
                    }
        }

        private bool isGUIenabled()
        {
            // True only when the gun is enabled, the options menu is hidden, the client is not
            // frozen and mouse aim is on.
            return isEnabled && !Game.optionsMenuVisible && g.client.cFreezeMode == 0 && mouseAimEnabled;
        }

        // Update is called once per frame
        void Update()
        {
            if (!isEnabled) return;

            if (player.isClient)
            {
                if (Game.optionsMenuVisible)
                    return;
                else
                {
                    if (g.client.cFreezeMode > 0)
                        return;
                }
            }
            else
            {
                // Non-client humans stop here, so only bots and the local client go on to aim and
                // shoot.
                if (player.isBot == false)
                    return;
            }
            // Each upgrade point removes 0.012 s times the game influence. With base 0.5, upgrade
            // 10 and influence 2, the delay is 0.5 - 0.24 = 0.26 s. The clamp keeps it at 0.1 s or
            // more, and is all a soldier, which has no entity, gets.
            shootDelay = Mathf.Clamp(pentity == null ? 0 : pentity.baseShootDelay - pentity.rechargeUpgrade
                    * g.rechargeGunUpgradeInfluence * 0.012f, 0.1f, float.PositiveInfinity);
            if (player.isActive)
            {
                if (player.isBot || player.isClient)
                {
                    // For the client, isFiring still holds the mouse state read at the end of the
                    // previous Update, so a click fires one frame later. For bots, updateAim sets
                    // isFiring just before it is checked.
                    updateAim();
                    if (isFiring)
                        shoot();
                }
            }
            if (player.isClient && mouseAimEnabled)
            {
                isFiring = false;
                if (Input.GetMouseButton(0))
                {
                    isFiring = true;
                }
                if (isPanningEnabled) // jet cockpit cam
                {
                    // Pressing C toggles the jet cockpit view. Because of the else-if chain,
                    // right-button press or release is ignored on a frame when C is handled.
                    if (!mgChat.Instance.isFocused && g.client.drivingCar && g.client.drivingCar.carType == CarType.Jet
                        && g.client.drivingCar.jetParams.cockpitEnabled && Input.GetKeyDown(KeyCode.C))
                    {
                        setPanning(!isPanning);
                    } else if (Input.GetMouseButtonDown(1))
                    {
                        setPanning(true);
                    }
                    else if (Input.GetMouseButtonUp(1))
                    {
                        setPanning(false);
                    }
                }
            }
        }

        public void setPanning(bool panning)
        {
            // In a jet with a cockpit, panning switches cockpit view, its near clip plane (2 or
            // the camera's own) and the cockpit object. Other cars lock the cursor while panning
            // and clear mousePos. A jet without a cockpit changes nothing here.
            if (g.client.isInCar)
            {
                if (g.client.drivingCar.carType == CarType.Jet)
                {
                    if (g.client.drivingCar.jetParams.cockpitEnabled)
                    {
                        CarCam.viewModeCockpit = panning;
                        if (panning)
                        {
                            Camera.main.nearClipPlane = 2.0f;
                        }
                        else
                        {
                            Camera.main.nearClipPlane = g.cam.nearClip;
                        }
                        g.client.drivingCar.cockpit.gameObject.SetActive(panning);
                    }
                } else
                {
                    Game.setCursor(false);
                    Cursor.lockState = panning ? CursorLockMode.Locked : CursorLockMode.None;
                    mousePos = Vector2.zero;
                }

            }
            // The aimed view follows panning only when the cockpit view is not on.
            if (!CarCam.viewModeCockpit)
            {
                CarCam.viewModeAimed = panning;
            }
            isPanning = panning;
        }

        private void updateAim()
        {
            if (player.isClient)
            {
                if (Game.optionsMenuVisible)
                    return;
                else
                {
                    if (g.client.cFreezeMode > 0)
                        return;
                }
                if (CarCam.viewModeCockpit)
                {
                    g.cam.updateCockpitPos();
                }
            }

            targetRotation = Quaternion.identity;
            RaycastHit hit;

            // Tracking bots first clear isFiring, then decide it again each frame. They return
            // without firing while finished or while the client is spawn-protected.
            if (g.client.tf && player.isBot && pentity.isTrackingPlayer)
            {
                isFiring = false;
                if (player.botIsFinished)
                    return;
                if (g.client.curEntity.isSpawnProtectable && g.client.secsSinceKilled < g.spawnProtectionSecs)
                    return;
                float distToClient = Vector3.Distance(tf.position, g.client.tf.position);
                if (g.client.curEntity.isActive)
                {
                    if (pentity != null && pentity.isVehicle && (pentity as mgCar).isRaceBot)
                    {
                        // Positive when the client is ahead on the path. For example, client at 20
                        // and bot at 12 gives 8, which is over 5 and between 0.5 and 10, so the
                        // bot may fire.
                        int clientPathDif = g.client.drivingCar.curPathNum - pentity.curPathNum;
                        int absClientPathDif = Mathf.Abs(clientPathDif);
                        float maxDist = 10;
                        float minDist = 0.5f;
                        if (clientPathDif < 0)
                        {
                            print ("TODO: Move this code to mgCar!");
                            // A bot ahead of the client is slowed every frame. A difference of -50
                            // gives 0.985, and the 0.95 floor applies from about -167 down.
                            float speedCoef = 1.0f + clientPathDif * 0.0003f;
                            if (speedCoef < 0.95f)
                                speedCoef = 0.95f;
                            pentity.rb.velocity *= speedCoef;
                        }
                        if (clientPathDif > 5 || pentity.health < 100)
                        {
                            if (absClientPathDif > minDist && absClientPathDif < maxDist)
                            {
                                // The chance is about 90 / (distance × health) once that product
                                // passes 90. At distance 10 and health 50, that is 90/500, or 18%
                                // per frame.
                                if (Random.Range(0.0f, distToClient * pentity.health) < 90)
                                {
                                    isFiring = true;
                                }
                            }
                        }

                    }
                    else if (distToClient < 2000
                        && pentity.botBrain.cFrame % pentity.botBrain.shootPlayerFreq == 0
                        && pentity.isTrackingPlayer
                        && Random.value < pentity.botBrain.anger * 0.1f)
                    {
                        // Other bots get here only within 2000 units, on frames where cFrame is a
                        // multiple of shootPlayerFreq, and with probability anger × 0.1. They fire
                        // only while driving and within shootingRangeAngle of the client.
                        Vector3 clientPos = g.client.tf.position;
                        float angleToClient = Vector3.Angle(pentity.tf.forward, (clientPos - tf.position).normalized);

                        if (player.drivingCar && Mathf.Abs(angleToClient) < pentity.shootingRangeAngle)
                            isFiring = true;
                    }
                }

                if (isFiring)
                {
                    Player client = g.client;
                    Vector3 clientVel = client.curEntity.rb.velocity;
                    float coef = enemyFireAheadCoef;
                    if (client.curEntity.curVelocityMag < 2)
                        coef = 0;
                    // The lead grows with distance. At distance 500 with coef 1, velocity (0,0,20)
                    // and forward (0,0,1), the point is (20×500 + 500) × 0.001 = 10.5 units ahead.
                    // Height is then fixed at 1 above the client, and a random offset scaled by
                    // badAim and distance is added.
                    aimPos = client.tf.position + (clientVel * distToClient * coef + client.tf.forward * distToClient * coef) * 0.001f;
                    aimPos.y = client.tf.position.y + 1;
                    aimPos += Game.getRndVector(pentity.botBrain.badAim * distToClient * 0.001f);
                }
                else
                {
                    // A tracking bot that is not firing aims 100 units straight ahead, so
                    // LateUpdate keeps its current heading.
                    ray = new Ray(tf.position, tf.forward);
                    aimPos = ray.GetPoint(100.0f);
                }
            }
            else
            {
                ray = new Ray(tf.position, tf.forward);
                hit = new RaycastHit();
                if (mouseAimEnabled)
                {
                    if (isPanning && (pentity as mgCar) && (pentity as mgCar).carType != CarType.Jet)
                    {
                        // The mouse deltas are applied to tf only long enough to build the ray,
                        // and the old local rotation is put back after. LateUpdate does the actual
                        // turning toward the resulting aimPos. For a turret, yaw comes from this
                        // frame's delta alone, not added to the current yaw.
                        Quaternion lastTFLocalRotation = tf.localRotation;
                        mousePos = new Vector2(-Input.GetAxis("Mouse X"), -Input.GetAxis("Mouse Y"));
                        if (turret)
                        {
                            targetRotation = Quaternion.Euler(tf.localRotation.eulerAngles.x + mousePos.y * panSensitivity,
                                -mousePos.x * panSensitivity, 0);
                        }
                        else
                        {
                            targetRotation = Quaternion.Euler(tf.localRotation.eulerAngles.x + mousePos.y * panSensitivity,
                                tf.localRotation.eulerAngles.y - mousePos.x * panSensitivity, 0);
                        }
                        tf.localRotation = targetRotation;
                        ray = new Ray(tf.position, tf.forward);
                        tf.localRotation = lastTFLocalRotation;
                    }
                    else
                    {
                        // Without panning, the client aims through the mouse cursor.
                        ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    }
                }

            }

            if (player.isClient)
            {
                if (player.drivingCar && player.drivingCar.isTank)
                {
                    aimPos = ray.GetPoint(tankAimForwardDist);
                }
                else
                {
                    aimPos = ray.GetPoint(1000.0f);
                    // The 1000-unit point is replaced by the first hit only while the client
                    // drives and fires, using the mask built in init.
                    if (player.isClient && player.drivingCar && isFiring && Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask))
                    {
                        aimPos = hit.point;
                    }
                }

            }
        }


        Vector3 getLocalRotAxis(Transform localTF, Axis axis)
        {
            // Gives the transform's axis in world space; any other Axis value falls back to world
            // up.
            Vector3 retV = Vector3.up;
            switch (axis)
            {
                case Axis.Forward:
                    retV = localTF.forward;
                    break;
                case Axis.Right:
                    retV = localTF.right;
                    break;
                case Axis.Up:
                    retV = localTF.up;
                    break;
            }
            return retV;
        }

        /// <summary>
        /// Turns the aim transform toward aimPos at a rate of speedRot per second. In the
        /// default case, roll follows the root, and the local roll is then cleared.
        /// </summary>
        private void LateUpdate()
        {
            // tf stays null until init runs.
            if (!tf)
                return;
            if (useRotateObj)
            {
                targetRotation = Quaternion.LookRotation(aimPos - tf.position, getLocalRotAxis(tf, rotateObjAxis));
            } else
            {
                targetRotation = Quaternion.LookRotation(aimPos - tf.position, tf.root.up);
                targetRotation.eulerAngles = new Vector3(targetRotation.eulerAngles.x, targetRotation.eulerAngles.y,
                    tf.root.rotation.eulerAngles.z);
            }
            // The Slerp factor is speedRot × deltaTime. At 12 and 60 fps, that is 0.2 of the
            // remaining angle per frame.
            tf.rotation = Quaternion.Slerp(tf.rotation, targetRotation, speedRot * Time.deltaTime);
            tf.localEulerAngles = new Vector3(tf.localEulerAngles.x, tf.localEulerAngles.y, 0);
        }

        public void shoot()
        {
            // With a delay of 0.26 s and a last shot at 3.00 s, the next shot can happen at 3.26 s
            // or later; calls before that do nothing.
            if (Time.time - timeOfLastShot < shootDelay)
            {
                return;
            }
            timeOfLastShot = Time.time;
            // In multiplayer, the aim point goes to netPlayer.showFireAim and the activity time is
            // refreshed before the weapon fires.
            if (!Game.isSinglePlayer)
            {
                g.client.netPlayer.showFireAim(aimPos);
                g.client.timeOfLastActivity = Time.time;
            }
            weapons[curWeaponNum].shoot(this);
            if (turret)
            {
                turret.recoilTurret();
            }
        }

        /// <summary>
        /// Takes the given aim point and fires the current weapon without checking or updating
        /// timeOfLastShot; it records its own time in timeOfLastShowFire.
        /// </summary>
        public void showFire(Vector3 _aimPos)
        {
            aimPos = _aimPos;
            weapons[curWeaponNum].shoot(this);
            timeOfLastShowFire = Time.time;
            if (turret)
            {
                turret.recoilTurret();
            }
        }

    }
}
