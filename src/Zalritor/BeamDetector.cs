/*
 * Reports what enters a UFO's beam trigger to the UFO on this object's root. A Player-tagged root
 * is reported while the car is not tracking the player; otherwise a Victim-tagged root is reported
 * while no victim is being abducted.
 */
using UnityEngine;

namespace Zalritor
{
    public class BeamDetector : MonoBehaviour
    {
        UFO ufo;

        void Start()
        {
            ufo = transform.root.GetComponent<UFO>();
        }

        void OnTriggerEnter(Collider other)
        {
            if (!ufo.car.isTrackingPlayer && other.transform.root.tag == "Player")
            {
                ufo.detectPlayer(true);
            }
            else if (!ufo.abductingVictim && other.transform.root.tag == "Victim")
            {
                ufo.detectVictim(other.transform.root.GetComponent<Victim>());
            }
        }
    }
}
