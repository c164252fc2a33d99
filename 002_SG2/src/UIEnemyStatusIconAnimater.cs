/*
 * Animates one icon with HOTween sequences: a pop-in that fades in and grows, a shrink-out, and a
 * slide between two positions. SetDefaultScale must run first, because it caches the UISprite and
 * the resting scale that InitAnimation and HideAnimation use. Scale animations share
 * publicSeqScale and slides share publicSeqPos. Starting a new animation kills the one in the same
 * slot, so a slide can run alongside a scale animation but never beside another slide. OnDestroy
 * and KillAnimation stop both slots.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;


public class UIEnemyStatusIconAnimater : MonoBehaviour
{

	public Sequence publicSeqScale;
	public Sequence publicSeqPos;

	protected UISprite _sprite;
	protected Vector3 _defaultScale;
	


	protected void OnDestroy()
	{
		KillAnimation();
	}

	public void SetDefaultScale(Vector3 scale)
	{
		_sprite = gameObject.GetComponent<UISprite>();
		_defaultScale = scale;
	}

    public void InitAnimation( float delay, TweenDelegate.TweenCallback complate=null )
    {
		// The icon starts at 1% of its resting scale and fully transparent, so the elastic tween
		// grows it from almost nothing.
		transform.localScale = _defaultScale * 0.01f;
		_sprite.alpha = 0;
		Sequence seq = new Sequence( new SequenceParms().OnComplete( delegate(){
			if( complate != null )
			{
				complate();
			}
		}));
		seq.AppendInterval( delay );
        TweenParms parms = new TweenParms();
        parms.Prop( "alpha", 1 );
		// After the delay, a zero-duration tween snaps alpha to 1; it does not fade gradually.
		seq.Append( HOTween.To( _sprite, 0.0f, parms ) );
		parms = new TweenParms();
		parms.Ease(EaseType.EaseOutElastic);
		parms.Prop( "localScale", _defaultScale );
		seq.Append( HOTween.To( transform, 0.3f, parms ) );
		// The old sequence is killed before it is replaced; otherwise it would keep writing
		// localScale at the same time as the new one.
		HOTweenUtils.Kill( ref publicSeqScale );
		publicSeqScale = seq;
		publicSeqScale.Play();
		
	}

    public void HideAnimation( TweenDelegate.TweenCallback complate=null )
	{
		Sequence seq = new Sequence( new SequenceParms().OnComplete( delegate(){
			if( complate != null )
			{
				complate();
			}
		}));
		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.EaseInElastic);
		parms.Prop( "localScale", _defaultScale * 0.01f );
		seq.Append( HOTween.To( transform, 0.2f, parms ) );
		HOTweenUtils.Kill( ref publicSeqScale );
		publicSeqScale = seq;
		publicSeqScale.Play();
	}
	
	public void KillAnimation(){
		HOTweenUtils.Kill( ref publicSeqScale );
		HOTweenUtils.Kill( ref publicSeqPos );
	}
	
	public void SlideAnimation( Vector3 initPos, Vector3 targetPos,float delay, TweenDelegate.TweenCallback complate=null )
	{
		Sequence seq = new Sequence( new SequenceParms().OnComplete( delegate(){
			if( complate != null )
			{
				complate();
			}
		}));
		seq.AppendInterval( delay );
		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.Linear);
		parms.Prop( "localPosition", initPos );
		// This zero-duration step jumps to initPos only after the delay, so the icon stays
		// wherever it was while it waits.
		seq.Append( HOTween.To( transform, 0.0f, parms ) );
		parms = new TweenParms();
		parms.Ease(EaseType.EaseOutBack);
		parms.Prop( "localPosition", targetPos );
		seq.Append( HOTween.To( transform, 0.1f, parms ) );
		HOTweenUtils.Kill( ref publicSeqPos );
		publicSeqPos = seq;
		publicSeqPos.Play();
	}
	
	public void SetPosition(Vector3 targetPos)
	{
		// A running slide is killed first so it cannot overwrite the position that is set next.
		HOTweenUtils.Kill( ref publicSeqPos );
		transform.localPosition = targetPos;
	}

}
