using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The game's helpers on Unity types.
/// </summary>
public static class mgExtensions {
	public static Vector3 ClampY0(this Vector3 v) {
		return new Vector3(v.x, 0, v.z);
	}

	/// <summary>
	/// v moved by up to range along each axis.
	/// </summary>
	public static Vector3 rnd(this Vector3 v, float range) {
		return v + new Vector3(Random.Range(-range, range), Random.Range(-range, range), Random.Range(-range, range));
	}

	public static Vector3 RoundToInts(this Vector3 v) {
		return new Vector3(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
	}

	public static bool GetActive(this GameObject go) {
		return go.activeSelf;
	}

	/// <summary>
	/// Detaches every child before destroying it, so the transform is empty at once.
	/// </summary>
	public static void RemoveChildren(this Transform t) {
		for (int i = t.childCount - 1; i >= 0; i--) {
			Transform child = t.GetChild(i);
			child.parent = null;
			Object.Destroy(child.gameObject);
		}
	}

	public static void DestroyChildren(this Transform t) {
		for (int i = t.childCount - 1; i >= 0; i--) {
			Object.Destroy(t.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// The direct children, in order.
	/// </summary>
	public static List<GameObject> GetAllChildren(this GameObject go) {
		List<GameObject> children = new List<GameObject>();
		for (int i = 0; i < go.transform.childCount; i++) {
			children.Add(go.transform.GetChild(i).gameObject);
		}
		return children;
	}

	/// <summary>
	/// Thousands separated by commas: 1234567 gives "1,234,567".
	/// </summary>
	public static string commas(this int n) {
		return n.ToString("N0", CultureInfo.InvariantCulture);
	}

	public static void Resize(this Terrain t, int heightmapResolution, Vector3 size) {
		t.terrainData.heightmapResolution = heightmapResolution;
		t.terrainData.size = size;
	}

	public static bool hasError(this UnityWebRequest www) {
		return !string.IsNullOrEmpty(www.error);
	}

	public static string text(this UnityWebRequest www) {
		return www.downloadHandler.text;
	}

	public static bool hasError(this WWW www) {
		return !string.IsNullOrEmpty(www.error);
	}

	public static bool isFinished(this WWW www) {
		return www.isDone;
	}
}
