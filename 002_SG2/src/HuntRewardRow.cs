/*
 * Fills a reward-list row from one reward record. _Setup ignores null data. Otherwise it passes
 * the record to the row's HuntRewardIcon and builds a localized description whose key and
 * parameters depend on the reward type.
 */
using UnityEngine;

using SG2;

public class HuntRewardRow : MonoBehaviourBase
{
	public HuntRewardIcon rewardIcon;
	public LocalizedUISysFontLabelHelper rewardDetail;

	protected void _Setup(SG2.IMasterRewardData data)
	{
		if (null == data) return;
		UpdateIcon(data);
		UpdateHuntRewardDetail(data);
	}

	protected void UpdateIcon(SG2.IMasterRewardData data)
	{
		rewardIcon.Initialize(data);
	}
	
	/// <summary>
	/// The key is the base plus a type suffix, with the amount as the first parameter. For
	/// characters, the name comes from the master character table, and a count above 1 picks the
	/// plural key and adds the count. E.g. count 3 gives "characters_format" with [name, "3"].
	/// Unknown types keep the bare base key with "0".
	/// </summary>
	protected void UpdateHuntRewardDetail(SG2.IMasterRewardData data)
	{
		string i18nKeyBase = "menu.reward_list.reward_content_text.";
		string rewardValue = null;

		switch (data.type)
		{
			case HuntMasterRewardMap.TYPE_COINS:
				i18nKeyBase += "coins_format";
				rewardValue = data.coins.ToString();
				break;
			case HuntMasterRewardMap.TYPE_CHARACTER:
				i18nKeyBase += (1 < data.characterCount) ? "characters_format" : "character_format";
				MasterCharacterDataMap characters = SG2Instance.Master.Data.characters;
				IMasterCharacterData character = characters[data.characterId];
				rewardValue = character.name.ToString();
				break;
			case HuntMasterRewardMap.TYPE_FRIENDPOINTS:
				i18nKeyBase += "friend_points_format";
				rewardValue = data.friendPoints.ToString();
				break;
			case HuntMasterRewardMap.TYPE_TICKET:
				i18nKeyBase += "tickets_format";
				rewardValue = data.tickets.ToString();
				break;
			case HuntMasterRewardMap.TYPE_HUNT_TROPHY:
				i18nKeyBase += "hunt_trophies_format";
				rewardValue = data.huntTrophies.ToString();
				break;
			default:
				rewardValue = 0.ToString();
				break;
		}
		rewardDetail.I18nKey = i18nKeyBase;
		string[] i18nParameters = null;
		if (HuntMasterRewardMap.TYPE_CHARACTER == data.type && 1 < data.characterCount)
		{
			i18nParameters = new string[]{ rewardValue, data.characterCount.ToString() };
		}
		else
		{
			i18nParameters = new string[]{ rewardValue };
		}
		rewardDetail.I18nParameters = i18nParameters;
		
		rewardDetail.UpdateTranslation();
	}
}
