// Stand-in for UnityEngine.Debug (Unity engine): writes log lines to the console (errors to stderr).
using System;

namespace UnityEngine {
	public static class Debug {
		static void Write(string level, object message, Object context) {
			string line = level + (message == null ? "Null" : message.ToString());
			// Unity uses the context object only to highlight it in the editor and leaves the
			// message text as it is, but this stub adds the object's name to the logged line.
			if (!ReferenceEquals(context, null)) line += " (" + context.name + ")";
			if (level.Length > 0) Console.Error.WriteLine(line); else Console.WriteLine(line);
		}

		public static void Log(object message) { Write("", message, null); }
		public static void Log(object message, Object context) { Write("", message, context); }
		public static void LogWarning(object message) { Write("Warning: ", message, null); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message, context); }
		public static void LogError(object message) { Write("Error: ", message, null); }
		public static void LogError(object message, Object context) { Write("Error: ", message, context); }
		public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args), null); }
		public static void LogException(Exception exception) { Write("Exception: ", exception, null); }
		public static void LogException(Exception exception, Object context) { Write("Exception: ", exception, context); }
	}
}
