// Stand-in for Unity's Screen: a window size the host sets (1280x720 at the start) and the cursor lock.
namespace UnityEngine {
	public static class Screen {
		static int w = 1280;
		static int h = 720;

		public static int width {
			get { return w; }
		}

		public static int height {
			get { return h; }
		}

		public static bool lockCursor {
			get { return Cursor.lockState == CursorLockMode.Locked; }
			set { Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None; }
		}

		/// Host side: the window size.
		public static void Set(int width, int height) {
			w = width;
			h = height;
		}
	}
}
