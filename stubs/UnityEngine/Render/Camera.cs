// Stand-in for Unity's Camera: clip planes, field of view, clear flags, and a real perspective projection over Screen.width/height; renders nothing.
using System;

namespace UnityEngine {
	public enum CameraClearFlags { Skybox = 1, Depth = 3 }

	public class Camera : Behaviour {
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main {
			get {
				foreach (Camera c in Host.AllComponents<Camera>()) {
					if (c != null && c.isActiveAndEnabled && !c.gameObject.isAsset && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }
		float halfHeight { get { return (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0); } }

		// x and y in pixels from the bottom left, z the distance along the camera's forward.
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 local = transform.InverseTransformDirection(position - transform.position);
			float h = halfHeight, w = h * aspect;
			float nx = local.x / (local.z * w), ny = local.y / (local.z * h);
			return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			float h = halfHeight, w = h * aspect;
			float nx = Screen.width > 0 ? position.x / Screen.width * 2f - 1f : 0f;
			float ny = Screen.height > 0 ? position.y / Screen.height * 2f - 1f : 0f;
			Vector3 local = new Vector3(nx * w * position.z, ny * h * position.z, position.z);
			return transform.position + transform.TransformDirection(local);
		}

		// From the point on the near plane, away from the camera.
		public Ray ScreenPointToRay(Vector3 pos) {
			Vector3 onNear = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
			return new Ray(onNear, onNear - transform.position);
		}
	}
}
