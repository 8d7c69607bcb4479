using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// The game's car: turns throttle and steer (from the keyboard for the client, from BotBrain for
	/// bots) into engine force, steering and grip, and keeps its speed, turbo, race path progress
	/// and altitude up to date for the camera, dashboard and bots.
	/// </summary>
	public class mgCar : VehicleEntity {
		[HideInInspector] public float curSpeed;
		[HideInInspector] public float recordSpeed;
		[HideInInspector] public float turboJuice = 100f;
		[HideInInspector] public bool turboActive;
		public Collider netSphereCol;

		public float groundFrict = 0.2f;
		public float maxAngVel = 7f;
		[HideInInspector] public float throttle;
		public float throttleCoef = 1f;
		[HideInInspector] public float altitude;
		public float airFrict = 0.98f;

		[HideInInspector] public float distToPlayer;
		[HideInInspector] public float distToPlanetSeaLevel;
		[HideInInspector] public Transform inGravZone;
		[HideInInspector] public List<Victim> passengers = new List<Victim>();

		[HideInInspector] public bool isRaceBot;
		public bool isTank;
		[HideInInspector] public bool insideLoop;
		[HideInInspector] public int cPathsMetCurLap;
		[HideInInspector] public int goalPathNum;
		[HideInInspector] public int curLap;
		[HideInInspector] public int cJumpFrames;
		[HideInInspector] public Vector3 deathPos;
		[HideInInspector] public float bank;

		public Transform cockpitCamPos;
		public Transform cockpit;

		// Acceleration each grounded wheel gives at full throttle, in m/s².
		const float kEnginePower = 5f;
		// Quadratic drag: with four wheels, top speed is about 60 m/s.
		const float kDrag = 0.005f;
		const float kTurboBoost = 2f;
		const float kTurboUse = 20f;
		const float kSteerRate = 0.25f;
		const float kPathReachDist = 30f;
		const int kPathLookAhead = 2;

		SuperWheel[] wheels;
		mgPlanet planet;
		bool frozen;
		float engineUpgradeCoef = 1f;
		float turboRecharge = 5f;

		public override void init() {
			base.init();
			wheels = GetComponentsInChildren<SuperWheel>();
			planet = FindObjectOfType<mgPlanet>();
			turboJuice = 100f;
			if (rb) {
				rb.maxAngularVelocity = maxAngVel;
				if (planet) {
					planet.addRigidbody(rb);
				}
			}
		}

		public override void insertPlayer(Player p) {
			base.insertPlayer(p);
			p.drivingCar = this;
			p.isInCar = true;
			isRaceBot = p.isBot && Game.playMode == PlayMode.Race && Game.arenaMode != ArenaMode.CaptureTheFlag;
			if (isRaceBot) {
				isTrackingPlayer = true;
			}
			if (planet && p.isClient) {
				planet.assignPlayerRB(rb);
			}

			NetCar netCar = p.GetComponent<NetCar>();
			if (netCar) {
				netCar.car = this;
				netCar.netPlayer = p.netPlayer;
				netCar.drivingCarID = netID;
				if (p.isClient) {
					netCar.enterCar(this);
				}
			}
		}

		/// <summary>
		/// The client's enemies are tagged "Enemy" (explosions hurt them), everyone else "Player".
		/// </summary>
		public void assignTeam(string teamName) {
			if (player && player.isEnemy) {
				gameObject.tag = "Enemy";
			} else {
				gameObject.tag = "Player";
			}
			// The client's jet starts on its team's carrier, outside race mode.
			if (jetParams && player && player.isClient && Game.playMode != PlayMode.Race) {
				foreach (AircraftCarrier carrier in FindObjectsOfType<AircraftCarrier>()) {
					if (carrier.teamName == player.teamNameEnum) {
						jetParams.aircraftCarrier = carrier;
						carrier.init(this);
					}
				}
			}
		}

		public void ejectPlayer() {
			if (!player) {
				return;
			}
			player.isInCar = false;
			isController = false;
			throttle = 0f;
			steer = 0f;
			engineThrottle = 0f;

			NetCar netCar = player.GetComponent<NetCar>();
			if (netCar) {
				netCar.exitCar(this);
			}
		}

		/// <summary>
		/// Holds the car still until stopFreezeMode. The player's cFreezeMode counts the frozen steps.
		/// </summary>
		public void startFreezeMode() {
			frozen = true;
			engineThrottle = 0f;
			if (rb) {
				rb.velocity = Vector3.zero;
				rb.constraints = RigidbodyConstraints.FreezeAll;
			}
			if (player && player.cFreezeMode == 0) {
				player.cFreezeMode = 1;
			}
		}

		public void stopFreezeMode() {
			frozen = false;
			if (rb) {
				rb.constraints = RigidbodyConstraints.None;
			}
			if (player) {
				player.cFreezeMode = 0;
			}
		}

		/// <summary>
		/// Puts the car back on the last path point it passed, facing the next one, at rest.
		/// </summary>
		public void resetToTrack() {
			if (!g || g.paths == null || g.paths.points.Count == 0) {
				return;
			}
			List<Point> points = g.paths.points;
			int cur = curPathNum % points.Count;
			tf.position = points[cur].position + Vector3.up * 2f;
			tf.LookAt(points[(cur + 1) % points.Count].position + Vector3.up * 2f);
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
			updatePathPos();
		}

		/// <summary>
		/// Passing within reach of the next path point makes it the current one; passing point 0
		/// starts a new lap. The goal is kept a couple of points ahead.
		/// </summary>
		public void updatePathPos() {
			if (!g || g.paths == null || g.paths.points.Count == 0) {
				return;
			}
			List<Point> points = g.paths.points;
			int next = (curPathNum + 1) % points.Count;
			if (Vector3.Distance(tf.position, points[next].position) < kPathReachDist) {
				curPathNum = next;
				cPathsMetCurLap++;
				if (next == 0) {
					curLap++;
					cPathsMetCurLap = 0;
					if (curLap == g.totalLaps && Game.playMode == PlayMode.Race && Game.arenaMode != ArenaMode.CaptureTheFlag && Game.chosenPhase < Game.kPhaseKillAll) {
						finishRace();
					}
				}
			}
			goalPathNum = (curPathNum + kPathLookAhead) % points.Count;
		}

		/// <summary>
		/// The client's finish goes through its NetCar and brings up the results board; a bot stops and
		/// is ranked by the client's NetCar.
		/// </summary>
		void finishRace() {
			if (!player) {
				return;
			}
			if (player.isClient) {
				player.GetComponent<NetCar>().rankWon();
				g.StartCoroutine(g.setGameState(GameState.FinishRace));
			} else if (player.isBot && g.client) {
				player.botIsFinished = true;
				g.client.GetComponent<NetCar>().rankWonBot(player.photonID);
			}
		}

		/// <summary>
		/// Levels per stat: 1 engine (+5% force each), 2 armor, 3 gun recharge, 4 turbo (faster refill).
		/// </summary>
		public override void assignUpgrades(int[] upgrades) {
			base.assignUpgrades(upgrades);
			if (upgrades == null) {
				return;
			}
			if (upgrades.Length > 0) {
				engineUpgradeCoef = 1f + upgrades[0] * 0.05f;
			}
			if (upgrades.Length > 3) {
				turboRecharge = 5f + upgrades[3];
			}
		}

		protected override void die(InjuryCause cause) {
			deathPos = tf.position;
			engineThrottle = 0f;
			if (jetParams) {
				jetParams.explode();
			}
			base.die(cause);
		}

		protected override void revive() {
			base.revive();
			resetToTrack();
		}

		protected override void Update() {
			base.Update();
			if (!player || !player.isClient || !isController) {
				return;
			}
			if (!isActive || player.cFreezeMode > 0 || Game.optionsMenuVisible || (mgChat.Instance && mgChat.Instance.isFocused)) {
				throttle = 0f;
				steer = 0f;
				turboActive = false;
				return;
			}
			throttle = Input.GetAxis("Vertical");
			steer = Input.GetAxis("Horizontal");
			turboActive = Input.GetKey(KeyCode.LeftShift);
			if (throttle != 0f || steer != 0f) {
				player.timeOfLastActivity = Time.time;
			}
		}

		protected override void FixedUpdate() {
			base.FixedUpdate();
			if (!rb) {
				return;
			}
			float dt = Time.fixedDeltaTime;

			curSpeed = curVelocityMag * 3.6f;
			if (curSpeed > recordSpeed) {
				recordSpeed = curSpeed;
			}
			bank = tf.right.y;

			bool grounded = isGrounded();
			if (grounded) {
				cJumpFrames = 0;
			} else {
				cJumpFrames++;
			}
			updateAltitude();
			updateTracking();
			updatePathPos();

			if (frozen) {
				engineThrottle = 0f;
				if (player) {
					player.cFreezeMode++;
				}
				return;
			}
			if (!isActive || !isController) {
				engineThrottle = 0f;
				isBraking = false;
				return;
			}

			bool boosting = false;
			if (turboActive && turboJuice > 0f) {
				boosting = true;
				turboJuice = Mathf.Clamp(turboJuice - kTurboUse * dt, 0f, 100f);
			} else if (!turboActive) {
				turboJuice = Mathf.Clamp(turboJuice + turboRecharge * dt, 0f, 100f);
			}

			engineThrottle = throttle * throttleCoef * kEnginePower * engineUpgradeCoef;
			if (boosting) {
				engineThrottle *= kTurboBoost;
			}
			isBraking = (throttle < 0f && relativeVelocity.z > 1f) || (throttle > 0f && relativeVelocity.z < -1f);

			if (carType == CarType.Jet && jetParams && !jetParams.isOnRunway) {
				fly(dt);
			} else if (grounded) {
				drive(dt);
			}

			rb.velocity -= rb.velocity * (curVelocityMag * kDrag * dt);
		}

		// The wheels push the car forward; here it turns with speed and loses sideways slip.
		void drive(float dt) {
			float speedFactor = Mathf.Clamp(relativeVelocity.z / 10f, -1f, 1f);
			float turn = Mathf.Clamp(steer, -1f, 1f) * maxAngVel * Mathf.Rad2Deg * kSteerRate * speedFactor * dt;
			tf.Rotate(0f, turn, 0f);

			float slip = Vector3.Dot(rb.velocity, tf.right);
			rb.velocity -= tf.right * (slip * Mathf.Clamp01(groundFrict));
		}

		// Thrust as four wheels would give, lift growing with the square of forward speed, and the
		// flight path bending toward the nose.
		void fly(float dt) {
			rb.AddForce(tf.forward * rb.mass * engineThrottle * 4f);

			float vz = relativeVelocity.z;
			float liftAccel = Mathf.Clamp(jetParams.lift * vz * vz * jetParams.jetLiftCoef, 0f, 9.81f * jetParams.jetLiftCoef);
			rb.AddForce(tf.up * rb.mass * liftAccel);

			tf.Rotate(0f, Mathf.Clamp(steer, -1f, 1f) * jetParams.jetRotSpeed, 0f);
			rb.velocity = Vector3.Lerp(rb.velocity, tf.forward * rb.velocity.magnitude, jetParams.aerodynamicEffect);
		}

		bool isGrounded() {
			if (wheels == null) {
				return false;
			}
			foreach (SuperWheel wheel in wheels) {
				if (wheel && wheel.isGrounded) {
					return true;
				}
			}
			return false;
		}

		void updateAltitude() {
			int groundMask = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Collider_Road"));
			RaycastHit hit;
			if (Physics.Raycast(new Ray(tf.position, Vector3.down), out hit, 10000f, groundMask)) {
				altitude = Vector3.Distance(tf.position, hit.point);
			} else {
				altitude = tf.position.y;
			}

			if (planet) {
				float seaLevel = planet.waterRadius > 0f ? planet.waterRadius : planet.radius;
				distToPlanetSeaLevel = (tf.position - planet.transform.position).magnitude - seaLevel;
			} else {
				distToPlanetSeaLevel = tf.position.y - (g && g.worldHasWater ? g.waterY : 0f);
			}
		}

		void updateTracking() {
			if (g && g.client && g.client.tf) {
				distToPlayer = Vector3.Distance(tf.position, g.client.tf.position);
			}
		}
	}
}
