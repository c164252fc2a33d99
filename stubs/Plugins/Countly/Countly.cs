// Stand-in for the Countly analytics plug-in (CountlyManager, Countly.Bindings, Countly.Utils): events are
// accepted and logged.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CountlyManager
{
	public static void Init(string appKey) { Debug.Log("Countly: init"); }

	public static void Emit(string key, long count) { Emit(key, count, 0, null); }

	public static void Emit(string key, long count, IDictionary<string, string> segmentation) { Emit(key, count, 0, segmentation); }

	public static void Emit(string key, long count, double sum, IDictionary<string, string> segmentation)
	{
		string segments = segmentation == null ? string.Empty : string.Join(", ", segmentation.Select(s => s.Key + "=" + s.Value));
		Debug.Log("Countly: " + key + " count=" + count + " sum=" + sum + " {" + segments + "}");
	}
}

public static class Countly
{
	public static class Bindings
	{
		// No native app bundle here to read a version from: empty, so the game uses its own AppVersion.
		public static string GetAppVersion() { return string.Empty; }
	}

	public static class Utils
	{
		// Seconds since 1970-01-01 UTC.
		public static double GetCurrentTime() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0; }
	}
}
