// Stand-in for Photon: PhotonView, the RPC attribute and Photon.MonoBehaviour. A view is known by its place in the
// scene (the names from its root), the same in each player's process, as a scene view's id is. An RPC is called on
// the [RPC] methods of the MonoBehaviours beside the views of that place: here at once for All, and in the other
// players' processes, through the server, in the order sent.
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
	public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (!PhotonNetwork.offlineMode && PhotonNetwork.room == null)
		{
			Debug.LogWarning("Cannot send RPC " + methodName + " outside a room.");
			return;
		}
		string place = Place(transform);
		PhotonNetwork.SendRpc(place, methodName, parameters);
		if (target == PhotonTargets.All) Call(place, methodName, parameters);
	}

	internal static void Call(string place, string methodName, object[] parameters)
	{
		int called = 0;
		foreach (UnityEngine.Object o in FindObjectsOfType(typeof(PhotonView)))
		{
			PhotonView view = (PhotonView)o;
			if (Place(view.transform) != place) continue;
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
		if (called == 0) Debug.LogError("PhotonView " + place + " has no method \"" + methodName + "\" marked with the [RPC] attribute.");
	}

	static string Place(Transform t)
	{
		return t.parent == null ? t.name : Place(t.parent) + "/" + t.name;
	}

	static MethodInfo Find(Type type, string name, int argumentCount)
	{
		for (Type t = type; t != null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == name && m.IsDefined(typeof(RPCAttribute), true) && m.GetParameters().Length == argumentCount) return m;
		return null;
	}
}
