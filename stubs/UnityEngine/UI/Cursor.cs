// Stand-in for Unity's Cursor, CursorLockMode and CursorMode: keeps the lock state and the cursor texture; no cursor is drawn.
namespace UnityEngine {
	public enum CursorLockMode {
		None = 0,
		Locked = 1
	}

	public enum CursorMode {
		Auto = 0
	}

	public static class Cursor {
		static CursorLockMode locked;

		public static CursorLockMode lockState {
			get { return locked; }
			set { locked = value; }
		}

		/// Host side: the texture last set as the cursor (null for the system cursor).
		public static Texture2D current;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { current = texture; }
	}
}
