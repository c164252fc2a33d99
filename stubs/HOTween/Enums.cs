// Stand-in for HOTween (Holoville.HOTween): the enums the game names.
namespace Holoville.HOTween
{
	/// <summary>
	/// Fewer eases than HOTween's EaseType, which also has EaseInQuad, so the numeric values differ
	/// from HOTween's.
	/// </summary>
	public enum EaseType
	{
		Linear,
		EaseInSine, EaseOutSine, EaseInOutSine,
		EaseOutQuad, EaseInOutQuad,
		EaseInCubic, EaseOutCubic, EaseInOutCubic,
		EaseInQuart, EaseInQuint,
		EaseInExpo, EaseOutExpo,
		EaseInCirc,
		EaseInElastic, EaseOutElastic,
		EaseInBack, EaseOutBack,
		EaseOutBounce
	}

	public enum LoopType { Restart, Yoyo, YoyoInverse }

	public enum UpdateType { Update, LateUpdate, TimeScaleIndependentUpdate }

	public enum PathType { Linear, Curved }

	public enum Axis { Z }
}
