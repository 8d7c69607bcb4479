// Stand-in for Unity's UnityEngine.Object: names, instance ids, Unity's null rule, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		static int nextId;
		internal int instanceId = ++nextId;
		internal bool destroyed;
		string objName = "";

		public virtual string name {
			get { return objName; }
			set { objName = value; }
		}

		static bool isNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b) {
			bool an = isNull(a), bn = isNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !isNull(o); }

		public override bool Equals(object other) {
			Object o = other as Object;
			if (other != null && ReferenceEquals(o, null)) return false;
			return this == o;
		}
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (isNull(obj)) return;
			Host.scheduleDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) {
			if (isNull(obj)) return;
			Host.destroyNow(obj);
		}

		// Called on a copy made by Instantiate for objects that are not GameObjects or components (materials, meshes).
		internal virtual Object cloneAsset() {
			Object o = (Object)MemberwiseClone();
			o.instanceId = ++nextId;
			o.destroyed = false;
			return o;
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Host.instantiate(original, null, null, null);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)Host.instantiate(original, position, rotation, null);
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object {
			List<T> list = new List<T>();
			foreach (Object o in Host.findObjects(typeof(T), true)) list.Add((T)o);
			return list.ToArray();
		}
		public static Object FindObjectOfType(Type type) {
			List<Object> all = Host.findObjects(type, false);
			return all.Count > 0 ? all[0] : null;
		}
		// As Unity's, the array is of the asked type, so `as CarInfo[]` works on it.
		public static Object[] FindObjectsOfType(Type type) {
			List<Object> all = Host.findObjects(type, true);
			Object[] found = (Object[])Array.CreateInstance(type, all.Count);
			all.CopyTo(found);
			return found;
		}
	}

	public class ScriptableObject : Object {
	}
}
