using UnityEngine;

namespace Zalritor {
	public class Flag : MonoBehaviour {
		[HideInInspector] public Transform tf;

		void Awake () {
			tf = transform;
		}
	}
}
