// Stand-in for HOTween (Holoville.HOTween): Sequence, tweeners, sequences, callbacks and gaps placed on
// a timeline of its own. A new sequence waits for Play.
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public class Sequence : ABSTweenComponent
	{
		sealed class Item
		{
			internal float start;
			internal ABSTweenComponent tween;
			internal TweenDelegate.TweenCallback callback;
			internal bool called;
		}

		readonly List<Item> items = new List<Item>();
		int currentLoop;
		float current;

		public Sequence() : this(null) { }

		public Sequence(SequenceParms p_parms)
		{
			if (p_parms != null) p_parms.settings.ApplyTo(this);
			Pause();
			HOTween.Add(this);
		}

		public void Append(ABSTweenComponent p_twMember) { Insert(fullDuration, p_twMember); }

		public void AppendCallback(TweenDelegate.TweenCallback p_callback) { InsertCallback(fullDuration, p_callback); }

		public void AppendInterval(float p_duration) { fullDuration += p_duration; }

		public void Insert(float p_time, ABSTweenComponent p_twMember)
		{
			HOTween.Remove(p_twMember);
			p_twMember.owner = this;
			Add(new Item { start = p_time, tween = p_twMember });
			fullDuration = Math.Max(fullDuration, p_time + p_twMember.PlacedSpan);
		}

		public void InsertCallback(float p_time, TweenDelegate.TweenCallback p_callback)
		{
			Add(new Item { start = p_time, callback = p_callback });
			fullDuration = Math.Max(fullDuration, p_time);
		}

		void Add(Item item)
		{
			int i = items.Count;
			while (i > 0 && items[i - 1].start > item.start) i--;
			items.Insert(i, item);
		}

		internal override void KillChildren()
		{
			foreach (Item item in items)
				if (item.tween != null) item.tween.Kill();
		}

		internal override void Startup() { }

		internal override void Apply(int loop, float pos)
		{
			float target = Backwards(loop) ? fullDuration - pos : pos;
			if (loop != currentLoop)
			{
				Run(Backwards(currentLoop) ? 0f : fullDuration);
				if (destroyed) return;
				if (loopType == LoopType.Restart) Run(0f);
				foreach (Item item in items) item.called = false;
				currentLoop = loop;
			}
			Run(target);
		}

		// Moves the members from the current time to t; callbacks are called going forward only.
		void Run(float t)
		{
			if (t >= current)
			{
				foreach (Item item in items.ToArray())
				{
					if (destroyed) return;
					if (item.start > t) break;
					if (item.callback != null)
					{
						if (!item.called) item.callback();
						item.called = true;
					}
					else if (!item.tween.destroyed && item.tween.time < t - item.start) item.tween.GoTo(t - item.start);
				}
			}
			else
			{
				for (int i = items.Count - 1; i >= 0; i--)
				{
					Item item = items[i];
					float local = Math.Max(0f, t - item.start);
					if (item.tween != null && !item.tween.destroyed && item.tween.hasStarted && item.tween.time > local) item.tween.GoTo(local);
				}
			}
			current = t;
		}
	}
}
