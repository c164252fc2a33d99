// Stand-in for iTween: MoveTo, ScaleTo, ShakePosition and Stop on a GameObject's transform, moved by
// a hidden MonoBehaviour on the engine loop (made on first use, kept across scenes). Keys are read
// case-blind; at the end the "oncomplete" method is sent to "oncompletetarget" (or the tweened object).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class iTween
{
	enum Kind { Move, Scale, Shake }

	sealed class Tween
	{
		public GameObject target;
		public Kind kind;
		public bool local, linear;
		public float time, elapsed;
		public Vector3 from, to;
		public Hashtable args;
	}

	static readonly List<Tween> running = new List<Tween>();
	static iTweenRunner runner;

	public static Hashtable Hash(params object[] args)
	{
		var h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Add(target, Kind.Move, args); }

	public static void ScaleTo(GameObject target, Hashtable args) { Add(target, Kind.Scale, args); }

	// Jolts the position at random by up to the given amount on each axis, dying down to the start.
	public static void ShakePosition(GameObject target, Hashtable args) { Add(target, Kind.Shake, args); }

	// Ends the object's tweens where they are, without their oncomplete.
	public static void Stop(GameObject target) { running.RemoveAll(t => ReferenceEquals(t.target, target)); }

	static void Add(GameObject target, Kind kind, Hashtable args)
	{
		var a = new Hashtable();
		foreach (DictionaryEntry e in args) a[e.Key.ToString().ToLowerInvariant()] = e.Value;
		var t = new Tween { target = target, kind = kind, args = a };
		t.local = kind == Kind.Scale || (a["islocal"] is bool && (bool)a["islocal"]);
		t.linear = "linear".Equals(a["easetype"]);
		t.time = a.ContainsKey("time") ? Convert.ToSingle(a["time"]) : 1f;
		t.from = Get(t);
		t.to = Axes(a, kind == Kind.Shake ? Vector3.zero : a["scale"] is Vector3 ? (Vector3)a["scale"] : t.from);
		Runner();
		running.Add(t);
	}

	static Vector3 Axes(Hashtable a, Vector3 v)
	{
		if (a.ContainsKey("x")) v.x = Convert.ToSingle(a["x"]);
		if (a.ContainsKey("y")) v.y = Convert.ToSingle(a["y"]);
		if (a.ContainsKey("z")) v.z = Convert.ToSingle(a["z"]);
		return v;
	}

	static Vector3 Get(Tween t)
	{
		Transform tr = t.target.transform;
		if (t.kind == Kind.Scale) return tr.localScale;
		return t.local ? tr.localPosition : tr.position;
	}

	static void Set(Tween t, Vector3 v)
	{
		Transform tr = t.target.transform;
		if (t.kind == Kind.Scale) tr.localScale = v;
		else if (t.local) tr.localPosition = v;
		else tr.position = v;
	}

	static void Runner()
	{
		if (runner != null) return;
		if (!ReferenceEquals(runner, null)) running.Clear();
		var go = new GameObject("iTween");
		UnityEngine.Object.DontDestroyOnLoad(go);
		runner = go.AddComponent<iTweenRunner>();
	}

	internal static void Step(float dt)
	{
		foreach (Tween t in running.ToArray())
		{
			if (!running.Contains(t)) continue;
			if (t.target == null) { running.Remove(t); continue; }
			t.elapsed += dt;
			float p = t.time > 0f ? Mathf.Clamp01(t.elapsed / t.time) : 1f;
			if (t.kind == Kind.Shake)
			{
				float k = 1f - p;
				Set(t, t.from + new Vector3(t.to.x * UnityEngine.Random.Range(-k, k), t.to.y * UnityEngine.Random.Range(-k, k), t.to.z * UnityEngine.Random.Range(-k, k)));
			}
			else
			{
				// Ease: "linear", otherwise out-expo.
				float e = t.linear || p >= 1f ? p : 1f - (float)Math.Pow(2, -10 * p);
				Set(t, t.from + (t.to - t.from) * e);
			}
			if (p < 1f) continue;
			running.Remove(t);
			object method = t.args["oncomplete"];
			if (method == null) continue;
			GameObject to = t.args["oncompletetarget"] as GameObject ?? t.target;
			to.SendMessage(method.ToString(), t.args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
		}
	}
}

internal sealed class iTweenRunner : MonoBehaviour
{
	void Update() { iTween.Step(Time.deltaTime); }
}
