// Stand-in for Unity's Debug: messages go to the console and to Host.log.
using System;

namespace UnityEngine {
	public static class Debug {
		static string text(object message) {
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message) {
			string line = text(message);
			if (Host.echoLog) Console.WriteLine(line);
			Host.AddLog(line);
		}

		/// <summary>
		/// Internal in this stub though public in Unity, and logged exactly as Log logs it.
		/// </summary>
		internal static void LogWarning(object message) {
			string line = text(message);
			if (Host.echoLog) Console.WriteLine(line);
			Host.AddLog(line);
		}

		public static void LogError(object message) {
			string line = text(message);
			if (Host.echoLog) Console.Error.WriteLine(line);
			Host.AddLog(line);
		}
	}
}
