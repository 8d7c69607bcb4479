// Stand-in for Unity's UnityEngine.UI.Selectable: keeps interactable and the target image; Select makes it the selected control.
namespace UnityEngine.UI {
	public class Selectable : MonoBehaviour {
		internal static Selectable selected;

		bool isInteractable = true;
		Image targetImage;

		public bool interactable {
			get { return isInteractable; }
			set { isInteractable = value; }
		}

		// As the editor does when the control is made, the target image is the Image on the same object.
		public Image image {
			get {
				if (targetImage == null) targetImage = GetComponent<Image>();
				return targetImage;
			}
			set { targetImage = value; }
		}

		public void Select() {
			if (selected == this) return;
			Selectable old = selected;
			selected = this;
			if (old != null) old.onDeselect();
			onSelect();
		}

		internal virtual void onSelect() { }
		internal virtual void onDeselect() { }
	}
}
