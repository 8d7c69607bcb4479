// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEventBase, UnityEvent, UnityEvent<T0>): listeners called in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>
	/// Unlike Unity's classes, this stub has no RemoveListener and no persistent listeners. Only
	/// calls added by AddListener are held.
	/// </summary>
	[Serializable]
	public abstract class UnityEventBase {
		List<Delegate> calls;

		internal List<Delegate> listeners {
			get {
				if (calls == null) calls = new List<Delegate>();
				return calls;
			}
		}

		public void RemoveAllListeners() {
			listeners.Clear();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase {
		public UnityEvent() { }

		public void AddListener(UnityAction call) {
			listeners.Add(call);
		}

		public void Invoke() {
			foreach (Delegate d in listeners.ToArray()) ((UnityAction)d)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) {
			listeners.Add(call);
		}

		public void Invoke(T0 arg0) {
			foreach (Delegate d in listeners.ToArray()) ((UnityAction<T0>)d)(arg0);
		}
	}
}
