/*
 * Drives a character row's skill, leader-skill and ability display. Awake caches child transforms
 * by path, and each Update method does nothing when its node was not found. RefreshCharaInfo first
 * clears ability icons and skill text, then refills them from the proxy, writing leader-skill text
 * only for the leader. AdjustLayoutForSubChara hides the leader-skill block and moves the skill
 * and ability blocks up.
 */
using I18n;
using SG2;
using UnityEngine;
public class PartyCharaRowContents : CharacterThumbRowContents {
	protected Transform _skillExplanation;

	protected Transform _leaderSkill;

	protected Transform _leaderSkillExplanation;

	protected Transform _leaderSkillNone;

	protected override void Awake() {
		base.Awake();
		// _skillTrans is declared in the base class; here it is pointed at the Skill title node.
		this._skillTrans = this._transform.Find("UserData/Skill/Title");
		this._skillExplanation = this._transform.Find("UserData/Skill/Explanation");
		this._leaderSkill = this._transform.Find("UserData/LeaderSkill/Title");
		this._leaderSkillExplanation = this._transform.Find("UserData/LeaderSkill/Explanation");
		this._leaderSkillNone = this._transform.Find("UserData/LeaderSkill/TitleNone");
	}

	public override void SetThumb(uint characterId, uint level, uint skillLevel, UISimpleGrid grid) {
		base.SetThumb(characterId, level, skillLevel, grid);
	}

	/// <summary>
	/// When isLeader is false nothing is touched. For a leader all three labels are written every
	/// time: either title and explanation with an empty "none" label, or blank title and
	/// explanation with the translated "no leader skill" message, so text from a previously shown
	/// character never stays behind.
	/// </summary>
	public void SetLeaderSkillInfo(UserCharacterProxy proxy, bool isLeader) {
		string single = string.Empty;
		string str = string.Empty;
		string empty = string.Empty;
		if (isLeader) {
			if (proxy.HasLeaderSkill) {
				single = (string)proxy.leaderSkillName;
				str = proxy.LeaderSkillExplanation;
			} else {
				empty = I18nInstance.Translate("menu.character_info.not_leaderskill", new object[0]);
			}
			UpdateLeaderSkill(single);
			UpdateLeaderSkillExplanation(str);
			UpdateLeaderSkillNone(empty);
		}
	}

	/// <summary>
	/// Shifts are added to the current positions, so each call moves the Skill and Ability blocks
	/// up again by the same fixed offsets.
	/// </summary>
	public void AdjustLayoutForSubChara() {
		Transform transform = this._transform.Find("UserData/LeaderSkill");
		transform.gameObject.SetActive(false);
		Transform transform2 = this._transform.Find("UserData/Skill");
		float up = transform2.localPosition.y + 33.333332f;
		Vector3 localPosition = transform2.localPosition;
		localPosition.y = up;
		transform2.localPosition = localPosition;
		Transform transform3 = this._transform.Find("UserData/Ability");
		float up2 = transform3.localPosition.y + 16.666666f;
		Vector3 localPosition2 = transform3.localPosition;
		localPosition2.y = up2;
		transform3.localPosition = localPosition2;
	}

	public void RefreshCharaInfo(UserCharacterProxy proxy, bool isLeader) {
		// Icons and skill text are reset even when proxy is null, leaving an empty row in that
		// case.
		UIPartsCreator.Instance.ResetAbilityIcon(proxy, this.transAbilityHeader, this.transAbilityNoneText);
		ResetSkill();
		if (proxy != null) {
			SetAbilityIcon(proxy, null, MenuController.IsTutorialEnabled, !MenuController.IsTutorialEnabled, -1.45f);
			SetLeaderSkillInfo(proxy, isLeader);
			UpdateSkill((string)proxy.skillName, proxy.skillLevel);
			UpdateSkillExplanation(proxy.SkillExplanation);
		}
	}

	/// <summary>
	/// The title switches to the empty-skill key only when I18nParameters exists, which happens
	/// once UpdateSkill has run; the explanation is always blanked.
	/// </summary>
	public void ResetSkill() {
		if (this._skillTrans != null) {
			LocalizableBase component = this._skillTrans.GetComponent<LocalizableBase>();
			if (component.I18nParameters != null) {
				component.I18nKey = "menu.character_info.skill_empty";
				component.UpdateTranslation();
			}
		}
		if (this._skillExplanation != null) {
			LocalizableBase component2 = this._skillExplanation.GetComponent<LocalizableBase>();
			component2.SetTranslated(string.Empty);
		}
	}

	public void UpdateSkillExplanation(string desc) {
		if (this._skillExplanation == null)
			return;
		LocalizableBase component = this._skillExplanation.GetComponent<LocalizableBase>();
		component.SetTranslated(desc);
	}

	/// <summary>
	/// The two-slot parameter array is created on first use and reused afterwards, holding the
	/// title and the level as text; level 3 becomes "3".
	/// </summary>
	public void UpdateSkill(string title, uint level) {
		if (this._skillTrans == null)
			return;
		LocalizableBase component = this._skillTrans.GetComponent<LocalizableBase>();
		if (component.I18nParameters == null)
			component.I18nParameters = new string[2];
		component.I18nKey = "menu.character_info.skill";
		component.I18nParameters[0] = title;
		component.I18nParameters[1] = level.ToString();
		component.UpdateTranslation();
	}

	/// <summary>
	/// These three setters put the given text straight onto the label instead of resolving a
	/// translation key.
	/// </summary>
	public void UpdateLeaderSkill(string title) {
		if (this._leaderSkill == null)
			return;
		LocalizableBase component = this._leaderSkill.GetComponent<LocalizableBase>();
		component.SetTranslated(title);
	}

	public void UpdateLeaderSkillExplanation(string desc) {
		if (this._leaderSkillExplanation == null)
			return;
		LocalizableBase component = this._leaderSkillExplanation.GetComponent<LocalizableBase>();
		component.SetTranslated(desc);
	}

	public void UpdateLeaderSkillNone(string title) {
		if (this._leaderSkillNone == null)
			return;
		LocalizableBase component = this._leaderSkillNone.GetComponent<LocalizableBase>();
		component.SetTranslated(title);
	}
}
