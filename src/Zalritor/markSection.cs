using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// One section of a skidmark strip; lastIndex is the running number of the section before it
	/// in the strip, or -1 when it starts one.
	/// </summary>
	public class markSection {
		public Vector3 pos = Vector3.zero;
		public Vector3 normal = Vector3.zero;
		public Vector4 tangent = new Vector4(0f, 0f, 0f, 0f);
		public Vector3 posl = Vector3.zero;
		public Vector3 posr = Vector3.zero;
		public float intensity;
		public int lastIndex = -1;
	}
}
