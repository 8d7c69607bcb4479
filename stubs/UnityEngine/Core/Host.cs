// The host's part of the engine stand-in: object registry, scene loading, messages and the frame loop.
// Host-side only: scripts never call it; the example and the tests drive the game through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class Host {
		class Invocation { public MonoBehaviour owner; public string method; public double time; public float rate; }
		class PendingDestroy { public Object obj; public double time; }

		static List<GameObject> objects = new List<GameObject>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Invocation> invokes = new List<Invocation>();
		static List<PendingDestroy> destroys = new List<PendingDestroy>();
		static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static double timeD, fixedTimeD;
		static int sceneHandles;
		static int pendingLoad = -1;
		static bool inFrame;
		internal static bool deferAwake;
		internal static Scene activeScene;
		static Dictionary<int, Scene> sceneByHandle = new Dictionary<int, Scene>();
		static int waitingIO;

		/// Seconds a frame lasts (Time.deltaTime); the default is one fixed step a frame.
		public static float deltaTime = 0.02f;
		/// Every line logged through Debug or print.
		public static List<string> log = new List<string>();
		/// Whether each frame lasts at least deltaTime of wall-clock time, as Unity's frames do (the example's play).
		public static bool realTime;
		/// Whether Debug lines also go to the console as they are logged.
		public static bool echoLog = true;
		/// Exceptions thrown by scripts' messages and coroutines (Unity logs them and goes on).
		public static List<Exception> exceptions = new List<Exception>();

		public static void AddLog(string line) {
			lock (log) log.Add(line);
		}

		/// Web requests in flight: while any is, each frame waits for them up to deltaTime, as a real frame would take time.
		public static void BeginIO() { Interlocked.Increment(ref waitingIO); }
		public static void EndIO() { Interlocked.Decrement(ref waitingIO); }

		/// Destroys every object and prefab, and sets the clock, input, IMGUI and physics queues back to the start.
		public static void Reset() {
			foreach (GameObject g in liveObjects()) if (g.tf.parentTf == null) destroyNow(g);
			foreach (GameObject g in objects.ToArray()) {
				g.destroyed = true;
				foreach (Component c in g.components) c.destroyed = true;
			}
			objects.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
			timeD = 0; fixedTimeD = 0; Time.t = 0; Time.dt = 0; Time.frames = 0; Time.levelLoadTime = 0; Time.fixedDt = 0.02f;
			pendingLoad = -1; inFrame = false; deferAwake = false; realTime = false;
			activeScene = newScene("", -1);
			log.Clear(); exceptions.Clear();
			Input.Reset();
			GUI.Reset();
			Physics.Reset();
			RenderSettings.Reset();
			AudioListener.pause = false;
		}

		/// Registers a scene: the builder creates what the scene file would hold. Build index = registration order.
		public static void RegisterScene(string name, Action build) {
			for (int i = 0; i < scenes.Count; i++)
				if (scenes[i].Key == name) { scenes[i] = new KeyValuePair<string, Action>(name, build); return; }
			scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		/// Runs a builder as scene loading does: every Awake and OnEnable waits until the builder has set the fields.
		public static void Build(Action build) {
			bool was = deferAwake;
			deferAwake = true;
			try { build(); } finally { deferAwake = was; }
			if (!was) awakenAll();
		}

		/// A prefab: a GameObject kept out of the scene (no messages, not found), copied by Instantiate.
		public static GameObject Prefab(string name) {
			GameObject g = new GameObject(name);
			g.assetFlag = true;
			return g;
		}

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }
		public static void RunSeconds(float seconds) { RunFrames(Mathf.CeilToInt(seconds / deltaTime - 0.0001f)); }
		public static bool RunUntil(Func<bool> cond, int maxFrames) {
			for (int i = 0; i < maxFrames; i++) {
				if (cond()) return true;
				Frame();
			}
			return cond();
		}

		/// One frame in Unity's order.
		public static void Frame() {
			long started = Environment.TickCount64;
			inFrame = true;
			try {
				Time.frames++;
				timeD += deltaTime;
				Time.t = (float)timeD;
				Time.dt = deltaTime;

				foreach (MonoBehaviour mb in behaviours(null)) {
					if (!mb.started && mb.awoken && mb.isActiveAndEnabled && !mb.destroyed) {
						mb.started = true;
						callMessage(mb, "Start");
					}
				}

				// Unlike Unity, which caps the game time one frame may add with
				// Time.maximumDeltaTime, nothing limits the catch-up here: with deltaTime 1 and
				// fixedDt 0.02, one frame runs 50 FixedUpdate calls and 50 physics steps.
				while (fixedTimeD + Time.fixedDt <= timeD + 1e-6) {
					fixedTimeD += Time.fixedDt;
					Time.dt = Time.fixedDt;
					foreach (MonoBehaviour mb in behaviours("FixedUpdate")) if (mb.isActiveAndEnabled && !mb.destroyed && mb.started) callMessage(mb, "FixedUpdate");
					Physics.Simulate(Time.fixedDt);
				}
				Time.dt = deltaTime;

				foreach (MonoBehaviour mb in behaviours("Update")) if (mb.isActiveAndEnabled && !mb.destroyed && mb.started) callMessage(mb, "Update");

				foreach (Invocation inv in invokes.ToArray()) {
					if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
					if (timeD + 1e-6 < inv.time) continue;
					if (inv.rate > 0) inv.time += inv.rate; else invokes.Remove(inv);
					invokeMethod(inv.owner, inv.method, null, false);
				}

				foreach (Coroutine c in coroutines.ToArray()) {
					if (c.done || c.waitingFor is WaitForEndOfFrame) continue;
					if (!alive(c)) { c.done = true; continue; }
					if (c.lastStep == Time.frames) continue;
					if (c.waitingFor is WaitForSeconds && timeD + 1e-6 < c.resumeTime) continue;
					if (c.waitingFor is Coroutine && !((Coroutine)c.waitingFor).done) continue;
					step(c);
				}

				foreach (MonoBehaviour mb in behaviours("LateUpdate")) if (mb.isActiveAndEnabled && !mb.destroyed && mb.started) callMessage(mb, "LateUpdate");

				GUI.BeginFrame();
				// OnGUI runs once a frame here, while Unity calls it several times a frame, once
				// for layout and once for each event such as repaint or input.
				foreach (MonoBehaviour mb in behaviours("OnGUI")) if (mb.isActiveAndEnabled && !mb.destroyed) callMessage(mb, "OnGUI");
				GUI.EndFrame();

				foreach (Coroutine c in coroutines.ToArray()) {
					if (c.done || !(c.waitingFor is WaitForEndOfFrame)) continue;
					if (!alive(c)) { c.done = true; continue; }
					step(c);
				}
				coroutines.RemoveAll(c => c.done);

				foreach (PendingDestroy d in destroys.ToArray()) {
					if (timeD + 1e-6 < d.time) continue;
					destroys.Remove(d);
					destroyNow(d.obj);
				}
				Input.EndFrame();
			} finally {
				inFrame = false;
			}
			if (pendingLoad >= 0) {
				int i = pendingLoad;
				pendingLoad = -1;
				doLoad(i);
			}
			if (realTime) {
				long left = started + (long)(deltaTime * 1000) - Environment.TickCount64;
				if (left > 0) Thread.Sleep((int)left);
			} else if (waitingIO > 0) {
				// Unpaced, a frame waits for the requests in flight (up to 10 s), so game-time timeouts never run ahead
				// of the network however busy the machine is.
				long until = Environment.TickCount64 + 10000;
				do Thread.Sleep(1); while (waitingIO > 0 && Environment.TickCount64 < until);
			}
		}

		// ---- registry ----
		internal static void register(GameObject g) {
			g.sceneHandle = activeScene.handle;
			objects.Add(g);
		}
		internal static IEnumerable<GameObject> liveObjects() {
			foreach (GameObject g in objects.ToArray()) if (!g.destroyed && !g.isAsset) yield return g;
		}
		/// Every live component of type T in the scene, active or not.
		public static List<T> AllComponents<T>() {
			List<T> list = new List<T>();
			foreach (GameObject g in liveObjects())
				foreach (Component c in g.components) if (c is T && !c.destroyed) list.Add((T)(object)c);
			return list;
		}
		internal static List<Object> findObjects(Type type, bool all) {
			List<Object> list = new List<Object>();
			foreach (GameObject g in liveObjects()) {
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) { list.Add(g); if (!all) return list; }
				foreach (Component c in g.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) { list.Add(c); if (!all) return list; }
			}
			return list;
		}
		static List<MonoBehaviour> behaviours(string message) {
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject g in liveObjects()) {
				if (!g.activeInHierarchy) continue;
				foreach (Component c in g.components) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && (message == null || hasMethod(mb.GetType(), message))) list.Add(mb);
				}
			}
			return list;
		}
		internal static List<MonoBehaviour> activeBehaviours(GameObject g) {
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in g.GetComponentsInChildren<MonoBehaviour>(true)) if (mb.enabledCalled) list.Add(mb);
			return list;
		}
		internal static int rootIndex(GameObject g) {
			int i = 0;
			foreach (GameObject o in liveObjects()) {
				if (o == g) return i;
				if (o.tf.parentTf == null && o.sceneHandle == g.sceneHandle) i++;
			}
			return 0;
		}

		// ---- Awake / OnEnable / OnDisable ----
		internal static void awaken(MonoBehaviour mb) {
			if (!mb.awoken) {
				mb.awoken = true;
				callMessage(mb, "Awake");
			}
			if (mb.enabledFlag && !mb.destroyed && mb.gameObject.activeInHierarchy) enable(mb);
		}
		internal static void enable(MonoBehaviour mb) {
			if (mb.enabledCalled || !mb.awoken) { if (!mb.awoken) awaken(mb); return; }
			mb.enabledCalled = true;
			callMessage(mb, "OnEnable");
		}
		internal static void disable(MonoBehaviour mb) {
			if (!mb.enabledCalled) return;
			mb.enabledCalled = false;
			callMessage(mb, "OnDisable");
		}
		internal static void activate(GameObject g) {
			if (deferAwake || !g.activeInHierarchy) return;
			foreach (MonoBehaviour mb in g.GetComponentsInChildren<MonoBehaviour>(false)) {
				if (!mb.awoken) awaken(mb);
				else if (mb.enabledFlag) enable(mb);
			}
		}
		static void awakenAll() {
			foreach (GameObject g in liveObjects()) {
				if (!g.activeInHierarchy) continue;
				foreach (Component c in g.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.awoken) awaken(mb);
				}
			}
		}

		// ---- scenes ----
		static Scene newScene(string name, int index) {
			Scene s = new Scene();
			s.handle = ++sceneHandles; s.sceneName = name; s.index = index;
			sceneByHandle[s.handle] = s;
			return s;
		}
		internal static Scene sceneOf(GameObject g) {
			Scene s;
			return sceneByHandle.TryGetValue(g.sceneHandle, out s) ? s : activeScene;
		}
		internal static int sceneIndex(string name) {
			for (int i = 0; i < scenes.Count; i++) if (scenes[i].Key == name) return i;
			throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
		}
		internal static void loadScene(int index) {
			if (index < 0 || index >= scenes.Count) throw new ArgumentException("Scene with build index " + index + " couldn't be loaded");
			if (inFrame) pendingLoad = index;
			else doLoad(index);
		}
		static void doLoad(int index) {
			foreach (GameObject g in liveObjects()) if (g.tf.parentTf == null) destroyNow(g);
			coroutines.Clear(); invokes.Clear(); destroys.Clear();
			activeScene = newScene(scenes[index].Key, index);
			Time.levelLoadTime = Time.t;
			RenderSettings.Reset();
			Build(scenes[index].Value);
		}

		// ---- messages ----
		internal static bool hasMethod(Type t, string name) { return findMethod(t, name) != null; }
		static MethodInfo findMethod(Type t, string name) {
			Dictionary<string, MethodInfo> cache;
			if (!methodCache.TryGetValue(t, out cache)) { cache = new Dictionary<string, MethodInfo>(); methodCache[t] = cache; }
			MethodInfo m;
			if (cache.TryGetValue(name, out m)) return m;
			for (Type bt = t; bt != null && m == null; bt = bt.BaseType) {
				foreach (MethodInfo mi in bt.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
					if (mi.Name == name && mi.GetParameters().Length <= 1) { m = mi; if (mi.GetParameters().Length == 0) break; }
				}
			}
			cache[name] = m;
			return m;
		}
		static void callMessage(MonoBehaviour mb, string name) {
			object r = invokeMethod(mb, name, null, false);
			if (r is IEnumerator) startCoroutine(mb, (IEnumerator)r, null);
		}
		internal static object invokeMethod(object target, string name, object arg, bool rethrow) {
			MethodInfo m = findMethod(target.GetType(), name);
			if (m == null) {
				if (rethrow) throw new MissingMethodException(target.GetType().Name, name);
				return null;
			}
			try {
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg });
			} catch (TargetInvocationException e) {
				reportException(e.InnerException);
				return null;
			}
		}
		internal static void reportException(Exception e) {
			exceptions.Add(e);
			AddLog(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
			Console.Error.WriteLine(e);
		}

		// ---- coroutines and invokes ----
		internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			// Unity refuses with an error to start a coroutine on an inactive GameObject, but this
			// one starts and takes a first step at once either way. The next pass then ends it if
			// the object is still inactive.
			if (routine == null) return null;
			Coroutine c = new Coroutine();
			c.owner = owner; c.methodName = methodName;
			c.stack.Push(routine);
			coroutines.Add(c);
			step(c);
			return c;
		}
		static bool alive(Coroutine c) { return !c.owner.destroyed && c.owner.gameObject != null && c.owner.gameObject.activeInHierarchy; }
		static void step(Coroutine c) {
			c.lastStep = Time.frames;
			while (c.stack.Count > 0) {
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); } catch (Exception e) { reportException(e); c.done = true; return; }
				if (!more) { c.stack.Pop(); continue; }
				object y = top.Current;
				c.waitingFor = y;
				if (y is WaitForSeconds) { c.resumeTime = timeD + ((WaitForSeconds)y).seconds; return; }
				if (y is Coroutine) { if (((Coroutine)y).done) continue; return; }
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
				// Any other yielded value, null included, resumes in the next frame's pass after
				// Update, because lastStep skips a second step in the same frame; Unity instead
				// resumes a yielded WaitForFixedUpdate after the next physics step.
				return;
			}
			c.done = true;
		}
		internal static void stopCoroutines(MonoBehaviour owner, string methodName) {
			foreach (Coroutine c in coroutines)
				if (c.owner == owner && (methodName == null || c.methodName == methodName)) c.done = true;
		}
		internal static void addInvoke(MonoBehaviour owner, string method, float time, float rate) {
			Invocation inv = new Invocation();
			inv.owner = owner; inv.method = method; inv.time = timeD + time; inv.rate = rate;
			invokes.Add(inv);
		}

		// ---- destroy ----
		internal static void scheduleDestroy(Object obj, double time) {
			PendingDestroy d = new PendingDestroy();
			d.obj = obj; d.time = time;
			destroys.Add(d);
		}
		internal static void destroyNow(Object obj) {
			if (obj.destroyed) return;
			GameObject g = obj as GameObject;
			if (g != null) {
				foreach (Transform ch in g.tf.children.ToArray()) destroyNow(ch.go);
				foreach (Component c in g.components.ToArray()) destroyComponent(c);
				g.destroyed = true;
				if (g.tf.parentTf != null) g.tf.parentTf.children.Remove(g.tf);
				objects.Remove(g);
				return;
			}
			Component comp = obj as Component;
			if (comp != null) {
				if (comp is Transform) return;
				destroyComponent(comp);
				comp.go.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}
		static void destroyComponent(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !mb.destroyed) {
				disable(mb);
				if (mb.awoken) callMessage(mb, "OnDestroy");
			}
			c.destroyed = true;
		}

		// ---- Instantiate: a deep copy of a GameObject tree, references inside the tree remapped ----
		internal static Object instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent) {
			if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (srcRoot == null) {
				Object a = original.cloneAsset();
				a.name = original.name + "(Clone)";
				return a;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			bool was = deferAwake;
			deferAwake = true;
			GameObject root = cloneTree(srcRoot, map);
			root.name = srcRoot.name + "(Clone)";
			foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
				if (kv.Key is Component && !(kv.Key is Transform)) copyFields((Component)kv.Key, (Component)kv.Value, map);
			root.tf.localPos = position.HasValue ? position.Value : srcRoot.tf.position;
			root.tf.localRot = rotation.HasValue ? rotation.Value : srcRoot.tf.rotation;
			root.tf.localScl = srcRoot.tf.lossyScale;
			if (parent != null) root.tf.SetParent(parent, true);
			deferAwake = was;
			if (!was) activate(root);
			return (Object)map[original];
		}
		static GameObject cloneTree(GameObject src, Dictionary<object, object> map) {
			GameObject g = new GameObject(src.name);
			map[src] = g;
			g.layer = src.layer; g.tag = src.tag; g.isStatic = src.isStatic; g.activeFlag = src.activeFlag;
			if (src.tf is RectTransform) {
				g.tf = g.tf.becomeRect();
				RectTransform r = (RectTransform)g.tf, sr = (RectTransform)src.tf;
				r.offsetMin = sr.offsetMin; r.offsetMax = sr.offsetMax;
			}
			g.tf.localPos = src.tf.localPos; g.tf.localRot = src.tf.localRot; g.tf.localScl = src.tf.localScl;
			map[src.tf] = g.tf;
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				map[c] = n;
			}
			foreach (Transform ch in src.tf.children) {
				GameObject cg = cloneTree(ch.go, map);
				cg.tf.parentTf = g.tf;
				g.tf.children.Add(cg.tf);
			}
			return g;
		}
		static readonly Assembly engine = typeof(Object).Assembly;
		static void copyFields(Component src, Component dst, Dictionary<object, object> map) {
			Behaviour b = src as Behaviour;
			if (b != null) ((Behaviour)dst).enabledFlag = b.enabledFlag;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				bool engineType = t.Assembly == engine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!engineType && !f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null) continue;
					object v = f.GetValue(src);
					if (!engineType && !serializable(v)) continue;
					f.SetValue(dst, copyValue(v, map, engineType));
				}
			}
		}
		static bool serializable(object v) {
			if (v == null || v is Object || v is string || v.GetType().IsValueType || v is Array) return true;
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
			return t.IsSerializable && !(v is Delegate) && !(v is IDictionary);
		}
		static object copyValue(object v, Dictionary<object, object> map, bool engineType) {
			if (v == null || v is string || v.GetType().IsValueType) return v;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) { object m; return map.TryGetValue(o, out m) ? m : v; }
			Array arr = v as Array;
			if (arr != null) {
				Array na = (Array)arr.Clone();
				for (int i = 0; i < na.Length; i++) na.SetValue(copyValue(arr.GetValue(i), map, engineType), i);
				return na;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) nl.Add(copyValue(e, map, engineType));
				return nl;
			}
			if (!t.IsSerializable || v is Delegate) return v;
			object copy = RuntimeHelpers.GetUninitializedObject(t);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					f.SetValue(copy, copyValue(f.GetValue(v), map, false));
			return copy;
		}
	}
}
