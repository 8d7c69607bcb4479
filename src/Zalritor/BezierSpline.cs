using UnityEngine;

namespace Zalritor {
public class BezierSpline : MonoBehaviour {
	// control points in local space: key, handle, handle, key, ...
	public Vector3[] points = new Vector3[0];
	public Vector3[] keyPoints = new Vector3[0];
	public float[] atanPoints = new float[0];

	[SerializeField]
	bool loop;

	public bool Loop {
		get { return loop; }
	}

	int CurveCount {
		get { return (points.Length - 1) / 3; }
	}

	// the curve runs through every key, handles taken from the neighbouring keys (Catmull-Rom)
	public void setKeyPoints(Vector3[] _keyPoints) {
		keyPoints = _keyPoints;
		atanPoints = new float[keyPoints.Length];
		int n = keyPoints.Length;
		int curves = loop ? n : n - 1;
		points = new Vector3[curves * 3 + 1];
		for (int i = 0; i <= curves; i++) {
			Vector3 key = keyPoints[i % n];
			Vector3 prev = keyPoints[loop ? (i - 1 + n) % n : Mathf.Max(i - 1, 0)];
			Vector3 next = keyPoints[loop ? (i + 1) % n : Mathf.Min(i + 1, n - 1)];
			Vector3 tangent = (next - prev) / 6f;
			points[i * 3] = key;
			if (i * 3 - 1 >= 0) {
				points[i * 3 - 1] = key - tangent;
			}
			if (i * 3 + 1 < points.Length) {
				points[i * 3 + 1] = key + tangent;
			}
		}
	}

	// The curve t falls on: t becomes the position along that curve; the result is the curve's first point.
	int segment(ref float t) {
		if (t >= 1f) {
			t = 1f;
			return points.Length - 4;
		}
		t = Mathf.Clamp01(t) * CurveCount;
		int i = (int)t;
		t -= i;
		return i * 3;
	}

	public Vector3 GetPoint(float t) {
		int i = segment(ref t);
		float u = 1f - t;
		Vector3 p = u * u * u * points[i] + 3f * u * u * t * points[i + 1] + 3f * u * t * t * points[i + 2] + t * t * t * points[i + 3];
		return transform.TransformPoint(p);
	}

	public Vector3 GetDirection(float t) {
		int i = segment(ref t);
		float u = 1f - t;
		Vector3 velocity = 3f * u * u * (points[i + 1] - points[i]) + 6f * u * t * (points[i + 2] - points[i + 1]) + 3f * t * t * (points[i + 3] - points[i + 2]);
		return (transform.TransformPoint(velocity) - transform.position).normalized;
	}
}
}
