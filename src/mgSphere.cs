/*
 * Rebuilds the MeshFilter's mesh as a UV sphere of radius 1. It has a pole vertex at each end and
 * 160 rings of 241 vertices, with normals taken from the positions, latitude and longitude UVs,
 * triangle fans at the caps and quad strips in between. Vertices are assigned before triangles so
 * that every index already has a vertex.
 */
using UnityEngine;

public class mgSphere : MonoBehaviour {
	public void create () {
		var meshFilter = gameObject.GetComponent<MeshFilter>();
		Mesh mesh = meshFilter.mesh;
		mesh.Clear();

		float radius = 1f;
		float unitSphereSectors = 240;
		float unitSphereStacks = 160;

		var ComputeVertices = new System.Func<Vector3[]>(() => {
			// 241 vertices per ring, one extra for the seam, times 160 rings, plus 2 poles gives
			// 38,562.
			var vertices = new Vector3[((int)unitSphereSectors + 1) * (int)unitSphereStacks + 2];
			float Pi = Mathf.PI;
			float tau = 2f * Pi;
			vertices[0] = Vector3.up * radius;
			for (var i = 0; i < (int)unitSphereStacks; i++) {
				// The poles are excluded: i from 0 to 159 gives phi = π(i+1)/161, strictly between
				// 0 and π.
				var phi = Pi * (i + 1) / (unitSphereStacks + 1);
				var sinPhi = Mathf.Sin(phi);
				var cosPhi = Mathf.Cos(phi);
				for (var j = 0; j <= (int)unitSphereSectors; j++) {
					// The last column reuses theta 0, so it repeats the first vertex's position
					// but can carry u = 1 at the seam.
					var theta = tau * ((j == unitSphereSectors) ? 0 : j) / unitSphereSectors;
					var sinTheta = Mathf.Sin(theta);
					var cosTheta = Mathf.Cos(theta);
					// The index is offset by 1 because slot 0 holds the north pole.
					vertices[(j + i * ((int)unitSphereSectors + 1) + 1)] = new Vector3(sinPhi * cosTheta, cosPhi, sinPhi * sinTheta) * radius;
				}
			}
			vertices[vertices.Length - 1] = Vector3.up * -(radius);
			return vertices;
		});
		var vertices = ComputeVertices();

		var ComputeNormals = new System.Func<Vector3[]>(() => {
			var normals = new Vector3[vertices.Length];
			// normals
			for (var i = 0; i < vertices.Length; i++) {
				// On a unit sphere centred at the origin, the normal is simply the normalized
				// position.
				normals[i] = vertices[i].normalized;
			}
			return normals;
		});
		var normals = ComputeNormals();

		var ComputeUvs = new System.Func<Vector2[]>(() => {
			var uv = new Vector2[vertices.Length];
			// uvs
			uv[0] = Vector2.up;
			uv[uv.Length - 1] = Vector2.zero;
			for (var stack = 0; stack < unitSphereStacks; stack++) {
				for (var sector = 0; sector <= unitSphereSectors; sector++) {
					// u runs from 0 to 1 across the 241 columns, and v falls from 1 toward 0 down
					// the rings, matching the pole UVs.
					uv[(sector + stack * ((int)unitSphereSectors + 1) + 1)] = new Vector2(sector / unitSphereSectors, 1 - (stack + 1) / (unitSphereStacks + 1));
				}
			}
			return uv;
		});
		var uv = ComputeUvs();

		var ComputeIndices = new System.Func<int[]>(() => {
			var nbFaces = vertices.Length;
			var nbTriangles = nbFaces * 2;
			var nbIndices = nbTriangles * 3;
			var triangles = new int[nbIndices];
			//Top Cap
			int i = 0;
			for (var sector = 0; sector < unitSphereSectors; sector++) {
				// The fan joins the north pole to each adjacent pair of vertices in the first
				// ring.
				triangles[i++] = sector + 2;
				triangles[i++] = sector + 1;
				triangles[i++] = 0;
			}
			//Middle
			for (var stack = 0; stack < unitSphereStacks - 1; stack++) {
				for (var sector = 0; sector < unitSphereSectors; sector++) {
					var currentIndex = sector + stack * ((int)unitSphereSectors + 1) + 1;
					// rightIndex is the same sector on the next ring down, 241 vertices later.
					var rightIndex = currentIndex + ((int)unitSphereSectors + 1);

					//Bottom Corner
					triangles[i++] = currentIndex;
					triangles[i++] = (currentIndex + 1);
					triangles[i++] = rightIndex + 1;

					// Top corner
					triangles[i++] = currentIndex;
					triangles[i++] = rightIndex + 1;
					triangles[i++] = rightIndex;
				}
			}
			//Bottom Cap
			for (var sector = 0; sector < unitSphereSectors; sector++) {
				// The bottom cap fans from the south pole around the last ring, whose vertices lie
				// between Length - 242 and Length - 2, walked backward so that the winding faces
				// outward.
				triangles[i++] = vertices.Length - 1;
				triangles[i++] = vertices.Length - (sector + 2) - 1;
				triangles[i++] = vertices.Length - (sector + 1) - 1;
			}
			return triangles;
		});
		var triangles = ComputeIndices();

		// assign the array of vertices to the mesh
		mesh.vertices = vertices;
		// we can also assign the normals
		mesh.normals = normals;
		// also the UVs
		mesh.uv = uv;
		// as well as the index buffer
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
	}
}
