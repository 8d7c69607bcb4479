/*
 * Orders items by CompareTo, so Dequeue always returns a smallest one. Enqueue and Dequeue restore
 * the heap by sifting, and every swap rewrites both items' Index.
 */
using System;
using System.Collections.Generic;

namespace Zalritor {
	// binary min-heap; each item keeps its own slot in Index so Contains and Update need no search
	public class PriorityQueue<T> where T : class, IItem<T>, IComparable<T> {
		List<T> heap = new List<T>();

		public int Count {
			get { return heap.Count; }
		}

		public void Enqueue(T item) {
			heap.Add(item);
			item.Index = heap.Count - 1;
			siftUp(item.Index);
		}

		/// <summary>
		/// An empty queue throws at heap[0]. Otherwise the last item moves to the root and sinks
		/// until neither child is smaller.
		/// </summary>
		public T Dequeue() {
			T top = heap[0];
			int last = heap.Count - 1;
			swap(0, last);
			heap.RemoveAt(last);
			if (heap.Count > 0) {
				siftDown(0);
			}
			return top;
		}

		/// <summary>
		/// A dequeued item keeps its old Index, so the slot is checked to still hold this very
		/// item.
		/// </summary>
		public bool Contains(T item) {
			return item.Index >= 0 && item.Index < heap.Count && heap[item.Index] == item;
		}

		/// <summary>
		/// Call Update after an item's priority changes. Only the sift that fits moves it, and
		/// siftDown uses the Index that siftUp left behind.
		/// </summary>
		public void Update(T item) {
			siftUp(item.Index);
			siftDown(item.Index);
		}

		void siftUp(int i) {
			while (i > 0) {
				// The parent of slot i is (i-1)/2 and its children are 2i+1 and 2i+2; for example,
				// slot 5 has parent 2.
				int parent = (i - 1) / 2;
				if (heap[i].CompareTo(heap[parent]) >= 0) {
					break;
				}
				swap(i, parent);
				i = parent;
			}
		}

		void siftDown(int i) {
			while (true) {
				int smallest = i;
				int left = i * 2 + 1;
				int right = left + 1;
				if (left < heap.Count && heap[left].CompareTo(heap[smallest]) < 0) {
					smallest = left;
				}
				if (right < heap.Count && heap[right].CompareTo(heap[smallest]) < 0) {
					smallest = right;
				}
				if (smallest == i) {
					break;
				}
				swap(i, smallest);
				i = smallest;
			}
		}

		void swap(int a, int b) {
			T t = heap[a];
			heap[a] = heap[b];
			heap[b] = t;
			heap[a].Index = a;
			heap[b].Index = b;
		}
	}
}
