/*
 * Holds motion names, motion patterns and a background sprite name that a cut-in banner uses in
 * place of its own, and sets the character sprite when initialized.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class AllyCutinController : MonoConstructable
{
	public string backgroundSpriteName;

	public string skillNameMotionName;
	public string skillOpenMotionName;
	public string skillCloseMotionName;
	public HOTMotionSeqPattern[] motionPatterns;
	
	protected override bool OnConstruct()
	{
		return true;
	}

	public void Initialize(CutinBanner cutin, uint cutinIndex, TweenDelegate.TweenCallback complete)
	{
		var t = this.transform.Find("character");
		UISprite sp = t.GetComponent<UISprite>();

		// With cutinIndex 2 the sprite becomes skillcutin2.
		sp.spriteName = "skillcutin"+cutinIndex;

		if(complete != null)
			complete();
	}


}
