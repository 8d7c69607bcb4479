// Stand-in for the Exploder asset's ExploderObject: breaks an object's meshes into pieces (its triangles split by octant around the object's centre), each a new body flying apart at Force, and removes the object.
using System.Collections.Generic;
using UnityEngine;

namespace Exploder {
	public class ExploderObject : MonoBehaviour {
		public float Force = 30f;

		public void ExplodeObject (GameObject obj) {
			MeshFilter[] filters = obj.GetComponentsInChildren<MeshFilter>(false);
			Rigidbody objRB = obj.GetComponent<Rigidbody>();
			Vector3 baseVelocity = objRB ? objRB.velocity : Vector3.zero;

			List<Vector3>[] pieceVerts = new List<Vector3>[8];
			List<int>[] pieceTris = new List<int>[8];
			Material[] pieceMats = new Material[8];
			for (int k = 0; k < 8; k++) {
				pieceVerts[k] = new List<Vector3>();
				pieceTris[k] = new List<int>();
			}

			Vector3 center = Vector3.zero;
			int numVerts = 0;
			int totalTris = 0;
			foreach (MeshFilter filter in filters) {
				if (filter.sharedMesh == null) continue;
				foreach (Vector3 v in filter.sharedMesh.vertices) {
					center += filter.transform.TransformPoint(v);
					numVerts++;
				}
			}
			if (numVerts > 0) center /= numVerts;
			else center = obj.transform.position;

			foreach (MeshFilter filter in filters) {
				Mesh mesh = filter.sharedMesh;
				if (mesh == null) continue;
				Renderer rend = filter.GetComponent<Renderer>();
				Vector3[] verts = mesh.vertices;
				int[] tris = mesh.triangles;
				for (int t = 0; t + 2 < tris.Length; t += 3) {
					Vector3 a = filter.transform.TransformPoint(verts[tris[t]]);
					Vector3 b = filter.transform.TransformPoint(verts[tris[t + 1]]);
					Vector3 c = filter.transform.TransformPoint(verts[tris[t + 2]]);
					Vector3 mid = (a + b + c) / 3f;
					totalTris++;
					// A triangle goes whole into the octant of its midpoint and is never split.
					// Exploder itself cuts meshes into new fragments.
					int k = (mid.x > center.x ? 1 : 0) + (mid.y > center.y ? 2 : 0) + (mid.z > center.z ? 4 : 0);
					int first = pieceVerts[k].Count;
					pieceVerts[k].Add(a);
					pieceVerts[k].Add(b);
					pieceVerts[k].Add(c);
					pieceTris[k].Add(first);
					pieceTris[k].Add(first + 1);
					pieceTris[k].Add(first + 2);
					if (pieceMats[k] == null && rend) pieceMats[k] = rend.sharedMaterial;
				}
			}

			for (int k = 0; k < 8; k++) {
				if (pieceVerts[k].Count == 0) continue;
				Vector3 pieceCenter = Vector3.zero;
				foreach (Vector3 v in pieceVerts[k]) pieceCenter += v;
				pieceCenter /= pieceVerts[k].Count;

				Vector3[] localVerts = new Vector3[pieceVerts[k].Count];
				for (int i = 0; i < localVerts.Length; i++) localVerts[i] = pieceVerts[k][i] - pieceCenter;
				Mesh pieceMesh = new Mesh();
				pieceMesh.vertices = localVerts;
				pieceMesh.triangles = pieceTris[k].ToArray();
				pieceMesh.RecalculateNormals();
				pieceMesh.RecalculateBounds();

				GameObject piece = new GameObject(obj.name + " piece " + k);
				piece.tag = obj.tag;
				piece.transform.position = pieceCenter;
				piece.AddComponent<MeshFilter>().sharedMesh = pieceMesh;
				piece.AddComponent<MeshRenderer>().sharedMaterial = pieceMats[k];
				Rigidbody rb = piece.AddComponent<Rigidbody>();
				if (objRB) rb.mass = objRB.mass * pieceTris[k].Count / (3f * totalTris);
				Vector3 dir = (pieceCenter - center).normalized;
				if (dir == Vector3.zero) dir = Vector3.up;
				rb.velocity = baseVelocity + dir * Force;
			}

			obj.SetActive(false);
			Destroy(obj);
		}
	}
}
