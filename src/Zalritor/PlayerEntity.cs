using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Anything a Player controls: keeps its health, state and targets, and reports its speed and
	/// whether the main camera looks at it.
	/// </summary>
	public class PlayerEntity : MonoBehaviour {
		public enum InjuryCause {
			None,
			Projectile,
			Suicide
		}

		[HideInInspector] public Player player;
		[HideInInspector] public Transform tf;
		[HideInInspector] public Rigidbody rb;
		[HideInInspector] public BotBrain botBrain;
		[HideInInspector] public CarCam carCam;

		[HideInInspector] public float health = 100f;
		public float armorCoef = 1f;
		[HideInInspector] public float curVelocityMag;
		[HideInInspector] public int netID;
		public int typeNum;
		[HideInInspector] public bool isActive = true;
		[HideInInspector] public bool isVehicle;
		public bool isPickUp;
		public bool isSpawnProtectable = true;
		[HideInInspector] public bool isInFront;
		[HideInInspector] public bool showTeammateProtected;
		[HideInInspector] public int curPathNum;

		public float baseShootDelay = 0.5f;
		[HideInInspector] public float rechargeUpgrade;
		public float shootingRangeAngle = 20f;

		[HideInInspector] public Transform targetTF;
		[HideInInspector] public Flag flagAttached;
		[HideInInspector] public Flag targetFlag;
		[HideInInspector] public GameObject homeBase;

		[HideInInspector] public float trackingPlayerStartDist;
		[HideInInspector] public float startTrackingPlayerTime;
		bool trackingPlayer;

		protected Game g;

		/// <summary>
		/// Turning tracking on notes when it began and how far away the client was then.
		/// </summary>
		public bool isTrackingPlayer {
			get { return trackingPlayer; }
			set {
				if (value && !trackingPlayer) {
					startTrackingPlayerTime = Time.time;
					if (g && g.client && g.client.tf) {
						trackingPlayerStartDist = Vector3.Distance(tf.position, g.client.tf.position);
					}
				}
				trackingPlayer = value;
			}
		}

		protected virtual void Awake() {
			g = Game.s;
			tf = transform;
			rb = GetComponent<Rigidbody>();
		}

		public virtual void init() {
			g = Game.s;
			tf = transform;
			rb = GetComponent<Rigidbody>();
			botBrain = GetComponent<BotBrain>();
			carCam = GetComponent<CarCam>();
			health = 100f;
			isActive = true;
		}

		public virtual void insertPlayer(Player p) {
			player = p;
			netID = p.photonID;
			p.netID = netID;
			if (p.isClient && carCam) {
				carCam.init();
			}
		}

		public void assignTarget(GameObject target) {
			targetTF = target.transform;
		}

		public virtual void initPos(Transform spawnTF) {
			tf.position = spawnTF.position;
			tf.rotation = spawnTF.rotation;
			if (rb) {
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
			}
		}

		/// <summary>
		/// amount is a change in health: negative hurts, positive heals.
		/// </summary>
		public void addHealth(float amount, InjuryCause cause) {
			updateHealth(health + amount, cause);
		}

		public void updateHealth(float newHealth, InjuryCause cause) {
			health = Mathf.Clamp(newHealth, 0f, 100f);

			if (player && player.isClient && CarCam.camHealthBarGreenTF) {
				Vector3 scale = CarCam.camHealthBarGreenTF.localScale;
				scale.x = health / 100f;
				CarCam.camHealthBarGreenTF.localScale = scale;
			}

			if (health <= 0f && isActive) {
				die(cause);
			}
		}

		protected virtual void die(InjuryCause cause) {
			isActive = false;
			if (player) {
				player.isActive = false;
			}
			if (botBrain) {
				botBrain.explode();
			}
			float delay = botBrain ? botBrain.respawnDelay : 3f;
			Invoke("revive", delay);
		}

		protected virtual void revive() {
			if (player) {
				player.revive();
				player.isActive = true;
			} else {
				health = 100f;
			}
			isActive = true;
			if (botBrain) {
				botBrain.revive();
			}
		}

		/// <summary>
		/// 100 XP, plus 10 for each level this entity's player is above the killer's, never under 50.
		/// </summary>
		public int getXPEarnedForKill(PlayerEntity killer) {
			int xp = 100;
			if (player && killer && killer.player) {
				xp += (player.curLevel - killer.player.curLevel) * 10;
			}
			if (xp < 50) {
				xp = 50;
			}
			return xp;
		}

		/// <summary>
		/// Levels per stat, in the garage's order: 1 engine, 2 armor, 3 gun recharge, 4 turbo.
		/// Each armor level takes 5% off incoming damage.
		/// </summary>
		public virtual void assignUpgrades(int[] upgrades) {
			if (upgrades == null) {
				return;
			}
			if (upgrades.Length > 1) {
				armorCoef = 1f - upgrades[1] * 0.05f;
			}
			if (upgrades.Length > 2) {
				rechargeUpgrade = upgrades[2];
			}
		}

		protected virtual void FixedUpdate() {
			if (rb) {
				curVelocityMag = rb.velocity.magnitude;
			}
		}

		protected virtual void Update() {
			Camera cam = Camera.main;
			if (cam) {
				Transform camT = cam.transform;
				isInFront = Vector3.Dot(camT.forward, tf.position - camT.position) > 0f;
			} else {
				isInFront = false;
			}
		}
	}
}
