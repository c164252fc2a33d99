// Stand-in for the native side of the plug-ins: the answers a device's plug-in would send back to the
// game later are queued here and run on the engine loop's next Update, like Unity's plug-in messages.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginCallbacks : MonoBehaviour
{
	static readonly Queue<Action> pending = new Queue<Action>();
	static PluginCallbacks instance;

	public static void Post(Action action)
	{
		if (instance == null)
		{
			// None yet, or the engine was reset: what was queued for the old objects is dropped.
			lock (pending) pending.Clear();
			GameObject go = new GameObject("PluginCallbacks");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<PluginCallbacks>();
		}
		lock (pending) pending.Enqueue(action);
	}

	void Update()
	{
		Action[] due;
		lock (pending)
		{
			due = pending.ToArray();
			pending.Clear();
		}
		foreach (Action action in due)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
