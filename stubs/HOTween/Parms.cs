// Stand-in for HOTween (Holoville.HOTween): TweenParms and SequenceParms, the settings a tweener or
// sequence is made with; each setter returns the parms for chaining.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;

namespace Holoville.HOTween
{
	// What both kinds of parms set on the tweener or sequence they make.
	internal sealed class Settings
	{
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType;
		internal UpdateType updateType;
		internal TweenDelegate.TweenCallback onStart, onUpdate, onStepComplete, onComplete;
		internal TweenDelegate.TweenCallbackWParms onStepCompleteWParms, onCompleteWParms;

		internal void ApplyTo(ABSTweenComponent c)
		{
			c.delay = delay;
			c.loops = loops;
			c.loopType = loopType;
			c.updateType = updateType;
			c.onStart = onStart;
			c.onUpdate = onUpdate;
			c.onStepComplete = onStepComplete;
			c.onComplete = onComplete;
			c.onStepCompleteWParms = onStepCompleteWParms;
			c.onCompleteWParms = onCompleteWParms;
		}
	}

	public class TweenParms
	{
		internal readonly Settings settings = new Settings();
		internal readonly List<KeyValuePair<string, ABSTweenPlugin>> props = new List<KeyValuePair<string, ABSTweenPlugin>>();
		/// <summary>
		/// Tweens here default to EaseOutQuad, whereas HOTween's default ease, HOTween.defEaseType,
		/// is EaseOutExpo.
		/// </summary>
		internal EaseType ease = EaseType.EaseOutQuad;
		internal bool speedBased;

		public TweenParms Prop(string p_propName, object p_endValOrPlugin) { return Prop(p_propName, p_endValOrPlugin, false); }

		public TweenParms Prop(string p_propName, object p_endValOrPlugin, bool p_isRelative)
		{
			ABSTweenPlugin plugin = p_endValOrPlugin as ABSTweenPlugin ?? new PlugValue(p_endValOrPlugin, p_isRelative);
			props.Add(new KeyValuePair<string, ABSTweenPlugin>(p_propName, plugin));
			return this;
		}

		// Drops the properties set so far.
		public TweenParms NewProp(string p_propName, object p_endValOrPlugin)
		{
			props.Clear();
			return Prop(p_propName, p_endValOrPlugin);
		}

		public TweenParms Ease(EaseType p_easeType) { ease = p_easeType; return this; }
		public TweenParms Delay(float p_delay) { settings.delay = p_delay; return this; }
		public TweenParms SpeedBased() { speedBased = true; return this; }
		public TweenParms UpdateType(UpdateType p_updateType) { settings.updateType = p_updateType; return this; }
		public TweenParms OnStart(TweenDelegate.TweenCallback p_function) { settings.onStart = p_function; return this; }
		public TweenParms OnUpdate(TweenDelegate.TweenCallback p_function) { settings.onUpdate = p_function; return this; }
		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function) { settings.onComplete = p_function; return this; }

		public TweenParms Loops(int p_loops, LoopType p_loopType)
		{
			settings.loops = p_loops;
			settings.loopType = p_loopType;
			return this;
		}
	}

	public class SequenceParms
	{
		internal readonly Settings settings = new Settings();

		public SequenceParms UpdateType(UpdateType p_updateType) { settings.updateType = p_updateType; return this; }
		public SequenceParms OnUpdate(TweenDelegate.TweenCallback p_function) { settings.onUpdate = p_function; return this; }
		public SequenceParms OnComplete(TweenDelegate.TweenCallback p_function) { settings.onComplete = p_function; return this; }
		public SequenceParms OnComplete(TweenDelegate.TweenCallbackWParms p_function) { settings.onCompleteWParms = p_function; return this; }
		public SequenceParms OnStepComplete(TweenDelegate.TweenCallback p_function) { settings.onStepComplete = p_function; return this; }
		public SequenceParms OnStepComplete(TweenDelegate.TweenCallbackWParms p_function) { settings.onStepCompleteWParms = p_function; return this; }

		public SequenceParms Loops(int p_loops, LoopType p_loopType)
		{
			settings.loops = p_loops;
			settings.loopType = p_loopType;
			return this;
		}
	}
}
