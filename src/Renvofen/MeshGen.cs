using System;
using UnityEngine;
using System.Collections.Generic;

namespace Renvofen {
public class MeshGen : MonoBehaviour {

	/// <summary>
	/// One cache per rotation, holding each chunk-mesh block type's centred, rotated mesh; this is
	/// filled in Start.
	/// </summary>
	public static Dictionary<BlockType, ChunkMeshData>[] cubeMeshTypes = new Dictionary<BlockType, ChunkMeshData>[Block.RotationTypes.Length];
	public static ChunkMeshData emptyMeshData = new ChunkMeshData();

	private UniCraft uc;

	/// <summary>
	/// Indexed [rot, type], mapping a cull bitmask to the trimmed mesh, so each combination is
	/// trimmed only once.
	/// </summary>
	public static Dictionary<byte, ChunkMeshData>[,] culledMeshTypes;
	public static int[,,] faceShapes; // faceShapes[block.type, rot, direction] holds a shape type

	void Start(){
		print("meshGen Start()");
		uc = UniCraft.s;

		faceShapes = new int[uc.blockPrefabs.Length, Block.RotationTypes.Length, Block.directionVs.Length];
		culledMeshTypes = new Dictionary<byte, ChunkMeshData>[Block.RotationTypes.Length, uc.blockPrefabs.Length]; // holds previously culled meshes
		for(int rotInt=0; rotInt<Block.RotationTypes.Length; rotInt++){
			cubeMeshTypes[rotInt] = new Dictionary<BlockType,ChunkMeshData>();
			int typeInt = -1;
			foreach(GameObject prefab in uc.blockPrefabs){
				typeInt++;

				culledMeshTypes[rotInt, typeInt] = new Dictionary<byte, ChunkMeshData>();

				if(prefab == null)
					continue;

				BlockObj bObj = prefab.GetComponent<BlockObj>();
				if(bObj.isChunkMesh == false) // only support ChunkMesh objs
					continue;

				Mesh mesh = prefab.GetComponent<MeshFilter>().sharedMesh;
				// Rotating the prefab itself makes TransformPoint produce rotated vertices; the
				// prefab is left in the last rotation afterwards.
				prefab.transform.localRotation = Block.RotationTypes[rotInt]; // rotated verts comes from putting obj in this rotation


				// move each vert to center the model:
				Vector3[] _verts = mesh.vertices;
				for(int i=0; i<_verts.Length; i++){
					_verts[i] = prefab.transform.TransformPoint(_verts[i]);
					// Shifts the mesh into 0..1 space so removeTrianglesAt and getFaceShapeType
					// can find faces by rounding coordinates to 0 or 1.
					_verts[i] += Vector3.one * 0.5f;
				}

				// calc uv's from atlas space:
				int texIndex = 0;
				// texIndex is fixed at 0, so the atlas offset is always zero and uvs are only
				// scaled into the first tile.
				int u = texIndex % Block.uvTileSize;
				int v = (texIndex - (texIndex % Block.uvTileSize)); // essentially a floor function
				Vector2 atlasSpaceOffset = new Vector2(u, v);
				Vector2[] _uvs = mesh.uv;
				for(int i=0; i<_uvs.Length; i++){
					_uvs[i] /= Block.uvTileSize;
					_uvs[i] += atlasSpaceOffset / Block.uvTileSize;
				}

				cubeMeshTypes[rotInt].Add(bObj.type, new ChunkMeshData(_verts, mesh.triangles, _uvs));

				// save faceType:
				for (int i=0; i<Block.directionVs.Length; i++) { // each direction
					Vector3 dir = Block.directionVs[i];
					faceShapes[(int)bObj.type, rotInt, i] = getFaceShapeType(dir, _verts);
				}
			}
		}
	}

	// based on the direction and configurations of verts on that face, build a unique identifier for sqrDist from origin
	int getFaceShapeType(Vector3 dir, Vector3[] verts){
		List<float> sqrDists = new List<float>();

		int visitDir_x=(int)dir.x;
		if(dir.x < 0){ visitDir_x = 0; }
		int visitDir_y=(int)dir.y;
		if(dir.y < 0){ visitDir_y = 0; }
		int visitDir_z=(int)dir.z;
		if(dir.z < 0){ visitDir_z = 0; }

		for (int j = 0; j < verts.Length; j++) {
			Vector3 v3Square = new Vector3(Mathf.RoundToInt(verts[j].x), Mathf.RoundToInt(verts[j].y), Mathf.RoundToInt(verts[j].z));

			if(dir.x != 0){
				if(v3Square.x == visitDir_x){
					if(visitDir_x == 1){ v3Square.x=0; }
					v3Square.y += 0.2f;
					v3Square.z += 0.3f;

					if(!sqrDists.Contains(v3Square.sqrMagnitude)){
						sqrDists.Add(v3Square.sqrMagnitude);
					}

				}
			}
			else if(dir.y != 0){
				if(v3Square.y == visitDir_y){
					if(visitDir_y == 1){ v3Square.y=0; }
					v3Square.y += 0.2f;
					v3Square.z += 0.3f;

					if(!sqrDists.Contains(v3Square.sqrMagnitude)){
						sqrDists.Add(v3Square.sqrMagnitude);
					}

				}

			}
			else if(dir.z != 0){
				if(v3Square.z == visitDir_z){
					if(visitDir_z == 1){ v3Square.z=0; }
					v3Square.y += 0.2f;
					v3Square.z += 0.3f;

					if(!sqrDists.Contains(v3Square.sqrMagnitude)){
						sqrDists.Add(v3Square.sqrMagnitude);
					}

				}
			}
		}

		float total = 0;
		foreach(float j in sqrDists){
			total += j;
		}
		// Scaled by 10 before rounding so sums that differ by tenths still give different keys.
		return Mathf.RoundToInt(total * 10);
	}



	// builds clone of cube.obj mesh, only showing the faces it needs
	// hide faces that are behind blocks or are buried in : mesh should be a cube with visible faces.
	//  designate each block to cull support per each face
	//  bit field to mask each face
	public static ChunkMeshData getData(Block b, Chunk chunk){
		byte cullSides = 0;

		// Culling against terrain height is skipped while a chunkfab is being built.
		bool buildingChunkfab = UniCraft.s.chunkManager.isBuildingChunkfab;
		Vector3 indexPos = b.pos - chunk.pos.v();
		// for each face direction, check for worldObjs facing the way and remove their sides:
		for(int dirInt=1; dirInt<=Block.directionVs.Length; dirInt++) {
			Vector3 direction = Block.directionVs[dirInt-1];
			Vector3 newIndexPos = indexPos + direction;
			// do not draw blocks out of chunk bounds:
			if(newIndexPos.x < 0 || newIndexPos.x >= Chunk.size || newIndexPos.z < 0 || newIndexPos.z >= Chunk.size || newIndexPos.y < 0 || newIndexPos.y >= Chunk.size){
				// if the terrain is above and outside of the chunk, cull the face, otherwise draw it
				// This dramatically improves FPS
				if(!buildingChunkfab && UniCraft.s.getHeight((int)(b.pos.x+direction.x), (int)(b.pos.z+direction.z)) >= (int)(b.pos.y+direction.y)){
					Block.setBit(ref cullSides, dirInt, true);
				}
				continue;
			}
			Block otherB = chunk.blocks[(int)newIndexPos.x, (int)newIndexPos.y, (int)newIndexPos.z];
			if(otherB != null){		// neighboring chunkLocal pos
				if(otherB.isTransparent){
					continue;
				}

				// A full cube neighbour hides any face; other shapes hide the face only when the
				// facing faces have matching shape keys.
				if(otherB.type == BlockType.cube){	// blocks are checking _other_ for being a cube
						Block.setBit(ref cullSides, dirInt, true);
				}
				else{

					// compare this block with the _other_ block, to see if the faces will be the same shape,
					// and whether it makes sense to cull them from one another
					if(faceShapes[(int)b.type, b.rot, dirInt-1] == faceShapes[(int)otherB.type, otherB.rot, oppositeDirNum(direction)]){
						Block.setBit(ref cullSides, dirInt, true);
					}

				}
			}
			else{            // no block there - could be edge of chunk or just an empty space
                // if the terrain is above and outside of the chunk, cull the face, otherwise draw it
                // This dramatically improves FPS
				if(!buildingChunkfab && UniCraft.s.getHeight((int)(b.pos.x+direction.x), (int)(b.pos.z+direction.z)) > (int)(b.pos.y+direction.y)){
					Block.setBit(ref cullSides, dirInt, true);
				}
			}
		}


		ChunkMeshData bMeshData = new ChunkMeshData();
		// Cached meshes are shared between every block with the same rot, type and cullSides, so
		// callers must not edit the returned geometry.
		if(!culledMeshTypes[b.rot, (int)b.type].TryGetValue(cullSides, out bMeshData)){
			// the mesh doesn't exist - build it


			ChunkMeshData otherMeshData = cubeMeshTypes[b.rot][b.type];

			// make a copy so we don't overwrite the mesh cache
			bMeshData = new ChunkMeshData(otherMeshData.vertices.ToArray(), otherMeshData.triangleVertIndicesList.ToArray(), otherMeshData.uvs.ToArray(), otherMeshData.colors.ToArray());

			// ============= build a list containing all tris, we remove other tris if unneeded ==============
			List<int> tris = new List<int>();
			foreach(int triInt in bMeshData.triangleVertIndicesList){
				tris.Add(triInt);
			}

			// ====== if we should cull the face, remove the corresponding tris ======
			// for each visible face on this block
			for(int dirInt=1; dirInt<=Block.directionVs.Length; dirInt++) {
				Vector3 direction = Block.directionVs[dirInt-1];
				if(Block.getBit(cullSides, dirInt)){
					removeTrianglesAt(direction, bMeshData, ref tris);
				}
			}

			// With every face culled, the shared empty mesh is cached and returned instead of a
			// mesh with zero triangles.
			if(tris.Count == 0){		// degenerate:
				bMeshData = emptyMeshData;    // avoid having a zero size mesh, as it has problems..
			}
			else{
				bMeshData.triangleVertIndicesList = tris;
			}

			bMeshData.cullSides = cullSides;
			culledMeshTypes[b.rot, (int)b.type].Add(cullSides, bMeshData);
		}


		// ==== Build color vert list: ====
		List<Color32> colors = new List<Color32>();
		{
			byte bri = b.brightness;
			for (int i=0; i<bMeshData.vertices.Count; i++) {
				colors.Add(new Color32(bri, bri, bri, 255));
			}
			// Colors are overwritten on the cached instance each call, so the brightness seen is
			// that of the most recent block using it. The shared empty mesh also gets its colors
			// replaced.
			bMeshData.colors = colors;
		}

		return bMeshData;
	}


	static int oppositeDirNum(Vector3 dir){
		// Returns -1 when -dir is not one of Block.directionVs.
		return Array.IndexOf(Block.directionVs, -dir);
	}

	// removes the triangles whose verts all lie on the face plane facing dir.
	static void removeTrianglesAt(Vector3 dir, ChunkMeshData cubeMesh, ref List<int> tris) {
		List<int> triAIndices = cubeMesh.triangleVertIndicesList;
		List<Vector3> meshVerts = cubeMesh.vertices;

		// simplify the visitor vector
		int visitDir_x=(int)dir.x;
		if(dir.x < 0){ visitDir_x = 0; }
		int visitDir_y=(int)dir.y;
		if(dir.y < 0){ visitDir_y = 0; }
		int visitDir_z=(int)dir.z;
		if(dir.z < 0){ visitDir_z = 0; }

		int visits = 0;
		for (int meshVertIndex = 0; meshVertIndex < triAIndices.Count; meshVertIndex++) {
			visits++;
			// Indices are read in threes; a triangle goes only when all three vertices round onto
			// the face plane, at 0 for negative directions and 1 for positive.
			if (visits == 3) {	// end of tri
				// if all sides are on the visittor plane, then remove the triangle from the list
				if (dir.x != 0) {
					Vector3 vertA = meshVerts[triAIndices[meshVertIndex-2]];
					if (Mathf.RoundToInt(vertA.x) == visitDir_x) {
						Vector3 vertB = meshVerts[triAIndices[meshVertIndex-1]];
						if (Mathf.RoundToInt(vertB.x) == visitDir_x) {
							Vector3 vertC = meshVerts[triAIndices[meshVertIndex]];
							if (Mathf.RoundToInt(vertC.x) == visitDir_x) {
								removeTri(tris, triAIndices[meshVertIndex-2], triAIndices[meshVertIndex-1], triAIndices[meshVertIndex]);
							}
						}
					}
				}
				else if (dir.y != 0) {
					Vector3 vertA = meshVerts[triAIndices[meshVertIndex-2]];
					if (Mathf.RoundToInt(vertA.y) == visitDir_y) {
						Vector3 vertB = meshVerts[triAIndices[meshVertIndex-1]];
						if (Mathf.RoundToInt(vertB.y) == visitDir_y) {
							Vector3 vertC = meshVerts[triAIndices[meshVertIndex]];
							if (Mathf.RoundToInt(vertC.y) == visitDir_y) {
								removeTri(tris, triAIndices[meshVertIndex-2], triAIndices[meshVertIndex-1], triAIndices[meshVertIndex]);
							}
						}
					}
				}
				else if (dir.z != 0) {
					Vector3 vertA = meshVerts[triAIndices[meshVertIndex-2]];
					if (Mathf.RoundToInt(vertA.z) == visitDir_z) {
						Vector3 vertB = meshVerts[triAIndices[meshVertIndex-1]];
						if (Mathf.RoundToInt(vertB.z) == visitDir_z) {
							if (Mathf.RoundToInt(meshVerts[triAIndices[meshVertIndex]].z) == visitDir_z) {
								removeTri(tris, triAIndices[meshVertIndex-2], triAIndices[meshVertIndex-1], triAIndices[meshVertIndex]);
							}
						}
					}
				}
				visits=0;
			}
		}
	}

	// removes the triangle a, b, c where it starts a triple of tris, so the other triangles keep
	// their vertices even where they share index values with it.
	static void removeTri(List<int> tris, int a, int b, int c) {
		for (int i = 0; i + 2 < tris.Count; i += 3) {
			if (tris[i] == a && tris[i + 1] == b && tris[i + 2] == c) {
				tris.RemoveRange(i, 3);
				return;
			}
		}
	}




	static bool dbTest = false;


}
}
