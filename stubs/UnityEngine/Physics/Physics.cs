// Stand-in for Unity's Physics (UnityEngine.PhysicsModule): bounds-based queries, Rigidbody integration per fixed step, and delivery of the collision/trigger messages the host queued.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Physics {
		class QueuedMessage {
			public string message;
			public GameObject target;
			public object arg;
		}

		static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		static List<QueuedMessage> queue = new List<QueuedMessage>();

		// Host side: OnCollisionEnter/Stay/Exit for target, sent at the next fixed step.
		public static void QueueCollision(string message, GameObject target, Collision collision) {
			queue.Add(new QueuedMessage { message = message, target = target, arg = collision });
		}

		// Host side: OnTriggerEnter/Stay/Exit for target, sent at the next fixed step.
		public static void QueueTrigger(string message, GameObject target, Collider other) {
			queue.Add(new QueuedMessage { message = message, target = target, arg = other });
		}

		internal static void Reset() {
			queue.Clear();
		}

		internal static void Simulate(float dt) {
			foreach (WheelCollider w in Host.AllComponents<WheelCollider>()) {
				if (w != null && w.gameObject.activeInHierarchy && !w.gameObject.isAsset) w.suspend();
			}
			foreach (Rigidbody rb in Host.AllComponents<Rigidbody>()) {
				if (rb == null || !rb.gameObject.activeInHierarchy || rb.gameObject.isAsset) continue;
				if (rb.isKinematic || rb.IsSleeping()) continue;
				rb.integrate(dt, gravity);
			}
			List<QueuedMessage> due = queue;
			queue = new List<QueuedMessage>();
			foreach (QueuedMessage m in due) {
				if (m.target == null) continue;
				if (m.arg is Collision) {
					Rigidbody rb = m.target.GetComponent<Rigidbody>();
					if (rb != null) rb.wakeUp();
				}
				m.target.SendMessage(m.message, m.arg, SendMessageOptions.DontRequireReceiver);
			}
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius) {
			List<Collider> found = new List<Collider>();
			foreach (Collider c in liveColliders()) {
				Bounds b = c.bounds;
				Vector3 min = b.center - b.extents, max = b.center + b.extents;
				Vector3 closest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
				if ((closest - position).sqrMagnitude <= radius * radius) found.Add(c);
			}
			return found.ToArray();
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			return cast(ray.origin, ray.direction, maxDistance, layerMask, null, out hitInfo);
		}

		static List<Collider> liveColliders() {
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Host.AllComponents<Collider>()) {
				if (c != null && c.enabled && c.gameObject.activeInHierarchy && !c.gameObject.isAsset) list.Add(c);
			}
			return list;
		}

		// The nearest collider whose bounds the ray enters within maxDistance (a ray starting inside a collider does not hit it),
		// skipping colliders on `ignore` and below it.
		internal static bool cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, Transform ignore, out RaycastHit hitInfo) {
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			bool found = false;
			float best = maxDistance;
			foreach (Collider c in liveColliders()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (ignore != null && isUnder(c.transform, ignore)) continue;
				float t;
				Vector3 normal;
				if (!enterBox(c.bounds, origin, dir, out t, out normal)) continue;
				if (t > best) continue;
				best = t;
				found = true;
				hitInfo = new RaycastHit(c, origin + dir * t, normal, t);
			}
			return found;
		}

		static bool isUnder(Transform t, Transform root) {
			for (; t != null; t = t.parent) {
				if (t == root) return true;
			}
			return false;
		}

		static float axis(Vector3 v, int i) { return i == 0 ? v.x : (i == 1 ? v.y : v.z); }

		// Slab test: the distance at which the ray enters the box, and the normal of the face it enters by.
		static bool enterBox(Bounds b, Vector3 origin, Vector3 dir, out float enter, out Vector3 normal) {
			Vector3 min = b.center - b.extents, max = b.center + b.extents;
			enter = float.NegativeInfinity;
			normal = Vector3.zero;
			float exit = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				float o = axis(origin, i), d = axis(dir, i), lo = axis(min, i), hi = axis(max, i);
				if (Math.Abs(d) < 1e-8f) {
					if (o < lo || o > hi) return false;
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > enter) {
					enter = t1;
					float sign = d > 0f ? -1f : 1f;
					normal = new Vector3(i == 0 ? sign : 0f, i == 1 ? sign : 0f, i == 2 ? sign : 0f);
				}
				if (t2 < exit) exit = t2;
				if (enter > exit) return false;
			}
			return enter >= 0f;
		}
	}
}
