// Stand-in for Unity's ReflectionProbe: a component with no behaviour here.
namespace UnityEngine {
	public class ReflectionProbe : Behaviour {
	}
}
