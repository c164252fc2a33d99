/*
 * Shows a character skill cut-in. Create writes the skill name, anchors the art and the cover to a
 * given widget and loads the character texture. The load callback colours the background by weapon
 * type and realigns the texture. Play slides the texture in with its anchor animator, holds, and
 * slides it back.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class CutinCharacterSkillBanner : BaseBanner
{
	public float duration = 0.8f;

	protected CharacterCutinTexture	_texture;

	protected UISprite _bg;
	public Color[] colorBackground;
	protected UIAnchorEx _anchor;
	protected UIAnchorEx _anchorCover;
	protected UIAnchorExAnimator _animator;

	protected override bool OnConstruct()
	{
		Transform tf;
		
		tf = transform.Find("base/bg");
		_bg = tf.GetComponent<UISprite>();

		_texture = GetComponentInChildren<CharacterCutinTexture>();
		_anchor = _texture.GetComponent<UIAnchorEx>();
		_animator = _texture.GetComponent<UIAnchorExAnimator>();

		tf = transform.Find("cover");
		_anchorCover = tf.GetComponent<UIAnchorEx>();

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

#region "cutin area"

	public void Create(GameObject anchorParent, SG2.UserCharacterProxy character, TweenDelegate.TweenCallback loadComplete)
	{
		Transform tf = transform.Find("base/ribbon/text");
		var txt = tf.GetComponent<LocalizedUISysFontLabelHelper>();
		txt.SetTranslated(character.skillName);

		if(anchorParent != null)
		{
			var widget = anchorParent.GetComponent<UIWidget>();
			_anchor.widgetContainer = widget;
			_anchor.ForceUpdate();
			
			_anchorCover.widgetContainer = widget;
			_anchorCover.ForceUpdate();
		}

		// Runs whatever the load result is; WeaponTypeNumber 1 picks colorBackground[0], so the
		// number must lie between 1 and the array length.
		var complete = new ResourceUITexture.OnDidLoadHandler((ResourceUITexture tag, bool success)=>
		{
			_bg.color = colorBackground[character.WeaponTypeNumber - 1];
			_texture.UpdateAlignment();
			if(loadComplete != null)
				loadComplete();
		});
		_texture.Load(character, true, complete);
	}
	
	public void Unload()
	{
		_texture.Unload();
		GameObject.Destroy(this.gameObject);
	}
	
	
	public void Play(TweenDelegate.TweenCallback complete)
	{
		StartCoroutine(cutinPlay(complete));
	}

	IEnumerator cutinPlay(TweenDelegate.TweenCallback done)
	{
		// Saves the starting offset so the second play can animate back to it.
		Vector2 orgpos = _anchor.pixelOffset;

		bool isdone = false;

		UIAnchorExAnimator.OnCompleteHandler complete = null;
		complete = (bool forward, UIAnchorExAnimator animator) => {
			isdone = true;
		};

		// Waits one frame before building the animator targets.
		yield return null;

		// The handler only sets isdone; each wait loop polls it once per frame until the animation
		// finishes.
		isdone = false;
		_animator.SetTargets();
		_animator.Play(true);

		_animator.OnComplete += complete;

		while( !isdone ) yield return null;

		// Holds for duration seconds, 0.8 by default, between sliding in and sliding out.
		yield return new WaitForSeconds(duration);

		isdone = false;
		_animator.pixelOffset = orgpos;
		_animator.SetTargets();
		_animator.Play(true);

		while( !isdone ) yield return null;

		_animator.OnComplete -= complete;

		if(done != null) done();
	}
#endregion "cutin area"
}
