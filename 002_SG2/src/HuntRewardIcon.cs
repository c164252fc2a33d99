/*
 * Shows the icon for one hunt reward: a plain sprite for most reward types, or a character SD
 * texture for character rewards, and hides both for no reward. ShowClosed then fades whichever of
 * the two is in use and hides the background and reward word.
 */
using UnityEngine;

public class HuntRewardIcon : MonoBehaviourBase
{
	public UISprite iconSprite;
	public CharacterSDTexture characterSD;
	public Transform Background;
	public Transform RewardWord;

	/// <summary>
	/// Set once a character texture has been loaded; ShowClosed uses it to choose which widget to
	/// fade.
	/// </summary>
	protected bool isShowingCharacter = false;

	/// <summary>
	/// Null data hides both displays; character rewards use the SD texture; every other type uses a
	/// sprite.
	/// </summary>
	public void Initialize(SG2.IMasterRewardData data)
	{
		if (null == data)
		{
			InitializeNothing();
		}
		else if (data.type != SG2.HuntMasterRewardMap.TYPE_CHARACTER)
		{
			InitializeIcon(data);
		}
		else
		{
			InitializeCharacterIcon(data);
		}
	}

	public void ShowClosed()
	{
		NGUIUtils.SetActiveDownwards(Background, false);
		NGUIUtils.SetActiveDownwards(RewardWord, false);
		// Fades the character texture only when one was loaded; otherwise it fades the sprite.
		if (characterSD != null && isShowingCharacter)
		{
			UIWidget characterSDWidget = characterSD.Texture.GetComponent<UIWidget>();
			characterSDWidget.alpha = HuntTrophyExchangeRow.DISABLED_ALPHA;
		}
		else
		{
			iconSprite.alpha = HuntTrophyExchangeRow.DISABLED_ALPHA;
		}
	}

	protected void InitializeNothing()
	{
		NGUIUtils.SetActiveSelf(iconSprite, false);
		NGUIUtils.SetActiveSelf(characterSD, false);
	}

	protected void InitializeIcon(SG2.IMasterRewardData data)
	{
		NGUIUtils.SetActiveSelf(iconSprite, true);
		NGUIUtils.SetActiveSelf(characterSD, false);

		iconSprite.spriteName = GetIconSpriteName(data);
		iconSprite.MakePixelPerfect();
	}

	protected void InitializeCharacterIcon(SG2.IMasterRewardData data)
	{
		NGUIUtils.SetActiveSelf(iconSprite, false);
		NGUIUtils.SetActiveSelf(characterSD, true);

		if (null != characterSD)
		{
			characterSD.Load(data.characterId, true, true, null);
			isShowingCharacter = true;
		}
	}

	/// <summary>
	/// Coin rewards pick a sprite size by amount: 5000 or more is large, 1000–4999 is medium (e.g.
	/// 3000), and below 1000 is small. Ticket sprites vary with the current language. Unknown types
	/// give an empty name.
	/// </summary>
	protected string GetIconSpriteName(SG2.IMasterRewardData data)
	{
		switch (data.type)
		{
			case SG2.HuntMasterRewardMap.TYPE_COINS:
				if (5000u <= data.coins)
					return "tyari_large";
				if (1000u <= data.coins)
					return "tyari_medium";
				return "tyari_small";
			case SG2.HuntMasterRewardMap.TYPE_FRIENDPOINTS:
				return "friendp_silver";
			case SG2.HuntMasterRewardMap.TYPE_TICKET:
				return "icon_ticket_ML_" + I18nInstance.GetLanguage();
			case SG2.HuntMasterRewardMap.TYPE_HUNT_TROPHY:
				return "icon_badge_on_L";
			default:
				return string.Empty;
		}
	}
}
