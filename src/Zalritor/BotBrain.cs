/*
 * Steers an AI vehicle. fixStepBot picks a target point each step and turns it into throttle and
 * steer on the mgCar, or hands control to the UFO component when there is one. Race bots follow
 * path points, with speed scaling and rubber-banding against the client's car; other bots run an
 * Intention/IntentMode state machine covering flag capture, chasing the client, attacking homes or
 * victims, and flying away. Jets add raycast-driven avoidance offsets and nose lift. The public
 * intend methods return early when their intent is already set, and anger rises in dmgByPlayer and
 * decays each step unless permaAnger pins it.
 */
using UnityEngine;

namespace Zalritor
{
public class BotBrain : MonoBehaviour
{
    [HideInInspector]
    public Vector3 botTargetPos;
    [HideInInspector]
    public int cStuckframes;
    [HideInInspector]
    public int id;
    public float respawnDelay = 2f;
    public float speedCoef = 1f;
    public float steerCoef = 4f;
    public float steerCoefBot = 4f;
    public float slowOnTurnsCoef = 1.2f; // slow down when sharp turning

    /// <summary>
    /// Sets the lead in GetInFront: the distance ahead of the client is getInFrontMinDist × (client
    /// speed + 1).
    /// </summary>
    public float getInFrontMinDist = 5f;

    [Range(0.1f, 1f)]
    public float minThrottleOnTurns = 0.25f;

    public float jetLiftNoseOnTurnsCoef = 1f;
    public float jetTiltAgainstGravX = 0.15f;
    public float dogfightLerpYrate = 2f;
    public Vector3 flyAwayGoalPos;
    public int shootBuildingFreq = 10;
    public int shootPlayerFreq = 20;
    public float badAim = 10f;
    public float bulletVelocityCoef = 0.5f;
    [HideInInspector]
    public int cFrame;
    [HideInInspector]
    public float anger;
    /// <summary>
    /// When above zero, overwrites anger every step so it never decays; only intendTargetClient
    /// sets it.
    /// </summary>
    float permaAnger;

    public Building targetBuilding;
    public Victim attackVictim;

    /// <summary>
    /// Set in Start to 1.25 × the distance between bases. A capture-the-flag bot in GetInFront that
    /// gets farther than this from its home base switches to ReturnToBase.
    /// </summary>
    float maxDistToBase;
    /// <summary>
    /// Extra nose-up pitch for jets; it builds while climbing toward a higher target, is capped at
    /// 0.5 and decays 5% per step.
    /// </summary>
    float jetLiftNoseOnTurnsCurrent;
    /// <summary>
    /// True while a flag-seeking jet is within 700 units of its flag; it multiplies steering by 9.
    /// </summary>
    bool approachingFlag;

    int layerMask;
    [HideInInspector]
    public Player player;
    UFO ufo;
    mgCar car;
    Rigidbody rb;
    Transform tf;
    Game g;
    [HideInInspector]
    public Intention intent;
    [HideInInspector]
    public IntentMode intentMode;
    [HideInInspector]
    public float distToTarget;
    public float raycastDelay = 1f;
    public float scanDist = 1000f;
    public float collisionRaycastPanic = 5f; // multiplitcator of evadeSpeed
    public float evadeSpeedH = 1f;
    public float evadeSpeedV = 1f;
    public float dampRate = 1f;

    [Space(10)]
    public float magnetTargetRange = 150f;
    public float magnetTargetForce = 100f;
    public float magnetTargetAltitude = 150f; // height above target
    [HideInInspector]
    public bool withinTargetMagnetRange;

    /// <summary>
    /// Avoidance offset built from raycast hits and added to jet targets; it is damped every step,
    /// so it fades once hits stop.
    /// </summary>
    Vector3 tempOffsetTargetPos = Vector3.zero;
    float timeOfLastRaycast;
    float intendThrottle;
    /// <summary>
    /// Starts far in the past, so no fly-away timer is running before intendFlyAway sets it.
    /// </summary>
    float startFlyAwayTime = -9999f;

    public enum IntentMode
    {
        None,
        GetInFront,
        ShootAt,
        ReturnToBase
    }

    public enum Intention
    {
        None,
        CaptureFlag,
        AttackClient,
        AttackVictimHomes,
        AttackVictims,
        Kamikaze,
        WaitForPassenger,
        FlyAway
    }

    void Start()
    {
        g = Game.s;
        player = GetComponent<Player>();
        car = GetComponent<mgCar>();
        ufo = GetComponent<UFO>();

        // A car that is not driven by a bot removes this component and goes no further.
        if (car)
        {
            if (!car.player || !car.player.isBot)
            {
                Destroy(this);
                return;
            }

            // Bot cars take their transform and rigidbody from the car; objects without an mgCar
            // use their own.
            tf = car.tf;
            rb = car.rb;

            // In multiplayer, an "upgrades" string in the client's network owner properties is
            // parsed and applied to this bot car.
            if (!Game.isSinglePlayer && g.client && g.client.netPlayer.photonView.owner.CustomProperties["upgrades"] != null)
            {
                var ups = phpLogin.getUpgradesList((string)g.client.netPlayer.photonView.owner.CustomProperties["upgrades"]);
                car.assignUpgrades(ups);
            }
        }
        else
        {
            tf = transform;
            rb = GetComponent<Rigidbody>();
        }

        var mask1 = 1 << LayerMask.NameToLayer("Ground");
        var mask2 = 1 << LayerMask.NameToLayer("Default");
        // The raycasts in this class hit only the Ground and Default layers.
        layerMask = mask1 | mask2;

        cFrame = id;
        // Example: bases 2000 apart give a 2500-unit leash.
        maxDistToBase = g.distBetweenBases * 1.25f;

        if (player && player.isBot)
        {
            // Bot players use steerCoefBot instead of the inspector's steerCoef.
            steerCoef = steerCoefBot;
        }
    }

    public void explode()
    {
        if (ufo)
        {
            ufo.explode();
        }
    }

    public void revive()
    {
        if (ufo)
        {
            ufo.revive();
        }
    }

    /// <summary>
    /// Runs one bot step and returns early until Start has set tf. The order is: early exits,
    /// anger, target choice, jet adjustments, then throttle and steer, with the finished-bot
    /// override last so it wins.
    /// </summary>
    public void fixStepBot()
    {
        if (g == null)
        {
            return;
        }
        if (tf == null)
        {
            return;
        }

        // Waiting for a passenger freezes the body and the car and skips everything else,
        // including the cFrame and anger updates.
        if (intent == Intention.WaitForPassenger)
        {
            rb.constraints = RigidbodyConstraints.FreezeAll;
            car.startFreezeMode();
            return;
        }

        if (intent == Intention.AttackClient && g.client == null)
        {
            return;
        }

        if (!car.isActive)
        {
            return;
        }

        cFrame++;

        if (permaAnger > 0)
        {
            anger = permaAnger;
        }
        else
        {
            // Without permaAnger, anger falls 1% per step: 100 anger drops to about 36.6 after 100
            // steps.
            anger *= 0.99f;
        }

        if (g.gameState == GameState.Results)
        {
            // The freeze holds only while the state is Results, because every later active step
            // clears the constraints below.
            rb.constraints = RigidbodyConstraints.FreezeAll;
            return;
        }

        rb.constraints = RigidbodyConstraints.None;

        // Full throttle is the default each step; only the home-magnet branch lowers it to zero.
        intendThrottle = 1;
        withinTargetMagnetRange = false;

        distToTarget = Vector3.Distance(tf.position, botTargetPos);

        if (!car)
        {
            return;
        }

        // stuck detection
        if (!car.isRaceBot || car.cPathsMetCurLap > 3)
        {
            // Stuck means throttle is applied yet speed is under 2 (squared under 4) and angular
            // speed is under about 1.41 (squared under 2). Race bots are checked only after
            // passing more than 3 path points on the lap.
            if (car.throttle != 0 && rb.velocity.sqrMagnitude < 4f && rb.angularVelocity.sqrMagnitude < 2f)
            {
                cStuckframes++;
                // After more than 300 such consecutive steps, a race bot is reset to the track and
                // any other bot kills itself with 100 damage.
                if (cStuckframes > 300)
                {
                    print(tf.name + " is STUCK");
                    cStuckframes = 0;
                    if (car.isRaceBot)
                    {
                        car.resetToTrack();
                    }
                    else
                    {
                        car.addHealth(-100, PlayerEntity.InjuryCause.Suicide);
                    }
                }
            }
            else
            {
                cStuckframes = 0;
            }
        }

        if (car.isRaceBot)
        {
            // Difficulty boost: unlock level 3 gives a factor of 0.15, and the factor is capped at
            // 0.25 from level 5 up.
            float factor = g.unlockLevel * 0.05f;

            if (factor > 0.25f)
            {
                factor = 0.25f;
            }

            // The boost compounds every step before clamping to [0.8, 1.2]. At factor 0.15, 1.0
            // becomes 1.15 and then 1.3225, which clamps to 1.2, so any positive factor soon sits
            // at the upper clamp before rubber-banding adjusts it.
            car.throttleCoef *= (1f + factor);

            if (car.throttleCoef < 0.8f)
            {
                car.throttleCoef = 0.8f;
            }
            if (car.throttleCoef > 1.2f)
            {
                car.throttleCoef = 1.2f;
            }

            if (Game.s.paths.points.Count > 0)
            {
                // Race bots steer at their goal path point.
                botTargetPos = Game.s.paths.points[car.goalPathNum].position;

                int diff = 0;
                // Rubber-banding applies only on the client's lap, so not while no client is set.
                // diff counts path points ahead of the client: 5 points ahead cuts throttle by 5%,
                // 5 behind raises it by 5%.
                if (g.client && car.curLap == g.client.drivingCar.curLap)
                {
                    diff = (car.curPathNum + 1) - g.client.drivingCar.curPathNum;
                    if (g.client.cFreezeMode == 0)
                    {
                        car.throttleCoef *= (1 - (diff) * 0.01f);

                        // A bot more than 10 points behind the client, whose goal is still ahead
                        // of its next point, jumps straight to its goal point and has its path
                        // position recomputed. Example: bot at point 5 and client at 18 give a
                        // diff of -12.
                        if (diff < -10 && car.curPathNum + 1 < car.goalPathNum)
                        {
                            car.curPathNum++;
                            tf.position = Game.s.paths.points[car.goalPathNum].position;
                            print("UPDATE racebot path!");
                            car.updatePathPos();
                        }
                    }
                }
            }
        }
        else
        {
            // Intent is chosen only while it is None; branches below reset it to None to force a
            // new choice.
            if (intent == Intention.None)
            {
                decideIntent();
            }

            if (intent == Intention.CaptureFlag)
            {
                if (car.flagAttached == null) // no flag, go get it
                {
                    botTargetPos = car.targetFlag.transform.position + Vector3.up * 10;
                }
                else // flag, come back to base
                {
                    botTargetPos = car.homeBase.transform.position + Vector3.up * 100;
                }
            }
            else if (intent == Intention.AttackClient)
            {
                if (Game.playMode == PlayMode.Defend && car.health > 90 && permaAnger == 0)
                {
                    intent = Intention.None;
                    intentMode = IntentMode.None;
                    // not going to attack client at this moment
                }

                // When intentMode has just been reset to None above, no case below matches in this
                // step.
                switch (intentMode)
                {
                    case IntentMode.GetInFront:
                        // Example: a client moving at 9 with getInFrontMinDist 5 puts the target
                        // 50 units ahead of the client and 20 above it.
                        botTargetPos = g.client.tf.position +
                            g.client.tf.forward * getInFrontMinDist * (g.client.curEntity.curVelocityMag + 1);

                        botTargetPos.y = g.client.tf.position.y + 20f;

                        // Damage or closeness switches the bot to shooting. Otherwise,
                        // capture-the-flag bots too far from base retreat, and in Defend mode the
                        // bot turns to attacking homes.
                        if (car.health < 80 || distToTarget < 800f)
                        {
                            intentMode = IntentMode.ShootAt;
                        }
                        else if (Game.arenaMode == ArenaMode.CaptureTheFlag)
                        {
                            if (Vector3.Distance(tf.position, car.homeBase.transform.position) > maxDistToBase)
                            {
                                intentMode = IntentMode.ReturnToBase;
                            }
                        }
                        else if (Game.playMode == PlayMode.Defend)
                        {
                            intent = Intention.AttackVictimHomes;
                            intentMode = IntentMode.ShootAt;
                        }
                        break;

                    case IntentMode.ShootAt:
                        botTargetPos = g.client.tf.position + g.client.tf.forward * 10;
                        botTargetPos.y = g.client.tf.position.y;

                        // The bot's position in the client's frame has negative z when the bot is
                        // behind the client, so it goes back to getting in front.
                        Vector3 trLocalPos = g.client.tf.InverseTransformPoint(tf.position);
                        if (trLocalPos.z < 0)
                        {
                            intentMode = IntentMode.GetInFront;
                        }
                        break;

                    case IntentMode.ReturnToBase:
                        botTargetPos = car.homeBase.transform.position + Vector3.up * 200;
                        // Within 600 units of base, the intent is re-decided immediately in this
                        // same step.
                        if (Vector3.Distance(tf.position, car.homeBase.transform.position) < 600f)
                        {
                            intent = Intention.None;
                            decideIntent();
                        }
                        break;
                }
            }
            else if (intent == Intention.AttackVictimHomes && GameManagerDefend.s.victimHomes.Count > 0) // attack homes
            {
                // A building is picked only when none is set, so the bot keeps one home as its
                // target until that reference is cleared.
                if (!targetBuilding)
                {
                    targetBuilding = GameManagerDefend.s.getIdealVictimHomeToAttack(this);
                }

                // Range is measured to the previous step's target, which outside range is the
                // point magnetTargetAltitude above the building.
                if (Vector3.Distance(tf.position, botTargetPos) < magnetTargetRange)
                {
                    withinTargetMagnetRange = true;
                    intendThrottle = 0;

                    // The sway has amplitudes 80, 40 and 70 at different rates keyed to cFrame, so
                    // the hover drifts, and bots with different ids drift differently.
                    Vector3 sway = new Vector3(Mathf.Sin(cFrame * 0.01f) * 80, Mathf.Sin(cFrame * 0.02f) * 40, Mathf.Sin(cFrame * 0.017f) * 70);

                    // magnetize
                    botTargetPos = targetBuilding.buildingTransform.position + sway + Vector3.up * magnetTargetAltitude;
                    // The pull grows linearly with distance from the swaying point and scales with
                    // mass, while velocity is cut 5% each step.
                    rb.AddForce((botTargetPos - rb.position) * rb.mass * Time.deltaTime * magnetTargetForce);
                    rb.velocity *= 0.95f;
                }
                else
                {
                    botTargetPos = targetBuilding.buildingTransform.position + Vector3.up * magnetTargetAltitude;
                }
            }
            else if (intent == Intention.AttackVictims)
            {
                if (!attackVictim)
                {
                    // Falls back in order: a chosen victim, then homes, then the client with the
                    // Defend difficulty level as permaAnger.
                    attackVictim = GameManagerDefend.s.chooseVictim(this);
                }

                if (attackVictim)
                {
                    botTargetPos = attackVictim.tf.position;
                }
                else if (GameManagerDefend.s.victimHomes.Count > 0)
                {
                    intendAttackVictimHomes();
                }
                else // attack client
                {
                    intendTargetClient(GameManagerDefend.s.difficultyLevel);
                }
            }
            else if (intent == Intention.FlyAway)
            {
                botTargetPos = flyAwayGoalPos;

                float t = Time.time - startFlyAwayTime;
                // More than 12 seconds after intendFlyAway, the game manager is told the fly-away
                // is finished.
                if (t > 12f)
                {
                    GameManagerDefend.s.finishFlyAway(this);
                }
            }

            if (car.carType == CarType.Jet)
            {
                // Jets close the height gap gradually, covering Time.deltaTime × dogfightLerpYrate
                // of it each step.
                botTargetPos.y = Mathf.Lerp(tf.position.y, botTargetPos.y, Time.deltaTime * dogfightLerpYrate);

                // dont adjust of speical cases
                if (!(intent == Intention.FlyAway || (intent == Intention.AttackVictimHomes && withinTargetMagnetRange)))
                {
                    Vector3 dir = (botTargetPos - tf.position).normalized;
                    // The target becomes a point 100 units away along its direction, so the offset
                    // added below weighs the same whatever the real distance.
                    botTargetPos = dir * 100f + tf.position;

                    // session to raycast?
                    float noRayTimerCurrent = Time.time - timeOfLastRaycast;
                    // A large avoidance offset shortens the wait between raycasts. With
                    // raycastDelay 1, an offset of 200 and collisionRaycastPanic 5, 200 × 0.001 ×
                    // 5 = 1, which already makes the ray due.
                    float noRayDelayWithPanic = noRayTimerCurrent + tempOffsetTargetPos.magnitude * 0.001f * collisionRaycastPanic;

                    bool isTrcReady = false;
                    if (noRayDelayWithPanic > raycastDelay)
                    {
                        isTrcReady = true;
                    }

                    // Within 700 units of its flag, a flag-seeking jet skips raycasts, and
                    // approachingFlag boosts its steering later.
                    if (intent == Intention.CaptureFlag &&
                        !car.flagAttached &&
                        Vector3.Distance(tf.position, car.targetFlag.transform.position) < 700)
                    {
                        isTrcReady = false;
                        approachingFlag = true;
                    }
                    else
                    {
                        approachingFlag = false;
                    }

                    if (isTrcReady)
                    {
                        if (BotManager.s.dbMode)
                        {
                            print("ray");
                        }
                        timeOfLastRaycast = Time.time;

                        RaycastHit hit = new RaycastHit();
                        // The probe points forward and a quarter unit down before normalising,
                        // about 14 degrees below the nose.
                        Vector3 dirTowardsForwardDown = (tf.forward + Vector3.down / 4f).normalized;
                        var ray = new Ray(tf.position, dirTowardsForwardDown);
                        float distToCollisionForward = 0f;

                        if (Physics.Raycast(ray, out hit, scanDist, layerMask))
                        {
                            if (hit.collider)
                            {
                                // Hits on either team's base are ignored for avoidance.
                                if (hit.collider.transform.root.gameObject != g.baseBlue &&
                                    hit.collider.transform.root.gameObject != g.baseRed)
                                {
                                    distToCollisionForward = Vector3.Distance(tf.position, hit.point);
                                    // Closer hits lift the offset more: with scanDist 1000 and a
                                    // hit 400 units away, 1000 × 600 × evadeSpeedV × 0.00001 adds
                                    // 6 units upward.
                                    tempOffsetTargetPos += Vector3.up * scanDist * (scanDist - distToCollisionForward) * evadeSpeedV * 0.00001f;

                                    if (BotManager.s.dbMode)
                                    {
                                        db.line(tf.position, hit.point, 0.1f);
                                    }
                                }
                                else
                                {
                                    print("HIT BASE!");
                                }
                            }
                        }

                        if (distToCollisionForward > 0)
                        {
                            // getBestTurnDir returns a signed amount, positive meaning toward
                            // tf.right. The saved y keeps the sideways push from altering the
                            // vertical offset.
                            float sidePush = getBestTurnDir(distToCollisionForward) * evadeSpeedH * 0.0001f;
                            float keptY = tempOffsetTargetPos.y;
                            tempOffsetTargetPos += (tf.right * sidePush);
                            tempOffsetTargetPos.y = keptY;
                        }
                    }

                    // dampRate 1 shrinks the offset by 1% per step.
                    tempOffsetTargetPos *= 1f - dampRate * 0.01f;
                    botTargetPos += tempOffsetTargetPos;

                    // jets on gravity up
                    if (rb.useGravity)
                    {
                        // While gravity is on, the jet pitches its nose up by jetTiltAgainstGravX
                        // degrees every step.
                        tf.Rotate(-jetTiltAgainstGravX, 0, 0);
                    }

                    // Lift builds only while the target is above and the jet is falling, and it
                    // grows with steering: full steer adds 0.03 × jetLiftNoseOnTurnsCoef per step,
                    // up to 0.5.
                    if (botTargetPos.y > tf.position.y)
                    {
                        if (rb.velocity.y < 0)
                        {
                            float addLift = Mathf.Abs(car.steer) * jetLiftNoseOnTurnsCoef;
                            addLift = Mathf.Clamp(addLift, 0, jetLiftNoseOnTurnsCoef);
                            jetLiftNoseOnTurnsCurrent += addLift * 0.03f;

                            if (jetLiftNoseOnTurnsCurrent > 0.5f)
                            {
                                jetLiftNoseOnTurnsCurrent = 0.5f;
                            }
                        }
                    }
                    jetLiftNoseOnTurnsCurrent *= 0.95f;

                    // jets up on turns
                    if (jetLiftNoseOnTurnsCurrent > 0.001f)
                    {
                        // Above 0.001, the lift both pitches the nose up and pushes the jet upward
                        // with force mass × 100 × lift.
                        tf.Rotate(-jetLiftNoseOnTurnsCurrent, 0, 0);

                        Vector3 force = Vector3.up * jetLiftNoseOnTurnsCurrent * rb.mass * 100f;
                        rb.AddForce(force);
                    }
                }
            }
        }

        Vector3 dirLocal = tf.InverseTransformPoint(botTargetPos);
        // Atan2 of the local x and z, divided by π, gives a value from -1 to 1: straight ahead is
        // 0, directly right is 0.5, directly behind is ±1.
        float dirSteer = Mathf.Atan2(dirLocal.x, dirLocal.z) / Mathf.PI;

        if (intendThrottle > 0)
        {
            // Turning costs throttle: dirSteer 0.5 with slowOnTurnsCoef 1.2 gives 1 − 0.06 = 0.94.
            // With these defaults throttle stays at or above 0.88, so the floor applies only with
            // larger coefficients.
            car.throttle = Mathf.Clamp(intendThrottle - Mathf.Abs(dirSteer * slowOnTurnsCoef * 0.1f), minThrottleOnTurns, Mathf.Infinity); // limit minThrottleOnTurns
        }
        else
        {
            car.throttle = intendThrottle;
        }

        if (ufo)
        {
            // A UFO takes over movement from here, so the steering and the finished-bot override
            // below are skipped.
            ufo.fixStep();
            return;
        }
        else
        {
            car.steer = dirSteer * steerCoef;

            // approaching flag or claiming it, update steering w/o raycast delay
            if (approachingFlag)
            {
                car.steer *= 9f;
            }
        }

        // Finished bots are stopped last, so nothing earlier in the step can override it.
        if (car.player.botIsFinished)
        {
            car.throttle = 0f;
            car.steer = 0f;
            car.turboActive = false;
        }
    }

    /// <summary>
    /// Casts two rays about 11 degrees to either side of the nose and returns a signed push,
    /// positive toward tf.right, sized scanDist × (scanDist − distance) so nearer hits push harder.
    /// With no side hit, it keeps the current steer direction and uses the forward distance. With
    /// one side hit, it pushes away from that side. With both hit, it pushes toward the side whose
    /// hit is farther, sized by that side's distance, and ties go right.
    /// </summary>
    float getBestTurnDir(float distToCollisionForward)
    {
        Vector3 dirR = (tf.forward + tf.right / 5f).normalized;
        var rayR = new Ray(tf.position, dirR);

        Vector3 dirL = (tf.forward - tf.right / 5f).normalized;
        var rayL = new Ray(tf.position, dirL);

        RaycastHit hit = new RaycastHit();
        float distR = 0f, distL = 0f;

        bool RisHit = false, LisHit = false;

        // Left

        if (Physics.Raycast(rayL, out hit, scanDist, layerMask))
        {
            if (hit.collider)
            {
                if (BotManager.s.dbMode)
                {
                    db.line(tf.position, hit.point, 1f, cFrame + "-L");
                }
                LisHit = true;
                distL = Vector3.Distance(tf.position, hit.point);
            }
        }

        // Right

        if (Physics.Raycast(rayR, out hit, scanDist, layerMask))
        {
            if (hit.collider)
            {
                if (BotManager.s.dbMode)
                {
                    db.line(tf.position, hit.point, 1f, cFrame + "-R");
                }
                RisHit = true;
                distR = Vector3.Distance(tf.position, hit.point);
            }
        }

        // lets decide
        if (!RisHit && !LisHit)
        {
            // default up-down straight
            if (car.steer >= 0)
            {
                return scanDist * (scanDist - distToCollisionForward);
            }
            else
            {
                return -scanDist * (scanDist - distToCollisionForward);
            }
        }
        else if (RisHit && !LisHit)
        {
            return -scanDist * (scanDist - distR);
        }
        else if (!RisHit && LisHit)
        {
            return scanDist * (scanDist - distL);
        }
        else if (RisHit && LisHit)
        {
            if (distL > distR) // left is longer
            {
                return -scanDist * (scanDist - distL);
            }
            else
            {
                return scanDist * (scanDist - distR);
            }
        }

        print("OOPS!");
        return 0;
    }

    /// <summary>
    /// x is steer × 200 clamped to ±150, and y is ten times the height gap to the target; the
    /// result is zero without a car.
    /// </summary>
    public Vector2 getSteerVector()
    {
        if (car == null)
        {
            return Vector2.zero;
        }
        float xSteer = Mathf.Clamp(car.steer * 200f, -150, 150);
        float ySteer = (botTargetPos.y - tf.position.y) * 10;
        return new Vector2(xSteer, ySteer);
    }

    /// <summary>
    /// Defend mode sets intent directly rather than through intendTargetClient, so
    /// car.isTrackingPlayer and permaAnger are left untouched. In capture-the-flag, even ids and
    /// all bots with no client go for the flag, while odd ids chase the client with permaAnger 50.
    /// In other modes intent stays None and is retried next step.
    /// </summary>
    void decideIntent()
    {
        if (Game.playMode == PlayMode.Defend)
        {
            if (GameManagerDefend.s.victimHomes.Count > 0)
            {
                intent = Intention.AttackVictimHomes;
            }
            else
            {
                intent = Intention.AttackClient;
            }
            intentMode = IntentMode.ShootAt;
        }
        else if (Game.arenaMode == ArenaMode.CaptureTheFlag)
        {
            if (!g.client)
            {
                intendCaptureFlag();
            }
            else if (id % 2 == 0)
            {
                intendCaptureFlag();
            }
            else
            {
                intendTargetClient(50);
            }
        }
    }

    public void intendCaptureFlag()
    {
        intent = Intention.CaptureFlag;
        intentMode = IntentMode.None;
    }

    public void intendWaitForPassenger()
    {
        if (intent == Intention.WaitForPassenger)
        {
            return;
        }
        intent = Intention.WaitForPassenger;
    }

    public void intendFlyAway()
    {
        if (intent == Intention.FlyAway)
        {
            return;
        }
        // The fly-away timer starts here; fixStepBot ends the fly-away once it passes 12 seconds.
        startFlyAwayTime = Time.time;

        intent = Intention.FlyAway;
        car.stopFreezeMode();
        car.isPickUp = false;

        var spawn = GameManagerDefend.s.escapeVehicleSpawnTF;
        // The goal is 10000 units ahead of the escape spawn and 100 units up.
        flyAwayGoalPos = spawn.position + (spawn.forward * 10000f) + Vector3.up * 100;

        GameManagerDefend.s.startFlyAway(this);
    }

    public void intendTargetVictim()
    {
        if (intent == Intention.AttackVictims)
        {
            return;
        }
        intent = Intention.AttackVictims;
    }

    /// <summary>
    /// permaAnger is raised only when the argument is positive, so the default 0 keeps any existing
    /// value. The car is also marked as tracking the player, which BeamDetector checks.
    /// </summary>
    public void intendTargetClient(float _permaAnger = 0f)
    {
        if (intent == Intention.AttackClient)
        {
            return;
        }
        intent = Intention.AttackClient;
        intentMode = IntentMode.GetInFront;

        car.isTrackingPlayer = true;

        if (ufo)
        {
            ufo.detectPlayer(true);
        }

        if (_permaAnger > 0f)
        {
            permaAnger = _permaAnger;
        }
    }

    public void intendAttackVictimHomes()
    {
        if (intent == Intention.AttackVictimHomes)
        {
            return;
        }

        // Switching to homes ends any abduction and turns the beam off before a building is
        // picked.
        if (ufo)
        {
            if (ufo.abductingVictim)
            {
                ufo.stopAbductingVictim();
            }

            ufo.setBeam(false); //  stop hypnotize
        }

        intent = Intention.AttackVictimHomes;
        targetBuilding = GameManagerDefend.s.getIdealVictimHomeToAttack(this);
    }

    public void dmgByPlayer(Player enemy, float dmg)
    {
        // dmg is negative (health removed), so anger rises by half the hit.
        anger += -dmg * 0.5f;

        // The UFO receives the running anger total, not the single hit.
        if (ufo)
        {
            ufo.notifyIncreasedAnger(anger, enemy);
        }
    }
}
}
