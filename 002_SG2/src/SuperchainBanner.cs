/*
 * Drives a super-chain banner. Open slides in the two line anchors and fades in the background
 * after openDelay, then starts the text once the lower line finishes. After a further effectDelay,
 * Update plays a sound and spawns a background effect. Close replays every animator after
 * closeDelay with the close ease and offsets, reverses the background fade, and destroys the
 * banner when the upper line completes.
 */
using UnityEngine;
using Holoville.HOTween;

public class SuperchainBanner : BaseBanner
{
	public UIAnchorExAnimator _animatorUpline;
	public UIAnchorExAnimator _animatorDownline;
	public UIAnchorExAnimator _animatorText;
	public TweenAlpha _animatorBackground;
	public GameObject backgroundEffectPrefab;
	
	public float closeDelay;
	public Vector2 closeUplinePixeloffset;
	public Vector2 closeDownlinePixeloffset;
	public Vector2 closeTextPixeloffset;
	
	public float openDelay = 0.2f;
	public float effectDelay = 0.4f;
	
	public EaseType closeEaseType = EaseType.EaseInCubic;
	
	/// <summary>
	/// Seconds left before the background effect spawns; Update counts it down only while
	/// _effectflag is set.
	/// </summary>
	protected float _effecttime;
	protected bool _effectflag;
	public SimpleSE superChainModeFireSE;
	
	protected override bool OnConstruct()
	{
		return true;
	}
	
	public override void Appear()
	{
		Construct();
		Disappear();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	protected override void Disappear()
	{
	}
	
	private void Update()
	{
		if (!_effectflag)
		{
			return;
		}
		_effecttime -= Time.deltaTime;
		if (_effecttime <= 0.0f)
		{
			superChainModeFireSE.Play();
			GameObject go = (GameObject)GameObject.Instantiate(backgroundEffectPrefab, Vector3.zero, Quaternion.identity);
			go.transform.parent = transform;
			// The spawned effect keeps the prefab's own local position relative to this banner,
			// and clearing the flag makes it spawn once per Open.
			go.transform.localPosition = backgroundEffectPrefab.transform.localPosition;
			_effectflag = false;
		}
	}
	
	public void Open()
	{
		// The timer includes openDelay, so the effect is timed from when the lines start moving:
		// 0.2 + 0.4 gives 0.6 seconds.
		_effecttime = effectDelay + openDelay;
		_effectflag = true;
		_animatorUpline.delay = openDelay;
		_animatorDownline.delay = openDelay;
		_animatorBackground.delay = openDelay;
		_animatorUpline.enabled = true;
		_animatorDownline.enabled = true;
		_animatorBackground.enabled = true;
		_animatorUpline.SetTargets();
		_animatorUpline.Play(true);
		_animatorDownline.SetTargets();
		_animatorDownline.Play(true);
		
		UIAnchorExAnimator.OnCompleteHandler callback = null;
		callback = (forward, animator) => {
			_animatorText.delay = 0f;
			_animatorText.enabled = true;
			_animatorText.SetTargets();
			_animatorText.Play(true);
		};
		_animatorDownline.OnComplete += callback;
	}
	
	public void Close()
	{
		UIAnchorExAnimator.OnCompleteHandler callback = null;
		callback = (forward, animator) => {
			Destroy(this.gameObject);
		};
		
		_animatorBackground.delay = closeDelay;
		_animatorUpline.delay = closeDelay;
		_animatorDownline.delay = closeDelay;
		_animatorText.delay = closeDelay;
		
		// Swapping from and to runs the background fade backwards, for example 0 to 1 becomes 1 to
		// 0; Reset then restarts the tween from the new start.
		float from = _animatorBackground.from;
		float to = _animatorBackground.to;
		_animatorBackground.from = to;
		_animatorBackground.to = from;
		_animatorBackground.Reset();
		_animatorBackground.Play(true);
		
		_animatorUpline.easeType = closeEaseType;
		_animatorDownline.easeType = closeEaseType;
		_animatorText.easeType = closeEaseType;
		_animatorUpline.pixelOffset = closeUplinePixeloffset;
		_animatorUpline.SetTargets();
		_animatorUpline.OnComplete += callback;
		_animatorUpline.Play(true);
		_animatorDownline.pixelOffset = closeDownlinePixeloffset;
		_animatorDownline.SetTargets();
		_animatorDownline.Play(true);
		_animatorText.pixelOffset = closeTextPixeloffset;
		_animatorText.SetTargets();
		_animatorText.Play(true);
	}
}
