/*
 * Confirmation popup for a trophy exchange. Setup shows the reward icon, turns on its background
 * except for characters, then writes a message built from the required trophy count and the
 * localized reward name with its amount.
 */
using UnityEngine;
using SG2;

public class HuntTrophyExchangePopup : SimpleMessagePopup
{	
	public	HuntRewardIcon		rewardIcon;

	public void Setup(IMasterHuntTrophyExchangeData data)
	{
		rewardIcon.Initialize(data.reward);
		
		if (data.reward.type != REWARD_TYPE.CHAR)
		{
			NGUIUtils.SetActiveDownwards(rewardIcon.Background, true);
		}
		UpdateRewardMessage(data);
	}

	/// <summary>
	/// Picks a format key by reward type and fills it with the amount or the character name.
	/// Example: three copies of a character use "characters_format" with the name and "3", while
	/// one copy uses "character_format" with the name only. A null input or an unknown type returns
	/// without changing the message.
	/// </summary>
	public void UpdateRewardMessage(IMasterHuntTrophyExchangeData data)
	{
		if (data == null || data.reward == null)
		{
			return;
		}

		IMasterRewardData reward = data.reward;

		string translationKey = "popup.main.hunt_exchange.";
		string rewardName = null;
		switch (reward.type)
		{
		case REWARD_TYPE.COIN:
			translationKey += "coins_format";
			rewardName = reward.coins.ToString();
			break;
		case REWARD_TYPE.CHAR:
			MasterCharacterDataMap charaList = SG2Instance.Master.Data.characters;
			IMasterCharacterData charaData = charaList[reward.characterId];
			translationKey += (reward.characterCount>1 ? "characters_format" : "character_format");
			rewardName = charaData.name.ToString();
			break;
		case REWARD_TYPE.ITEM_FRIEND_POINT:
			translationKey += "friend_points_format";
			rewardName = reward.friendPoints.ToString();
			break;
		case REWARD_TYPE.ITEM_TICKET:
			translationKey += "tickets_format";
			rewardName = reward.tickets.ToString();
			break;
		case REWARD_TYPE.TROPHY_HUNT:
			translationKey += "hunt_trophies_format";
			rewardName = reward.huntTrophies.ToString();
			break;
			
		default:
			//reward config error
			return;
		}

		string rewardNameWithCount = string.Empty;
		if (reward.type == REWARD_TYPE.CHAR && reward.characterCount > 1)
		{
			rewardNameWithCount = I18nInstance.Translate(translationKey, rewardName, reward.characterCount.ToString());
		}
		else
		{
			rewardNameWithCount = I18nInstance.Translate(translationKey, rewardName);
		}

		string messageKey = "hunt_exchange.confirm_exchange";
		SetupMessage(messageKey, new object[]{data.count.ToString(), rewardNameWithCount});
	}

	/// <summary>
	/// Base close runs first, then a 0.2-second close animation.
	/// </summary>
	public override void Close()
	{
		base.Close();
		AnimateClose(true, 0.2f);
	}
}
