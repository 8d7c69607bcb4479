/*
 * Each frame, drifts up to six point lights from the fog instance, accelerating each toward a spot
 * 25 units ahead of the main camera so they overshoot and swing around it.
 */
using UnityEngine;

namespace VolumetricFogAndMist {
    public class DemoPointLight : MonoBehaviour {

        /// <summary>
        /// Per-light velocity indexed 0 to 5, zero at start and kept across frames; a missing light
        /// leaves its entry unchanged.
        /// </summary>
        Vector3 [] fairyDirections = new Vector3[6];

        void Update() {

            Vector3 focus = Camera.main.transform.position + Camera.main.transform.forward * 25f;
            for (int k = 0; k < 6; k++) {
                GameObject pointLight = VolumetricFog.instance.GetPointLight(k);
                if (pointLight != null) {
                    // Position moves by last frame's velocity before that velocity is steered.
                    pointLight.transform.position += fairyDirections[k];
                    Vector3 pos = pointLight.transform.position;
                    if (pos.x > focus.x) {
                        fairyDirections[k].x -= .01f;
                    } else {
                        fairyDirections[k].x += .01f;
                    }
                    // Vertical target sits one unit above focus and accelerates ten times slower
                    // than x and z.
                    if (pos.y > focus.y + 1) {
                        fairyDirections[k].y -= .001f;
                    } else {
                        fairyDirections[k].y += .001f;
                    }
                    if (pos.z > focus.z) {
                        fairyDirections[k].z -= .01f;
                    } else {
                        fairyDirections[k].z += .01f;
                    }
                }
            }
        }

    }

}
