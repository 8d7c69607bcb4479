using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Zalritor {

	/// <summary>
	/// Every few seconds compares the average frame rate with targetFPS. It steps quality, terrain
	/// detail, shadows, water reflections and probes down when below and back up when above.
	/// </summary>
	public class Optimizer : MonoBehaviour {
		public bool isEnabled = true;
		public float targetFPS = 60f;
		public bool optimizeShadows = true;
		public bool optimizeLOD = true;
		public float minBaseMapDistance = 2000f;
		public float minDetailObjectDistance = 50f;

		[Space(10f)]
		[SerializeField]
		bool allowRuntimeDebugging;		// allow activating and deactivating components and objects using shift + numbers
		public GameObject[] dbActiveObjs;
		public MonoBehaviour[] dbEnabledComponents;
		
		bool castShadows = true;
		bool refProbesAreOn = true;		// controls if refProbes are enabled or disabled
		
		[SerializeField]
		float minTreeDist = 200f;
		public float minTreeBillboardDistance = 100f;

		public float forceTerrainDetailDist;
		public float forceTerrainTreeDist;

		Terrain t;
		public Terrain assignTerrain;
		public Terrain terrainReflection;

		List<Light> dirLights;
		
		UnityStandardAssets.Water.PlanarReflection planarReflection;	// gets water's planar reflection component
		UnityStandardAssets.Water.WaterBase waterBase;					// gets water's base component
		int origReflectionMask;							// stores original reflectionMask
		
		bool terrainWantsToCastShadows;					// does the terrain want to cast shadows?
		
		ReflectionProbe[] refProbes;					// holds array of reflection probe to dis/enable based on performance
		
		// key values to store the original "max" distances
		float maxTreeBillboardDistance;
		float maxDetailObjectDensity;
		float maxDetailObjectDistance;
		float maxTreeDist;
		
		int maxQualitySettingsLevel;
		
		
		
		public void startOptimizer (Terrain _terrain = null) {
			if (!isEnabled) { return; }
			
			// The level at start is the ceiling; slowUpdate never raises quality above it.
			maxQualitySettingsLevel = QualitySettings.GetQualityLevel();
			
			// set the terrain
			if (_terrain != null) {
				t = _terrain;
			} else {
				// Terrain precedence is the argument, then assignTerrain, then the first Terrain
				// found in the scene.
				t = assignTerrain;
			}
			
			if (t == null) {
				t = FindObjectOfType<Terrain>();
				print ("Optimizer: found terrain: "+ t);
			}
			
			if (t != null) { print ("Optimizer: Assigned Terrain: "+ t.name); }
			
			refProbes = FindObjectsOfType<ReflectionProbe>();
			
			// if water is present, gets the two reflection components
			GameObject waterObj = GameObject.FindGameObjectWithTag("Water");
			if (waterObj != null) {
				waterBase = waterObj.GetComponent<UnityStandardAssets.Water.WaterBase>();
				planarReflection = waterObj.GetComponent<UnityStandardAssets.Water.PlanarReflection>();
				
				if (planarReflection) {
					origReflectionMask = planarReflection.reflectionMask;
				}
			}

			dirLights = new List<Light>();

			// get all lights in scene
			foreach (Light lite in FindObjectsOfType<Light>()) {
				if (lite.type == LightType.Directional) {
					dirLights.Add(lite);
				}
			}
				
			// if terrain is present
			if (t != null) {
				terrainWantsToCastShadows = t.castShadows;
				
				// sets the detail and tree distance if a force value has been set
				if (forceTerrainDetailDist > 0) { t.detailObjectDistance = forceTerrainDetailDist; }
				if (forceTerrainTreeDist > 0) { t.treeDistance = forceTerrainTreeDist; }
					
				// stores the original max values
				maxTreeBillboardDistance = t.treeBillboardDistance;
				maxDetailObjectDensity = t.detailObjectDensity;
				maxDetailObjectDistance = t.detailObjectDistance;
				maxTreeDist = t.treeDistance;
			}
			
			// The adjustment loop begins 4 seconds after this call.
			Invoke("startSlowUpdate", 4);
		} // startOptimizer
		
		
		void startSlowUpdate () {
			StartCoroutine(slowUpdate());
		} // startSlowUpdate

		
		IEnumerator slowUpdate () {
			while (isEnabled) {
				float diff = Game.s.fpsAvg - targetFPS;
				// The wait shrinks as frame rate moves away from the target. Example: diff 0 waits
				// 11.5 s, and diff -20 waits 1.5 + 10/21, about 2 s.
				float randWaitSecs = 1.5f + (10f / (1 + Mathf.Abs(diff)));
				
				// if diff is within a range, ignore this optimization,  causes performance issues
				if (diff < -9) {
					// Quality never drops below level 1; between -9 and 9 the level is left as is.
					if (QualitySettings.GetQualityLevel() > 1) { QualitySettings.DecreaseLevel(); }
				} else if (diff > 9) {
					if (QualitySettings.GetQualityLevel() < maxQualitySettingsLevel) { QualitySettings.IncreaseLevel(); }
				}
				
				if (t != null) {
					if (diff < -8) {
						if (t.treeBillboardDistance > minTreeBillboardDistance) { t.treeBillboardDistance -= 5; }
						if (t.detailObjectDensity > 0.025f) { t.detailObjectDensity -= 0.025f; }
						// Below -12 density goes straight to zero, whatever the step above left.
						if (diff < -12) { t.detailObjectDensity = 0; }	// force detailObjectDensity off
						
						if (t.detailObjectDistance > minDetailObjectDistance) { 
							// Shrinks by 30% per pass until at or under the minimum, then drops to
							// 0. Restoring snaps it back up to the minimum.
							t.detailObjectDistance *= 0.7f; 
						} else {
							t.detailObjectDistance = 0; 
						}
						
						if (t.treeDistance > minTreeDist) { 
							t.treeDistance *= 0.7f;
						} else {
							// Example: 250 * 0.7 = 175 on one pass, then the next pass raises it
							// to minTreeDist.
							t.treeDistance = minTreeDist;
						}
						
						if (t.heightmapPixelError < 100) { t.heightmapPixelError += 2; }
						
						if (t.basemapDistance > minBaseMapDistance) { 
							t.basemapDistance *= 0.7f; 
						} else {
							if (diff < -15) {
								if (t.basemapDistance <= 0) { t.drawTreesAndFoliage = false; }
								t.basemapDistance = 0;
							}
						}
						
						if (optimizeLOD && QualitySettings.lodBias > 1) {
							QualitySettings.lodBias -= 0.1f;
						}
						
						if (optimizeShadows && QualitySettings.shadowDistance > 0) { 
							// The cut equals the frame deficit. Example: diff -14 lowers shadow
							// distance by 14.
							QualitySettings.shadowDistance -= Mathf.Abs(diff); 
						}
					} else if (diff > 2) {
						// A diff between -8 and 2 leaves terrain settings untouched, so they do
						// not flip back and forth around the target.
						if (!t.drawTreesAndFoliage) { t.drawTreesAndFoliage = true; }
						if (t.treeBillboardDistance < maxTreeBillboardDistance) { t.treeBillboardDistance += 5; }
						if (t.detailObjectDensity < maxDetailObjectDensity) { t.detailObjectDensity += 0.025f; }
						if (t.treeDistance < maxTreeDist) { t.treeDistance += 50; }
						if (t.detailObjectDistance < maxDetailObjectDistance) { t.detailObjectDistance += 5; }
						if (t.detailObjectDistance < minDetailObjectDistance) { t.detailObjectDistance = minDetailObjectDistance; }
						if (t.heightmapPixelError > 5) { t.heightmapPixelError -= 2; }
						// Grows in steps of 150 only while under the fog end distance, then is
						// raised to at least minBaseMapDistance.
						if (t.basemapDistance < RenderSettings.fogEndDistance) { t.basemapDistance += 150; }
						if (t.basemapDistance < minBaseMapDistance) { t.basemapDistance = minBaseMapDistance; }
						
						if (optimizeLOD && QualitySettings.lodBias < 3) {
							QualitySettings.lodBias += 0.1f;
						}
						
						if (optimizeShadows && QualitySettings.shadowDistance < 500) { 
							QualitySettings.shadowDistance += Mathf.Abs(diff);
						}
					}
					
					if (terrainReflection) { 
						// The reflection terrain follows the main terrain's pixel error.
						terrainReflection.heightmapPixelError = t.heightmapPixelError;
					}
				} // if terrain
				
				// if can optimize shadows for increased performance
				if (optimizeShadows) { 
					// if diff is in range and casting is off, re-enable
					if (diff > 2) {
						if (!castShadows) {
							castShadows = true;
							
							// Terrain shadows are changed only if the terrain cast them at start,
							// so a terrain set not to cast stays off.
							if (t != null && terrainWantsToCastShadows) { t.castShadows = true; }
							
							// An extra wait after a toggle lets the frame rate settle before the
							// rest of this pass runs.
							yield return new WaitForSeconds(randWaitSecs);
						}
						
					// if diff is very low and shadows are casting, disable shadows on terrain
					} else if (diff < -20) {
						if (castShadows) {
							castShadows = false;
							
							if (t != null && terrainWantsToCastShadows) { t.castShadows = false; }
							
							yield return new WaitForSeconds(randWaitSecs);
						}
					}
				}
				
				// if water is on scene with its planar reflection, optimize reflections
				if (waterBase != null && planarReflection != null) {
					// if range is in check, enable planar reflections
					if (diff > 15) {
						if (planarReflection.reflectionMask != origReflectionMask) {
							planarReflection.reflectionMask = origReflectionMask;
							if (terrainReflection) { terrainReflection.enabled = true; }
							
							yield return new WaitForSeconds(randWaitSecs);
						}
					
					// if range is low, disable planar reflections
					} else if (diff < -8) {
						if ( planarReflection.reflectionMask != 0 ) {
							// A mask of 0 leaves the planar reflection with no layers. The
							// original mask returns only above +15, leaving a band from -8 to 15
							// with no change.
							planarReflection.reflectionMask = 0;
							if (terrainReflection) { terrainReflection.enabled = false; }
						
							yield return new WaitForSeconds(randWaitSecs);
						}
					} // diff
				} // waterBase
				
				// enable/ disable reflection probes
				if (refProbes.Length > 0) {
					// The flag makes each switch happen once instead of re-setting every probe on
					// every pass.
					if (diff > 2 && !refProbesAreOn) {
						refProbesAreOn = true;
						
						// enable each probe
						foreach (ReflectionProbe rp in refProbes) {
							rp.enabled = true;
						}
					} else if (diff < -10 && refProbesAreOn) {
						refProbesAreOn = false;
						
						// disable probes
						foreach (ReflectionProbe rp in refProbes) {
							rp.enabled = false;
						}
					}
				} // refProbes
				
				yield return new WaitForSeconds(randWaitSecs);
			} // while
		} // slowUpdate
		
		
		void Update () {
			if (allowRuntimeDebugging) {
				// ACTIVATE/ DEACTIVATE GAMEOBJECTS
				if (dbActiveObjs.Length > 0 && !Input.GetKey(KeyCode.LeftShift)) {
					for (int i=1; i <= dbActiveObjs.Length; i++) {
						if (Input.GetKeyDown(""+ i)) {
							int n = i-1;
							if (n < dbActiveObjs.Length) {
								dbActiveObjs[n].SetActive(!dbActiveObjs[n].activeSelf);
								print ("OBJECT: "+ dbActiveObjs[n] +" ACTIVE= "+ dbActiveObjs[n].activeSelf);
							}
						}
					} // for
				}
				
				// ACTIVATE/ DEACTIVATE COMPONENTS
				if (dbEnabledComponents.Length > 0 && Input.GetKey(KeyCode.LeftShift)) {
					for (int i=1; i <= dbEnabledComponents.Length; i++) {
						if (Input.GetKeyDown(""+ i)) {
							int n = i-1;
							if (n < dbEnabledComponents.Length) {
								dbEnabledComponents[i-1].enabled = !dbEnabledComponents[i-1].enabled;
								print ("COMPONENT: "+ dbEnabledComponents[n] +" ENABLED= "+ dbEnabledComponents[n].enabled);
							}
						}
					} // for
				}
			} // allowRuntimeDebugging
			
		} // Update
		
	} // class Optimizer

} // namespace
