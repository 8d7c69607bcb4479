// Stand-in for Unity's Collider (UnityEngine.PhysicsModule): an enabled shape whose world bounds the physics queries and contacts test.
using System;

namespace UnityEngine {
	public class Collider : Component {
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public virtual Bounds bounds {
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		internal Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		// Where a ray from origin along the unit dir first meets the shape (a ray starting inside the bounds does not).
		internal virtual bool raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) {
			return Physics.enterBox(bounds, origin, dir, out distance, out normal);
		}

		// Whether the shape meets a box already known to overlap its bounds.
		internal virtual bool touches(Bounds box) { return true; }

		// The world AABB of a local box (centre, size) under a transform.
		internal static Bounds worldBounds(Transform t, Vector3 center, Vector3 size) {
			Vector3 e = size * 0.5f;
			Vector3 min = Vector3.zero, max = Vector3.zero;
			for (int i = 0; i < 8; i++) {
				Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
				Vector3 p = t.TransformPoint(center + corner);
				if (i == 0) { min = p; max = p; continue; }
				min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
				max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}

		// The world AABB of a local sphere, scaled by the largest axis of the transform's scale.
		internal static Bounds sphereBounds(Transform t, Vector3 center, float radius) {
			Vector3 s = t.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			return new Bounds(t.TransformPoint(center), Vector3.one * (2f * r));
		}
	}
}
