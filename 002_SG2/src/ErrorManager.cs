/*
 * Static shared slot for a fatal error key and argument; ResetError empties both.
 */
using UnityEngine;

public class ErrorManager
{
	public static string FatalErrorKey = string.Empty;
	public static string ErrorArgument = string.Empty;
	
	public static void ResetError()
	{
		ErrorManager.FatalErrorKey = string.Empty;
		ErrorManager.ErrorArgument = string.Empty;
	}
}
