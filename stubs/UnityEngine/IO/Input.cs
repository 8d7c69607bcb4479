// Stand-in for Unity's legacy Input: keys, mouse buttons, axes and mouse position are state the host sets between frames.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static HashSet<string> held = new HashSet<string>();
		static HashSet<string> down = new HashSet<string>();
		static HashSet<string> up = new HashSet<string>();
		static List<string> releaseNext = new List<string>();
		static bool[] mouseHeld = new bool[3];
		static bool[] mouseDown = new bool[3];
		static bool[] mouseUp = new bool[3];
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		static Vector3 mousePos;

		// Unity's name of a key, as GetKeyDown(string) takes it.
		static string keyName(KeyCode key) {
			switch (key) {
				case KeyCode.Return: return "return";
				case KeyCode.Escape: return "escape";
				case KeyCode.RightShift: return "right shift";
				case KeyCode.LeftShift: return "left shift";
			}
			return key.ToString().ToLowerInvariant();
		}

		/// Host side: presses (held true) or releases a key; GetKeyDown or GetKeyUp answers true until the frame ends.
		public static void SetKey(KeyCode key, bool isHeld) { SetKey(keyName(key), isHeld); }

		/// Host side: the same for a key by Unity's name ("1", "left shift", ...).
		public static void SetKey(string name, bool isHeld) {
			name = name.ToLowerInvariant();
			if (isHeld) {
				if (held.Add(name)) down.Add(name);
			} else {
				if (held.Remove(name)) up.Add(name);
			}
		}

		/// Host side: a key goes down for the next frame and up in the frame after.
		public static void PressKey(KeyCode key) { PressKey(keyName(key)); }

		public static void PressKey(string name) {
			name = name.ToLowerInvariant();
			SetKey(name, true);
			releaseNext.Add(name);
		}

		/// Host side: presses or releases a mouse button (0 left, 1 right, 2 middle).
		public static void SetMouseButton(int button, bool isHeld) {
			if (isHeld && !mouseHeld[button]) mouseDown[button] = true;
			if (!isHeld && mouseHeld[button]) mouseUp[button] = true;
			mouseHeld[button] = isHeld;
		}

		/// Host side: an axis value ("Mouse X", "Horizontal", ...), kept until set again.
		public static void SetAxis(string axisName, float value) {
			axes[axisName] = value;
		}

		/// Host side: the mouse position in screen pixels.
		public static void SetMousePosition(Vector3 position) {
			mousePos = position;
		}

		internal static void EndFrame() {
			down.Clear();
			up.Clear();
			for (int i = 0; i < 3; i++) {
				mouseDown[i] = false;
				mouseUp[i] = false;
			}
			string[] release = releaseNext.ToArray();
			releaseNext.Clear();
			foreach (string name in release) SetKey(name, false);
		}

		internal static void Reset() {
			held.Clear();
			down.Clear();
			up.Clear();
			releaseNext.Clear();
			for (int i = 0; i < 3; i++) {
				mouseHeld[i] = false;
				mouseDown[i] = false;
				mouseUp[i] = false;
			}
			axes.Clear();
			mousePos = Vector3.zero;
		}

		public static bool GetKey(KeyCode key) { return held.Contains(keyName(key)); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(keyName(key)); }
		public static bool GetKeyDown(string name) { return down.Contains(name.ToLowerInvariant()); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(keyName(key)); }

		public static bool GetMouseButton(int button) { return mouseHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
		public static bool GetMouseButtonUp(int button) { return mouseUp[button]; }

		/// An axis the host set, else the keys Unity's default input manager binds to it (arrows and WASD).
		public static float GetAxis(string axisName) {
			float v;
			if (axes.TryGetValue(axisName, out v) && v != 0f) return v;
			if (axisName == "Vertical") return keyAxis("uparrow", "w") - keyAxis("downarrow", "s");
			if (axisName == "Horizontal") return keyAxis("rightarrow", "d") - keyAxis("leftarrow", "a");
			return 0f;
		}

		static float keyAxis(string key, string alt) {
			return held.Contains(key) || held.Contains(alt) ? 1f : 0f;
		}

		public static Vector3 mousePosition {
			get { return mousePos; }
		}
	}
}
