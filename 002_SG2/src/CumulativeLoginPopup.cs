/*
 * Shows the cumulative-login popup in one of two forms: the reward earned at today's login count,
 * or the next reward and how many logins remain until it. Static helpers look up a reward as the
 * first entry in the rewards map under a given count. They also gather the character SD texture id
 * that a character reward needs and download it with a popup before calling the caller back. Setup
 * or SetUpNextPresent then fills the count label and calls ShowTodaysReward, which picks an icon
 * or a character texture and writes the localized message. The OK button closes the popup on
 * release.
 */
using System.Collections.Generic;
using UnityEngine;
using SG2;

// Popup that shows cumulative login information.
public class CumulativeLoginPopup : SimplePopup
{
	// NOTE: transform container are designed for showing and hiding.
	public Transform nextReward;
	public Transform todaysReward;
	public ParticleSystem particle;

	public UISprite rewardIcon;
	public CharacterSDTexture characterSdTexture;

	public SimpleButton okButton;
	public UILabel cumulativeCountLabel;

	public GameObject wordShuffix;
	public GameObject wordShuffixRest;
	public GameObject wordGet;
	public GameObject wordLogin;
	public GameObject bonusChara;
	public UIAnchorEx anchorRestDays;
	public UIAnchorEx anchorBonus;
	public UIAnchorEx anchorBonusContents;

	protected UserRewardData _todaysReward;

	protected LocalizedUISysFontLabelHelper _rewardSysFontHelper;
	protected LocalizedUISysFontLabelHelper _nextLoginSysFontHelper;

	public static void DownloadResources(IUserCumulativeLoginRewardData rewardData, System.Action onDownloadEnd)
	{
		var downloadResourceIds = GetResourceIds(rewardData);
		ScreenController.Instance.DownloadResourcesWithPopup(
			downloadResourceIds,
			true, true,
			(ClientResourceError resourceError, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup) => 
		{
			// The callback runs whatever resourceError reports; the download popup, if there is
			// one, is closed first.
			if (popup != null)
			{
				popup.Close();
			}
			onDownloadEnd();
		}
		);
	}
	
	public static void DownloadResourcesForNextPresent(UserRewardData rewardData, System.Action onDownloadEnd)
	{
		var downloadResourceIds = GetResourceIds(rewardData);
		ScreenController.Instance.DownloadResourcesWithPopup(
			downloadResourceIds,
			true, true,
			(ClientResourceError resourceError, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup) => 
		{
			if (popup != null)
			{
				popup.Close();
			}
			onDownloadEnd();
		}
		);
	}
	
	// Gets the resource ids.
	protected static List<string> GetResourceIds(IUserCumulativeLoginRewardData rewardData)
	{
		return GetResourceIds(GetCumulativeLoginTodaysReward(rewardData));
	}
	
	/// <summary>
	/// Returns an empty list for a null or non-character reward; a character reward yields its
	/// single SD texture id.
	/// </summary>
	protected static List<string> GetResourceIds(UserRewardData rewardData)
	{
		var resourceIds = new List<string>();

		if (rewardData != null && rewardData.type == REWARD_TYPE.CHAR)
		{
			var characterSdResourceId = CharacterSDTexture.GetResourceId(rewardData.characterId); 
			resourceIds.Add(characterSdResourceId);
		}
		return resourceIds;
	}
	
	// Gets todays reward.
	public static UserRewardData GetCumulativeLoginTodaysReward(IUserCumulativeLoginRewardData rewardData)
	{
		var rewards = rewardData.rewards;
		if (rewards == null)
		{
			return null;
		}
		
		// Rewards are keyed by login count and only the first entry of the list is used: with
		// loginCumulativeCount 7 and rewards[7] = [A, B], A is returned. A null map, a missing key
		// or an empty list gives null.
		if (rewards.ContainsKey(rewardData.loginCumulativeCount))
		{
			var rewardList = rewards[rewardData.loginCumulativeCount];
			if (rewardList == null || rewardList.Count < 1)
			{
				return null;
			}

			return rewardList[0];
		}

		return null;
	}
	
	public static UserRewardData GetNextRewardData(IUserCumulativeLoginRewardData rewardData)
	{
		UserRewardData todaysReward = null;
		
		var rewards = rewardData.rewards;
		// Unlike today's lookup, the key here is the signed-in user's next cumulative count, not a
		// count carried by rewardData.
		if (rewards != null && rewards.ContainsKey(SG2Instance.User.Data.cumulativeLogin.nextCount))
		{
			var rewardList = rewards[SG2Instance.User.Data.cumulativeLogin.nextCount];
			if (rewardList != null && rewardList.Count >= 1)
			{
				todaysReward = rewardList[0];
			}
		}

		return todaysReward;
	}
	
	// Configures
	public void Setup(IUserCumulativeLoginRewardData rewardData)
	{
		// The helper must be fetched before ShowTodaysReward, which writes the reward message
		// through it.
		var rewardObj = todaysReward.Find("RewadLabel");
		_rewardSysFontHelper = rewardObj.GetComponent<LocalizedUISysFontLabelHelper>();
		
		cumulativeCountLabel.text = rewardData.loginCumulativeCount.ToString();
		_todaysReward = GetCumulativeLoginTodaysReward(rewardData);
		if (_todaysReward == null)
		{
			// With no reward for this count the whole todaysReward group is hidden, and nextReward
			// is not touched.
			ShowNoReward(); 
		}
		else
		{
			ShowTodaysReward(true); 
		}
		okButton.OnPressDelegate = OnOkButtonPressed; 
	}
	
	public void SetUpNextPresent(IUserCumulativeLoginRewardData rewardData, UserRewardData nextRewardData)
	{
		// Swaps the heading sprite and the visible words, then moves the anchors to fixed pixel
		// offsets for the next-reward layout.
		SetSprite(base.gameObject.transform, "WordToday", "word_next_bonus_rest");
		wordShuffix.SetActive(false);
		wordGet.SetActive(false);
		wordShuffixRest.SetActive(true); 
		wordLogin.SetActive(true); 
		bonusChara.transform.localPosition = new Vector3(0,-130,-1); 

		anchorRestDays.pixelOffset.x = -30;
		anchorBonus.pixelOffset.y = -150;
		anchorBonusContents.pixelOffset.y = 30; 

		var rewardObj = todaysReward.Find("RewadLabel");
		_rewardSysFontHelper = rewardObj.GetComponent<LocalizedUISysFontLabelHelper>();
		
		// The label shows logins remaining: a nextCount of 10 after 7 logins gives 3.
		uint nextCount = (uint)(SG2Instance.User.Data.cumulativeLogin.nextCount - rewardData.loginCumulativeCount);
		cumulativeCountLabel.text = nextCount.ToString();
		_todaysReward = nextRewardData;

		// nextRewardData must be non-null, since ShowTodaysReward reads its type; no particle
		// plays for a future reward.
		ShowTodaysReward(false); 
		okButton.OnPressDelegate = OnOkButtonPressed; 
	}

	protected void SetSprite(Transform parent, string objectPath, string spriteName)
	{
		// A missing child or sprite leaves the popup unchanged; MakePixelPerfect resizes the
		// sprite to the new image.
		Transform child = parent.Find(objectPath);
		if (child != null)
		{
			UISprite sprite = child.gameObject.GetComponent<UISprite>();
			if (sprite != null)
			{
				sprite.spriteName = spriteName;
				sprite.MakePixelPerfect();
			}
		}
	}

	protected void OnOkButtonPressed(bool isDown, SimpleButton button) 
	{
		// Closes on release rather than on press, and only while this component is enabled.
		if (!isDown && enabled)
		{
			Close();
		}
	}
	
	protected void ShowNoReward()
	{
		todaysReward.SetActiveDownwards(false);
	}
	
	protected void ShowTodaysReward(bool enableParticle)
	{
		nextReward.SetActiveDownwards(false);
		
		todaysReward.SetActiveDownwards(true);

		if (enableParticle)
		{
			particle.Play();
		}

		// Character rewards hide the icon and load an SD texture asynchronously; other types use
		// an icon sprite from UserRewardFormatUtils.
		if (_todaysReward.type == REWARD_TYPE.CHAR)
		{
			rewardIcon.transform.SetActiveDownwards(false);
			characterSdTexture.Load(_todaysReward.characterId, false, false, OnDidLoadHandler_SDTexture);
		}
		else
		{
			rewardIcon.spriteName = UserRewardFormatUtils.GetIconSpriteName(_todaysReward); 
			rewardIcon.MakePixelPerfect(); 
		}

		// GetRewardI18nKey completes this prefix, e.g. a coin reward gives the key
		// menu.cumulative_login.coins_format.
		var message = UserRewardFormatUtils.GetRewardMessage(_todaysReward, "menu.cumulative_login."); 
		_rewardSysFontHelper.SetTranslated(message); 
	}

	private void OnDidLoadHandler_SDTexture(ResourceUITexture t, bool success)
	{
		// Mirrors the texture horizontally: a uvRect of x 0, width 1 becomes x 1, width -1, so it
		// is sampled right to left, with Repeat wrap mode set alongside.
		t.Texture.mainTexture.wrapMode = TextureWrapMode.Repeat;
		Rect rect = t.Texture.uvRect;
		rect.x = rect.width;
		rect.width = -rect.width;
		t.Texture.uvRect = rect;
	}
}
