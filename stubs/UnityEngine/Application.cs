// Stand-in for the Unity engine: Application (data folders, level loading, log callback, quit).
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string dataPath;
		internal static LogCallback logCallback;
		internal static bool quitRequested;

		public static int targetFrameRate = -1;
		public static string loadedLevelName { get; internal set; } = "";

		/// <summary>
		/// Defaults to a folder under the system temp path; Unity uses a folder for the company and
		/// product that lasts between runs.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null) SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "UnityEngine-standin", "persistent"));
				return dataPath;
			}
		}

		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(persistentDataPath, "Cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		internal static void SetPersistentDataPath(string path)
		{
			Directory.CreateDirectory(path);
			dataPath = Path.GetFullPath(path);
		}

		public static void LoadLevel(string name) { Engine.RequestLoad(name); }

		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			quitRequested = true;
		}

		internal static void Reset()
		{
			quitRequested = false;
			logCallback = null;
			loadedLevelName = "";
			targetFrameRate = -1;
		}
	}
}
