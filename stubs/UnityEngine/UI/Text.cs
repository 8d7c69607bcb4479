// Stand-in for Unity's UnityEngine.UI.Text: keeps the text it shows.
namespace UnityEngine.UI {
	public class Text : Graphic {
		string shown = "";

		public string text {
			get { return shown; }
			set { shown = value == null ? "" : value; }
		}
	}
}
