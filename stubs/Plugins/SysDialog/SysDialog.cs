// Stand-in for the native dialog plug-in: there is no device to show the quit dialog, so each ask is
// logged.
using UnityEngine;

namespace SysDialog
{
	public static class Bindings
	{
		public static void CreateApplicationQuitDialog()
		{
			Debug.Log("SysDialog: application quit dialog");
		}
	}
}
