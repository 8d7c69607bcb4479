// Stand-in for Unity's MeshCollider (UnityEngine.PhysicsModule): bounded by its mesh (the MeshFilter's while none is set);
// unless convex, rays and contacts meet its triangles.
using System;

namespace UnityEngine {
	public class MeshCollider : Collider {
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }

		Mesh mesh {
			get {
				if (sharedMesh != null) return sharedMesh;
				MeshFilter mf = GetComponent<MeshFilter>();
				return mf != null ? mf.sharedMesh : null;
			}
		}

		public override Bounds bounds {
			get {
				Mesh m = mesh;
				if (m == null) return base.bounds;
				return worldBounds(transform, m.localBounds.center, m.localBounds.size);
			}
		}

		internal override bool raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) {
			Mesh m = mesh;
			if (convex || m == null || m.tris.Length == 0) return base.raycast(origin, dir, out distance, out normal);
			distance = float.PositiveInfinity;
			normal = Vector3.zero;
			float enter, exit;
			if (!Physics.crossBox(bounds, origin, dir, out enter, out exit)) return false;
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(origin), d = t.InverseTransformDirection(dir);
			Vector3[] v = m.verts;
			int[] tri = m.tris;
			Vector3 bestN = Vector3.zero;
			float best = float.PositiveInfinity;
			for (int i = 0; i + 2 < tri.Length; i += 3) {
				Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				// Triangles are hit from either side here, and the normal is then turned to face
				// the ray; Unity's mesh collider queries skip back faces by default, since
				// Physics.queriesHitBackfaces starts false.
				if (Math.Abs(det) < 1e-9f) continue;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(d, q) / det;
				if (w < 0f || u + w > 1f) continue;
				float k = Vector3.Dot(e2, q) / det;
				if (k < 0f || k >= best) continue;
				best = k;
				bestN = Vector3.Cross(e1, e2);
			}
			if (float.IsPositiveInfinity(best)) return false;
			Vector3 hit = t.TransformPoint(o + d * best);
			distance = (hit - origin).magnitude;
			normal = t.TransformDirection(bestN).normalized;
			if (Vector3.Dot(normal, dir) > 0f) normal = -normal;
			return true;
		}

		internal override bool touches(Bounds box) {
			Mesh m = mesh;
			// A convex collider, or one with no mesh or no triangles, counts here as touching any
			// box handed in; Unity tests a convex mesh collider against its hull, and a mesh
			// collider with no mesh collides with nothing.
			if (convex || m == null || m.tris.Length == 0) return true;
			Transform t = transform;
			Vector3[] v = m.verts;
			int[] tri = m.tris;
			Vector3 lo = box.min, hi = box.max;
			for (int i = 0; i + 2 < tri.Length; i += 3) {
				Vector3 a = t.TransformPoint(v[tri[i]]), b = t.TransformPoint(v[tri[i + 1]]), c = t.TransformPoint(v[tri[i + 2]]);
				if (Math.Max(a.x, Math.Max(b.x, c.x)) < lo.x || Math.Min(a.x, Math.Min(b.x, c.x)) > hi.x) continue;
				if (Math.Max(a.y, Math.Max(b.y, c.y)) < lo.y || Math.Min(a.y, Math.Min(b.y, c.y)) > hi.y) continue;
				if (Math.Max(a.z, Math.Max(b.z, c.z)) < lo.z || Math.Min(a.z, Math.Min(b.z, c.z)) > hi.z) continue;
				return true;
			}
			return false;
		}
	}
}
