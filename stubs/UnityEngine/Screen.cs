// Stand-in for the Unity engine: Screen (a fixed size), SystemInfo, and Input (no device: no key, no touch).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
		public static int sleepTimeout = -2;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in device"; } }
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return false; }
	}

	public static class GUI
	{
		public static bool Button(Rect position, string text) { return false; }
	}

	public static class LayerMask
	{
		static readonly System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
		};

		// Unity reads user layers from the project settings; here each new name takes the next free layer.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int i = names.IndexOf(layerName);
			if (i >= 0) return i;
			if (names.Count >= 32) return -1;
			names.Add(layerName);
			return names.Count - 1;
		}
	}
}
