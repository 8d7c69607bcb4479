// Stand-in for Unity's UnityEngine.UI.Scrollbar: keeps its value between 0 and 1.
namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public class Scrollbar : Selectable {
		float pos;

		public float value {
			get { return pos; }
			set { pos = Mathf.Clamp01(value); }
		}
	}
}
