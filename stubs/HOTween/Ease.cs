// Stand-in for HOTween (Holoville.HOTween): the ease curves of EaseType, on a 0..1 time.
using System;

namespace Holoville.HOTween.Core.Easing
{
	internal static class Ease
	{
		const float HalfPi = (float)(Math.PI / 2);
		const float Back = 1.70158f;

		internal static float Apply(EaseType ease, float t)
		{
			switch (ease)
			{
				case EaseType.EaseInSine: return 1f - (float)Math.Cos(t * HalfPi);
				case EaseType.EaseOutSine: return (float)Math.Sin(t * HalfPi);
				case EaseType.EaseInOutSine: return 0.5f * (1f - (float)Math.Cos(t * Math.PI));
				case EaseType.EaseOutQuad: return 1f - (1f - t) * (1f - t);
				case EaseType.EaseInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
				case EaseType.EaseInCubic: return t * t * t;
				case EaseType.EaseOutCubic: return 1f - (float)Math.Pow(1f - t, 3);
				case EaseType.EaseInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (float)Math.Pow(1f - t, 3);
				case EaseType.EaseInQuart: return (float)Math.Pow(t, 4);
				case EaseType.EaseInQuint: return (float)Math.Pow(t, 5);
				case EaseType.EaseInExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
				case EaseType.EaseOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
				case EaseType.EaseInCirc: return 1f - (float)Math.Sqrt(1f - t * t);
				case EaseType.EaseInElastic: return t <= 0f || t >= 1f ? t : -(float)(Math.Pow(2, 10 * (t - 1f)) * Math.Sin((t - 1.075f) * 2 * Math.PI / 0.3f));
				case EaseType.EaseOutElastic: return t <= 0f || t >= 1f ? t : (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075f) * 2 * Math.PI / 0.3f)) + 1f;
				case EaseType.EaseInBack: return t * t * ((Back + 1f) * t - Back);
				case EaseType.EaseOutBack: t -= 1f; return t * t * ((Back + 1f) * t + Back) + 1f;
				case EaseType.EaseOutBounce: return Bounce(t);
				// Any EaseType without a case here moves in a straight line in this stub, while
				// HOTween gives each of its ease types its own curve.
				default: return t;
			}
		}

		static float Bounce(float t)
		{
			if (t < 1f / 2.75f) return 7.5625f * t * t;
			if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
			if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
			t -= 2.625f / 2.75f;
			return 7.5625f * t * t + 0.984375f;
		}
	}
}
