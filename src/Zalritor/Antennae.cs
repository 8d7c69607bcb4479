/*
 * Each frame, moves the first joint back to its starting local position and shifts the second and
 * third joints by the same offset, so all three keep their spacing. The component deactivates
 * itself when the root's player exists but is not the local client.
 */
using UnityEngine;

namespace Zalritor {
    public class Antennae : MonoBehaviour {
        public GameObject[] jointObjs;

        private Vector3 goalPos;
        
        void Awake() {
            goalPos = jointObjs[0].transform.localPosition;
        }

        void Start() {
            if(transform.root.GetComponent<PlayerEntity>().player && !transform.root.GetComponent<PlayerEntity>().player.isClient) {
                gameObject.SetActive(false);
                Destroy(this);
            }
        }

        void LateUpdate() {
            Vector3 diff = this.goalPos - this.jointObjs[0].transform.localPosition;

            // The first three entries of jointObjs are used, so the array needs at least three.
            this.jointObjs[0].transform.localPosition += diff;
            this.jointObjs[1].transform.localPosition += diff;
            this.jointObjs[2].transform.localPosition += diff;
        }
    }
}
