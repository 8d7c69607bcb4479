/*
 * Simulates one wheel each physics step on top of a WheelCollider. It reads the ground hit and
 * classifies the surface by layer. From the contact force it derives springPressure, which feeds
 * both the engine force and dirtForce. The same step lays skid marks through Skidmarks, digs
 * terrain, throws debris chunks and moves, spins and steers the wheel graphic. dirtForce and
 * onGround are public state read by Skidsmoke on its slower timer.
 */
using UnityEngine;
using Renvofen;
using System;

namespace Zalritor
{
	public class SuperWheel : MonoBehaviour {
		private Game g;

		public bool pushTerrain = false;
		private float curTraction = 0f;
		private bool isSteerWheel =false;
		private VehicleEntity car;
		private Transform wheelGraphic;
		private Transform tf;

		[HideInInspector]
		public float groundPressure = 0f;
		[HideInInspector]
		public bool isGrounded;

		[HideInInspector]
		public float dirtForce = 0f;
		[HideInInspector]
		public bool onRoadOrGround;
		[HideInInspector]
		public bool onRoad;
		[HideInInspector]
		public bool onGround;

		private float LOD1 = 200f;

		public float damper=1f;
		public float radius=0.5f;
		public float springPressureCoef=1f;
		private Vector3 addForce = Vector3.zero;
		private Vector3 wheelPosGoal  = Vector3.zero;
		public WheelCollider wheelCol;
		private Skidmarks skidmarks;
		private Transform  tiresPushPoint;
		private int rotDir = 1;
		private float maxReach;
		private float springPressure;
		private bool isLeftWheel;
		private float skidGroundSpeed;
		
		private Vector3 localVel = Vector3.zero;
		private Vector3 wheelVelo = Vector3.zero;
		public float skidThresh;
		private TerrainManager terrainManager = null;
		private bool isTouchingGround;
		private GameObject curGroundObj;
		private GameObject prevGroundObj;
		public bool skidChunksEnabled = true;
		private Vector3 lastEmitPosition = Vector3.zero;
		private int lastSkidmark = -1;
		
		
		
		void Awake()
		{
			g = Game.s;
			
			tf = transform;
			
			terrainManager = FindObjectOfType<TerrainManager>();
			
			car = tf.root.GetComponent<VehicleEntity>();
			
			tiresPushPoint = tf.parent.Find("TiresPushPoint");
			
			if(!car.useRayCol){
				
				if(wheelCol==null){
					wheelCol = GetComponent<WheelCollider>();
					if(wheelCol==null){
						wheelCol = tf.root.Find("Collider_"+tf.name).GetComponent<WheelCollider>();
					}
				}
				if(wheelCol!=null) {
					radius = wheelCol.radius;
				}
			}
			
			// Graphic suspension travel is half the radius, e.g. 0.25 for a 0.5 radius wheel; it
			// clamps wheelPosGoal.y below.
			maxReach = radius/2f;
			
			skidmarks = GetComponent<Skidmarks>();
			
			if(!g.isPlayLevel){
				skidChunksEnabled = false;
			}
			
			if(tf.childCount>0){
				wheelGraphic = transform.GetChild(0);
			}else{
				wheelGraphic = transform;
			}
			
			rotDir = 1;
			if(tf.name.EndsWith("FL") || tf.name.EndsWith("FR")){
				isSteerWheel = true;
			}
		}
		
		void FixedUpdate()
		{
			// For an optimized vehicle whose player is not the client, the wheel is skipped;
			// dirtForce is zeroed but the other public flags keep their last values.
			if(car.player && !(car.player.isClient) && car.optimized){
				dirtForce = 0;
				return;
			}

			wheelPosGoal = Vector3.zero;
			isGrounded = false;
			curTraction = 0;
			springPressure =0f;
			dirtForce = 0;
			
			if(car.rb==null){
				return;
			}
			
			wheelVelo = car.rb.GetPointVelocity(wheelGraphic.transform.position);
			localVel = tf.InverseTransformDirection(wheelVelo);
			skidGroundSpeed = Mathf.Abs(localVel.x);
			Vector3 hitPoint=Vector3.zero;
			Vector3 hitNormal=Vector3.zero;
			float myForce=0;
		
			onRoadOrGround = false;
			onGround = false;
			onRoad = false;
			
			bool wheelsOff = false;
			if(g.hasSculptableTerrain){
				// While the gun fires or pans on sculptable terrain, ground contact, skids and
				// drive force are skipped for the step, though dirtForce is still computed below.
				if(car.gun.isFiring || car.gun.isPanning){
					wheelsOff = true;
				}
			}
			
			
			if(!wheelsOff){
			
				// With ray collision the WheelCollider is not consulted, so isGrounded stays false
				// and springPressure zero.
				if(!car.useRayCol){
					WheelHit wh; 
					wh = new WheelHit();
					if(wheelCol.GetGroundHit(out wh)){
						isGrounded = true;
						
						if(wh.collider != null){
							
							int gameObjLayer = wh.collider.gameObject.layer;
							onGround = gameObjLayer == LayerMask.NameToLayer("Ground");
							onRoad = gameObjLayer == LayerMask.NameToLayer("Collider_Road");
							bool onUniShape = gameObjLayer == LayerMask.NameToLayer("UniShape");
							if(onGround || onRoad || onUniShape)
							{
								onRoadOrGround = true;
							}
							
							
							
							hitPoint = wh.point;
							myForce = wh.force;
							hitNormal = wh.normal;
							if(car.carType == CarType.Jet && !car.jetParams.isOnRunway){
								// Crush force is negative and grows with contact force and speed;
								// e.g. force 20000 at speed 50, coefficient 1 and a 0.02 step
								// gives -0.02, which damages only if below -wheelDmgThresh.
								float crushForce = -(myForce * car.colliderDamageCoef * car.curVelocityMag * Time.deltaTime) *1e-6f;
								if(crushForce<-car.jetParams.wheelDmgThresh){
									car.addHealth(crushForce*car.jetParams.wheelDmgCoef, PlayerEntity.InjuryCause.Suicide);
								}
							}
							
							isTouchingGround = (LayerMask.LayerToName(wh.collider.gameObject.layer) == "Ground");
							// isTouchingGround is set only on a grounded hit, so it keeps its last
							// value while airborne.
							if(isTouchingGround){
								curGroundObj = wh.collider.gameObject;
								if (curGroundObj != prevGroundObj){
									terrainManager = curGroundObj.GetComponent<TerrainManager>();
									prevGroundObj = curGroundObj;
								}
							}
							
							// The graphic's target is one radius above the contact point, in wheel
							// space, clamped between -maxReach and rest.
							wheelPosGoal = tf.InverseTransformPoint(hitPoint+tf.up*wheelCol.radius);
							wheelPosGoal.y= Mathf.Clamp(wheelPosGoal.y, -maxReach, 0f);
							if(car.isUniCar){
								wheelPosGoal.y+=wheelCol.radius*0.4f;
							}
							
							if(wh.force>0){
								// E.g. a 5000 contact force with coefficient 1 gives 6; a grounded
								// wheel gets at least 1, which enables drive force below.
								springPressure = 1f + (wh.force*0.001f)*springPressureCoef;
							}else{
								springPressure =1f;
							}
							
							
						}
					}
				}
				
				if(isGrounded && car.curVelocityMag>0  &&  skidmarks!=null)
				{
					// A skid is a sideways speed of at least skidThresh, or braking with
					// |relativeVelocity.z| above 1.
					if(skidGroundSpeed>=skidThresh || (car.isBraking && Mathf.Abs(car.relativeVelocity.z)>1)){
						
						if(car.player!=null && car.player.isClient)
						{
							car.carSound.Skid(Mathf.Clamp01(skidGroundSpeed*0.003f));
						}
						
						if(onRoadOrGround  && car.cOnWater<=0 && !car.optimized && car.distToCam<300f)
						{
							float distFromLastMark = Vector3.Distance(hitPoint, lastEmitPosition);
							// A gap over 30 units ends the current strip so marks are not joined
							// across it.
							if(distFromLastMark>30f) {
								lastSkidmark = -1;
							}
							if (distFromLastMark > skidmarks.minDistance)  {
								
								lastEmitPosition = hitPoint;
								float newStrength = 0.1f * skidGroundSpeed;
								if(onRoad){
									newStrength*=0.2f;
								}
								// Ground always gets marks; elsewhere strength must exceed 2, i.e.
								// sideways speed above 100 on road or above 20 on UniShape. The
								// returned index, or -1, chains the next mark.
								if(onGround || newStrength>2f){
									lastSkidmark = skidmarks.AddSkidMark(hitPoint+car.tf.forward*radius, hitNormal, newStrength, lastSkidmark);
								}
							}
						}
						
						
					}
				}

				if(car.isController && springPressure>0f){
					
					curTraction = springPressure;
					dirtForce += springPressure*1.2f;

					if(car.isController &&  car.engineThrottle!=0){
						if(car.carType == CarType.Jet && !car.jetParams.isOnRunway){
						}else{
							// Force is forward times (mass + traction) times throttle, cut by 10%
							// when the last contact was not the Ground layer.
							Vector3 tireForce = (car.tf.forward*(car.rb.mass+curTraction))*car.engineThrottle;
							if(!isTouchingGround){
								tireForce*=.9f;
							}
							car.rb.AddForce(tireForce);
						}
					}
				}
				
			}
			
			// dirtForce is springPressure*1.2 plus 0.03 per unit of sideways speed, minus 0.03 per
			// unit of forward speed, minus 7; e.g. pressure 6, sideways 10, forward 20 gives 7.2 +
			// 0.3 - 0.6 - 7 = -0.1.
			dirtForce+=skidGroundSpeed*0.03f;
			dirtForce-=Mathf.Abs(localVel.z)*0.03f;
			dirtForce-=7;
			
			if(pushTerrain){
				// Terrain is dug only while falling faster than 5 with dirtForce above 16;
				// TerraGen takes priority over the TerrainManager.
				if(car.rb.velocity.y<-5f){
					if(TerraGen.s!=null && dirtForce>16){
						TerraGen.s.subtractDensity(tf.position, 0.2f+dirtForce*0.01f, dirtForce*0.0005f);
					}else if(terrainManager!=null && dirtForce>16  ){
						StartCoroutine(terrainManager.push(tf.position, -0.0000002f*dirtForce*dirtForce*car.rb.mass, (int)(radius*3f)));
					}
				}
			}
			
		
			// Random.Range(1, 400) yields 1 to 399, so a chunk spawns with chance ((int)dirtForce
			// - 1)/399, about 10% at dirtForce 40.
			if(isTouchingGround && skidChunksEnabled && localVel.magnitude>3f && dirtForce>20 &&  UnityEngine.Random.Range(1, 400)<(int)dirtForce){
				
				Vector3 randomVec = Game.getRndVector(radius*0.5f, 0.4f) + wheelGraphic.transform.position - tf.up*radius*0.25f - car.tf.forward*radius;
				
				float scale = UnityEngine.Random.Range(0.01f, 0.1f);
				scale += dirtForce*car.rb.mass*0.000002f;
				
				Vector3 ownerVel = wheelVelo*0.9f + wheelVelo*skidGroundSpeed*0.005f+car.tf.up*springPressure*0.1f;
				
				g.debriManager.createSkidChunk(randomVec, scale, ownerVel);
				
			}

			if(car.isController && wheelGraphic.gameObject.activeInHierarchy){
				updateWheelGraphic();
			}
			
		}

		void updateWheelGraphic(){
			if(!car.isBraking || isSteerWheel){
				// Spins by localVel.z/radius radians per second, converted to degrees for this
				// step; braked non-steering wheels stop spinning.
				wheelGraphic.Rotate(rotDir * Vector3.right *  ( localVel.z/radius) *  Time.deltaTime* Mathf.Rad2Deg);
			}
			
			if(isSteerWheel){
				Vector3 newRot = wheelGraphic.parent.localEulerAngles;
				newRot.y = car.steer*40f;
				wheelGraphic.parent.localRotation = Quaternion.Slerp(Quaternion.Euler(wheelGraphic.parent.localEulerAngles), Quaternion.Euler(newRot), Time.deltaTime*5);
			}
			
			wheelPosGoal.x = wheelGraphic.localPosition.x;
			wheelPosGoal.z = wheelGraphic.localPosition.z;
			// Only y follows the goal; when the wheel is not grounded the goal stays zero,
			// returning the graphic to rest height.
			wheelGraphic.localPosition = wheelPosGoal;
			
		}
		bool isGroundTag(string _tag){
			return (_tag =="Mud" || _tag =="Ground" || _tag =="Dirt" || _tag =="Sculptable");
		}
		
		bool isGroundLayer(int _layer){
			return (LayerMask.LayerToName(_layer) =="Ground" || LayerMask.LayerToName(_layer) =="Collider_Road");
		}
	}
	
}
