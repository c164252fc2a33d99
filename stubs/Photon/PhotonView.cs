// Stand-in for Photon: PhotonView, the RPC attribute and Photon.MonoBehaviour. An RPC is called
// on the [RPC] methods of the MonoBehaviours beside the views of that id in this process.
using System;
using System.Reflection;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
	}
}

[AttributeUsage(AttributeTargets.Method)]
public class RPCAttribute : Attribute
{
}

public class PhotonView : Photon.MonoBehaviour
{
	static int lastViewID;
	internal int viewID = ++lastViewID;

	public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

	// All runs the method here at once; Others would reach only players in other processes.
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (!PhotonNetwork.offlineMode && PhotonNetwork.room == null)
		{
			Debug.LogWarning("Cannot send RPC " + methodName + " outside a room.");
			return;
		}
		if (target == PhotonTargets.Others) return;
		int called = 0;
		foreach (UnityEngine.Object o in FindObjectsOfType(typeof(PhotonView)))
		{
			PhotonView view = (PhotonView)o;
			if (view.viewID != viewID) continue;
			foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
			{
				MethodInfo m = Find(mb.GetType(), methodName, parameters.Length);
				if (m == null) continue;
				called++;
				try
				{
					m.Invoke(mb, parameters);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
			}
		}
		if (called == 0) Debug.LogError("PhotonView " + viewID + " has no method \"" + methodName + "\" marked with the [RPC] attribute.");
	}

	static MethodInfo Find(Type type, string name, int argumentCount)
	{
		for (Type t = type; t != null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == name && m.IsDefined(typeof(RPCAttribute), true) && m.GetParameters().Length == argumentCount) return m;
		return null;
	}
}
