// Stand-in for the native dialog plug-in: there is no device to show the quit dialog, so each ask is
// counted and logged.
using UnityEngine;

namespace SysDialog
{
	public static class Bindings
	{
		public static int QuitDialogsAsked { get; private set; }

		public static void CreateApplicationQuitDialog()
		{
			QuitDialogsAsked++;
			Debug.Log("SysDialog: application quit dialog");
		}
	}
}
