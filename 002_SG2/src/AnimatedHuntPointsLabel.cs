/*
 * Pops up a points badge: a background bar and an icon grow in, the text appears and holds, then
 * everything shrinks away and the caller's callback runs. Completing Animate's sequence starts
 * HideAnimate. Both methods store their sequence in _seq and kill any earlier one, so a new call
 * cuts off whatever was running. OnConstruct must run first, because it records the icon's resting
 * scale that the show tween restores.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class AnimatedHuntPointsLabel : MonoConstructable
{
	protected Sequence _seq;
	public UILabel labelPoint;
	public UISprite spriteIcon;
	public UISlicedSprite spriteBg;
	private Vector3 _scaleIcon;

	protected override bool OnConstruct ()
	{
		_scaleIcon = spriteIcon.transform.localScale;
		return true;
	}
	
	protected void OnDestroy ()
	{
		HOTweenUtils.Kill (ref _seq);
	}

	
	public void Animate (Vector2 pos, uint huntPoints, TweenDelegate.TweenCallback complete = null)
	{
		// Adds a "P" suffix, so 120 becomes "120P". The text starts fully transparent.
		labelPoint.text = huntPoints.ToString() + "P";
		labelPoint.alpha = 0.0f;
		Vector3 s = spriteBg.transform.localScale;
		// The bar's target width is the label's relative width times the font size, plus 85. The
		// bar itself starts at zero width, and only s.x is used as a target.
		s.x = labelPoint.relativeSize.x * labelPoint.font.size + 85f;
		spriteBg.transform.localScale = new Vector3(0.0f, spriteBg.transform.localScale.y, 0.0f);
		spriteIcon.transform.localScale = Vector3.zero;
		// Places the badge 30 units left of pos, at z -10.
		transform.localPosition = new Vector3(pos.x - 30f, pos.y, -10f);

		// The bar and icon grow from 0.3 s over 0.25 s, and the alpha snaps to 1 at 0.55 s with
		// zero duration. The appended 0.8 s hold makes the show last about 1.35 s before hiding
		// begins.
		float tweenDelay = 0.3f;
		float iconDuration = 0.25f;
		float bgDuration = 0.25f;
		float labelDuration = 0.0f;

		SequenceParms comParms = new SequenceParms ();
		comParms.OnComplete (delegate() {

			HideAnimate(complete);

		});

		Sequence seq = new Sequence (comParms);

		TweenParms tp;
		
		tp = new TweenParms ();
		tp.Ease (EaseType.EaseOutBack);
		tp.Prop("localScale", new PlugVector3X(s.x));
		seq.Insert (tweenDelay, HOTween.To (spriteBg.transform, bgDuration, tp));

		tp = new TweenParms ();
		tp.Ease (EaseType.EaseOutBack);
		tp.Prop("localScale", _scaleIcon);
		seq.Insert (tweenDelay, HOTween.To (spriteIcon.transform, iconDuration, tp));
		
		tp = new TweenParms ();
		tp.Ease (EaseType.Linear);
		tp.Prop("alpha", 1);
		seq.Insert (tweenDelay + bgDuration, HOTween.To (labelPoint, labelDuration, tp));
		seq.AppendInterval (0.8f);

		HOTweenUtils.Kill (ref _seq);
		
		_seq = seq;
		_seq.Play ();
	}

	protected void HideAnimate(TweenDelegate.TweenCallback complete)
	{
		// The bar and icon shrink over 0.25 s while the text disappears at once. The appended 1 s
		// interval means complete fires about 1.25 s after hiding starts.
		float tweenDelay = 0.0f;
		float iconDuration = 0.25f;
		float bgDuration = 0.25f;
		float labelDuration = 0.0f;
		
		SequenceParms comParms = new SequenceParms ();
		comParms.OnComplete (delegate() {
			
			if(complete!=null){
				complete();
			}
				
		});
		
		Sequence seq = new Sequence (comParms);
		
		TweenParms tp;
		
		tp = new TweenParms ();
		tp.Ease (EaseType.EaseInBack);
		tp.Prop("localScale", new PlugVector3X(0.0f));
		seq.Insert (tweenDelay, HOTween.To (spriteBg.transform, bgDuration, tp));
		
		tp = new TweenParms ();
		tp.Ease (EaseType.EaseInBack);
		tp.Prop("localScale", Vector3.zero);
		seq.Insert (tweenDelay, HOTween.To (spriteIcon.transform, iconDuration, tp));
		
		tp = new TweenParms ();
		tp.Ease (EaseType.Linear);
		tp.Prop("alpha", 0);
		seq.Insert (tweenDelay, HOTween.To (labelPoint, labelDuration, tp));

		seq.AppendInterval (1.0f);
		
		HOTweenUtils.Kill (ref _seq);
		
		_seq = seq;
		_seq.Play ();
	}
}
