// Stand-in for Unity's Mesh: keeps its vertex arrays and triangles; RecalculateNormals and RecalculateBounds compute them.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Mesh : Object {
		internal Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector4[] tangentArr = new Vector4[0];
		Vector2[] uvs = new Vector2[0];
		Color32[] cols = new Color32[0];
		internal int[] tris = new int[0];
		internal Bounds localBounds = new Bounds(Vector3.zero, Vector3.zero);

		public Mesh() { }

		public Vector3[] vertices {
			get { return (Vector3[])verts.Clone(); }
			set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}
		public Vector3[] normals {
			get { return (Vector3[])norms.Clone(); }
			set { norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}
		public Vector4[] tangents {
			get { return (Vector4[])tangentArr.Clone(); }
			set { tangentArr = value == null ? new Vector4[0] : (Vector4[])value.Clone(); }
		}
		public Vector2[] uv {
			get { return (Vector2[])uvs.Clone(); }
			set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}
		public Color32[] colors32 {
			get { return (Color32[])cols.Clone(); }
			set { cols = value == null ? new Color32[0] : (Color32[])value.Clone(); }
		}
		// As in Unity, assigning triangles recalculates the bounds.
		public int[] triangles {
			get { return (int[])tris.Clone(); }
			set {
				// Indices are not checked against the vertex count here, unlike Unity, which
				// rejects triangles that refer to vertices the mesh lacks.
				tris = value == null ? new int[0] : (int[])value.Clone();
				RecalculateBounds();
			}
		}
		public int vertexCount { get { return verts.Length; } }

		public void SetColors(List<Color32> inColors) { cols = inColors.ToArray(); }

		public void Clear() {
			verts = new Vector3[0];
			norms = new Vector3[0];
			tangentArr = new Vector4[0];
			uvs = new Vector2[0];
			cols = new Color32[0];
			tris = new int[0];
			localBounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void RecalculateBounds() {
			if (verts.Length == 0) {
				localBounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = verts[0], max = verts[0];
			foreach (Vector3 v in verts) {
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			localBounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Each vertex gets the sum of its triangles' face normals weighted by their area, normalized.
		public void RecalculateNormals() {
			Vector3[] sum = new Vector3[verts.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3) {
				int a = tris[i], b = tris[i + 1], c = tris[i + 2];
				Vector3 face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
				sum[a] += face;
				sum[b] += face;
				sum[c] += face;
			}
			for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
			norms = sum;
		}
	}
}
