// Stand-in for Unity's UnityEngine.UI.Graphic: a UI element's color on a RectTransform; nothing is drawn.
namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour {
		Color tint = Color.white;

		public Color color {
			get { return tint; }
			set { tint = value; }
		}

		public RectTransform rectTransform {
			get { return transform as RectTransform; }
		}
	}
}
