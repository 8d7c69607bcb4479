// Stand-in for Unity's GUISkin (UnityEngine.IMGUIModule): the named styles a GUI uses; GetStyle finds a built-in or custom style by name.
using System;

namespace UnityEngine {
	public sealed class GUISkin : ScriptableObject {
		GUIStyle boxStyle = named("box");
		GUIStyle buttonStyle = named("button");
		GUIStyle labelStyle = named("label");
		GUIStyle textAreaStyle = named("textarea");
		GUIStyle verticalScrollbarStyle = named("verticalscrollbar");
		GUIStyle[] custom = new GUIStyle[0];

		static GUIStyle named(string styleName) {
			GUIStyle s = new GUIStyle();
			s.name = styleName;
			return s;
		}

		public GUIStyle box {
			get { return boxStyle; }
			set { boxStyle = value; }
		}

		public GUIStyle button {
			get { return buttonStyle; }
			set { buttonStyle = value; }
		}

		public GUIStyle label {
			get { return labelStyle; }
			set { labelStyle = value; }
		}

		public GUIStyle textArea {
			get { return textAreaStyle; }
			set { textAreaStyle = value; }
		}

		public GUIStyle verticalScrollbar {
			get { return verticalScrollbarStyle; }
			set { verticalScrollbarStyle = value; }
		}

		public GUIStyle[] customStyles {
			get { return custom; }
			set { custom = value; }
		}

		public GUIStyle GetStyle(string styleName) {
			GUIStyle[] builtIn = { boxStyle, buttonStyle, labelStyle, textAreaStyle, verticalScrollbarStyle };
			foreach (GUIStyle s in builtIn)
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			if (custom != null)
				foreach (GUIStyle s in custom)
					if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			// Unity returns the shared GUIStyle.none after this warning, while this stub returns a
			// new empty style on every miss.
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return new GUIStyle();
		}
	}
}
