using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Debug lines; only the editor shows them.
	/// </summary>
	public static class db {
		public static void line(Vector3 from, Vector3 to, float duration, string label = null) {
			if (!Application.isEditor) return;
			Debug.Log("db.line " + label + ": " + from + " > " + to + " (" + duration + "s)");
		}
	}
}
