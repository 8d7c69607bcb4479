// Stand-in for Unity's immediate-mode GUI (UnityEngine.IMGUIModule): draws nothing, records the texts drawn each frame and answers the controls the host clicked or typed into.
using System.Collections.Generic;

namespace UnityEngine {
	public static class GUI {
		/// Host side: every label, box, button and field text drawn in this frame's OnGUI, in order.
		public static List<string> drawn = new List<string>();

		static string pendingClick;
		static bool clickUsed;
		static int pendingSkip, seenThisFrame;
		static string pendingTyping;
		static GUISkin currentSkin;
		static GUISkin defaultSkin;
		static Matrix4x4 guiMatrix = Matrix4x4.identity;

		public static bool enabled = true;

		/// Host side: the next button (or selection grid cell) drawn with this text answers true, once.
		/// A button with no text is named by its style's name (or, unnamed, by its normal background's name),
		/// an image button by its texture's name.
		public static void Click(string label) {
			Click(label, 0);
		}

		/// Host side: as Click, for the button drawn with this text after skipping the first `skip` of them.
		public static void Click(string label, int skip) {
			pendingClick = label;
			clickUsed = false;
			pendingSkip = skip;
		}

		/// Host side: the next text field drawn returns this text, once.
		public static void Type(string text) {
			pendingTyping = text;
		}

		internal static void BeginFrame() {
			drawn.Clear();
			seenThisFrame = 0;
			enabled = true;
			currentSkin = null;
			guiMatrix = Matrix4x4.identity;
		}

		internal static void EndFrame() {
			if (clickUsed) {
				pendingClick = null;
				clickUsed = false;
			}
		}

		internal static void Reset() {
			drawn.Clear();
			pendingClick = null;
			clickUsed = false;
			pendingSkip = 0;
			pendingTyping = null;
			enabled = true;
			currentSkin = null;
			guiMatrix = Matrix4x4.identity;
		}

		internal static void record(string text) {
			if (!string.IsNullOrEmpty(text)) drawn.Add(text);
		}

		internal static bool clicked(string label) {
			record(label);
			if (pendingClick == null || clickUsed || pendingClick != label) return false;
			if (seenThisFrame++ < pendingSkip) return false;
			if (!enabled) return false;
			clickUsed = true;
			return true;
		}

		internal static string buttonName(string text, GUIStyle style) {
			if (string.IsNullOrEmpty(text) && style != null) {
				if (style.name.Length == 0 && style.normal.background != null) return style.normal.background.name;
				return style.name;
			}
			return text;
		}

		public static GUISkin skin {
			get {
				if (currentSkin != null) return currentSkin;
				if (defaultSkin == null) defaultSkin = new GUISkin();
				return defaultSkin;
			}
			set { currentSkin = value; }
		}

		public static Matrix4x4 matrix {
			get { return guiMatrix; }
			set { guiMatrix = value; }
		}

		public static bool Button(Rect position, string text) {
			return clicked(text);
		}

		public static bool Button(Rect position, string text, GUIStyle style) {
			return clicked(buttonName(text, style));
		}

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) {
			int chosen = selected;
			for (int i = 0; i < texts.Length; i++)
				if (clicked(texts[i])) chosen = i;
			return chosen;
		}

		public static string TextField(Rect position, string text, int maxLength) {
			if (enabled && pendingTyping != null) {
				text = pendingTyping;
				pendingTyping = null;
				if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
			}
			record(text);
			return text;
		}

		public static void Label(Rect position, Texture image) { }

		public static void Label(Rect position, string text) {
			record(text);
		}

		public static void Label(Rect position, string text, GUIStyle style) {
			record(text);
		}
	}
}
