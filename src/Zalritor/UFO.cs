/*
 * Runs one hovering alien bot that roams, abducts victims, shoots at target buildings and hunts
 * the client. Start caches the required BotBrain and mgCar and spawns a gravity-free dummy
 * rigidbody that serves as its aim point. It also sets up the beam and headlight. fixStep does the
 * per-tick work: it steers and lifts the craft and chooses the dummy's goal. It then moves the
 * dummy, aims the headlight at it and advances any abduction. External callers switch modes
 * through notifyIncreasedAnger, detectPlayer and detectVictim. The shared state linking these
 * calls is abductingVictim and car.isTrackingPlayer.
 */
#pragma warning disable 618, 168, 414 //Turn off "obsolete" warnings and also UNUSED variable warnings
using UnityEngine;

namespace Zalritor {
	[RequireComponent(typeof(BotBrain))]
	[RequireComponent(typeof(mgCar))]
	public class UFO : MonoBehaviour {
		//
		// STATIC VARS
		// 
		public static int cID=0;



		//
		//PUBLIC
		// 
		public float minAltitude = 50f;
		/// <summary>
		/// Multiplies the pull on a victim being abducted.
		/// </summary>
		public float abductSpeed=1;
		public GameObject orbyPrefab;
		public AudioSource engineAudio;

		/// <summary>
		/// Spawned once per UFO. The instance is the point the headlight and building shots aim at.
		/// </summary>
		public GameObject trackPlayerDummyPrefab;
		public GameObject beamObj;
		public GameObject headlightObj;
		public GameObject abductBeamBurst;

		public bool useHeadlight = true;
		public Material headlightMatPrefab;
		public MeshRenderer headlightConeRenderer;

		/// <summary>
		/// A per-UFO copy of headlightMatPrefab, so emission changes affect only this craft's cone.
		/// </summary>
		Material headlightMat;
		Color headlightEmissionClr;
		float headlightEmissionBrightness=1;

		Light headlight;

		/// <summary>
		/// A private field that is true unless changed in code; it picks volumetric lights over
		/// mesh cones.
		/// </summary>
		bool useVolumetricLights=true;
		
		public float trackPlayerDummySpeed = 3;
		public float trackPlayerDummyFrict = 0.9f;


		GameObject trackPlayerDummy;
		
		
		
		//
		//PRIVATE
		//   

		private int id;
		
		bool isShootingBuilding;

		[HideInInspector] public Transform tf;
		Game g;
		BotBrain botBrain;
		[HideInInspector] public mgCar car;
		[HideInInspector] public Victim abductingVictim;

		/// <summary>
		/// The goal the dummy moves toward: the client while tracking, otherwise a random point
		/// chosen by updateTrackPos.
		/// </summary>
		Vector3 trackPos;

		Rigidbody trackPlayerDummyRB;

		float timeStartedAbductingVictim;






		void Start () {
			// Post-increment gives the first UFO id 0; fixStep uses the id to stagger orb spawns.
			id = cID++;


			tf = transform;
			g = Game.s;
			botBrain = GetComponent<BotBrain>();
			car = GetComponent<mgCar>();

			car.isTrackingPlayer = false;
			car.isSpawnProtectable = false;


			trackPlayerDummy = Instantiate(trackPlayerDummyPrefab);

			trackPlayerDummyRB = trackPlayerDummy.GetComponent<Rigidbody>();
			trackPlayerDummyRB.useGravity = false;
			trackPlayerDummyRB.detectCollisions = false;
			// Parked 10 units ahead so the headlight has an aim point before the first track
			// position is chosen.
			trackPlayerDummyRB.position = tf.position + tf.forward * 10;
			trackPlayerDummyRB.name = "Track Player Dummy " + id;

			
			// Exactly one beam renderer is shown: the volumetric light or the plain cone mesh.
			beamObj.transform.GetComponentInChildren<Light>().GetComponent<VolumetricLight>().enabled = useVolumetricLights;
			beamObj.transform.Find("BeamCone").GetComponent<MeshRenderer>().enabled = !useVolumetricLights;
			
			setBeam(false);


			if (useHeadlight) {
				headlight = headlightObj.GetComponent<Light>();


				headlightMat = Instantiate(headlightMatPrefab);
				headlightConeRenderer.sharedMaterial = headlightMat;
				headlightEmissionClr = headlightMat.GetColor("_EmissionColor");

				headlightObj.transform.GetComponentInChildren<Light>().GetComponent<VolumetricLight>().enabled = useVolumetricLights;
				headlightObj.transform.Find("BeamCone-Headlight").GetComponent<MeshRenderer>().enabled = !useVolumetricLights;
			}
			else if (headlightObj) {
				Destroy(headlightObj);
			}
		}
		
		
		
		
		
		void updateTrackPos() {


			if (botBrain.withinTargetMagnetRange) {
				// Near a building, the goal is re-rolled about every 10 brain frames with an 80%
				// chance, within an offset scaled by 50 around the building.
				if (botBrain.cFrame % 10 == 0   && UnityEngine.Random.value > 0.2f) {
					trackPos = botBrain.targetBuilding.buildingTransform.position + Vector3.zero.rnd(50);
				}
			}
			else {
				// Away from buildings, re-rolls are rarer (every 80 frames) and spread wider
				// (scaled by 500 around the UFO).
				if (botBrain.cFrame % 80 == 0   &&   UnityEngine.Random.value > 0.2f) {
					
					trackPos = (tf.position + Vector3.zero.rnd(500)).ClampY0();
				}
			}
		}

		public void notifyIncreasedAnger(float newAnger, Player enemy) {
			// Anger above 5 makes the UFO drop the victim it is holding.
			if (newAnger > 5 && abductingVictim) {
				stopAbductingVictim();
			}

			if (enemy.isClient) {
				detectPlayer(true);
			}
		}
		
		public void detectPlayer(bool detected) { //called by SoundDetector

			// While detected, the dummy is kinematic so fixStep can move it directly by lerp
			// instead of by forces.
			trackPlayerDummyRB.isKinematic = detected;

			car.isTrackingPlayer = detected;
			if (detected) {
				botBrain.intendTargetClient();
				setBeam(false);
			}
		}
		
		
		public void detectVictim(Victim newVictim) { //called by mgCar collider

			//early abort if already too angry
			if (botBrain.anger > 5) return;

			//already attacking a victim?
			if (abductingVictim) return;

			//if near a building
			if (botBrain.withinTargetMagnetRange) return;
			
			startAbductingVictim(newVictim);
		}
		
		
		public void startAbductingVictim(Victim victim) {

			// fixStep gives up the abduction 5 seconds after this time.
			timeStartedAbductingVictim = Time.time;
			
			abductingVictim = victim;
			abductingVictim.startGettingAbducted();

			setBeam(true);
		}

		public void stopAbductingVictim() {
			// Needs a current victim; calling it with abductingVictim null would fail here.
			abductingVictim.stopGettingAbducted();

			setBeam(false);

			abductingVictim = null;


			botBrain.intendAttackVictimHomes();
		}

		public void setBeam(bool active) {
			beamObj.SetActive(active);
		}
		
		
		public void fixStep() {
			
			// Spawns an orb every 240 brain frames. Adding id × 3 puts each UFO on a different
			// frame.
			if (orbyPrefab && (botBrain.cFrame + botBrain.id * 3)%240==0 ) {
				Instantiate(orbyPrefab, tf.position, Quaternion.identity);
			}

			// Stops hunting the client once anger is at most 1, the client is farther away than
			// when tracking began, and more than 10 s have passed.
			if (car.isTrackingPlayer && botBrain.anger <= 1   &&   car.trackingPlayerStartDist < car.distToPlayer   &&   Time.time - car.startTrackingPlayerTime > 10) {
				detectPlayer(false);
			}


			Vector3 botTargetPos = botBrain.botTargetPos;
			// When it is over the homes, it stops thrusting and turns to face the client instead.
			if (botBrain.intent == BotBrain.Intention.AttackVictimHomes  &&  botBrain.withinTargetMagnetRange) {
				car.throttle = 0;
				botTargetPos = g.client.curEntity.tf.position;
			}
			
			Vector3 pos = tf.position;
			// The target's height is set to the UFO's own, so LookAt only turns it horizontally.
			botTargetPos.y = pos.y;
			
			
			var oldRot = tf.localRotation;
			tf.LookAt(botTargetPos);
			// Moves only part of the way toward the new facing each tick, which smooths the turn.
			tf.localRotation = Quaternion.Slerp(oldRot, tf.localRotation, Time.deltaTime * 3f);
			
			if (car.throttle != 0) {
				var magnetFlyCoef = botBrain.intent == BotBrain.Intention.AttackVictims ? 2 : 0.5f;

				// The distance gives the speed factor: 150 units gives 1.5, raised to 2 while
				// attacking victims, and capped at 4.
				var distFlyCoef = Mathf.Clamp(botBrain.distToTarget*0.01f, magnetFlyCoef, 4);
				var moveForce = (tf.forward * car.throttle * car.throttleCoef * botBrain.speedCoef * distFlyCoef);
				// Below minAltitude it is pushed up in proportion to the shortfall; above it, the
				// push follows the target's height.
				if (car.altitude < minAltitude) {
					moveForce += Vector3.up * (minAltitude - car.altitude);
				} else {
					moveForce += Vector3.up * (botBrain.botTargetPos.y - tf.position.y);
				}
				// Multiplying by mass makes the thrust the same whatever the rigidbody mass.
				car.rb.AddForce(moveForce * car.rb.mass);
				car.rb.velocity *= car.airFrict;
			}


			//track the client, shoot buildings...
			if (!car.isTrackingPlayer   &&   botBrain.withinTargetMagnetRange) {
				isShootingBuilding = true;
			}
			else {
				isShootingBuilding = false;
			}


				if (isShootingBuilding) {

					// About 70% of the brain frames that are multiples of shootBuildingFreq fire
					// at the dummy's position.
					if (botBrain.cFrame % botBrain.shootBuildingFreq == 0   && UnityEngine.Random.value > 0.3f) {
						car.gun.aimPos = trackPlayerDummyRB.position;
						car.gun.shoot();
					}
				}
			
			//track position
			if (car.isTrackingPlayer) {
				trackPos = g.client.tf.position;
			}
			else {
				updateTrackPos();
			}
			
			
			
			var dif = trackPos-trackPlayerDummyRB.position;
			var force = dif.normalized*trackPlayerDummySpeed;
			
			
			if (car.isTrackingPlayer) {
				// While tracking the client, the dummy closes a share of the gap each tick.
				trackPlayerDummyRB.position = Vector3.Lerp(trackPlayerDummyRB.position, trackPos, Time.deltaTime*2);
			}
			else {
				trackPlayerDummyRB.AddForce(force);
				trackPlayerDummyRB.velocity *= trackPlayerDummyFrict;
				// Otherwise it drifts under force and friction, and jumps straight to the goal
				// once more than about 70.7 units away (a squared distance of 5000).
				if (dif.sqrMagnitude > 5000)  trackPlayerDummyRB.position = trackPos;
				
			}


			if (useHeadlight) {
				headlightObj.transform.LookAt(trackPlayerDummyRB.position);

				var dist = Vector3.Distance(tf.position, trackPlayerDummyRB.position);
				if (useVolumetricLights) {
					if (car.isTrackingPlayer) {
						// The light grows with distance and narrows: at 100 units, tracking aims
						// for intensity 3 and angle 6, and roaming for 5 and 12, at a slower rate.
						headlight.intensity = Mathf.Lerp(headlight.intensity, dist * 0.03f, Time.deltaTime*2);
						headlight.spotAngle = Mathf.Lerp(headlight.spotAngle, 600 / dist, Time.deltaTime*2);
					}
					else {
						headlight.intensity = Mathf.Lerp(headlight.intensity, dist * 0.05f, Time.deltaTime / 2);
						headlight.spotAngle = Mathf.Lerp(headlight.spotAngle, 1200 / dist, Time.deltaTime / 2);
					}
				}
				else {
					if (car.isTrackingPlayer) {
						headlightEmissionBrightness = Mathf.Lerp(headlightEmissionBrightness, 0, Time.deltaTime*2);
					}
					else {
						headlightEmissionBrightness = Mathf.Lerp(headlightEmissionBrightness, 1, Time.deltaTime / 2);
					}

					// Without volumetrics, the cone fades out while tracking the client and back
					// in while roaming.
					headlightMat.SetColor("_EmissionColor", headlightEmissionClr*headlightEmissionBrightness);
					

					float maxDist = 12;
					// The cone's length follows the distance: 48 units gives a z scale of 2.
					var newScale = new Vector3(headlightEmissionBrightness, headlightEmissionBrightness, (dist/maxDist)/2);
					headlightObj.transform.localScale = newScale;
				}

			}


			
			if (abductingVictim) {
				// An abduction that has lasted more than 5 seconds is abandoned.
				if (Time.time - timeStartedAbductingVictim > 5) {
					stopAbductingVictim();
				}
				else {
					var victimToUfo = tf.position - abductingVictim.tf.position;
					// Within 10 units (a squared distance of 100), the victim is taken; before
					// that, the UFO slows down and reels it in.
					if (victimToUfo.sqrMagnitude < 100) {
						abductVictim();
					}
					else {
						car.rb.velocity *= 0.8f;
						// The pull scales with the victim's mass and deltaTime, and the victim is
						// damped so it doesn't overshoot.
						var pullForce = (tf.position - abductingVictim.rb.position).normalized * abductingVictim.rb.mass * Time.deltaTime* 1000 * abductSpeed;
						abductingVictim.rb.AddForce(pullForce);
						abductingVictim.rb.velocity *= 0.97f;
					}
				}
			}
		}
		
		
		void abductVictim() {
			GameManagerDefend.s.abductVictim(abductingVictim, this);


			abductingVictim = null;

			// Turned off first because SetActive(true) on an active object does nothing; this way
			// the burst activates again on every abduction.
			if (abductBeamBurst.GetActive()) {
				abductBeamBurst.SetActive(false);
			}
			abductBeamBurst.SetActive(true);

			setBeam(false);
			
			// Near a building it moves on to the homes; otherwise it looks for another victim.
			if (botBrain.withinTargetMagnetRange) {
				botBrain.intendAttackVictimHomes();
			}
			else {
				botBrain.intendTargetVictim();
			}
		}
		
		
		
		public void explode() {
			// Only the engine sound is switched here; explode and revive change nothing else in
			// this class.
			engineAudio.enabled = false;
		}
		
		public void revive() {
			engineAudio.enabled = true;
		}
		
	}
}
