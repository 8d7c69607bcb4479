// Stand-in for Unity Standard Assets' water WaterBase: marks a water object; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.Water {
	public class WaterBase : MonoBehaviour {
	}
}
