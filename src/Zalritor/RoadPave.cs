/*
 * Builds road geometry on terrain tiles. buildRoadMesh sweeps a cross-section along points sampled
 * from a spline. It moves and rotates the shared markerTF at each point to get the road's right
 * and up axes, then returns the MeshCollider of a new child object of the terrain. createRoad, a
 * coroutine, and createIsectRoad, which runs without waiting, both build a wide collider and
 * conform the terrain to it, then do the same with a short collider, then build the road mesh and
 * store it on the terrain manager. Between steps they recheck the tile and abort through
 * failedToCreateRoad. createIntersection builds a square grid mesh for a junction, and
 * TangentSolver fills tangents for both mesh types. Banking angles pass between neighbouring tiles
 * through each terrain manager's edgeBankingAngles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zalritor;

namespace Zalritor{
	public class RoadPave{

		/// <summary>
		/// Material given to the road mesh, the one built with ColliderPaveLevel.None.
		/// </summary>
		public Material roadMat;

		/// <summary>
		/// Shared by every instance and created lazily by the two create methods. buildRoadMesh
		/// reads it without a check, so one of those methods must run before it.
		/// </summary>
		public static Transform markerTF;
		/// <summary>
		/// Sentinel compared against the absolute value of a neighbour's stored edge angle before
		/// that angle is used.
		/// </summary>
		public static float notAssigned=999;

		/// <summary>
		/// Vertices per row for the Short and Wide collider meshes. These counts replace the road
		/// shape's key count.
		/// </summary>
		int shortShoulderVerts=3;
		int wideShoulderVerts=4;

		/// <summary>
		/// None builds the textured road from roadShape. Short and Wide build flat collider strips
		/// whose width is scaled by hardShoulderCoef or wideShoulderCoef.
		/// </summary>
		enum ColliderPaveLevel{
			None,Short,Wide
		}

		/// <summary>
		/// Logs the failure. If the terrain manager still exists, it also reports when its
		/// transform now maps to a tile other than the stored tilePos.
		/// </summary>
		void failedToCreateRoad(RoadPaveProps paveProps){
			Debug.Log("FAILED TO CREATE ROAD: paveProps.terrainManager="+paveProps.terrainManager);
			if(paveProps.terrainManager!=null){
				TilePos actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
				if(actualTilePos!=paveProps.terrainManager.tilePos){
					Debug.LogError("tilePos: "+actualTilePos+" does not match: "+paveProps.terrainManager.tilePos);
				}
			}
		}

		/// <summary>
		/// Runs the same build and conform sequence as createRoad, but within one call. Returns the
		/// road object, or null as soon as the terrain's transform no longer maps to its stored
		/// tilePos.
		/// </summary>
		public GameObject createIsectRoad(RoadPaveProps paveProps){
			Debug.Log("createIsectRoad: "+paveProps.terrainManager);
			if(!markerTF){
				markerTF=new GameObject("RoadPaveMarkerTF").transform;
			}
			TilePos actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				return null;
			}
			// The wide and short colliders go to conformTerrain with different flag sets. Both
			// create methods keep the order wide first, then short.
			MeshCollider collider1 = buildRoadMesh(paveProps,ColliderPaveLevel.Wide);
			collider1.name="meshCol-Wide "+paveProps.spline.name;
			// A tile check follows each step, so a terrain that now maps to another tile stops the
			// build before more work is done on it.
			actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				return null;
			}
			paveProps.terrainManager.conformTerrain(collider1,paveProps.spline,false,true,false);
			actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				return null;
			}

			MeshCollider collider2 = buildRoadMesh(paveProps,ColliderPaveLevel.Short);
			collider2.name="meshCol-Short "+paveProps.spline.name;
			actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				return null;
			}
			paveProps.terrainManager.conformTerrain(collider2,paveProps.spline,true,false,true);
			actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				return null;
			}

			actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				return null;
			}
			// The last mesh is the road itself, put on the road collision layer and stored as the
			// terrain manager's roadObj.
			MeshCollider roadCol = buildRoadMesh(paveProps,ColliderPaveLevel.None);
			roadCol.gameObject.layer=LayerMask.NameToLayer("Collider_Road");
			roadCol.gameObject.tag="Concrete";
			roadCol.gameObject.isStatic=true;
			paveProps.terrainManager.roadObj=roadCol.gameObject;
			return roadCol.gameObject;
		}

		/// <summary>
		/// Must be started as a Unity coroutine. It waits until the terrain is active, its chunk
		/// exists and the chunk is unlocked. It then runs the createIsectRoad steps with a 0.1 s
		/// pause after each, and calls finishedPavingRoads once the chunk is free again.
		/// </summary>
		public IEnumerator createRoad(RoadPaveProps paveProps){
			float waitTime=0.1f;
			if(!markerTF){
				markerTF=new GameObject("RoadPaveMarkerTF").transform;
			}
			// Re-enables the terrain component each tick until it and its object are active and a
			// chunk is assigned.
			while(paveProps.terrainManager!=null && (!paveProps.terrainManager.terrain.isActiveAndEnabled || !paveProps.terrainManager.gameObject.activeInHierarchy || paveProps.terrainManager.chunk==null)) {
				Debug.Log("Not yet enabled: "+paveProps.terrainManager.terrain);
				paveProps.terrainManager.terrain.enabled=true;
				yield return new WaitForSeconds(waitTime);
			}

			while(paveProps.terrainManager!=null && paveProps.terrainManager.chunk.locked){
				Debug.Log(paveProps.terrainManager.name+" Waiting for chunk to finish...");
				yield return new WaitForSeconds(waitTime);
			}

			while(paveProps.terrainManager!=null && paveProps.terrainManager.chunk.locked){
				Debug.LogError(paveProps.terrainManager.name+" Waiting for chunk to finish... (Chunk should NOT be busy right now!)");
				yield return new WaitForSeconds(0.3f);
			}

			// Unity's overloaded null test is also true for a destroyed terrain manager, so this
			// catches a tile unloaded during the waits.
			if(paveProps.terrainManager==null){
				failedToCreateRoad(paveProps);
				yield break;
			}
			TilePos actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				yield break;
			}
			MeshCollider collider1 = buildRoadMesh(paveProps,ColliderPaveLevel.Wide);
			collider1.name="meshCol-Wide "+paveProps.spline.name;
			
			// Each pause yields the frame, so the manager may be destroyed or retiled before the
			// next step, and the checks below repeat for that reason.
			yield return new WaitForSeconds(waitTime);
			if(paveProps.terrainManager==null){
				failedToCreateRoad(paveProps);
				yield break;
			}
			actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				yield break;
			}
			paveProps.terrainManager.conformTerrain(collider1,paveProps.spline,false,true,false);
			yield return new WaitForSeconds(waitTime);
			
			if(paveProps.terrainManager==null){
				failedToCreateRoad(paveProps);
				yield break;
			}
			actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				yield break;
			}
			MeshCollider collider2 = buildRoadMesh(paveProps,ColliderPaveLevel.Short);
			collider2.name="meshCol-Short "+paveProps.spline.name;
			yield return new WaitForSeconds(waitTime);

			if(paveProps.terrainManager==null){
				failedToCreateRoad(paveProps);
				yield break;
			}
			actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				yield break;
			}
			paveProps.terrainManager.conformTerrain(collider2,paveProps.spline,true,false,true);
			yield return new WaitForSeconds(waitTime);

			if(paveProps.terrainManager==null){
				failedToCreateRoad(paveProps);
				yield break;
			}
			actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				yield break;
			}

			if(paveProps.terrainManager==null){
				failedToCreateRoad(paveProps);
				yield break;
			}
			actualTilePos = MapManager.s.getTilePosFor(paveProps.terrainManager.transform);
			if(actualTilePos!=paveProps.terrainManager.tilePos){
				failedToCreateRoad(paveProps);
				yield break;
			}
			MeshCollider roadCol = buildRoadMesh(paveProps,ColliderPaveLevel.None);
			roadCol.gameObject.layer=LayerMask.NameToLayer("Collider_Road");
			roadCol.gameObject.tag="Concrete";
			roadCol.gameObject.isStatic=true;
			paveProps.terrainManager.roadObj=roadCol.gameObject;
			// The terrain manager is only told that paving is finished once its chunk is unlocked.
			while(paveProps.terrainManager.chunk.locked){
				Debug.LogError(paveProps.terrainManager.name+" Waiting for chunk to finish... (Chunk should NOT be busy right now!)");
				yield return new WaitForSeconds(0.3f);
			}
			paveProps.terrainManager.finishedPavingRoads();
		}

		/// <summary>
		/// Builds a square grid of len by len vertices from the key times of roadShape. Heights
		/// follow the shape across any connected side and stay flat where a side has no road.
		/// connectedSects uses index 0 for +z, 1 for -z, 2 for -x and 3 for +x. Red vertex colour
		/// marks the unconnected shoulder edges, and blue marks everything else.
		/// </summary>
		public MeshCollider createIntersection(Intersection isect){
			GameObject isectObj;
			Terrain terrain = isect.terrainManager.terrain;
			TerrainData terrainData = terrain.terrainData;
			isectObj = new GameObject();
			// Destroys the previous mesh object of this intersection, so a rebuild replaces it.
			if(isect.meshObj!=null) UnityEngine.Object.Destroy(isect.meshObj);
			isect.meshObj = isectObj;
			isectObj.name = "Road-Intersection";
			isectObj.transform.parent=terrain.transform;
			isectObj.transform.position=isect.pos;
			isectObj.layer=LayerMask.NameToLayer("Collider_Road");
			isectObj.tag="Concrete";
			isectObj.isStatic=true;
			if(isect.lookAtPos!=null) isectObj.transform.LookAt(isect.lookAtPos.Value);
			MeshRenderer renderer = isectObj.AddComponent<MeshRenderer>();
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			MeshCollider meshCollider = isectObj.AddComponent<MeshCollider>();
			MeshFilter filter = isectObj.AddComponent<MeshFilter>();
			Mesh mesh = filter.mesh;

			List<Vector3> verts = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> tris = new List<int>();
			List<Color32> colors = new List<Color32>();

			// The grid is built from 0 to size on x and z and later shifted by offsetV to centre
			// it on the object. For example, size 10 gives -5 to 5.
			float halfSize = isect.size/2f;
			Vector3 offsetV = new Vector3(0-halfSize,0,0-halfSize);
			AnimationCurve roadShape = isect.roadShape;
			float size = isect.size;
			int len = roadShape.keys.Length;
			int halfLen = len/2;
			float midY = roadShape.keys[halfLen].value * isect.roadShapeYcoef;
			bool sectXnCoed = isect.connectedSects[2]!=null;
			bool sectXpCoed = isect.connectedSects[3]!=null;
			bool sectZpCoed = isect.connectedSects[0]!=null;
			bool sectZnCoed = isect.connectedSects[1]!=null;
			int k=0;
			float x=0;
			float z=0;
			float y=0;
			for(int i=0;i<len;i++){
				x = roadShape.keys[i].time * size;
				for(int j=0;j<len;j++){
					z = roadShape.keys[j].time * size;
					y=0;
					Color32 col;
					col=new Color32(0,0,255,0);
					// Rows below halfLen-1 form the -x band and rows above halfLen+1 form the +x
					// band. With 7 keys, halfLen is 3: rows 0 and 1 are the -x band, rows 5 and 6
					// the +x band, and rows 2 to 4 are left to the z tests. On a connected side
					// the height follows the profile along j, so the road runs through. Otherwise
					// it follows i and the vertex turns red.
					if(i < halfLen-1){
						if(sectXnCoed){
							y = roadShape.keys[j].value * isect.roadShapeYcoef;
						}
						else{
							y = roadShape.keys[i].value * isect.roadShapeYcoef;
							col.r=255;
							col.b=0;
						}
					}
					else if(i > halfLen+1){
						if(sectXpCoed){
							y = roadShape.keys[j].value * isect.roadShapeYcoef;
						}
						else{
							y = roadShape.keys[i].value * isect.roadShapeYcoef;
							col.r=255;
							col.b=0;
						}
					}
					// In inner rows, any vertex still at height zero, and every first or last
					// column, takes its height from the z sides. This overrides the x-band height
					// on the end columns. Rows 0 and len-1 keep their x-band values.
					if(i>0 && i<len-1){
						if(y==0 || j==0 || j==len-1){
							
							// Columns from halfLen upward take the +z branch, and lower columns
							// take -z. A connected z side takes its height from the profile along
							// i and turns the columns beyond the middle red. An unconnected side
							// follows the profile along j.
							if(j > halfLen-1){
								if(sectZpCoed){
									y = roadShape.keys[i].value * isect.roadShapeYcoef;
									if(j>halfLen){
										col.r=255;
										col.b=0;
									}
								}
								else{
									y = roadShape.keys[j].value * isect.roadShapeYcoef;
								}
							}
							else if(j < halfLen+1){
								if(sectZnCoed){
									y = roadShape.keys[i].value * isect.roadShapeYcoef;
									if(j<halfLen){
										col.r=255;
										col.b=0;
									}
								}
								else{
									y = roadShape.keys[j].value * isect.roadShapeYcoef;
								}
							}
						}
					}
					verts.Add(new Vector3(x,y,z));
					colors.Add(col);
				}
			}
			
			// Each cell makes two triangles from k, k+1, k+len and k+len+1. The extra k++ after a
			// row skips the last column, which starts no cell. With len 3, k takes the values 0,
			// 1, 3 and 4, giving 4 cells and 8 triangles.
			for(int i=0; i<len-1; i++) //height
			{
				for (int j=0; j<len-1; j++) //width
				{
					tris.Add(k); 
					tris.Add(k+1); 
					tris.Add(k+len);
					tris.Add(k+len);
					tris.Add(k+1); 
					tris.Add(k+len+1); 
					
					k++;
				}
				k++;
			}

			// UVs are taken before the shift, so each one equals the key times (i, j) and spans 0
			// to 1 across the grid.
			for(int i=0;i<verts.Count;i++){
				uvs.Add(new Vector2(verts[i].x/size, (verts[i].z)/size));
				verts[i] = verts[i] + offsetV;
			}

			mesh.vertices = verts.ToArray();
			mesh.triangles = tris.ToArray();
			mesh.RecalculateNormals();
			mesh.colors32 = colors.ToArray();
			filter.sharedMesh = mesh;
			meshCollider.sharedMesh = mesh;
			mesh.uv = uvs.ToArray();
			// Runs after the normals and uvs are set, since TangentSolver reads both.
			TangentSolver(mesh);

			renderer.material = isect.material;

			// getQuad gets halfSize*1.2, so its side is 1.2 times the intersection size, and the
			// 1.5 local scale makes it 1.8 times. For size 10 that is 18 units. The quad is used
			// only to conform the terrain and is then disabled.
			float colliderScale=1.5f;
			GameObject middleQuad = new GameObject();
			middleQuad.transform.parent=isectObj.transform;
			middleQuad.transform.localPosition=Vector3.zero;
			middleQuad.transform.localRotation=Quaternion.identity;
			middleQuad.transform.localScale=Vector3.one*colliderScale;
			MeshCollider qmeshCollider = middleQuad.AddComponent<MeshCollider>();
			Mesh qmesh = getQuad(halfSize*0.6f*2);
			qmeshCollider.sharedMesh = qmesh;
			// The terrain is conformed only on the first build. terrainConformed makes later
			// rebuilds skip it.
			if(!isect.terrainConformed){
				Debug.Log("RoadPave:isect>conformTerrain()");
				isect.terrainManager.conformTerrain(qmeshCollider, true, false);
				isect.terrainConformed=true;
			}
			MeshCollider qmc = middleQuad.GetComponent<MeshCollider>();
			qmc.enabled=false;
			return meshCollider;
		}

		/// <summary>
		/// Returns a flat quad at height y, centred on the origin, with corners at plus and minus
		/// size, so size is half its side. Winding a-c-b and b-c-d is clockwise seen from above,
		/// which makes +y the front face in Unity.
		/// </summary>
		public static Mesh getQuad(float size, float y=0){
			int i_a=0;
			int i_b=1;
			int i_c=2;
			int i_d=3;
			Vector3[] vertices=new Vector3[4];
			int[] tris=new int[6];
			vertices[i_a]=new Vector3(0-size,y,0-size);
			vertices[i_b]=new Vector3(size,y,0-size);
			vertices[i_c]=new Vector3(0-size,y,size);
			vertices[i_d]=new Vector3(size,y,size);
			tris[0]=i_a;
			tris[1]=i_c;
			tris[2]=i_b;
			tris[3]=i_b;
			tris[4]=i_c;
			tris[5]=i_d;
			Mesh mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.triangles = tris;
			return mesh;
		}

		/// <summary>
		/// Samples splineSteps points and sweeps a row of len vertices along them. With None, each
		/// row follows roadShape's keys for offset, height and uv, and lampposts may be spawned.
		/// With Short or Wide, the row is evenly spaced and flat, and the path is pushed out by one
		/// GetDirection vector at each end. The method also writes the terrain manager's paveDir
		/// and edge banking angles and the spline's atanPoints.
		/// </summary>
		MeshCollider buildRoadMesh(RoadPaveProps paveProps,ColliderPaveLevel colliderPaveLevel){
			AnimationCurve roadShape = paveProps.roadShape;
			BezierSpline spline = paveProps.spline;
			
			if(roadShape!=null && roadShape.keys.Length==0){
				Debug.LogError("roadShape must contain at least two points!");
				return null;
			}

			// Forcing at least two samples keeps the open-spline divider splineSteps-1 above zero.
			if(paveProps.splineSteps<2){
				paveProps.splineSteps=2;
			}

			TerrainManager terrainManager = paveProps.terrainManager;
			Terrain terrain = terrainManager.terrain;
			TerrainData terrainData = terrain.terrainData;
			terrainManager.paveDir=paveProps.paveDir;
			float width = paveProps.width;
			
			int len = roadShape.keys.Length;

			bool isCollider = colliderPaveLevel!=ColliderPaveLevel.None;

			if(colliderPaveLevel == ColliderPaveLevel.Short){
				width *= paveProps.hardShoulderCoef;
				len = shortShoulderVerts;
			}
			else if(colliderPaveLevel == ColliderPaveLevel.Wide){
				width *= paveProps.wideShoulderCoef;
				len = wideShoulderVerts;
			}

			float divider;
			// A loop samples t = 0, 1/n, ... (n-1)/n, so the closing point is not repeated. An
			// open spline samples 0 to 1 inclusive. With 5 steps the step is 0.2 for a loop and
			// 0.25 for an open spline.
			if(spline.Loop || paveProps.splineSteps==1){
				divider = 1f/paveProps.splineSteps;
			}
			else{
				divider = 1f/(paveProps.splineSteps-1);
			}
			Vector3[] path = new Vector3[paveProps.splineSteps];
			for (int i = 0; i < paveProps.splineSteps; i++) {
			    path[i] = spline.GetPoint(i*divider);
			}
			float roadUvMeters=0;
			float meterFromLastLamppost=0;

			GameObject roadObj = new GameObject();
			roadObj.transform.parent=terrain.transform;
			MeshRenderer renderer = null;
			if(!isCollider){
				roadObj.name = "Road";
				renderer = roadObj.AddComponent<MeshRenderer>();
				renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; 
			}
			MeshCollider meshCollider = roadObj.AddComponent<MeshCollider>();
			MeshFilter filter = roadObj.AddComponent<MeshFilter>();
			Mesh mesh = filter.mesh;

			int splineKeyStepLen = path.Length / spline.keyPoints.Length;


			//construct road mesh:
			int quadCount = ((len-1)*2)*(path.Length-1);
			// quadCount counts triangles: two per cell, len-1 cells across and path.Length-1
			// along. With len 4 and 10 path points, that gives 54 triangles and 162 indices.
			int[] triangles = new int[quadCount * 3];
			Vector3[] verts = new Vector3[len*path.Length];
			Vector2[] uvs = new Vector2[verts.Length];

			float cellOffset = 0;
			int pathIdx = 0;
			Vector3 currentPathPos = path[0];
			// Collider strips start one direction vector behind the first point, and the last
			// point is pushed one ahead, so colliders overlap the road ends.
			if(isCollider) currentPathPos-=spline.GetDirection(0);
			markerTF.position=currentPathPos;
			Vector3 pointAt = currentPathPos+spline.GetDirection(0);
			markerTF.LookAt(pointAt);
			// Atan2(x, z)/PI gives the heading of a point in the marker's frame in half turns,
			// from -1 to 1. Here the marker already looks at pointAt, so the point lies on its
			// forward axis and the fallback angle is zero.
			Vector3 inverted = markerTF.InverseTransformPoint(pointAt);
			float bankingAngle=notAssigned;
			float ba4above=notAssigned;
			float ba4below=notAssigned;
			TerrainManager neighborAbove=null;
			TerrainManager neighborBelow=null;
			// connectedTerrains[0] is the neighbour above and [1] the neighbour below. Their
			// stored edge angles, multiplied by their own paveDir, let this tile's banking
			// continue theirs.
			if(paveProps.connectedTerrains!=null){
				neighborAbove = paveProps.connectedTerrains[0];
				neighborBelow = paveProps.connectedTerrains[1];
			}
			if(neighborAbove!=null && Mathf.Abs(neighborAbove.edgeBankingAngles[1])!=notAssigned){
				ba4above = neighborAbove.edgeBankingAngles[1]*neighborAbove.paveDir;
			}
			else{
				if(neighborAbove!=null){
					Debug.Log("WARNING: "+terrainManager.name+" bankingAngleAbove not available for "+neighborAbove.name);
				}
				ba4above = Mathf.Atan2(inverted.x, inverted.z)/Mathf.PI*paveProps.paveDir;
			}
			if(neighborBelow!=null && Mathf.Abs(neighborBelow.edgeBankingAngles[0])!=notAssigned){
				ba4below = neighborBelow.edgeBankingAngles[0]*neighborBelow.paveDir;
				bankingAngle = ba4below;
			}
			else{
				if(neighborBelow!=null){
					Debug.Log("WARNING: "+terrainManager.name+" bankingAngleBelow not available for "+neighborBelow.name);
				}
				ba4below = Mathf.Atan2(inverted.x, inverted.z)/Mathf.PI;
			}
			
			// The starting angle comes from below when paveDir is 1 and from above otherwise. It
			// is stored in edge index 1 or 0 respectively, and the final angle goes to the other
			// index.
			if(paveProps.paveDir==1){
				bankingAngle = ba4below*paveProps.paveDir;
				terrainManager.edgeBankingAngles[1]=bankingAngle;
			}
			else{
				bankingAngle = ba4above*paveProps.paveDir;
				terrainManager.edgeBankingAngles[0]=bankingAngle;
			}
			// Transform.Rotate takes degrees, so an angle of 0.1 half turns with bankingCoef 30
			// rolls the marker 3 degrees.
			markerTF.Rotate(0,0,-bankingAngle*paveProps.bankingCoef);

			spline.atanPoints[pathIdx]=bankingAngle;

			// Kept so the closing row of a loop can restore the starting orientation.
			Quaternion prevRot = markerTF.rotation;

			float x=0;
			int shoulderPosIdx=0;
			float distFromLastPoint=0;
			float actWid = width;
			// i = (off+1)%len is 1 for a row's first vertex and 0 for its last. With len 3, off 0,
			// 1, 2 gives i 1, 2, 0, and i 0 triggers the move to the next path point.
			for(int off=0; off<verts.Length; off++){
				int i = (off+1)%len;
				float y=0;
				if(isCollider){
					// Collider x climbs in equal steps. A Wide strip with 4 vertices and width 12
					// gives 0, 4, 8, 12, which subtracting half the width turns into -6 to 6.
					if(i==1){
						x=0;
					}
					else{
						x += actWid/(len-1);
					}
				}
				else{

					// On the road mesh, len equals the key count, so each row uses every key once.
					// The uv u is the key time and v is the distance travelled times uvTile, both
					// negated when paveDir is -1.
					shoulderPosIdx = off%len;
					x = roadShape.keys[shoulderPosIdx].time * width;
					uvs[off] = new Vector2(roadShape.keys[shoulderPosIdx].time, roadUvMeters*paveProps.uvTile) * paveProps.paveDir;
					y=roadShape.keys[shoulderPosIdx].value * paveProps.roadShapeYcoef;

				}
				// The last row of a loop reuses path[0] and the first rotation so the two ends
				// meet.
				if(spline.Loop && off >= verts.Length-len){
					currentPathPos = path[0];
					markerTF.rotation=prevRot;
				}
				// Offsets run along the marker's right axis and heights along its up axis, so
				// banking tilts the whole row.
				verts[off] = currentPathPos + x*markerTF.right + (markerTF.up*y) - (markerTF.right*actWid/2);

				if(i == 0){// last vertex of row, go next path point
					pathIdx++;
					if(pathIdx<path.Length){
						float perc = (float)pathIdx/(float)path.Length;
						
						currentPathPos = path[pathIdx];
						// v grows with real distance between samples, so texture density does not
						// depend on how the samples are spaced.
						distFromLastPoint = Vector3.Distance(currentPathPos,path[pathIdx-1]);
						roadUvMeters+=distFromLastPoint;
						meterFromLastLamppost+=distFromLastPoint;
						if(isCollider && pathIdx == path.Length-1){
							Vector3 dir = spline.GetDirection(pathIdx*divider);
							
							currentPathPos+=dir;
						}

						markerTF.position=currentPathPos;
						pointAt = currentPathPos+spline.GetDirection(pathIdx*divider);
						inverted = markerTF.InverseTransformPoint(pointAt);
						
						markerTF.LookAt(pointAt);

						// inverted is read before LookAt, so Atan2 gives the turn from the
						// previous heading. Adding it, then multiplying by 0.8, lets banking build
						// in curves and fade on straights. For example, 0.1 plus a turn of 0.05
						// becomes 0.12.
						bankingAngle += Mathf.Atan2(inverted.x, inverted.z)/Mathf.PI;
						bankingAngle *=0.8f;
						markerTF.Rotate(0,0,-(bankingAngle)*paveProps.bankingCoef);

						//spawn lamppost
						if(!isCollider && MapManager.s.zones.Length>0 && MapManager.s.zones[paveProps.zoneID].lamps.Length>0 && meterFromLastLamppost > paveProps.lampDist){
							float followShoulder=1.1f;
							GameObject lamp = MonoBehaviour.Instantiate(
								MapManager.s.zones[paveProps.zoneID].lamps[0],
								markerTF.position+(markerTF.right*paveProps.paveDir*paveProps.width*followShoulder),
								Quaternion.identity
							);
							lamp.transform.LookAt(markerTF.position);
							lamp.transform.Rotate(0,-90,0);
							lamp.transform.parent=paveProps.terrainManager.transform;
							meterFromLastLamppost=0;
							terrainManager.setMeOnGround(lamp);
						}
					}
					else{
						// After the last sample, the final segment length is added once more.
						roadUvMeters+=distFromLastPoint;
					}
				}
			}
			// The angle reached at the far end goes to the edge opposite the start, where the next
			// tile reads it.
			if(paveProps.paveDir==1){
				terrainManager.edgeBankingAngles[0] = bankingAngle;
			}
			else{
				terrainManager.edgeBankingAngles[1] = bankingAngle;
			}
			int row=-1;
			int col=0;

			int tri=0;
			int rightKey=1;
			int belowKey=2;
			int belowRightKey=3;

			int vertKey;
			int corner;
			int triParity;
			// Walks the triangles in order. Each 2*(len-1) triangles advance to the next row,
			// and each pair of triangles advances one column across. Even triangles
			// use the vertex, the one below and the one below-right. Odd triangles use the vertex,
			// the one below-right and the one to the right.
			for(int off=0; off<triangles.Length; off++){
				// With len 3, the first row yields the triangles (0,3,4), (0,4,1), (1,4,5) and
				// (1,5,2).
				corner=off%3;
				triParity = tri%2;
				if(corner == 0){//new quad
					if(tri%((len-1)*2)==0){
						row++;
						col=0;
					}
					else if(triParity==0){
						col++;
					}
					tri++;
					vertKey = row*len + col;
					belowKey=vertKey + len;
					rightKey=vertKey + 1;
					belowRightKey=belowKey + 1;
					triangles[off] = vertKey;
				}
				else if(corner==1){
					if(triParity == 0){
						triangles[off] = belowKey;
					}
					else{
						triangles[off] = belowRightKey;
					}
				}
				else if(corner==2){
					if(triParity == 0){
						triangles[off] = belowRightKey;
					}
					else{
						triangles[off] = rightKey;
					}
				}
			}
			
			//render
			mesh.vertices = verts;
			mesh.triangles = triangles;
			mesh.RecalculateNormals();
			meshCollider.sharedMesh = mesh;

			Color32[] colors = new Color32[mesh.vertexCount];
			for(int i=0;i<colors.Length;i++){
				colors[i]=new Color32(255,0,0,0);
			}
			mesh.colors32 = colors;

			if(!isCollider){
				mesh.uv = uvs;

				// Only the road mesh has uvs, so only it gets tangents.
				TangentSolver(mesh);

				renderer.material = roadMat;
				renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				renderer.GetComponent<MeshRenderer>().enabled = false;
			}
			return meshCollider;
		}

		/// <summary>
		/// Solves each triangle's position and uv edges for the directions in which u and v
		/// increase. It adds them to the triangle's three vertices, then orthonormalises each sum
		/// against the normal. The mesh must already have normals and uvs for every vertex.
		/// </summary>
		void TangentSolver(Mesh _mesh)
		{
			int vertexCount = _mesh.vertexCount;
			Vector3[] vertices = _mesh.vertices;
			Vector3[] normals = _mesh.normals;
			Vector2[] texcoords = _mesh.uv;
			int[] triangles = _mesh.triangles;
			int triangleCount = triangles.Length / 3;
			Vector4[] tangents = new Vector4[vertexCount];
			Vector3[] tan1 = new Vector3[vertexCount];
			Vector3[] tan2 = new Vector3[vertexCount];
			
			int tri = 0;
			
			for (int i = 0; i < (triangleCount); i++)
			{
				int i1 = triangles[tri];
				int i2 = triangles[tri + 1];
				int i3 = triangles[tri + 2];
				Vector3 v1 = vertices[i1];
				Vector3 v2 = vertices[i2];
				Vector3 v3 = vertices[i3];
				Vector3 w1 = texcoords[i1];
				Vector3 w2 = texcoords[i2];
				Vector3 w3 = texcoords[i3];
				float x1 = v2.x - v1.x;
				float x2 = v3.x - v1.x;
				float y1 = v2.y - v1.y;
				float y2 = v3.y - v1.y;
				float z1 = v2.z - v1.z;
				float z2 = v3.z - v1.z;
				float s1 = w2.x - w1.x;
				float s2 = w3.x - w1.x;
				float t1 = w2.y - w1.y;
				float t2 = w3.y - w1.y;
				// r is one over the uv determinant. For example, uv edges (1,0) and (0,1) give r =
				// 1, so sdir is the position edge along u and tdir the edge along v.
				float r = 1.0f / (s1 * t2 - s2 * t1);
				Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
				Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);
				
				tan1[i1] += sdir;
				tan1[i2] += sdir;
				tan1[i3] += sdir;
				
				tan2[i1] += tdir;
				tan2[i2] += tdir;
				tan2[i3] += tdir;
				
				tri += 3;
			}
			
			for (int i = 0; i < (vertexCount); i++)
			{
				Vector3 n = normals[i];
				Vector3 t = tan1[i];
			 
				// n is normalised, and t loses its component along n and is normalised.
				Vector3.OrthoNormalize(ref n, ref t);
				tangents[i].x = t.x;
				tangents[i].y = t.y;
				tangents[i].z = t.z;
			 
				// w is -1 when the summed v direction points against normal × tangent, which marks
				// mirrored uvs for the shader.
				tangents[i].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0.0f) ? -1.0f : 1.0f;
			}
			
			_mesh.tangents = tangents;
		}
	}
}
