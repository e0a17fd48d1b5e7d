// Stand-in for UnityEngine's Debug (Unity engine): log lines go to the console, one per message, with
// a level prefix for warnings, errors and exceptions. Drawing helpers do nothing.

namespace UnityEngine
{
	using System;

	public static class Debug
	{
		static readonly object gate = new object();

		static void Write(string prefix, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (gate)
			{
				Console.WriteLine(prefix + text);
			}
		}

		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
		public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }
	}
}
