// Stand-in for Unity's Application: a standalone player; the data folder comes from GAME_DATA_PATH (or a temporary folder), and Quit, OpenURL and ExternalEval are only logged.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class Application {
		static string dataPath;

		public static bool isEditor {
			get { return false; }
		}

		public static string loadedLevelName {
			get { return SceneManager.GetActiveScene().name; }
		}

		public static string persistentDataPath {
			get {
				if (dataPath == null) {
					string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-data");
					dataPath = path;
				}
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
		}

		/// Host side: the data folder (a test's own folder); PlayerPrefs are read again from it.
		public static void SetPersistentDataPath(string path) {
			dataPath = path;
			PlayerPrefs.Reload();
		}

		public static void Quit() {
			Host.AddLog("Application.Quit()");
		}

		public static void OpenURL(string url) {
			Host.AddLog("Application.OpenURL(" + url + ")");
		}

		public static void ExternalEval(string script) {
			Host.AddLog("Application.ExternalEval(" + script + ")");
		}
	}
}
