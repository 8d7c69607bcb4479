/*
 * Drives the dashboard UI. Start finds the speed labels and the turbo bubbles rect by fixed child
 * names and stores the rect's starting offsets. Update waits until the local client has a driving
 * car, caches it once, then each frame shows its floored current and record speeds and slides the
 * bubbles vertically with turboJuice.
 */
using UnityEngine;

namespace Zalritor {
    using UnityEngine.UI;
    
    public class CarDash : MonoBehaviour {
        private mgCar car;
        private bool inited;
        
        private Text curSpeedTxt;
        private Text recordSpeedTxt;
      
        private RectTransform turboBubblesRT;
        private Vector2 offsetMin;
        private Vector2 offsetMax;

        private void Start() {
            this.curSpeedTxt = transform.Find("Speedometer").Find("CurSpeedTxt").GetComponent<Text>();
            this.recordSpeedTxt = transform.Find("Speedometer").Find("RecordSpeedTxt").GetComponent<Text>();
            this.turboBubblesRT = transform.Find("TurboBubbles").GetComponent<RectTransform>();
            this.offsetMin = this.turboBubblesRT.offsetMin;
            this.offsetMax = this.turboBubblesRT.offsetMax;
        }
        
        private void Update() {
            if(!inited) {
                // The car is cached once; a later change of driving car is not picked up.
                if(Game.s.client && Game.s.client.drivingCar) {
                    car = Game.s.client.drivingCar;
      
                    inited = true;
                }
                else {
                    return;
                }
            }
            
            this.curSpeedTxt.text = "" + Mathf.FloorToInt(car.curSpeed);
            this.recordSpeedTxt.text = "" + Mathf.FloorToInt(car.recordSpeed);
            
            // Both offsets move together, so the rect keeps its size: turboJuice 100 returns it to
            // the original offsets, and 0 puts it 200 lower.
            this.turboBubblesRT.offsetMin = new Vector2(this.offsetMin.x, this.offsetMin.y + car.turboJuice * 2.0f - 200);
            this.turboBubblesRT.offsetMax = new Vector2(this.offsetMax.x, this.offsetMax.y + car.turboJuice * 2.0f - 200);
        }
  }
}
