// Stand-in for the Unity engine: Debug, logging to the console and to the Application log callback.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) { Write(LogType.Log, message, Environment.StackTrace); }
		/// <summary>
		/// Here the context object is dropped, as in the other context overloads; Unity uses it to
		/// point the console entry at that object.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, Environment.StackTrace); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(LogType.Error, message, Environment.StackTrace); }
		public static void LogError(object message, Object context) { LogError(message); }

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}

		public static void LogException(Exception exception, Object context) { LogException(exception); }

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Log) Console.Out.WriteLine(text);
			else Console.Error.WriteLine(type + ": " + text + (type == LogType.Exception ? "\n" + stackTrace : ""));
			Application.LogCallback callback = Application.logCallback;
			if (callback == null) return;
			try
			{
				callback(text, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Exception in log callback: " + e);
			}
		}
	}
}
