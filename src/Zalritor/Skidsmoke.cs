/*
 * Drives a smoke particle system under one wheel from a dustiness value. Awake finds the vehicle
 * and wheel radius and places the smoke at the tire bottom. Start caches the particle modules and
 * runs slowUpdate every 0.3 seconds. That builds dustiness from SuperWheel's dirtForce and
 * sideways speed, decays it, and sets the emission rate from it and the vehicle speed.
 */
using UnityEngine;

namespace Zalritor
{
	public class Skidsmoke : MonoBehaviour {

		public GameObject smokePrefab;
		public float smokeThresh = 1f;
		public float dustinessCoef = 1f;
		public float maxDustiness = 500f;
		public float dampDustCoef = 0.97f;
		
		private GameObject smoke;
		private ParticleSystem pSys;
		private ParticleSystem.EmissionModule emitter;
		private ParticleSystem.MainModule pSysMain;
		private Transform tf;

		private float tireRadius;
		private VehicleEntity car;
		private SuperWheel superWheel;
		private float dustiness = 0;
		private Vector3 prevPos;

		private void Awake(){
			
			if(!enabled) return;
			
			tf = transform;
			car = tf.root.GetComponent<VehicleEntity>();

			prevPos = car.transform.position;
			
			WheelCollider wh =  GetComponent<WheelCollider>();
			if(wh==null){
				wh = tf.root.Find("Collider_"+tf.name).GetComponent<WheelCollider>();
			}
			tireRadius = wh.radius;
			
			superWheel = GetComponent<SuperWheel>();
			
			smoke = Instantiate(smokePrefab);
			smoke.transform.parent = tf;
			smoke.transform.localPosition = new Vector3(0f, -tireRadius, 0f);
		}
		
		private void Start()
		{
			pSys = smoke.GetComponent<ParticleSystem>();
			emitter = pSys.emission;
			pSysMain = pSys.main;
			InvokeRepeating("slowUpdate", 0.3f, 0.3f);
		}

		private void OnDisable()
		{
			if(!pSys) return;

			reset();
		}

		void reset()
		{
			dustiness=0;
			updateSmoke(0f);
		}

		void slowUpdate()
		{
			if(car.tf==null) return;
			
			if(!car.tf.gameObject.activeInHierarchy) return;
			
			if(car.carType == CarType.Jet && car.jetParams.isOnRunway){
				reset();
				return;
			}

			// Moving more than 400 units in one tick switches emission off for that tick and skips
			// the dustiness update.
			if(Vector3.Distance(car.tf.position, prevPos)>400){
				emitter.enabled = false;
				prevPos = car.tf.position;
				return;
			}else{
				emitter.enabled = true;
			}
			prevPos = car.tf.position;
			
			if(superWheel.onGround)
			{
				if(car.relativeVelocity.magnitude>1f)
				{
					float rate = (superWheel.dirtForce*superWheel.dirtForce*0.1f - smokeThresh) * dustinessCoef + car.relativeVelocity.magnitude * 0.01f;
					
					float moreDust = Mathf.Abs(car.relativeVelocity.x);
					rate += moreDust*dustinessCoef;

					dustiness += rate;
				}
				
				dustiness = Mathf.Clamp(dustiness, 0f, maxDustiness);
			}
			
			dustiness*= dampDustCoef;
			// Decay is 0.97 per tick on the ground and about 0.85 (0.97*0.97*0.9) in the air;
			// below 1 it snaps to zero.
			if(!superWheel.onGround) dustiness*= dampDustCoef*0.9f;
			
			if(dustiness<1){
				dustiness=0;
			}
			
			updateSmoke(car.curVelocityMag);
		}
		
		void updateSmoke(float vel)
		{
			// Example: speed 20 and dustiness 50 give 0.0001 + 20*0.005*50*2 = 10 per second; the
			// 0.0001 term keeps the rate above zero.
			emitter.rateOverTimeMultiplier= 0.0001f + vel*0.005f*dustiness*2;
		}
	}

}
