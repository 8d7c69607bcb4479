/*
 * A coroutine repeatedly samples a mandelbox distance estimate on a grid offset by pos, writes the
 * results into the terrain heightmap, then waits a second and advances pos by stepPos. Because pos
 * also supplies the fractal's constant, each step changes both the sampled window and the shape.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Zalritor;

public class mandelbox : MonoBehaviour {
	public int iterations = 10;
	public float minRadius = 0.0001f;
	public float scale = 1f;
	public Vector3 pos = Vector3.zero;
	public Vector3 stepPos = Vector3.zero;
	public float step_tile = 0.01f;
    public bool realtimeUpdates;
    private float xyScale = 1f;
	public float heightScale = 1f;
    public float tile = 1f;
    public bool invertY;
    public GameObject terrainObj;

    Terrain terrain;
    TerrainData td;
    int hres;
    float[,] heights;
    float y;
    float cx, cy, cz;

    void Start () {
        terrain = terrainObj.GetComponent<Terrain>();
        td = terrain.terrainData;
        hres = td.heightmapResolution;
        heights = new float[hres, hres];
        StartCoroutine(stepFract());
    }

    IEnumerator stepFract () {
        while (true) {
            if (realtimeUpdates) {
                // Scales sample coordinates so that hres samples span 2 * tile. With hres 513 and
                // tile 1, each unit is about 0.0039.
                xyScale = 1f/(hres/2f) * tile;
                // Both loops start at offset 1, so row and column 0 of heights are never written
                // and keep their initial zero.
                for (float x=1f+pos.x; x<pos.x+hres; x++) {
                    for (float z=1f+pos.z; z<pos.z+hres; z++) {
                        y = heightScale * EstimateDistance (new Vector3 (x, z, 0) * xyScale);
                        int posX = Mathf.RoundToInt(x - pos.x);
                        int posZ = Mathf.RoundToInt(z - pos.z);
                        // Unity height arrays are indexed [row, column], that is [z, x], which is
                        // why the indices are swapped.
                        if (invertY)
                            heights [posZ, posX] = y;
                        else
                            heights [posZ, posX] = 1f - y;
                    }
                    // Yields to the end of the frame when x is a multiple of 50, spreading one
                    // refresh over several frames.
                    if (x % 50 == 0) yield return new WaitForEndOfFrame();
                }
                td.SetHeights (0, 0, heights);
            }
            yield return new WaitForSeconds (1);
            pos += stepPos;
        }
    }

    public float EstimateDistance(Vector3 v)
	{
		float runningScale = scale;
		var Cradius = 1f;

		var MR2 = minRadius * minRadius;
		var Crad2 = Cradius * Cradius;

		float vx = v.x, vy = v.y, vz = v.z;
		cx = pos.x;
		cy = pos.y;
		cz = pos.z;
		for (int n=0; n<iterations; n++) {

			// Box fold: any component beyond ±1 is reflected back, so 1.3 becomes 0.7.
			if (vx>1.0)       vx = 2.0f-vx;
			else if (vx<-1.0) vx = -2.0f-vx;
			if (vy>1.0)       vy = 2.0f-vy;
			else if (vy<-1.0) vy = -2.0f-vy;
			if (vz>1.0)       vz = 2.0f-vz;
			else if (vz<-1.0) vz = -2.0f-vz;
				
			float r2 = vx * vx + vy * vy + vz * vz;

			// Sphere fold: points inside minRadius are scaled by 1/MR2, and points inside the unit
			// sphere are inverted by 1/r2. runningScale tracks the same factors so that the final
			// estimate stays consistent.
			if (r2 < MR2) {
				vx *= Crad2 / MR2;
				vy *= Crad2 / MR2;
				vz *= Crad2 / MR2;
				runningScale *= Crad2 / MR2;
			} else if (r2 < Crad2) {
				vx *= Crad2 / r2;
				vy *= Crad2 / r2;
				vz *= Crad2 / r2;
				runningScale *= Crad2 / r2;
			}

			vx = vx * scale + cx;
			vy = vy * scale + cy;
			vz = vz * scale + cz;
			runningScale *= scale;
		}
		// The distance estimate is the final length divided by the accumulated scale.
		return Mathf.Sqrt (vx * vx + vy * vy + vz * vz) / Mathf.Abs (runningScale);
	}
}
