// Stand-in for Unity's SceneManagement: scenes are builders the host registers (what a scene file would hold).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
	public struct Scene {
		internal int handle;
		internal string sceneName;
		internal int index;

		public string name { get { return sceneName; } set { sceneName = value; } }
		public int buildIndex { get { return index; } }
		public GameObject[] GetRootGameObjects() {
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject g in Host.liveObjects())
				if (g.tf.parentTf == null && g.sceneHandle == handle) list.Add(g);
			return list.ToArray();
		}
	}

	public static class SceneManager {
		public static Scene GetActiveScene() { return Host.activeScene; }
		public static void LoadScene(string sceneName) { Host.loadScene(Host.sceneIndex(sceneName)); }
		public static void LoadScene(int sceneBuildIndex) { Host.loadScene(sceneBuildIndex); }
	}
}
