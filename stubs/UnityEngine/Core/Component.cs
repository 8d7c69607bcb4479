// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the parts scripts attach to GameObjects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class Component : Object {
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public override string name {
			get { return go == null ? base.name : go.name; }
			set { if (go != null) go.name = value; else base.name = value; }
		}
		public string tag {
			get { return go.tag; }
			set { go.tag = value; }
		}

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component {
		internal bool enabledFlag = true;

		public bool enabled {
			get { return enabledFlag; }
			set {
				if (enabledFlag == value) return;
				bool was = isActiveAndEnabled;
				enabledFlag = value;
				if (go != null && !go.isAsset && this is MonoBehaviour) {
					if (!was && isActiveAndEnabled) Host.enable((MonoBehaviour)this);
					else if (was && !isActiveAndEnabled) Host.disable((MonoBehaviour)this);
				}
			}
		}
		public bool isActiveAndEnabled { get { return enabledFlag && go != null && go.activeInHierarchy; } }
	}

	public class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal string methodName;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;
		internal double resumeTime;
		internal bool done;
		internal int lastStep;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken;
		internal bool started;
		internal bool enabledCalled;

		public Coroutine StartCoroutine(IEnumerator routine) { return Host.startCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) {
			object r = Host.invokeMethod(this, methodName, null, true);
			return Host.startCoroutine(this, r as IEnumerator, methodName);
		}
		public void StopCoroutine(string methodName) { Host.stopCoroutines(this, methodName); }
		public void StopAllCoroutines() { Host.stopCoroutines(this, null); }
		public void Invoke(string methodName, float time) { Host.addInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Host.addInvoke(this, methodName, time, repeatRate); }
		public static void print(object message) { Debug.Log(message); }
	}
}
