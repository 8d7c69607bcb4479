/*
 * Keeps a fixed ring of maxMarks skid sections and draws them as one mesh. AddSkidMark writes a
 * section at slot numMarks%maxMarks and returns its running index. Callers pass that index back as
 * lastIndex to chain the next section to it, or -1 to start a new strip. LateUpdate rebuilds the
 * whole mesh only after a mark was added, joining each section to its predecessor with a quad
 * while that predecessor has not been overwritten.
 */
using UnityEngine;
namespace Zalritor
{
	public class Skidmarks : MonoBehaviour
	{
		public float skidmarkWidth = 1.0f;
		public int maxMarks = 64;
		public Material MarkMaterial;
		public float groundOffset = 0.02f;
		public float minDistance = 1.0f;
		public float addVelocityPos = 0.05f;
		public bool isMudWater = false;
		
		private int indexShift = 0;
		private int numMarks = 0;
		private Mesh mesh;
		private GameObject meshObj;
		private int cframe = 0;
		private markSection[] skidmarks;
		private bool updated = false; // flags when the array has updated
		private Transform tf;
		private Transform worldTF;
		private Vector3 prevPos;
		private PlayerEntity car;
		
		private void Start()
		{
			// When skid marks are switched off the component removes itself before allocating the
			// ring, so an AddSkidMark call in the meantime returns -1.
			if(Game.s && !Game.s.skidmarksEnabled){
				Destroy(this);
				return;
			}
			
			tf = transform;
			car = tf.root.GetComponent<PlayerEntity>();
			
			meshObj = new GameObject( tf.root.name+"Skid");
			if(MapManager.s){
				worldTF = MapManager.s.worldTF;
			}
			
			// Without a MapManager worldTF stays null, so the mesh sits at the scene root and
			// positions stay in world space.
			meshObj.transform.parent=worldTF;
			meshObj.AddComponent<MeshFilter>();
			meshObj.AddComponent<MeshRenderer>();
			mesh=meshObj.GetComponent<MeshFilter>().mesh;
			meshObj.GetComponent<Renderer>().material = MarkMaterial;
			meshObj.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			
			skidmarks = new markSection[maxMarks];
			for(int i=0; i<maxMarks; i++)
			{
				skidmarks[i] = new markSection();
			}
		}
		
		void OnDestroy(){
			if(meshObj!=null){
				Destroy(meshObj.gameObject);
			}
		}
		
		public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex)
		{
			if(worldTF){
				// Sections are stored in worldTF's local space, matching the mesh object parented
				// under it.
				pos = worldTF.InverseTransformPoint(pos);
			}
			
			if(skidmarks==null || skidmarks.Length == 0)
			{
				// add duct tape to make safe
				if(Application.isEditor){
					if(skidmarks==null){
						print("OOPS! skimarks="+skidmarks);
					}else{
						print("OOPS!  skidmarks.Length="+skidmarks.Length);
					}					
				}
				return -1;
			}

			if(isMudWater){
				normal = tf.root.up;
			}
			
			if(intensity>1.0f){
				intensity = 1.0f;
			}else if(intensity<0.0f){
				// Negative intensity adds nothing and returns -1, so the caller's next mark starts
				// a new strip.
				return -1;
			}
			
			// Width grows with intensity, e.g. 1 + 1*0.8 = 1.8 at full intensity with the default
			// width.
			float newWidth = skidmarkWidth + (intensity*0.8f);
			
			markSection thisSection = skidmarks[numMarks%maxMarks];
			thisSection.pos = pos + (normal * groundOffset) + (car.rb.velocity * addVelocityPos);
			thisSection.normal = normal;
			thisSection.intensity = intensity;
			thisSection.lastIndex = lastIndex;
			
			if(lastIndex!=-1)
			{
				markSection lastSection = skidmarks[lastIndex%maxMarks];
				Vector3 dif = thisSection.pos - lastSection.pos;
				// Edges are offset sideways along dif × normal, half the width to each side of the
				// centre.
				Vector3 cross = Vector3.Cross(dif, normal).normalized;
				thisSection.posl = thisSection.pos + cross * newWidth * 0.5f;
				thisSection.posr = thisSection.pos - cross * newWidth * 0.5f;
				thisSection.tangent = new Vector4(cross.x, cross.y, cross.z, 1.0f);
				
				// A strip's first section had no predecessor to give it a direction, so it takes
				// this segment's tangent and edge points.
				if(lastSection.lastIndex==-1)
				{
					lastSection.tangent = thisSection.tangent;
					lastSection.posl = thisSection.pos + cross * newWidth * 0.5f;
					lastSection.posr = thisSection.pos - cross * newWidth * 0.5f;
				}
			}

			numMarks++;
			updated = true;
			
			return numMarks-1;
		}

		void LateUpdate()
		{
			if(!updated){
				return;
			}
			updated = false;
			
			int quads = 0;
			for(int i=0; i<maxMarks && i<numMarks; i++){
				// Counts exactly the sections the loop below joins, so triangles holds six indices
				// per quad; e.g. with maxMarks 64 and numMarks 70, only predecessors with index 6
				// or higher still hold their own data.
				if(skidmarks[i].lastIndex!=-1 && skidmarks[i].lastIndex>=numMarks-maxMarks){
					quads++;
				}
			}
			
			// Two vertices per ring slot; slots not yet written stay at zero and belong to no
			// triangle.
			Vector3[] vertices = new Vector3[maxMarks*2];
			Vector3[] normals = new Vector3[maxMarks*2];
			Vector4[] tangents = new Vector4[maxMarks*2];
			Color32[] colors = new Color32[maxMarks*2];
			Vector2[] uvs = new Vector2[maxMarks*2];
			int[] triangles = new int[quads*6];
			
			int t = 0;
			for(int i=0; i<maxMarks && i<numMarks; i++){
				markSection section = skidmarks[i];
				vertices[i*2] = section.posl;
				vertices[i*2+1] = section.posr;
				normals[i*2] = section.normal;
				normals[i*2+1] = section.normal;
				tangents[i*2] = section.tangent;
				tangents[i*2+1] = section.tangent;
				// Intensity is clamped to at most 1 in AddSkidMark, so the alpha fits in a byte.
				colors[i*2] = new Color32(0, 0, 0, (byte)(section.intensity*255));
				colors[i*2+1] = colors[i*2];
				uvs[i*2] = new Vector2(0, i%2);
				uvs[i*2+1] = new Vector2(1, i%2);
				
				if(section.lastIndex!=-1 && section.lastIndex>=numMarks-maxMarks){
					int last = section.lastIndex%maxMarks;
					triangles[t++] = last*2;
					triangles[t++] = i*2;
					triangles[t++] = last*2+1;
					triangles[t++] = last*2+1;
					triangles[t++] = i*2;
					triangles[t++] = i*2+1;
				}
			}
			
			mesh.Clear();
			mesh.vertices = vertices;
			mesh.normals = normals;
			mesh.tangents = tangents;
			mesh.colors32 = colors;
			mesh.uv = uvs;
			mesh.triangles = triangles;
		}

		
	}
	
}
