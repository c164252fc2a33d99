// Stand-in for NGUI: SpringPosition (eases a transform to a target position) and SpringPanel (eases a
// panel so, moving its content, the clip rectangle stays put on screen).
using System;
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	void Update()
	{
		Transform t = transform;
		t.localPosition = SpringLerp(t.localPosition, target, strength, Time.deltaTime);
		if ((t.localPosition - target).sqrMagnitude < 0.0001f)
		{
			t.localPosition = target;
			enabled = false;
		}
	}

	internal static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		float k = 1f - (float)Math.Exp(-strength * deltaTime);
		return from + (to - from) * k;
	}

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = SpringPosition.SpringLerp(before, target, strength, Time.deltaTime);
		if ((after - target).sqrMagnitude < 0.0001f)
		{
			after = target;
			enabled = false;
		}
		Move(gameObject, after - before);
	}

	// Moves the panel's transform by `offset` and its clip range back by the same amount.
	internal static void Move(GameObject go, Vector3 offset)
	{
		go.transform.localPosition = go.transform.localPosition + offset;
		UIPanel panel = go.GetComponent<UIPanel>();
		if (panel == null) return;
		Vector4 cr = panel.clipRange;
		cr.x -= offset.x;
		cr.y -= offset.y;
		panel.clipRange = cr;
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}
