/*
 * Holds one piece of mesh geometry as growable lists of local vertices, world-positioned vertices,
 * UVs, vertex colors and triangle indices. The constructor copies arrays in, addPos shifts the
 * world copy, and Add appends another piece with its triangle indices rebased so that block meshes
 * can be merged into one larger mesh.
 */
using UnityEngine;
using System.Collections.Generic;


public class ChunkMeshData{

    public List<Vector3> vertices = new List<Vector3>();
    public List<Vector3> worldVertices = new List<Vector3>();
    public List<Vector2> uvs = new List<Vector2>();
    public List<Color32> colors = new List<Color32>();
    public List<int> triangleVertIndicesList = new List<int>();
    public byte cullSides;


    public ChunkMeshData(){}


    /// <summary>
    /// Without colors, one grey color with zero alpha is added per UV, so the color count follows
    /// the UV count, not the vertex count.
    /// </summary>
    public ChunkMeshData( Vector3[] verts, int[] tris, Vector2[] _uvs, Color32[] _colors=null){
        foreach(Vector3 v in verts){
            vertices.Add(v);
            worldVertices.Add(v);
        }
        foreach(Vector2 uv in _uvs){
            uvs.Add(uv);
        }

        if(_colors != null){
            foreach(Color32 col in _colors){
                colors.Add(col);
            }
        }
        else{
            byte bri = 127;
            Color32 c = new Color32(bri, bri, bri, 0);
            foreach(Vector2 uv in _uvs){
                colors.Add(c);
            }
        }

        foreach(int tri in tris){
            triangleVertIndicesList.Add(tri);
        }
    }


    /// <summary>
    /// Only worldVertices moves and vertices stays local, so a second call replaces the earlier
    /// shift instead of adding to it.
    /// </summary>
    public void addPos(Vector3 movePos){
        for(int i=0; i<vertices.Count; i++){
            worldVertices[i] = vertices[i] + movePos;
        }

    }

    public void Add(ChunkMeshData d){
        // Captured before appending: with 24 vertices already stored, d's triangle 0,1,2 becomes
        // 24,25,26.
        int vertStart = vertices.Count;

        foreach(Vector3 v in d.worldVertices){
            worldVertices.Add(v);
        }

        foreach(Vector3 v in d.vertices){
            vertices.Add(v);
        }

        foreach(int tri in d.triangleVertIndicesList){
            triangleVertIndicesList.Add(tri+vertStart);
        }

        foreach(Vector2 uv in d.uvs){
            uvs.Add(uv);
        }

        foreach(Color32 col in d.colors){
            colors.Add(col);
        }
	}
}
