/*
 * Shows a floating chain or hit counter that plays a motion sequence and then fades out. Show runs
 * Prepare to reset state and events, sets the localized text, clamps the position inside the
 * clipping rect, then subscribes to the motion events and plays it. When the motion reports
 * "complete", the counter unsubscribes, starts the label's alpha tween, and on its finish
 * deactivates itself. DisableEvents runs before each subscription and on destroy, so the handlers
 * are never attached twice.
 */
using UnityEngine;
using Holoville.HOTween;

public class UIPuzzleChainCount : MonoConstructable
{
	public Vector3 initialScale;
	public float clippingHalfScale;
	public Vector2 minClippingMargin;
	public Vector2 maxClippingMargin;
	
	public HOTMotionSeq motion;
	
	protected LocalizedUILabelHelper _label;
	protected TweenAlpha _tweenAlpha;

	protected override bool OnConstruct()
	{
		Transform label = _transform.Find("Label");
		_label = label.GetComponent<LocalizedUILabelHelper>();
		_tweenAlpha = label.GetComponent<TweenAlpha>();
		_tweenAlpha.enabled = false;
		return true;
	}

	protected void OnDestroy()
	{
		DisableEvents();
		motion.Kill();
	}

	protected void DisableEvents()
	{
		motion.OnDidStart -= OnMotionEvent;
		motion.OnDidComplete -= OnMotionEvent;
		if (_tweenAlpha != null) {
			_tweenAlpha.onFinished -= OnTweenAlphaDidFinish;
		}
	}

	protected void OnMotionEvent(string parameter)
	{
		// Start and complete share one handler, and only "complete" starts the fade.
		if (parameter == "complete") {
			DisableEvents();
			motion.Kill();

			// The alpha is set to the tween's start value before Reset and Play, so the fade
			// starts with no jump.
			_label.Label.alpha = _tweenAlpha.from;
			_tweenAlpha.onFinished += OnTweenAlphaDidFinish;
			_tweenAlpha.Reset();
			_tweenAlpha.Play(true);
		}
	}

	protected void OnTweenAlphaDidFinish(UITweener tween)
	{
		DisableEvents();
		gameObject.SetActiveSelf(false);
		_label.SetActiveSelf(false);
		// Disables the label, its helper and the tween so the hidden counter does no further work.
		_label.Label.enabled = _label.enabled = _tweenAlpha.enabled = false;
	}

	/// <summary>
	/// Safe to call repeatedly: it kills any running motion and fade and restores scale and alpha.
	/// </summary>
	protected void Prepare()
	{
		Construct();
		DisableEvents();
		motion.Kill();
		gameObject.SetActiveSelf(true);
		_label.SetActiveSelf(true);
		_tweenAlpha.enabled = false;
		_label.Label.alpha = _tweenAlpha.from;
		_transform.localScale = initialScale;
	}

	protected void Position(Vector2 pos, Rect clipping)
	{
		Vector3 p = _transform.localPosition;
		p.x = pos.x;
		p.y = pos.y;

		// Margins shrink the rect; e.g. xMin -100 with a margin of 10 becomes -90.
		clipping.xMin += minClippingMargin.x;
		clipping.xMax -= maxClippingMargin.x;
		clipping.yMin += minClippingMargin.y;
		clipping.yMax -= maxClippingMargin.y;
		
		UILabel l = _label.Label;
		Vector2 labelSize = l.relativeSize * l.font.size;
		// The half size is the label's pixel size times clippingHalfScale.
		Vector2 hSize = labelSize * clippingHalfScale;
		// Left overflow pins x to the edge, and right overflow pins it to the edge minus the half
		// size. With xMax 90 and half size 20, x 80 becomes 70.
		if (p.x - hSize.x < clipping.xMin) {
			p.x = clipping.xMin;
		} else if (p.x + hSize.x > clipping.xMax) {
			p.x = clipping.xMax - hSize.x;
		}
		
		if (p.y - hSize.y < clipping.yMin) {
			p.y = clipping.yMin;
		} else if (p.y + hSize.y > clipping.yMax) {
			p.y = clipping.yMax - hSize.y;
		}

		_transform.localPosition = p;
	}

	protected void UpdateTranslation(int count, int weaponType, bool processing)
	{
		if (!processing) {
			// Picks the singular key for a count of 1 and the plural otherwise; processing selects
			// hit wording instead of chain wording.
			_label.I18nKey = "quest.chain_counter.format." + (count == 1 ? "chain" : "chains");
		} else {
			_label.I18nKey = "quest.chain_counter.format." + (count == 1 ? "hit" : "hits");
		}
		_label.I18nParameters = new string[]{ count.ToString() };
		_label.UpdateTranslation();
	}

	public void Show(int count, int weaponType, Vector2 pos, Rect limits, bool processing)
	{
		Prepare();
		UpdateTranslation(count, weaponType, processing);
		Position(pos, limits);
		_label.enabled = _label.Label.enabled = true;
		motion.OnDidStart += OnMotionEvent;
		motion.OnDidComplete += OnMotionEvent;
		motion.Play();
	}


}
