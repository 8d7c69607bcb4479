// Stand-in for Unity's WrapMode (UnityEngine.CoreModule): how an animation behaves past its end.
namespace UnityEngine {
	public enum WrapMode {
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1
	}
}
