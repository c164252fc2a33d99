// Stand-in for HOTween (Holoville.HOTween): callback types.
namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
	}
}

namespace Holoville.HOTween
{
	// What a callback with parameter gets: the tween or sequence that called it.
	public class TweenEvent
	{
		internal readonly Core.ABSTweenComponent tween;

		internal TweenEvent(Core.ABSTweenComponent tween) { this.tween = tween; }
	}
}
