// Stand-in for Unity's UnityEngine.UI.ScrollRect: keeps the vertical scroll position and moves its scrollbar with it.
namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : MonoBehaviour {
		Scrollbar vertical;
		float verticalPos = 1f;

		public Scrollbar verticalScrollbar {
			get { return vertical; }
			set { vertical = value; }
		}

		public float verticalNormalizedPosition {
			get { return verticalPos; }
			set {
				verticalPos = value;
				if (vertical != null) vertical.value = value;
			}
		}
	}
}
