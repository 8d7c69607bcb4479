// Stand-in for Unity's Sprite: a plain holder of the texture it cuts from.
namespace UnityEngine {
	public sealed class Sprite : Object {
		Texture2D tex;

		Sprite() { }

		public Texture2D texture { get { return tex; } }

		// Host side (Unity's factory): a sprite over texture.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			Sprite s = new Sprite();
			s.tex = texture;
			return s;
		}
	}
}
