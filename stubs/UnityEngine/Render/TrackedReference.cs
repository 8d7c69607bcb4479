// Stand-in for Unity's TrackedReference: the base of AnimationState, compared by reference.
namespace UnityEngine {
	public abstract class TrackedReference {
		public static bool operator ==(TrackedReference x, TrackedReference y) { return ReferenceEquals(x, y); }
		public static bool operator !=(TrackedReference x, TrackedReference y) { return !ReferenceEquals(x, y); }

		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
	}
}
