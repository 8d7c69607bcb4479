// Stand-in for Unity Standard Assets' water PlanarReflection: holds the layer mask the reflection camera would render; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.Water {
	public class PlanarReflection : MonoBehaviour {
		public LayerMask reflectionMask = -1;
	}
}
