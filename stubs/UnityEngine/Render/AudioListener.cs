// Stand-in for Unity's AudioListener: the global pause flag; hears nothing.
namespace UnityEngine {
	public class AudioListener : Behaviour {
		public static bool pause { get; set; }
	}
}
