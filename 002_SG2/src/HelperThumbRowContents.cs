/*
 * Fills one helper-selection row with the helper's rank, name, skills, friend points and remaining
 * time. Awake finds the row's child transforms by fixed hierarchy paths, including four inherited
 * fields, and stores them. The public Update methods then write text into the localizable
 * components on those children or swap sprites. Most setters return quietly when their child was
 * not found. UpdateIsFriend and UpdateNpc use their transforms without checking, so the prefab
 * must contain Friend/Icon, Friend/FriendPoint and the Rank children.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Dictionary = System.Collections.Generic.Dictionary<string, object>;

public class HelperThumbRowContents : CharacterThumbRowContents
{
	/// <summary>
	/// Child transforms resolved once in Awake; each stays null if its path is missing from the
	/// row's hierarchy.
	/// </summary>
	protected Transform _rankIcon;
	protected Transform _skillExplanation;
	protected Transform _leaderSkill;
	protected Transform _leaderSkillExplanation;
	protected Transform _leaderSkillNone;
	protected Transform _friendPointIcon;
	protected Transform _remainingTimeIconTrans;
	protected Transform _remainingTimeValueTrans;

	protected override void Awake()
	{
		// Runs before the lookups below, which search under the inherited _transform.
		base.Awake();

		// These lines assign inherited fields (_nickNameTrans, _rankTrans, _skillTrans,
		// _friendPointTrans) to this row layout's own paths.
		_nickNameTrans = _transform.Find("UserData/RankAndName/NickName");
		_rankTrans = _transform.Find("UserData/RankAndName/Rank/Value");
		_rankIcon = _transform.Find("UserData/RankAndName/Rank/Icon");
		_skillTrans = _transform.Find("UserData/Skill/Title");
		_skillExplanation = _transform.Find("UserData/Skill/Explanation");
		_leaderSkill = _transform.Find("UserData/LeaderSkill/Title");
		_leaderSkillExplanation = _transform.Find("UserData/LeaderSkill/Explanation");
		_leaderSkillNone = _transform.Find("UserData/LeaderSkill/TitleNone");
		_friendPointTrans = _transform.Find("Friend/FriendPoint");
		_friendPointIcon = _transform.Find("Friend/Icon");
		_remainingTimeIconTrans = _transform.Find("UserData/RankAndName/RemainingTime/Icon");
		_remainingTimeValueTrans = _transform.Find("UserData/RankAndName/RemainingTime/Value");
	}

	public override void SetThumb(uint characterId, uint level, uint skillLevel, UISimpleGrid grid)
	{
		base.SetThumb(characterId, level, skillLevel, grid);
	}
	
	/// <summary>
	/// Background colour is chosen by priority: NPC first (green), then friend (pink), otherwise
	/// white. If the parameter array was just created, its first entry is null and becomes the bare
	/// colour tag "[0c2438]".
	/// </summary>
	public void UpdateIsFriend(bool isFriend, bool isNpc)
	{
		UISprite pointBg = _friendPointIcon.GetComponent<UISprite>();
		I18n.LocalizableBase point = _friendPointTrans.GetComponent<I18n.LocalizableBase>();
		if (null == point.I18nParameters)
		{
			point.I18nParameters = new string[1];
		}

		if (isNpc)
		{	// サポーターの場合は緑バック
			pointBg.spriteName = "bg_friendPointGreen";
			point.I18nParameters[0] = "[0c2438]" + point.I18nParameters[0];
			point.UpdateTranslation();
		}
		else if (isFriend)
		{	// フレンドの場合はバラ色
			pointBg.spriteName = "bg_friendPointPink";
			point.I18nParameters[0] = "[0c2438]" + point.I18nParameters[0];
			point.UpdateTranslation();
		}
		else
		{	// それ以外は白
			pointBg.spriteName = "bg_friendPointWhite";
			point.I18nParameters[0] = "[0c2438]" + point.I18nParameters[0];
			point.UpdateTranslation();
			
			// Only the non-friend, non-NPC case removes the inherited friend marker object.
			if (null != _isFriendTrans)
			{
				UnityEngine.Object.Destroy(_isFriendTrans.gameObject);
			}
		}

		// Resizes the sprite to the dimensions of the newly selected atlas sprite.
		pointBg.MakePixelPerfect();
	}
	
	/// <summary>
	/// Does nothing for non-NPCs. For NPCs it removes the rank number and disables the localizing
	/// sprite helper, so the fixed NPC icon set next is not driven by it.
	/// </summary>
	public void UpdateNpc(bool isNpc)
	{
		if (!isNpc) return;

		UnityEngine.Object.Destroy(_rankTrans.gameObject);
		LocalizedUISpriteHelper rankIconLocalize = _rankIcon.GetComponent<LocalizedUISpriteHelper>();
		rankIconLocalize.enabled = false;
		UISprite rankIcon = _rankIcon.GetComponent<UISprite>();
		rankIcon.spriteName = "icon_NPC_S";
	}
	
	/// <summary>
	/// This setter and the three after it share one pattern: skip if the child is absent, otherwise
	/// pass already-translated text to its localizable component.
	/// </summary>
	public void UpdateLeaderSkill(string title)
	{
		if (null == _leaderSkill) return;
		
		I18n.LocalizableBase skill = _leaderSkill.GetComponent<I18n.LocalizableBase>();		
		skill.SetTranslated(title);
	}
	
	public void UpdateLeaderSkillExplanation(string desc)
	{
		if (null == _leaderSkillExplanation) return;
		
		I18n.LocalizableBase explanation = _leaderSkillExplanation.GetComponent<I18n.LocalizableBase>();
		explanation.SetTranslated(desc);
	}
	
	public void UpdateLeaderSkillNone(string title)
	{
		if (null == _leaderSkillNone) return;

		I18n.LocalizableBase skill = _leaderSkillNone.GetComponent<I18n.LocalizableBase>();
		skill.SetTranslated(title);
	}
	
	public void UpdateSkillExplanation(string desc)
	{
		if (null == _skillExplanation) return;
		
		I18n.LocalizableBase explanation = _skillExplanation.GetComponent<I18n.LocalizableBase>();
		explanation.SetTranslated(desc);
	}

	/// <summary>
	/// Both the icon and the value must exist. The icon sprite is only switched on here.
	/// </summary>
	public void UpdateRemainingTime(string relativeTime)
	{
		if (null == _remainingTimeIconTrans ||
			null == _remainingTimeValueTrans) return;

		UISprite remainingTimeIcon = _remainingTimeIconTrans.GetComponent<UISprite>();
		remainingTimeIcon.enabled = true;
		
		I18n.LocalizableBase remainingTime = _remainingTimeValueTrans.GetComponent<I18n.LocalizableBase>();
		remainingTime.SetTranslated(relativeTime);
	}
	
	/// <summary>
	/// Fills a two-parameter translation, e.g. title "Slash" and level 3 give parameters ["Slash",
	/// "3"]. An existing array is reused and must already have two slots.
	/// </summary>
	public void UpdateSkill(string title, uint level)
	{
		if (null == _skillTrans) return;

		I18n.LocalizableBase skill = _skillTrans.GetComponent<I18n.LocalizableBase>();
		if (null == skill.I18nParameters)
		{
			skill.I18nParameters = new string[2];
		}
		skill.I18nParameters[0] = title;
		skill.I18nParameters[1] = level.ToString();
		skill.UpdateTranslation();
	}
}
