/*
 * Slides one character thumbnail along a container's width so that a set of thumbnails ends up
 * evenly spread, and can later slide it back out and destroy it. OnConstruct records the anchor's
 * starting offsets. Setup, which calls Construct first, binds the container, the margins and the
 * first child thumbnail. AnimateIn and AnimateOut then each set a target x on the animator and
 * play it through Reposition.
 */
using UnityEngine;

// Keeps characters within a box an arranged way.
public class BoxCharacterThumbContainer : MonoConstructable
{
	protected UIAnchorEx _anchor;
	protected UIAnchorExAnimator _anim;
	protected CharacterThumb _thumb;
	protected UIWidget _container;
	protected float _origPixelOffset;
	protected Vector2 _origRelativeOffset;
	protected float _leftMargin;
	protected float _rightMargin;
	
	protected override bool OnConstruct()
	{
		_anchor = GetComponent<UIAnchorEx>();
		// The original offsets are kept so AnimateOut can return the thumbnail to where it
		// started.
		_origPixelOffset = _anchor.pixelOffset.x;
		_origRelativeOffset = _anchor.relativeOffset; 

		_anim = GetComponent<UIAnchorExAnimator>();

		return true;
	}

	// Configures
	public virtual void Setup(UIWidget container, float leftMargin, float rightMargin)
	{
		Construct(); 
		_anchor.widgetContainer = container;
		// Takes the first CharacterThumb among the children, inactive ones included; with none,
		// indexing the empty array throws.
		_thumb = GetComponentsInChildren<CharacterThumb>(true)[0];
		_container = container;
		_leftMargin = leftMargin;
		_rightMargin = rightMargin;
	}

	// Animates the container in the location so characters will be organized.
	public void AnimateIn(int index, int count, Holoville.HOTween.Core.TweenDelegate.TweenCallback complete = null)
	{
		float containerWidth = _container.cachedTransform.localScale.x - (_leftMargin + _rightMargin);
		float thumWidth = _thumb.CharacterSprite.cachedTransform.localScale.x;
		float charsWidth = count * thumWidth;
		float halfOfChar = thumWidth / 2;
		float offsetLength;

		if (count > 1 && containerWidth < charsWidth)
		{
			// If the margins are not enough, each character tries to locate in equal interval with ignoring the margins.
			float restContainerWidth = containerWidth - thumWidth;
			// Overlap case, e.g. usable width 580, thumb 100, count 8: restContainerWidth is 480,
			// index 0 gives 0 and index 7 gives 480, so centers run from 10+0+50=60 to
			// 10+480+50=540 in equal steps.
			offsetLength = Mathf.Lerp(0, restContainerWidth, (float)index / (float)(count - 1));
			Reposition(_leftMargin + offsetLength + halfOfChar, complete);
		}
		else
		{
			// Fitting case splits the spare width into count+1 equal gaps: width 580, thumb 100,
			// count 3 gives gaps of 70, so index 0 sits at 10+50+70=130, index 1 at 300 and index
			// 2 at 470; a single thumb lands in the middle.
			offsetLength = (containerWidth - charsWidth) / (count + 1);
			offsetLength = halfOfChar + (index + 1) * offsetLength + thumWidth * index;
			Reposition(_leftMargin + offsetLength, complete);
		}
	}

	public void AnimateOut()
	{
		_anim.relativeOffset = _origRelativeOffset;		
		Reposition(_origPixelOffset, OnDidAnimateOut);			
	}

	protected void Reposition(float x, Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
	{
		_anim.pixelOffset.x = x;
		_anim.SetTargets();
		
		if (complete != null)
		{
			bool done = false;
			// The handler is never removed from OnComplete, so the done flag makes complete run
			// once even if the animator finishes again later.
			_anim.OnComplete += (bool forward, UIAnchorExAnimator anim) =>
			{
				if (!done)
				{
					done = true;
					complete();
				}
			};
		}
		
		_anim.Play(true);
	}
	
	protected void OnDidAnimateOut()
	{
		Destroy(gameObject);
	}
}
