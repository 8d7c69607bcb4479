/*
 * Carries a relative position and a velocity together; the constructor sets both, and they stay
 * public afterwards.
 */
using UnityEngine;

namespace Zalritor
{
    public class HitInfo
    {
        public Vector3 relativePos, velocity;

        public HitInfo(Vector3 relativePos, Vector3 velocity)
        {
            this.relativePos = relativePos;
            this.velocity = velocity;

        }
    }
}
