// Stand-in for Unity's UnityEngine.UI.Image: keeps the sprite it shows.
namespace UnityEngine.UI {
	public class Image : Graphic {
		Sprite shown;

		public Sprite sprite {
			get { return shown; }
			set { shown = value; }
		}
	}
}
