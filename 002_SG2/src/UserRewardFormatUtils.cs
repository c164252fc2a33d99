/*
 * Turns a reward's type and amount into the icon sprite, localization key and parameter that the
 * UI shows. GetRewardMessage joins a caller's key prefix with the suffix for the type and
 * translates it with the reward's value. Any unmatched type logs an error and yields an empty
 * string.
 */
using SG2;

// Utilities for getting reward formats as they appear in multiple places
// in the UI.
public class UserRewardFormatUtils
{
	// Gets the resource name of the icon for the reward.
	public static string GetIconSpriteName(UserRewardData reward)
	{
		// Only item, coin, friend point and ticket rewards have icons here; character and trophy
		// rewards fall to the default.
		switch (reward.type)
		{
		case REWARD_TYPE.ITEM:
			return "cosmo";
			
		case REWARD_TYPE.COIN:
			// Coin icons grow with the amount: 5000 or more picks large, 1000 to 4999 medium, so
			// 2500 gives medium, and anything less gives small.
			if (reward.coins >= 5000)
			{
				return "tyari_large";
			}
			if (reward.coins >= 1000)
			{
				return "tyari_medium";
			}
			return "tyari_small";
			
		case REWARD_TYPE.ITEM_FRIEND_POINT:
			return "friendp_silver";
			
		case REWARD_TYPE.ITEM_TICKET:
			// The ticket icon name ends with the current language, so each language needs its own
			// sprite.
			return "icon_ticket_ML_" + I18nInstance.GetLanguage();
			
		default:
			Dbg.Error("There is no type to match.");
			return string.Empty;
		}
	}

	// Gets the formatted text for the given reward.
	public static string GetRewardMessage(UserRewardData reward, string format)
	{
		var key = GetRewardI18nKey(reward.type, format); 
		var param = GetRewardValueString(reward); 
		return I18nInstance.Translate(key, param); 
	}

	// Gets the value string for a given reward.
	public static object GetRewardValueString(UserRewardData reward)
	{
		object param = string.Empty; 
		switch (reward.type)
		{
		case REWARD_TYPE.ITEM:
			param = reward.stones; 
			break;
			
		case REWARD_TYPE.COIN:
			param = reward.coins; 
			break;
			
		case REWARD_TYPE.CHAR:
			var characters = SG2Instance.Master.Data.characters; 
			// The master character is looked up by id; its name is the value, wrapped in the
			// multi_character format with the count when more than one is given.
			var character = characters[reward.characterId]; 
			if (reward.characterCount > 1)
			{
				param = I18nInstance.Translate("popup.main.reward.multi_character", character.name.ToString(), reward.characterCount); 
			}
			else
			{
				param = character.name.ToString(); 
			}
			break;
			
		case REWARD_TYPE.ITEM_FRIEND_POINT:
			param = reward.friendPoints;
			break;

		case REWARD_TYPE.ITEM_TICKET:
			param = reward.tickets;
			break;

		case REWARD_TYPE.TROPHY_HUNT:
			param = reward.huntTrophies;
			break;

		default:
			Dbg.Error("There is no type to match.");
			return string.Empty; 
		}
		return param; 
	}

	// Gets the key for the given reward type.
	public static string GetRewardI18nKey(uint rewardType, string key)
	{
		// The suffix is appended to the prefix passed in, e.g. menu.cumulative_login. plus
		// coins_format.
		switch (rewardType)
		{
		case REWARD_TYPE.ITEM:
			key += "stones_format"; 
			break;
			
		case REWARD_TYPE.COIN:
			key += "coins_format"; 
			break;
			
		case REWARD_TYPE.CHAR:
			key += "characters_format"; 
			break;
			
		case REWARD_TYPE.ITEM_FRIEND_POINT:
			key += "friend_points_format";
			break;

		case REWARD_TYPE.ITEM_TICKET:
			key += "tickets_format"; 
			break;
			
		case REWARD_TYPE.TROPHY_HUNT:
			key += "hunt_trophies_format";
			break;

		default:
			Dbg.Error("There is no type to match.");
			return string.Empty; 
		}
		return key; 
	}
}
