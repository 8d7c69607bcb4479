// Stand-in for Unity's Transform and RectTransform: the real scene hierarchy with local and world space.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable {
		internal Vector3 localPos = Vector3.zero;
		internal Quaternion localRot = Quaternion.identity;
		internal Vector3 localScl = Vector3.one;
		internal Transform parentTf;
		internal List<Transform> children = new List<Transform>();

		internal Transform becomeRect() {
			RectTransform r = new RectTransform();
			r.go = go; r.localPos = localPos; r.localRot = localRot; r.localScl = localScl;
			r.parentTf = parentTf; r.children = children;
			if (parentTf != null) parentTf.children[parentTf.children.IndexOf(this)] = r;
			foreach (Transform c in children) c.parentTf = r;
			go.components[go.components.IndexOf(this)] = r;
			return r;
		}

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return parentTf == null ? localPos : parentTf.TransformPoint(localPos); }
			set { localPos = parentTf == null ? value : parentTf.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentTf == null ? localRot : parentTf.rotation * localRot; }
			set { localRot = parentTf == null ? value : Quaternion.Inverse(parentTf.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale {
			get { return parentTf == null ? localScl : Vector3.Scale(parentTf.lossyScale, localScl); }
		}

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}
		public Vector3 up {
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}
		public Vector3 right {
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Transform parent {
			get { return parentTf; }
			set { SetParent(value, true); }
		}
		public Transform root { get { Transform t = this; while (t.parentTf != null) t = t.parentTf; return t; } }
		public int childCount { get { return children.Count; } }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == parentTf) return;
			Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
			bool wasAsset = go.isAsset;
			if (parentTf != null) parentTf.children.Remove(this);
			parentTf = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
			}
			if (wasAsset && !go.isAsset) Host.activate(go);
		}

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 v = localPos + localRot * Vector3.Scale(localScl, p);
			return parentTf == null ? v : parentTf.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 v = parentTf == null ? p : parentTf.InverseTransformPoint(p);
			v = Quaternion.Inverse(localRot) * (v - localPos);
			return new Vector3(localScl.x == 0 ? 0 : v.x / localScl.x, localScl.y == 0 ? 0 : v.y / localScl.y, localScl.z == 0 ? 0 : v.z / localScl.z);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo) {
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo) {
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRot = localRot * q;
			else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void RotateAroundLocal(Vector3 axis, float angle) { localRot = localRot * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis); }

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude < 1e-10f) return;
			rotation = Quaternion.LookRotation(d, worldUp);
		}

		public Transform Find(string n) {
			string[] parts = n.Split('/');
			Transform t = this;
			foreach (string part in parts) {
				Transform found = null;
				foreach (Transform c in t.children) if (c.go.name == part && !c.destroyed) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		/// <summary>
		/// An index out of range throws the List's ArgumentOutOfRangeException in this stub, while
		/// Unity throws a UnityException saying the child is out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }
		public int GetSiblingIndex() { return parentTf == null ? Host.rootIndex(go) : parentTf.children.IndexOf(this); }
		public void SetAsLastSibling() {
			// A root transform keeps its place in this stub, whereas Unity also moves a root
			// object to the end of its scene's root objects.
			if (parentTf == null) return;
			parentTf.children.Remove(this);
			parentTf.children.Add(this);
		}
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	public class RectTransform : Transform {
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }
		// Anchors are not modelled: the rect spans the offsets.
		public Rect rect {
			get {
				float w = offsetMax.x - offsetMin.x, h = offsetMax.y - offsetMin.y;
				// The pivot is fixed at the centre here, matching Unity's default pivot of (0.5,
				// 0.5); Unity sets rect.x and rect.y to minus the pivot times the width and
				// height.
				return new Rect(-w / 2f, -h / 2f, w, h);
			}
		}
	}
}
