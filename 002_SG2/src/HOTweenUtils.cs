/// <summary>
/// Wraps one Tweener in a new Sequence, with default SequenceParms when none are given, and kills
/// HOTween tweens through a ref parameter.
/// </summary>
public class HOTweenUtils
{
	public static Holoville.HOTween.Sequence TweenerToSequence(Holoville.HOTween.Tweener tweener, Holoville.HOTween.SequenceParms parms=null)
	{
		if (parms == null)
			parms = new Holoville.HOTween.SequenceParms();
		
		var seq = new Holoville.HOTween.Sequence(parms);
		seq.Append(tweener);
		
		return seq;
	}

	public static void Kill(ref Holoville.HOTween.Tweener comp)
	{
		if (comp != null)
		{
			comp.Kill();
			// Clears the caller's variable, so calling Kill again on it does nothing.
			comp = null;
		}
	}
	
	public static void Kill(ref Holoville.HOTween.Sequence comp)
	{
		if (comp != null)
		{
			comp.Kill();
			comp = null;
		}
	}
}
