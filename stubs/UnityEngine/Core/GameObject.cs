// Stand-in for Unity's GameObject: components, active state, tags, layers, lookup and messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		internal bool assetFlag;
		internal Transform tf;
		internal int sceneHandle;

		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for any
		/// other value.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string can be assigned here, while Unity throws when a tag that is not defined in
		/// the project is assigned.
		/// </summary>
		public string tag = "Untagged";
		public bool isStatic;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			tf = new Transform();
			tf.go = this;
			components.Add(tf);
			Host.register(this);
		}
		public GameObject(string name, params Type[] types) : this(name) {
			foreach (Type t in types) AddComponent(t);
		}

		public Transform transform { get { return tf; } }
		public GameObject gameObject { get { return this; } }
		public Scene scene { get { return Host.sceneOf(this); } }
		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy {
			get {
				// A destroyed object reads as inactive here, while Unity throws a
				// MissingReferenceException when a destroyed GameObject is accessed.
				if (destroyed || !activeFlag) return false;
				Transform p = tf.parentTf;
				return p == null || p.go.activeInHierarchy;
			}
		}
		// A prefab or other asset: kept out of the scene, sent no messages, copied by Instantiate.
		internal bool isAsset { get { return tf.root.go.assetFlag; } }

		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value) {
			if (activeFlag == value) return;
			List<MonoBehaviour> before = Host.activeBehaviours(this);
			activeFlag = value;
			if (isAsset) return;
			if (value) Host.activate(this);
			else foreach (MonoBehaviour mb in before) Host.disable(mb);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			if (type == typeof(Transform)) return tf;
			if (type == typeof(RectTransform)) {
				if (!(tf is RectTransform)) tf = tf.becomeRect();
				return tf;
			}
			foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				RequireComponent rc = (RequireComponent)a;
				foreach (Type r in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (r != null && GetComponent(r) == null) AddComponent(r);
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) emptySerializedCollections(mb);
			if (mb != null && !isAsset && activeInHierarchy && !Host.deferAwake) Host.awaken(mb);
			return c;
		}

		// As Unity's serializer does, a script's serialized list, array and serializable class fields start empty, never null.
		static void emptySerializedCollections(MonoBehaviour mb) {
			for (Type t = mb.GetType(); t != typeof(MonoBehaviour) && t.Assembly != typeof(Object).Assembly; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(mb) != null) continue;
					if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null) continue;
					Type ft = f.FieldType;
					if (ft.IsArray && ft.GetArrayRank() == 1 && serializableElement(ft.GetElementType())) f.SetValue(mb, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && serializableElement(ft.GetGenericArguments()[0])) f.SetValue(mb, Activator.CreateInstance(ft));
					else if (ft.IsClass && !ft.IsAbstract && serializableElement(ft) && !typeof(Object).IsAssignableFrom(ft) && !typeof(System.Collections.IDictionary).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(mb, Activator.CreateInstance(ft));
				}
			}
		}
		static bool serializableElement(Type t) {
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsSerializable && !t.IsArray && !t.IsGenericType);
		}

		public Component GetComponent(Type type) {
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T GetComponent<T>() {
			foreach (Component c in components) if (c is T && !c.destroyed) return (T)(object)c;
			return default(T);
		}
		public T[] GetComponents<T>() {
			List<T> list = new List<T>();
			foreach (Component c in components) if (c is T && !c.destroyed) list.Add((T)(object)c);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() {
			if (!activeInHierarchy) return default(T);
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			List<T> list = new List<T>();
			collect(this, list, includeInactive);
			return list.ToArray();
		}
		static void collect<T>(GameObject g, List<T> list, bool includeInactive) {
			if (!includeInactive && !g.activeInHierarchy) return;
			foreach (Component c in g.components) if (c is T && !c.destroyed) list.Add((T)(object)c);
			foreach (Transform ch in g.tf.children.ToArray()) collect(ch.go, list, includeInactive);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			if (!activeInHierarchy) return;
			bool found = false;
			foreach (Component c in components.ToArray()) {
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				if (Host.hasMethod(c.GetType(), methodName)) {
					found = true;
					object r = Host.invokeMethod(c, methodName, value, false);
					if (r is System.Collections.IEnumerator) Host.startCoroutine((MonoBehaviour)c, (System.Collections.IEnumerator)r, null);
				}
			}
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name) {
			foreach (GameObject g in Host.liveObjects()) {
				if (!g.activeInHierarchy) continue;
				if (name.Contains("/")) {
					string n = name.TrimStart('/');
					int i = n.IndexOf('/');
					if (g.tf.parentTf == null && g.name == n.Substring(0, i)) {
						Transform t = g.tf.Find(n.Substring(i + 1));
						if (t != null && t.go.activeInHierarchy) return t.go;
					}
				} else if (g.name == name) return g;
			}
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag) {
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}
		/// <summary>
		/// A tag that is not defined simply matches nothing here, while Unity throws for it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject g in Host.liveObjects()) if (g.activeInHierarchy && g.tag == tag) list.Add(g);
			return list.ToArray();
		}
	}
}
