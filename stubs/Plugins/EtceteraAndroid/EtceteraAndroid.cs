// Stand-in for the Etcetera Android plug-in's local notifications: there is no device to show them, so
// each one scheduled is kept (and logged) under its id until it is cancelled.
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	// A notification as it was scheduled: the seconds until it shows, and the texts it was given.
	public class Notification
	{
		public long seconds;
		public string title;
		public string subtitle;
		public string ticker;
		public string extra;
	}

	static int lastId;

	public static readonly Dictionary<int, Notification> Scheduled = new Dictionary<int, Notification>();

	public static int scheduleNotification(long seconds, string title, string subtitle, string ticker, string extra)
	{
		int id = ++lastId;
		Scheduled[id] = new Notification { seconds = seconds, title = title, subtitle = subtitle, ticker = ticker, extra = extra };
		Debug.Log("EtceteraAndroid: notification " + id + " in " + seconds + " s: " + title + " / " + subtitle);
		return id;
	}

	public static void cancelNotification(int id)
	{
		Scheduled.Remove(id);
		Debug.Log("EtceteraAndroid: notification " + id + " cancelled");
	}

	public static void cancelAllNotifications()
	{
		Scheduled.Clear();
		Debug.Log("EtceteraAndroid: all notifications cancelled");
	}
}
