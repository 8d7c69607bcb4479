/*
 * Holds an array of materials in a fixed order.
 */
using UnityEngine;

namespace Zalritor {
	public class MaterialPack : MonoBehaviour {
		public Material[] materials;
	}
}
