/*
 * Fills the text of a friend row. Awake first runs the base setup, then looks up child transforms
 * by fixed hierarchy paths. The Update methods later write text into those transforms. Each
 * updater returns without doing anything when its transform was not found, so a prefab without
 * that section is left as it is. Leader skill text, skill explanation and the "none" title are
 * passed in as finished strings, while the skill title and the last-play labels are built from
 * translation keys and parameters.
 */
using UnityEngine;
using SG2;

public class FriendThumbRowContents : CharacterThumbRowContents
{
	protected Transform _skillExplanation;
	protected Transform _leaderSkill;
	protected Transform _leaderSkillExplanation;
	protected Transform _leaderSkillNone;
	protected Transform _lastPlayValueTrans;

	protected override void Awake()
	{
		// The base Awake runs before the lookups below, which read the inherited _transform.
		base.Awake();
		// Transform.Find returns null for a missing path, and each Update method tests for that
		// before writing.
		_nickNameTrans = _transform.Find("UserData/RankAndName/NickName");
		_rankTrans = _transform.Find("UserData/RankAndName/Rank/Value");
		_skillTrans = _transform.Find("UserData/Skill/Title");
		_skillExplanation = _transform.Find("UserData/Skill/Explanation");
		_leaderSkill = _transform.Find("UserData/LeaderSkill/Title");
		_leaderSkillExplanation = _transform.Find("UserData/LeaderSkill/Explanation");
		_leaderSkillNone = _transform.Find("UserData/LeaderSkill/TitleNone");
		_lastPlayTrans = _transform.Find("UserData/RankAndName/LastPlay/Title");
		_lastPlayValueTrans = _transform.Find("UserData/RankAndName/LastPlay/Value");
	}

	public override void SetThumb(uint characterId, uint level, uint skillLevel, UISimpleGrid grid)
	{
		// Only forwards to the base. The friend-specific text is set through the separate Update
		// methods.
		base.SetThumb(characterId, level, skillLevel, grid);
	}

	public void UpdateLeaderSkill(string title)
	{
		if(_leaderSkill == null) {
			return;
		}

		I18n.LocalizableBase localizableBase = _leaderSkill.GetComponent<I18n.LocalizableBase>();
		localizableBase.SetTranslated(title);

	}

	public void UpdateLeaderSkillExplanation(string desc)
	{
		if(_leaderSkillExplanation == null) {
			return;
		}

		I18n.LocalizableBase localizableBase = _leaderSkillExplanation.GetComponent<I18n.LocalizableBase>();
		localizableBase.SetTranslated(desc);

	}

	public void UpdateLeaderSkillNone(string title)
	{
		if(_leaderSkillNone == null) {
			return;
		}

		I18n.LocalizableBase localizableBase = _leaderSkillNone.GetComponent<I18n.LocalizableBase>();
		localizableBase.SetTranslated(title);

	}

	public void UpdateSkillExplanation(string desc)
	{
		if(_skillExplanation == null) {
			return;
		}

		I18n.LocalizableBase localizableBase = _skillExplanation.GetComponent<I18n.LocalizableBase>();
		localizableBase.SetTranslated(desc);
	}

	public void UpdateSkill(string title, uint level)
	{
		if(_skillTrans == null) {
			return;
		}

		I18n.LocalizableBase localizableBase = _skillTrans.GetComponent<I18n.LocalizableBase>();
		// The two-slot parameter array is created only once and then reused. Slot 0 holds the
		// skill title and slot 1 holds the level as decimal text, so level 3 becomes "3".
		// UpdateTranslation then re-renders the label's key with these values.
		if(localizableBase.I18nParameters == null) {
			localizableBase.I18nParameters = new string[2];
		}
		localizableBase.I18nParameters[0] = title;
		localizableBase.I18nParameters[1] = level.ToString();
		localizableBase.UpdateTranslation();
	}

	// 最終プレイ日
	public override void UpdateLastPlay(TimeUtils.RelativeTime relativeTime)
	{
		// Both labels are needed. If either one is missing, neither is written.
		if(_lastPlayTrans == null || _lastPlayValueTrans == null) {
			return;
		}
		
		UISysFontLabel titleLabel = _lastPlayTrans.GetComponent<UISysFontLabel>();
		titleLabel.Text = I18nInstance.Translate("menu.character_thumb.last_play.title");
		titleLabel.enabled = true;
		
		UISysFontLabel valueLabel = _lastPlayValueTrans.GetComponent<UISysFontLabel>();
		// The key suffix comes from relativeTime.timeKey, and the count is the only parameter. For
		// example, time 5 with timeKey K translates "menu.character_thumb.last_play.K" with "5".
		valueLabel.Text = I18nInstance.Translate("menu.character_thumb.last_play." + relativeTime.timeKey, relativeTime.time.ToString());
		valueLabel.enabled = true;
	}

}
