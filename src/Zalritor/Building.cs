/*
 * Building tracks its health and forwards changes to a HealthManager. When health reaches zero,
 * explode hides the building, detaches the debris object found under its "Exploder" child,
 * launches it upward, hands it to ExploderObject and reports the building to GameManagerDefend.
 * MapNode and its subclasses hold map positions; Intersection stores neighbouring intersections
 * and road objects in arrays indexed by Dir. MapBuilding registers itself with MapManager when it
 * is constructed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
public class Building : MonoBehaviour {
	public float size = 50f;
	public float rotateY;
	public bool isActive = true;
	public float health = 100f;
	public float distFromRoad = 120f;
	public bool isVictimHome;
	[HideInInspector]
	public Transform buildingTransform;
	[HideInInspector]
	public int idNum;

	HealthManager healthManager;

	void Awake () {
		buildingTransform = transform;
		healthManager = GetComponent<HealthManager>();
	}

	public void setIDnum (int num) {
		idNum = num;
	}

	public void addHealth (float add) {
		// Without a HealthManager, health never changes here, so such a building can't be
		// destroyed through this method.
		if (!healthManager) return;
		// The added amount is multiplied by 4. For example, three calls with -10 take 100 to 60,
		// 20 and then -20, and the third call triggers the explosion.
		health += add * 4f;

		healthManager.updateHealth(health);

		// Later calls made while health stays at or below zero reach explode again, but its
		// isActive guard makes them do nothing.
		if (health <= 0) {
			explode();
		}
	}

	void explode () {
		if (!isActive)
			return;

		foreach (MeshRenderer mR in GetComponentsInChildren<MeshRenderer>()) {
			mR.enabled = false;
		}
		foreach (Collider col in GetComponentsInChildren<Collider>()) {
			col.enabled = false;
		}

		// This needs a child named "Exploder" that carries an ExploderObject and has at least one
		// child of its own, since that first child is the object that gets blown apart.
		var exploderObj = transform.Find("Exploder");
		var oldTransformPos = transform.position;
		var oldTransformRot = transform.rotation;
		var exploder = exploderObj.GetComponent<Exploder.ExploderObject>();
		var objToExplode = exploder.transform.GetChild(0).gameObject;
		// The world scale is captured before unparenting; once the parent is null, localScale is
		// world scale, so assigning it keeps the debris the same size.
		Vector3 scale = objToExplode.transform.lossyScale;
		objToExplode.tag = "Exploder";
		var rotLocal = objToExplode.transform.localRotation;
		// The world offset from the building is recorded first and reapplied to the stored
		// position after detaching. The rotation is rebuilt as the building's rotation followed by
		// the child's local rotation.
		var localPos = objToExplode.transform.position - transform.position;
		objToExplode.SetActive(true);
		objToExplode.transform.parent = null;
		objToExplode.transform.localScale = scale;
		objToExplode.transform.position = oldTransformPos + localPos;
		objToExplode.transform.rotation = oldTransformRot;
		objToExplode.transform.Rotate(rotLocal.eulerAngles);
		// The debris is given an upward start velocity equal to one third of the exploder's Force.
		objToExplode.GetComponent<Rigidbody>().velocity = Vector3.up * exploder.Force / 3f;

		exploder.ExplodeObject(objToExplode);

		GameManagerDefend.s.destroyVictimHome(this);
		isActive = false;
	}

	/// <summary>
	/// Squared distances keep the same ordering without a square root. An empty array returns null,
	/// and on a tie the earlier element wins because the comparison is strict.
	/// </summary>
	public static Building getClosestBuilding (Vector3 pos, Building[] objs) {
		float closestDist = Mathf.Infinity;
		Building closestObj = null;
		for (int oi=0; oi<objs.Length; oi++) {
			float dist = (pos - objs[oi].transform.position).sqrMagnitude;
			if (dist < closestDist) {
				closestDist = dist;
				closestObj = objs[oi];
			}
		}
		return closestObj;
	}
}

public class MapNode {
	public float size;
	public Vector3 pos;

	/// <summary>
	/// The order matches Dir, so (int)Dir indexes this array, dirNames and the connection arrays
	/// alike; dirNamesInverted holds the opposite direction's name at each index.
	/// </summary>
	public static Vector3[] ConnectionDirs = {
		Vector3.forward,
		Vector3.back,
		Vector3.left,
		Vector3.right
	};
	public enum Dir {
		Forward,
		Back,
		Left,
		Right
	}
	public static string[] dirNames = new string[] { "Forward", "Back", "Left", "Right" };
	public static string[] dirNamesInverted = new string[] { "Back", "Forward", "Right", "Left" };

	/// <summary>
	/// CubeDirs, CubeTiles, CubeDir and CubeTileIndices share the order Left, Forward, Right, Back,
	/// Up, Down, so an index from CubeTileIndices selects the matching direction vector.
	/// </summary>
	public static Vector3[] CubeDirs = {
		Vector3.left,
		Vector3.forward,
		Vector3.right,
		Vector3.back,
		Vector3.up,
		Vector3.down
	};
	public static TilePos[] CubeTiles = {
		TilePos.CubeLeft,
		TilePos.CubeForward,
		TilePos.CubeRight,
		TilePos.CubeBack,
		TilePos.CubeUp,
		TilePos.CubeDown
	};
	public enum CubeDir {
		Left,
		Forward,
		Right,
		Back,
		Up,
		Down
	}
	public static Dictionary<TilePos, int> CubeTileIndices = new Dictionary<TilePos, int> {
		{ TilePos.CubeLeft, 0 },
		{ TilePos.CubeForward, 1 },
		{ TilePos.CubeRight, 2 },
		{ TilePos.CubeBack, 3 },
		{ TilePos.CubeUp, 4 },
		{ TilePos.CubeDown, 5 },
	};
}

public class MapRoadPath : MapNode {
	public MapRoadPath (Vector3 pos) {
		this.pos = pos;
	}
}
public class MapBuilding : MapNode {
	public int idNum;
	public Vector3? lookAtPos;

	/// <summary>
	/// The terrainManager argument is not stored. MapManager.s must already exist when this
	/// constructor runs.
	/// </summary>
	public MapBuilding (Vector3 pos, Vector3? lookAtPos, int idNum, TerrainManager terrainManager) {
		this.pos = pos;
		this.lookAtPos = lookAtPos;
		this.idNum = idNum;
		MapManager.s.addMapNode(this);
	}
}
public class Intersection : MapNode {
	public AnimationCurve roadShape;
	public float roadShapeYcoef;
	public Material material;
	public Vector3? lookAtPos;
	public GameObject meshObj;
	public TerrainManager terrainManager;
	public bool terrainConformed;

	public Intersection[] connectedSects = new Intersection[ConnectionDirs.Length];
	public GameObject[] connectedRoads = new GameObject[ConnectionDirs.Length];

	public Intersection (Vector3 pos, TerrainManager terrainManager, float size, AnimationCurve roadShape, float roadShapeYcoef, Material mat, Vector3? lookAtPos = null) {
		this.pos = pos;
		this.terrainManager = terrainManager;
		this.size = size;
		this.roadShape = roadShape;
		this.roadShapeYcoef = roadShapeYcoef;
		this.material = mat;
		this.lookAtPos = lookAtPos;
	}

	/// <summary>
	/// The axis is chosen by comparing the offset with size, checking x before z. With size 50, an
	/// offset of (-60, 0, 80) gives Left. If both axes are within size, a warning is logged and
	/// Left is returned without storing anything. Only this side records the link.
	/// </summary>
	public Dir addConnection (Intersection connectTo) {
		var dirVector = connectTo.pos - pos;
		if (dirVector.x <= -size) {
			connectedSects[(int)Dir.Left] = connectTo;
			return Dir.Left;
		}
		if (dirVector.x >= size) {
			connectedSects[(int)Dir.Right] = connectTo;
			return Dir.Right;
		}
		if (dirVector.z <= -size) {
			connectedSects[(int)Dir.Back] = connectTo;
			return Dir.Back;
		}
		if (dirVector.z >= size) {
			connectedSects[(int)Dir.Forward] = connectTo;
			return Dir.Forward;
		}
		Debug.Log("WARNING: No ConnectionDir found for isect connection!");
		return Dir.Left;
	}

	public void replaceConnectedRoad (Dir dir, GameObject newConnectedRoadObj) {
		// Any road object already in that slot is destroyed before it is replaced.
		if (connectedRoads[(int)dir] != null) Object.Destroy(connectedRoads[(int)dir]);
		connectedRoads[(int)dir] = newConnectedRoadObj;
	}
}
}
