/*
 * Applies a one-shot blast when the object starts. It plays a random sound, damages Enemy-tagged
 * roots, and pushes each rigidbody found on an overlapping collider or its root once. It then
 * spawns a random effect prefab and a spray of debris chunks. Initialize overrides the tuning and
 * must run before Start, for example right after instantiation, or the inspector values are used.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zalritor
{
	public class Explosion : MonoBehaviour {

		public float force = 3000;
		public float playerForceCoef = 0.0001f;
		public float clientForceCoef = 0.8f;
		public float radius = 50f;
		public float damageCoef = 1f;
		public GameObject[] fxPrefabs;
		public float gravityModifier;
		public AudioClip[] Sounds;
		public float debriScale = 5f;
		public float scaleFX = 1f;
		
		private Transform tf;
		private GameObject fx;
		private Vector3 inheritVel;
		
		void Awake()
		{
			tf = transform;
		}
		
		public void Initialize(float force, float playerForceCoef, float radius, float damageCoef, Vector3 inheritVel){
			this.force = force;
			this.playerForceCoef = playerForceCoef;
			this.radius = radius;
			this.damageCoef = damageCoef;
			this.inheritVel = inheritVel;
		}

		void Start () 
		{
			Vector3 explosionPos = transform.position;
			Collider[] overlappingColliders = Physics.OverlapSphere(explosionPos, radius);
			HashSet<Rigidbody> pushed = new HashSet<Rigidbody>();
			
			if(Sounds.Length>0) {
				AudioSource.PlayClipAtPoint(Sounds[UnityEngine.Random.Range(0, Sounds.Length)], transform.position);
			}
			
			
			for (int i = 0; i < overlappingColliders.Length; i++) {

				// Force is scaled before any branch: with the defaults 3000*0.0001 gives 0.3, and
				// a Player root is scaled again by 0.8, giving 0.24.
				float newForce = force;
				newForce*=playerForceCoef;
				
				if(overlappingColliders[i].transform.root.tag == "Player")
				{
					PlayerEntity p =overlappingColliders[i].transform.root.GetComponent<PlayerEntity>();
					newForce*=clientForceCoef;
				}
				else if(overlappingColliders[i].transform.root.tag == "Enemy")
				{
					//Damage Enemies
					PlayerEntity enemy =overlappingColliders[i].transform.root.GetComponent<PlayerEntity>();
					
					if(enemy){
						// Damage is negative health scaled by the already-reduced force; with
						// defaults it is -1*0.3*0.00003, about -0.000009, applied once per
						// overlapping collider of that root.
						float newDamage = -damageCoef*newForce*0.00003f;
						enemy.addHealth(newDamage, PlayerEntity.InjuryCause.None);
					}
				}

				// Both the collider's own body and its root body are pushed, each body once however
				// many of its colliders overlap.
				if(overlappingColliders[i].GetComponent<Rigidbody>() && pushed.Add(overlappingColliders[i].GetComponent<Rigidbody>())) {
					overlappingColliders[i].GetComponent<Rigidbody>().AddExplosionForce (newForce, explosionPos, radius, 1f);
				}
				
				if(overlappingColliders[i].transform.root.GetComponent<Rigidbody>() && pushed.Add(overlappingColliders[i].transform.root.GetComponent<Rigidbody>())) {
					overlappingColliders[i].transform.root.GetComponent<Rigidbody>().AddExplosionForce (newForce , explosionPos, radius, 1f);
				}
				
			}

			if (fxPrefabs.Length > 0)  {
				int fxIndex = UnityEngine.Random.Range(0, fxPrefabs.Length);
				if(fxPrefabs[fxIndex]==null){
					// A null entry returns from Start, so the debris below is skipped as well.
					print("WARNING: Prefab Missing: #"+fxIndex);
					return;
				}
				
				fx = MonoBehaviour.Instantiate(fxPrefabs[fxIndex], transform.position + Vector3.up*scaleFX, Quaternion.identity);
				fx.transform.localScale = Vector3.one*scaleFX;
				// Parenting ties the effect to the explosion's transform, and it then counts among
				// the explosion's children in the gravity loop below.
				fx.transform.parent = tf;
				// A zero inheritVel, the default when Initialize is not called, adds no
				// InheritVelocity component.
				if(inheritVel!=Vector3.zero){
					InheritVelocity inherit = fx.AddComponent<InheritVelocity>();
					inherit.init(inheritVel, 0.95f);
				}
				
				if(gravityModifier!=0){
					if(transform.childCount>0){
						for(int i=0; i<transform.childCount; i++){
							GameObject childGO = transform.GetChild(i).gameObject;
							if(childGO.GetComponent<ParticleSystem>()!=null){
								childGO.GetComponent<ParticleSystem>().gravityModifier = gravityModifier;
							}
						}
					}
					// The fx prefab root must carry a ParticleSystem whenever gravityModifier is
					// nonzero.
					fx.GetComponent<ParticleSystem>().gravityModifier = gravityModifier;
					
					for(int i=0; i<fx.transform.childCount; i++){
						GameObject childGO = fx.transform.GetChild(i).gameObject;
						if(childGO.GetComponent<ParticleSystem>()!=null){
							childGO.GetComponent<ParticleSystem>().gravityModifier = gravityModifier;
						}
					}
				}
				
			}
			
			if(debriScale>0){
				float scale = debriScale;
				
				// Chunk count is floor(debriScale*2): the default 5 gives 10 chunks.
				for(int i=1; i<=Mathf.FloorToInt(scale*2); i++){
					
					// Each axis starts in [-scale/2, scale/2] and y is lifted by scale, so after
					// halving, with scale 5, x and z fall in [-1.25, 1.25] and y in [1.25, 3.75],
					// always above the origin.
					Vector3 randVec = new Vector3(Random.value,Random.value, Random.value)*scale - Vector3.one*scale*0.5f + Vector3.up*scale;
					randVec*=0.5f; // to halve particle distance from origin
					
					float randSize = Random.value*scale*0.25f;
					// Chunks fly outward at 20 times their offset plus half the inherited
					// velocity.
					Vector3 vel = randVec*20f;
					vel+=inheritVel*0.5f;
					
					Game.s.debriManager.createSkidChunk(tf.position+ randVec, randSize, vel);
				}
			}
			
		}
	}
}
