// Stand-in for Unity's KeyCode: the keys the scripts ask for, with Unity's values.
namespace UnityEngine {
	public enum KeyCode {
		Return = 13,
		Escape = 27,
		C = 99,
		R = 114,
		X = 120,
		RightShift = 303,
		LeftShift = 304
	}
}
