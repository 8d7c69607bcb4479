// Stand-in for Unity's Renderer: enabled state, materials, shadow mode, and world bounds from the MeshFilter's mesh; draws nothing.
using UnityEngine.Rendering;

namespace UnityEngine {
	public class Renderer : Component {
		Material[] mats = new Material[0];

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

		public Material[] materials {
			get { return (Material[])mats.Clone(); }
			set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
		}
		public Material sharedMaterial {
			get { return mats.Length > 0 ? mats[0] : null; }
			set {
				if (mats.Length == 0) mats = new Material[1];
				mats[0] = value;
			}
		}
		/// <summary>
		/// Gives and sets the shared material itself, where Unity's Renderer.material makes and
		/// keeps a copy for this renderer on first use.
		/// </summary>
		public Material material {
			get { return sharedMaterial; }
			set { sharedMaterial = value; }
		}

		public Bounds bounds {
			get {
				MeshFilter mf = GetComponent<MeshFilter>();
				Mesh m = mf != null ? mf.sharedMesh : null;
				if (m == null || m.vertexCount == 0) return new Bounds(transform.position, Vector3.zero);
				return Collider.worldBounds(transform, m.localBounds.center, m.localBounds.size);
			}
		}
	}
}
