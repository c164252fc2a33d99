// Stand-in for the LINE messenger plug-in: LINE is not installed here; text sent is logged.
using UnityEngine;

public static class LINE
{
	public static bool IsInstalled { get { return false; } }

	public static void SendText(string text) { Debug.Log("LINE: " + text); }
}
