/*
 * Writes timestamped lines to the Unity console and to a text file, and turns dictionaries and
 * other collections into one-line text first. The static constructor fixes the file path once and
 * truncates that file to a header, so every later append goes to the same file.
 */
using System; using System.Collections.Generic; using System.Globalization; using System.IO;
using System.Reflection; using System.Text; using UnityEngine; using UnityEngine.SceneManagement;

namespace Zalritor {
    // File logger.
    public static class Logger {
        private static string logFile;
        /// <summary>
        /// If the data path or the header write throws, the path falls back to the working
        /// directory with no header, and the first append creates that file.
        /// </summary>
        static Logger() { try { logFile = Path.Combine(Application.persistentDataPath, "patchlog.txt"); File.WriteAllText(logFile, string.Format("=== Log started {0} ==={1}", DateTime.Now, Environment.NewLine)); } catch { logFile = Path.Combine(Environment.CurrentDirectory, "patchlog.txt"); } }
        /// <summary>
        /// File errors are swallowed, so a line still reaches the console when the file cannot be
        /// written.
        /// </summary>
        public static void Log(string message) { string line = DateTime.Now.ToString("HH:mm:ss ") + message; Debug.Log(line); try { File.AppendAllText(logFile, line + Environment.NewLine); } catch { } }
        public static void Log(object obj) { Log(Dump(obj)); }
        private static string Dump(object obj) {
            if (obj == null) return "null";
            // Dictionaries are tested first because they are also enumerable: entries a=1 and b=2
            // print as "{ a=1, b=2 }".
            if (obj is System.Collections.IDictionary d) { var sd = new StringBuilder(); sd.Append("{ "); bool f = true; foreach (System.Collections.DictionaryEntry e in d) { if (!f) sd.Append(", "); f = false; sd.Append(e.Key).Append("=").Append(e.Value); } sd.Append(" }"); return sd.ToString(); }
            // Strings are excluded so they print whole rather than char by char; items print
            // through their own ToString, with no recursion into nested collections.
            if (!(obj is string) && obj is System.Collections.IEnumerable en) { var sl = new StringBuilder(); sl.Append("[ "); bool f = true; foreach (object o in en) { if (!f) sl.Append(", "); f = false; sl.Append(o); } sl.Append(" ]"); return sl.ToString(); }
            return obj.ToString();
        }
    }
}
