/*
 * An item with a settable integer Index, which PriorityQueue uses as its heap slot.
 */
namespace Zalritor {
	public interface IItem<T> {
		int Index { get; set; }
	}
}
