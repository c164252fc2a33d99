// Stand-in for HOTween (Holoville.HOTween): what tweeners and sequences share, their own timeline
// (delay, then duration times loops) with its callbacks, moved by HOTween's loop or by a sequence.
using System;
using Holoville.HOTween.Core.Easing;

namespace Holoville.HOTween.Core
{
	public abstract class ABSTweenComponent
	{
		internal float fullDuration;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType;
		internal UpdateType updateType;
		internal TweenDelegate.TweenCallback onStart, onUpdate, onStepComplete, onComplete;
		internal TweenDelegate.TweenCallbackWParms onStepCompleteWParms, onCompleteWParms;
		internal Sequence owner;
		internal float time;
		int completedLoops;
		float loopPosition;
		bool started, paused, complete, killed;

		public bool enabled = true;

		public float duration { get { return fullDuration; } }
		public float elapsed { get { return Math.Max(0f, time - delay); } }
		public float position { get { return loopPosition; } }
		public bool isPaused { get { return paused; } }
		public bool isComplete { get { return complete; } }
		public bool hasStarted { get { return started; } }
		public bool destroyed { get { return killed; } }

		// The whole timeline; with endless loops, one loop counts when placed in a sequence.
		internal float Span { get { return loops < 0 ? float.PositiveInfinity : delay + fullDuration * loops; } }
		internal float PlacedSpan { get { return delay + fullDuration * Math.Max(1, loops); } }

		public void Play() { paused = false; }

		public void Pause() { paused = true; }

		public void Complete()
		{
			if (killed) return;
			if (loops < 0) loops = completedLoops + 1;
			GoTo(Span);
		}

		public void Kill()
		{
			if (killed) return;
			killed = true;
			KillChildren();
			HOTween.Remove(this);
		}

		internal virtual void KillChildren() { }

		internal abstract void Startup();

		internal abstract void Apply(int loop, float pos);

		// Moves to time t of the whole timeline, calling the callbacks passed on the way.
		internal void GoTo(float t)
		{
			if (killed) return;
			t = Math.Max(0f, Math.Min(t, Span));
			float prev = time;
			time = t;
			if (t < delay)
			{
				if (started && t < prev)
				{
					Apply(0, 0f);
					complete = false;
					completedLoops = 0;
					loopPosition = 0f;
				}
				return;
			}
			if (!started)
			{
				started = true;
				Startup();
				Call(onStart);
				if (killed) return;
			}
			float u = t - delay;
			bool done = loops >= 0 && t >= Span;   // t is clamped to Span: no (delay + d) - delay rounding below d
			int loop;
			float pos;
			if (done)
			{
				loop = Math.Max(loops, 1) - 1;
				pos = fullDuration;
			}
			else if (fullDuration <= 0f)
			{
				loop = 0;
				pos = 0f;
			}
			else
			{
				loop = (int)(u / fullDuration);
				pos = u - loop * fullDuration;
			}
			Apply(loop, pos);
			if (killed) return;
			loopPosition = pos;
			Call(onUpdate);
			int nowCompleted = done ? Math.Max(loops, 1) : loop;
			for (; completedLoops < nowCompleted && !killed; completedLoops++)
			{
				Call(onStepComplete);
				if (onStepCompleteWParms != null && !killed) onStepCompleteWParms(new TweenEvent(this));
			}
			completedLoops = nowCompleted;
			if (killed) return;
			if (!done)
			{
				complete = false;
				return;
			}
			if (complete) return;
			complete = true;
			Call(onComplete);
			if (onCompleteWParms != null && !killed) onCompleteWParms(new TweenEvent(this));
			if (owner == null) Kill();
		}

		void Call(TweenDelegate.TweenCallback callback)
		{
			if (callback != null && !killed) callback();
		}

		// Eased progress for loop number loop at pos; Yoyo plays odd loops backwards, YoyoInverse mirrors them.
		internal float Eased(EaseType ease, int loop, float pos)
		{
			float f = fullDuration > 0f ? pos / fullDuration : 1f;
			if (loopType == LoopType.Restart || (loop & 1) == 0) return Ease.Apply(ease, f);
			return loopType == LoopType.YoyoInverse ? 1f - Ease.Apply(ease, f) : Ease.Apply(ease, 1f - f);
		}

		internal bool Backwards(int loop) { return loopType != LoopType.Restart && (loop & 1) == 1; }
	}
}
