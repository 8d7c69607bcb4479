// Stand-in for Unity's GUILayout (UnityEngine.IMGUIModule): no layout is computed; texts are recorded and buttons answer the host's click as GUI's do.
namespace UnityEngine {
	public sealed class GUILayoutOption {
		internal float width;

		internal GUILayoutOption(float width) {
			this.width = width;
		}
	}

	public static class GUILayout {
		public static GUILayoutOption Width(float width) {
			return new GUILayoutOption(width);
		}

		public static bool Button(Texture image, params GUILayoutOption[] options) {
			return GUI.clicked(image != null ? image.name : null);
		}

		public static bool Button(string text, params GUILayoutOption[] options) {
			return GUI.clicked(text);
		}

		public static void Box(string text, params GUILayoutOption[] options) {
			GUI.record(text);
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) {
			GUI.record(text);
		}

		public static void Label(string text, params GUILayoutOption[] options) {
			GUI.record(text);
		}

		/// <summary>
		/// Areas, groups and spaces do nothing in this stub, unlike Unity, which arranges the
		/// controls between them.
		/// </summary>
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }
	}
}
