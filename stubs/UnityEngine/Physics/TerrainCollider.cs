// Stand-in for Unity's TerrainCollider (UnityEngine.TerrainPhysicsModule): solid at and below its TerrainData's sampled height; a
// ray meets it where it passes from above the surface to below it, or at once when it starts below it going down.
using System;

namespace UnityEngine {
	public class TerrainCollider : Collider {
		public TerrainData terrainData { get; set; }

		public override Bounds bounds {
			get {
				if (terrainData == null) return base.bounds;
				Vector3 size = terrainData.size;
				return new Bounds(transform.position + size * 0.5f, size);
			}
		}

		// The world height of the surface under p.
		float surface(Vector3 p) {
			Vector3 local = p - transform.position;
			Vector3 size = terrainData.size;
			return transform.position.y + terrainData.interpolatedHeight(local.x / size.x, local.z / size.z);
		}

		internal override bool raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) {
			distance = 0f;
			normal = Vector3.up;
			if (terrainData == null) return false;
			float enter, exit;
			if (!Physics.crossBox(bounds, origin, dir, out enter, out exit)) return false;
			enter = Math.Max(enter, 0f);
			Vector3 size = terrainData.size;
			float cell = Math.Min(size.x, size.z) / Math.Max(terrainData.heightmapResolution - 1, 1);
			float flat = (float)Math.Sqrt(dir.x * dir.x + dir.z * dir.z);
			float step = flat > 1e-4f ? Math.Max(cell * 0.5f / flat, 1e-3f) : exit - enter;
			float prev = enter;
			Vector3 p = origin + dir * prev;
			if (p.y < surface(p)) {
				// Under the surface the terrain is solid below it, as its heightfield is: a ray going down meets it at once.
				distance = prev;
				return dir.y < 0f;
			}
			while (prev < exit) {
				float next = Math.Min(prev + step, exit);
				p = origin + dir * next;
				if (p.y <= surface(p)) {
					float lo = prev, hi = next;
					for (int i = 0; i < 16; i++) {
						float mid = (lo + hi) * 0.5f;
						Vector3 m = origin + dir * mid;
						if (m.y <= surface(m)) hi = mid; else lo = mid;
					}
					distance = hi;
					Vector3 at = origin + dir * hi;
					float d = cell * 0.5f;
					normal = new Vector3(surface(at - Vector3.right * d) - surface(at + Vector3.right * d), 2f * d,
						surface(at - Vector3.forward * d) - surface(at + Vector3.forward * d)).normalized;
					return true;
				}
				prev = next;
			}
			return false;
		}

		internal override bool touches(Bounds box) {
			return terrainData == null || box.min.y <= surface(box.center);
		}
	}
}
