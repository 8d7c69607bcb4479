// Stand-in for Unity's GUIStyle and GUIStyleState (UnityEngine.IMGUIModule): plain holders of the look of a control; nothing is drawn.
using System;

namespace UnityEngine {
	[Serializable]
	public class GUIStyleState {
		Color text = Color.black;
		Texture2D bg;

		public Color textColor {
			get { return text; }
			set { text = value; }
		}

		public Texture2D background {
			get { return bg; }
			set { bg = value; }
		}

		internal GUIStyleState copy() {
			GUIStyleState s = new GUIStyleState();
			s.text = text;
			s.bg = bg;
			return s;
		}
	}

	[Serializable]
	public sealed class GUIStyle {
		string styleName = "";
		GUIStyleState normalState = new GUIStyleState();
		GUIStyleState hoverState = new GUIStyleState();
		/// <summary>
		/// Unlike Unity's GUIStyle, only these four states exist here. There is no active, focused,
		/// onNormal or onHover, and there are no margins, padding, font or drawing methods.
		/// </summary>
		GUIStyleState onActiveState = new GUIStyleState();
		GUIStyleState onFocusedState = new GUIStyleState();
		TextAnchor anchor;
		float fixedW;
		float fixedH;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other) {
			styleName = other.styleName;
			normalState = other.normalState.copy();
			hoverState = other.hoverState.copy();
			onActiveState = other.onActiveState.copy();
			onFocusedState = other.onFocusedState.copy();
			anchor = other.anchor;
			fixedW = other.fixedW;
			fixedH = other.fixedH;
		}

		/// The name GUISkin.GetStyle finds a custom style by.
		public string name {
			get { return styleName; }
			set { styleName = value; }
		}

		public GUIStyleState normal {
			get { return normalState; }
			set { normalState = value; }
		}

		public GUIStyleState hover {
			get { return hoverState; }
			set { hoverState = value; }
		}

		public GUIStyleState onActive {
			get { return onActiveState; }
			set { onActiveState = value; }
		}

		public GUIStyleState onFocused {
			get { return onFocusedState; }
			set { onFocusedState = value; }
		}

		public TextAnchor alignment {
			get { return anchor; }
			set { anchor = value; }
		}

		public float fixedWidth {
			get { return fixedW; }
			set { fixedW = value; }
		}

		public float fixedHeight {
			get { return fixedH; }
			set { fixedH = value; }
		}
	}
}
