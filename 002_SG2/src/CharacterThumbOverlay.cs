/*
 * Controls the overlay layers on a character thumbnail. OnConstruct looks up the named children
 * and their tweens. Each Show/Hide pair changes one layer only when its enabled state differs, and
 * restarts that layer's tween on show. Several center icons can be active at once: their sprite
 * names are kept in _keys, and CenterSpriteChanger moves to the next one whenever the center
 * sprite's alpha drops to about zero. Start records the local position that Reparent restores
 * after the overlay moves under a new parent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CharacterThumbOverlay : MonoConstructable
{
	protected UISprite _background;
	protected UISprite _foreground;
	protected TweenColor _foregroundTween;
	protected UISprite _frame;
	protected TweenColor _frameTween;

	protected UISprite _number;

	protected UISprite _skillLevelIcon;
	protected TweenAlpha _skillLevelIconTween;

	protected UISprite _sellIcon;
	protected TweenAlpha _sellIconTween;

	protected UISprite _favoriteIcon;

	protected UISprite _localizedCenterSprite;
	protected TweenAlpha _centerSpriteTween;
	/// <summary>
	/// Sprite names rotated in the center, without duplicates; _currentkeysIndex points to the one
	/// shown.
	/// </summary>
	protected List<string> _keys;
	protected int _currentkeysIndex;

	protected Vector3 _defaultPosition;

	protected override bool OnConstruct()
	{

		Transform transform;
		// Every named child must exist: Find returns null for a missing child, and the
		// GetComponent call then throws.
		transform = _transform.Find("Background");
		_background = transform.GetComponent<UISprite>();

		transform = _transform.Find("Foreground");
		_foreground = transform.GetComponent<UISprite>();
		_foregroundTween = transform.GetComponent<TweenColor>();

		transform = _transform.Find("Frame");
		_frame = transform.GetComponent<UISprite>();
		_frameTween = transform.GetComponent<TweenColor>();

		transform = _transform.Find("CenterSprite");
		_localizedCenterSprite = transform.GetComponent<UISprite>();
		_centerSpriteTween = transform.GetComponent<TweenAlpha>();

		transform = _transform.Find("Number");
		_number = transform.GetComponent<UISprite>();

		transform = _transform.Find("SkillLevelIcon");
		_skillLevelIcon = transform.GetComponent<UISprite>();
		_skillLevelIconTween = transform.GetComponent<TweenAlpha>();

		transform = _transform.Find("SellIcon");
		_sellIcon = transform.GetComponent<UISprite>();
		_sellIconTween = transform.GetComponent<TweenAlpha>();

		transform = _transform.Find("Favorite");
		_favoriteIcon = transform.GetComponent<UISprite>();

		_keys = new List<string>();
		
		return true;
	}

	protected void Start()
	{
		// Captured once at Start, so Reparent puts the overlay at this same local offset under any
		// parent.
		_defaultPosition = _transform.localPosition;
	}

	/**
	 * @brief 親を変更する
	 */
	public void Reparent(Transform parent)
	{
		_transform.parent = parent;
		_transform.localPosition = _defaultPosition;
	}

	public void ShowBackground()
	{
		if (_background.enabled == false) {
			_background.enabled = true;
		}
	}

	public void HideBackground()
	{
		if (_background.enabled == true) {
			_background.enabled = false;
		}
	}

	public void ShowForeground()
	{
		if (_foreground.enabled == false) {
			// Color, tween state and playback are reset so each show replays the tween from its
			// start.
			_foreground.color = _foregroundTween.from;
			_foregroundTween.Reset();
			_foreground.enabled = true;
			_foregroundTween.Play(true);
		}
	}

	public void HideForeground()
	{
		if (_foreground.enabled == true) {
			// Both the sprite and its tween are switched off.
			_foreground.enabled = _foregroundTween.enabled = false;
		}
	}

	public void ShowFrame()
	{
		if (_frame.enabled == false) {
			_frame.color = _frameTween.from;
			_frameTween.Reset();
			_frame.enabled = true;
			_frameTween.Play(true);
		}
	}

	public void HideFrame()
	{
		if (_frame.enabled == true) {
			_frame.enabled = _frameTween.enabled = false;
		}
	}

	public void ShowParty(bool hasBackground = true)
	{
		if (hasBackground)
		{
			ShowBackground();
		}
		ShowCenterSprite("icon_party");
	}

	public void HideParty()
	{
		RemoveCenterSpriteName("icon_party");
		HideBackground();
	}

	public void ShowNumber(uint num)
	{
		// Showing a number also brings up the background.
		ShowBackground();

		if (_number.enabled == false) {
			_number.enabled = true;
		}
		// The sprite is named after the number; for example, 3 uses sprite "3".
		_number.spriteName = num + string.Empty;
	}

	public void HideNumber()
	{
		if (_number.enabled == true) {
			_number.enabled = false;
		}
	}

	public void ShowSkillLevelIcon()
	{
		if (_skillLevelIcon.enabled == false) {
			_skillLevelIcon.enabled = true;
			_skillLevelIconTween.Reset();
			_skillLevelIconTween.Play(true);
		}
	}

	public void HideSkillLevelIcon()
	{
		if (_skillLevelIcon.enabled == true) {
			_skillLevelIcon.enabled = false;
			_skillLevelIconTween.enabled = false;
		}
	}

	public void ShowSellIcon()
	{
		if (_sellIcon.enabled == false) {
			_sellIcon.enabled = true;
			_sellIconTween.Reset();
			_sellIconTween.Play(true);
		}
	}

	public void HideSellIcon()
	{
		if (_sellIcon.enabled == true) {
			_sellIcon.enabled = false;
			_sellIconTween.enabled = false;
		}
	}

	public void ShowFavoriteIcon()
	{
		if (_favoriteIcon.enabled == false) {
			_favoriteIcon.enabled = true;
		}
	}

	public void HideFavoriteIcon()
	{
		if (_favoriteIcon.enabled == true) {
			_favoriteIcon.enabled = false;
		}
	}

	protected void ShowCenterSprite(string key)
	{
		// A key already present is not added twice; if the center sprite is already showing, the
		// new key just joins the rotation.
		if(!_keys.Contains(key))
		{
			_keys.Add(key);
		}
		
		if (_localizedCenterSprite.enabled == false) {
			_currentkeysIndex = 0;
			_centerSpriteTween.Reset();
			_centerSpriteTween.Play(true);
			_localizedCenterSprite.spriteName = _keys[_currentkeysIndex];
			_localizedCenterSprite.enabled = true;
			
			// Started by name so HideCenterSprite can stop it with StopCoroutine using the same
			// name.
			StartCoroutine("CenterSpriteChanger");
		}
	}

	public void HideCenterSprite()
	{
		// The key list is cleared even when the sprite is already hidden.
		_keys.Clear();
		_currentkeysIndex = 0;
		if (_localizedCenterSprite.enabled == true) {
			StopCoroutine("CenterSpriteChanger");
			_localizedCenterSprite.enabled = false;
			_centerSpriteTween.enabled = false;
		}
	}

	/**
	 * @brief 表示したアイコンの種類を削除する
	 */
	public void RemoveCenterSpriteName(string key)
	{
		if(_keys.Contains(key))
		{
			// Removing the last key hides the center sprite entirely.
			if(_keys.Count == 1)
			{
				_keys.Clear();
				_currentkeysIndex = 0;
				HideCenterSprite();
			}else{
				int numKey = _keys.IndexOf(key);
				// If the shown key is removed, the display steps back one entry and wraps to the
				// end. Example: with keys [icon_party, icon_base] showing index 1, removing
				// icon_base shows icon_party at index 0 and leaves [icon_party].
				if(_currentkeysIndex == numKey)
				{
					_currentkeysIndex--;
					if(_currentkeysIndex < 0)
					{
						_currentkeysIndex = _keys.Count -1;
					}
					_localizedCenterSprite.spriteName = _keys[_currentkeysIndex];
				}
				_keys.RemoveAt(numKey);
			}
		}
	}

	public void ShowBase(bool hasBackground = true)
	{
		if (hasBackground)
		{
			ShowBackground();
		}
		ShowCenterSprite("icon_base");
	}

	public void HideBase()
	{
		// Unlike HideParty, this leaves the background as it is.
		RemoveCenterSpriteName("icon_base");
	}

	public void HideEvolutionImpossible()
	{
		HideCenterSprite();
		HideBackground();
	}

	public void DisableAll()
	{
		// Skill level, sell and favorite icons are not touched here.
		HideFrame();
		HideParty();
		HideBackground();
		HideForeground();
		HideNumber();
		HideCenterSprite();
	}

	private IEnumerator CenterSpriteChanger()
	{
		bool ischanged = false;
		while(true)
		{
			// Alpha is truncated to whole percent, so 0.019 gives 1 and triggers the switch.
			var percentAlpha =(int)(_localizedCenterSprite.alpha * 100);

			if(percentAlpha <= 1)
			{
				// ischanged allows one switch per dip to transparency and rearms once alpha rises
				// above 1%. With two keys, index 1 advances to 2 and wraps to 0.
				if (!ischanged) {
					_currentkeysIndex++;
					_currentkeysIndex %= _keys.Count;
					_localizedCenterSprite.spriteName = _keys[_currentkeysIndex];
					ischanged = true;
				}
			}else{
				ischanged = false;
			}
			// Polls once per frame until stopped.
			yield return null;
		}
	}
	
}
