// Stand-in for HOTween (Holoville.HOTween): HOTween.To/From and the loop that moves the tweens,
// a hidden MonoBehaviour on a GameObject kept across scenes, made on first use.
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public static class HOTween
	{
		static readonly List<ABSTweenComponent> running = new List<ABSTweenComponent>();
		static HOTweenRunner runner;
		static bool overwrite;

		public static void Init(bool p_permanentInstance, bool p_renameInstanceToCountTweens, bool p_allowOverwriteManager)
		{
			overwrite = p_allowOverwriteManager;
			Runner();
		}

		// A tweener that starts takes its properties away from older tweeners of the same target.
		public static void EnableOverwriteManager(bool p_enable) { overwrite = p_enable; }

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			var t = new Tweener(p_target, p_duration, p_parms, false);
			Add(t);
			return t;
		}

		// Jumps to the given values now and tweens back to the current ones.
		public static Tweener From(object p_target, float p_duration, TweenParms p_parms)
		{
			var t = new Tweener(p_target, p_duration, p_parms, true);
			Add(t);
			return t;
		}

		internal static void Add(ABSTweenComponent c)
		{
			Runner();
			running.Add(c);
		}

		internal static void Remove(ABSTweenComponent c) { running.Remove(c); }

		internal static void Overwrite(Tweener started)
		{
			if (!overwrite) return;
			foreach (ABSTweenComponent c in running.ToArray())
			{
				Tweener other = c as Tweener;
				if (other == null || other == started || !other.hasStarted || !other.SameTarget(started)) continue;
				other.props.RemoveAll(p => started.props.Exists(q => q.name == p.name));
				if (other.props.Count == 0) other.Kill();
			}
		}

		static void Runner()
		{
			if (runner != null) return;
			if (!ReferenceEquals(runner, null)) running.Clear();
			var go = new GameObject("HOTween");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<HOTweenRunner>();
		}

		internal static void Step(UpdateType type, float dt)
		{
			foreach (ABSTweenComponent c in running.ToArray())
				if (c.updateType == type && !c.destroyed && !c.isPaused && c.enabled && running.Contains(c)) c.GoTo(c.time + dt);
		}
	}

	internal sealed class HOTweenRunner : MonoBehaviour
	{
		void Update()
		{
			HOTween.Step(UpdateType.Update, Time.deltaTime);
			HOTween.Step(UpdateType.TimeScaleIndependentUpdate, Time.unscaledDeltaTime);
		}

		void LateUpdate() { HOTween.Step(UpdateType.LateUpdate, Time.deltaTime); }
	}
}
