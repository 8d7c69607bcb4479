// Stand-in for Unity's Texture and Texture2D: plain holders of a size; nothing is drawn.
namespace UnityEngine {
	public class Texture : Object {
		protected Texture() { }

		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		// Host side (Unity's constructor): a blank texture of this size.
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}
	}
}
