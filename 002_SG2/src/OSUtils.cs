/*
 * Always reports -1 as the operating system version, on every platform.
 */
using UnityEngine;


public class OSUtils {
	public static int GetOSVersion() { return -1; }
}
