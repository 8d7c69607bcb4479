using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Zalritor {

	// disables renderer until in range
	class LodController : MonoBehaviour {
		/// <summary>
		/// Models whose distance to the camera is under this always keep their renderer on; the
		/// range grows with model size and frame rate.
		/// </summary>
		public float minDist = 35;				// value that will activate renderer no matter what
		public int increment = 10;
		public float fpsInfluence = 0.3f;
		
		bool isEnabled = true;					// true if has components
		bool physicsEnabled = true;
		
		Vector3 lastCamPos;
		Transform[] hideModels;
		
		Transform tf;
		Transform camTf;
		
		[HideInInspector]
		bool forceUpdate;
		
		Game g;
		
		// sets rigidbodies to detect collisions
		void enablePhysics (bool enable) {
			// if already enabled, return
			if (physicsEnabled == enable) { return; }
			
			// Rebuilds the list first so destroyed models are skipped; both a model's own
			// rigidbody and its parent's rigidbody are switched.
			updateHideModels();
			foreach (Transform mod in hideModels) {
				if (mod.parent && mod.parent.GetComponent<Rigidbody>()) { mod.parent.GetComponent<Rigidbody>().detectCollisions = enable; }
				if (mod.GetComponent<Rigidbody>()) { mod.GetComponent<Rigidbody>().detectCollisions = enable; }
			}
			
			physicsEnabled = enable;
		}

		void Start () {
			g = Game.s;
			tf = this.transform;
			camTf = Camera.main.transform;
			updateHideModels();
			
			lastCamPos = camTf.position;
			
			StartCoroutine(startUpdate());
		} // start
		
		
		IEnumerator startUpdate () {
			while (isEnabled) {
				// Models are checked again only after the camera has moved more than increment
				// units since the last pass, or when a pass was forced.
				if (Vector3.Distance(lastCamPos, camTf.position) > increment || forceUpdate) {
					forceUpdate = false;
					// Example: fpsAvg 60 and fpsInfluence 0.3 give 10 + 18 = 28. A model with
					// extents magnitude 2 then stays visible up to 35 + 56 = 91 units.
					float ignoreSize = 10f + (Game.s.fpsAvg * fpsInfluence);
					
					foreach (Transform mod in hideModels) {
						// if model has been removed, then break for loop to start over
						if (!mod) {
							updateHideModels();
							// Forcing the next pass makes the remaining models get checked 0.3 s
							// later, even if the camera has not moved.
							forceUpdate = true;
							break;
						}
						
						// disable if is out of range
						if (Vector3.Distance(mod.position, camTf.position) > minDist + (mod.GetComponent<Renderer>().bounds.extents.magnitude * ignoreSize)) {
							mod.GetComponent<Renderer>().enabled = false;
						}
						// else if model has a rigidbody and is sleeping, enable renderer and keep it asleep
						else if (mod.gameObject.GetComponent<Rigidbody>() && mod.gameObject.GetComponent<Rigidbody>().IsSleeping()) {
							mod.GetComponent<Renderer>().enabled = true;
							mod.gameObject.GetComponent<Rigidbody>().Sleep();
						} else {
							mod.GetComponent<Renderer>().enabled = true;
						}
					}
					
					lastCamPos = camTf.position;
				}
				
				yield return new WaitForSeconds(0.3f);
			}
		} // startUpdate
		
		
		// updates array with models with renderers attached
		void updateHideModels () {
			if (!isEnabled) { return; }
			
			Renderer[] mods = GetComponentsInChildren<Renderer>();
			
			// store list of transforms
			hideModels = new Transform[mods.Length];
			for (int i=0; i<mods.Length; i++) {
				hideModels[i] = mods[i].transform;
			}
		} // updateHideModels

	} // LodController
}
