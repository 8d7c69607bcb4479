using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// A PlayerEntity that drives: its parts (gun, jet parameters, sound), its driving input and the
	/// motion values its wheels and camera read.
	/// </summary>
	public class VehicleEntity : PlayerEntity {
		public CarType carType;
		[HideInInspector] public JetParams jetParams;
		[HideInInspector] public mgGun gun;
		[HideInInspector] public CarSound carSound;

		[HideInInspector] public Vector3 relativeVelocity;
		public bool useRayCol;
		[HideInInspector] public bool optimized;
		public bool isUniCar;
		[HideInInspector] public bool isBraking;
		[HideInInspector] public bool isController;
		public float colliderDamageCoef = 1f;
		[HideInInspector] public float cOnWater;
		[HideInInspector] public float distToCam;
		[HideInInspector] public float engineThrottle;
		[HideInInspector] public float steer;

		// 999 until the race is finished, as in the player's "rankWon" property.
		[HideInInspector] public int rankWon = 999;
		[HideInInspector] public double rankWonElapsedTime;

		protected override void Awake() {
			base.Awake();
			isVehicle = true;
			jetParams = GetComponentInChildren<JetParams>();
			gun = GetComponentInChildren<mgGun>();
			carSound = GetComponentInChildren<CarSound>();
		}

		public override void insertPlayer(Player p) {
			base.insertPlayer(p);
			// Only the local client and bots are simulated here; remote players' cars follow the
			// network.
			isController = p.isClient || p.isBot;
			if (gun) {
				gun.init();
			}
		}

		protected override void FixedUpdate() {
			base.FixedUpdate();
			if (rb) {
				relativeVelocity = tf.InverseTransformDirection(rb.velocity);
			}
			if (g && g.worldHasWater && tf.position.y < g.waterY) {
				cOnWater++;
			} else {
				cOnWater = 0;
			}
		}

		protected override void Update() {
			base.Update();
			Camera cam = Camera.main;
			if (cam) {
				distToCam = Vector3.Distance(cam.transform.position, tf.position);
			}
		}
	}
}
