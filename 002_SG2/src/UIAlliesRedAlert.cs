/*
 * Shows or hides a top and bottom sprite pair together with their anchor and stretch components,
 * at a shared alpha. Enable and Disable each call Construct first, then switch both sprites.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Core;
using TweenDelegate = Holoville.HOTween.Core.TweenDelegate;

public class UIAlliesRedAlert : MonoConstructable
{
	public Transform					up;
	public Transform					down;
	
	protected UISprite					_upSprite;
	protected UIAnchorEx				_upAnchor;
	protected UIStretchEx				_upStretch;
	protected UISprite					_downSprite;
	protected UIAnchorEx				_downAnchor;
	protected UIStretchEx				_downStretch;
	
	protected override bool OnConstruct()
	{
		_upSprite = up.GetComponent<UISprite>();
		_upAnchor = up.GetComponent<UIAnchorEx>();
		_upStretch = up.GetComponent<UIStretchEx>();
		_downSprite = down.GetComponent<UISprite>();
		_downAnchor = down.GetComponent<UIAnchorEx>();
		_downStretch = down.GetComponent<UIStretchEx>();
		
		// Construction turns both off with force, whatever their current state.
		SetEnabled(_upSprite, _upAnchor, _upStretch, false);
		SetEnabled(_downSprite, _downAnchor, _downStretch, false);
		
		return true;
	}
	
	public void Enable(float alpha)
	{
		Construct();
		
		// Alpha is clamped to 0..1 and shared by both sprites.
		_downSprite.alpha = _upSprite.alpha = Mathf.Clamp01(alpha);
		
		SetEnabled(true);
	}
	
	public void Disable()
	{
		Construct();
		
		SetEnabled(false);
	}
	
	protected void SetEnabled(bool isEnabled)
	{
		SetEnabled(_upSprite, _upAnchor, _upStretch, isEnabled, false);
		SetEnabled(_downSprite, _downAnchor, _downStretch, isEnabled, false);
	}
	
	protected void SetEnabled(UISprite sprite, UIAnchorEx anchor, UIStretchEx stretch, 
	                          bool isEnabled, bool force = true)
	{
		// Without force, a sprite whose anchor already matches is left alone, so a repeated Enable
		// skips the forced updates but still applies the new alpha.
		if(!force && anchor.enabled == isEnabled)
		{
			return;
		}
		anchor.enabled = isEnabled;
		stretch.enabled = isEnabled;
		
		if(isEnabled)
		{
			anchor.ForceUpdate();
			stretch.ForceUpdate();
		}
		
		sprite.enabled = isEnabled;
	}
}
