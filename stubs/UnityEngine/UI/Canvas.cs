// Stand-in for Unity's Canvas (UnityEngine.UIModule): the root of a UI tree; layout is never computed, so ForceUpdateCanvases has nothing to do.
namespace UnityEngine {
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour {
		public static void ForceUpdateCanvases() { }
	}
}
