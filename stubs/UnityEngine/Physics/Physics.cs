// Stand-in for Unity's Physics (UnityEngine.PhysicsModule): bounds-based queries, Rigidbody integration per fixed step, and the
// collision/trigger messages of the colliders that overlap after it. No solver pushes bodies apart.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Physics {
		static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		static Dictionary<long, Collider[]> touching = new Dictionary<long, Collider[]>();

		internal static void Reset() {
			touching.Clear();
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
			sendContacts();
		}

		// Pairs of overlapping colliders with a body awake on one side (never two colliders of one body): OnTrigger* where
		// either is a trigger, else OnCollision* where a body is not kinematic; Exit once a pair no longer overlaps or is gone.
		static void sendContacts() {
			List<Collider> cols = liveColliders();
			cols.RemoveAll(c => c is WheelCollider);
			int n = cols.Count;
			Bounds[] bounds = new Bounds[n];
			Rigidbody[] bodies = new Rigidbody[n];
			for (int i = 0; i < n; i++) {
				bounds[i] = cols[i].bounds;
				Rigidbody rb = cols[i].attachedRigidbody;
				bodies[i] = rb != null && rb.detectCollisions && rb.gameObject.activeInHierarchy ? rb : null;
			}
			Dictionary<long, Collider[]> now = new Dictionary<long, Collider[]>();
			for (int i = 0; i < n; i++) {
				Rigidbody ra = bodies[i];
				if (ra == null || ra.IsSleeping()) continue;
				for (int j = 0; j < n; j++) {
					Rigidbody rb = bodies[j];
					if (j == i || rb == ra || (rb != null && !rb.IsSleeping() && j < i)) continue;
					bool trigger = cols[i].isTrigger || cols[j].isTrigger;
					if (!trigger && ra.isKinematic && (rb == null || rb.isKinematic)) continue;
					if (!bounds[i].Intersects(bounds[j]) || !cols[i].touches(bounds[j]) || !cols[j].touches(bounds[i])) continue;
					Collider a = cols[i], b = cols[j];
					long key = a.GetInstanceID() < b.GetInstanceID() ? ((long)a.GetInstanceID() << 32) ^ (uint)b.GetInstanceID() : ((long)b.GetInstanceID() << 32) ^ (uint)a.GetInstanceID();
					string phase = touching.ContainsKey(key) ? "Stay" : "Enter";
					now[key] = new Collider[] { a, b };
					Vector3 lo = bounds[i].min, hi = bounds[i].max, lo2 = bounds[j].min, hi2 = bounds[j].max;
					Vector3 point = new Vector3(Math.Max(lo.x, lo2.x) + Math.Min(hi.x, hi2.x), Math.Max(lo.y, lo2.y) + Math.Min(hi.y, hi2.y),
						Math.Max(lo.z, lo2.z) + Math.Min(hi.z, hi2.z)) * 0.5f;
					contact(a, b, trigger, phase, point);
					contact(b, a, trigger, phase, point);
				}
			}
			foreach (KeyValuePair<long, Collider[]> kv in touching) {
				if (now.ContainsKey(kv.Key)) continue;
				Collider a = kv.Value[0], b = kv.Value[1];
				bool trigger = a.isTrigger || b.isTrigger;
				Vector3 at = a != null ? a.transform.position : Vector3.zero;
				if (a != null) contact(a, b, trigger, "Exit", at);
				if (b != null) contact(b, a, trigger, "Exit", at);
			}
			touching = now;
		}

		// The message to the collider's object and, when it is a child of its body, to the body's object.
		static void contact(Collider self, Collider other, bool trigger, string phase, Vector3 point) {
			Rigidbody rb = self.attachedRigidbody;
			if (!trigger && phase == "Enter" && rb != null) rb.wakeUp();
			object arg = trigger ? (object)other : new Collision(other, point);
			string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
			self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (rb != null && rb.gameObject != self.gameObject) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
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

		// The nearest collider the ray meets within maxDistance (a box it starts inside it does not),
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
				if (!c.raycast(origin, dir, out t, out normal)) continue;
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
		internal static bool enterBox(Bounds b, Vector3 origin, Vector3 dir, out float enter, out Vector3 normal) {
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

		// The distances at which the ray's line enters and leaves the box, when it leaves it ahead of the origin.
		internal static bool crossBox(Bounds b, Vector3 origin, Vector3 dir, out float enter, out float exit) {
			Vector3 normal;
			enterBox(b, origin, dir, out enter, out normal);
			exit = float.PositiveInfinity;
			Vector3 min = b.center - b.extents, max = b.center + b.extents;
			for (int i = 0; i < 3; i++) {
				float o = axis(origin, i), d = axis(dir, i);
				if (Math.Abs(d) < 1e-8f) {
					if (o < axis(min, i) || o > axis(max, i)) return false;
					continue;
				}
				exit = Math.Min(exit, Math.Max((axis(min, i) - o) / d, (axis(max, i) - o) / d));
			}
			return exit >= Math.Max(enter, 0f) && !float.IsNegativeInfinity(enter);
		}
	}
}
