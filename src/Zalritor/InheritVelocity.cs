/*
 * Each physics step moves the object by velocity, then multiplies velocity by friction: 0.9 loses
 * a tenth per step.
 */
using UnityEngine;

namespace Zalritor {
	public class InheritVelocity : MonoBehaviour {
		Transform tf;
		Vector3 velocity;
		float friction;

		void Awake () {
			tf = transform;
		}

		public void init (Vector3 _velocity, float _friction) {
			velocity = _velocity;
			friction = _friction;
		}

		void FixedUpdate () {
			tf.position += velocity * Time.fixedDeltaTime;
			velocity *= friction;
		}
	}
}
