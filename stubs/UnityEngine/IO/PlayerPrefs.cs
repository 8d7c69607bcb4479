// Stand-in for Unity's PlayerPrefs: ints and strings kept in playerprefs.txt under Application.persistentDataPath, read on first use and written on each change.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
	public static class PlayerPrefs {
		// One "i<tab>key<tab>value" or "s<tab>key<tab>value" a line; backslash, tab and line breaks escaped with a backslash.
		static Dictionary<string, object> values;

		static string file {
			get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
		}

		/// Host side: reads the file again (after the data folder changed or the file was replaced).
		public static void Reload() {
			values = null;
		}

		static Dictionary<string, object> prefs {
			get {
				if (values == null) load();
				return values;
			}
		}

		static void load() {
			values = new Dictionary<string, object>();
			if (!File.Exists(file)) return;
			foreach (string line in File.ReadAllLines(file, Encoding.UTF8)) {
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string key = unescape(parts[1]), v = unescape(parts[2]);
				int i;
				if (parts[0] == "i" && int.TryParse(v, out i)) values[key] = i;
				else if (parts[0] == "s") values[key] = v;
			}
		}

		static void save() {
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in values) {
				sb.Append(kv.Value is int ? "i" : "s").Append('\t');
				sb.Append(escape(kv.Key)).Append('\t');
				sb.Append(escape(kv.Value.ToString())).Append('\n');
			}
			File.WriteAllText(file, sb.ToString(), Encoding.UTF8);
		}

		static string escape(string s) {
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string unescape(string s) {
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) {
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				} else {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		public static bool HasKey(string key) {
			return prefs.ContainsKey(key);
		}

		public static int GetInt(string key) {
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue) {
			object v;
			if (prefs.TryGetValue(key, out v) && v is int) return (int)v;
			return defaultValue;
		}

		public static string GetString(string key) {
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue) {
			object v;
			if (prefs.TryGetValue(key, out v) && v is string) return (string)v;
			return defaultValue;
		}

		public static void SetInt(string key, int value) {
			prefs[key] = value;
			save();
		}

		public static void SetString(string key, string value) {
			prefs[key] = value == null ? "" : value;
			save();
		}
	}
}
