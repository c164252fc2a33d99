/*
 * Sets up one hunt-event banner in a slider. HuntBannerInfo only carries the banner's texture
 * resource id. HuntBannerSlider.Load keeps the entry's dungeon proxy and current event, then takes
 * two steps in order. UpdatePublishButton sets the quest and detail buttons and the publish
 * message from the proxy's publish status. FeatureStateMessage shows a bonus panel for four event
 * feature states, and it then calls EventFeatureTimeMessage to show the time left in a colour that
 * turns red near the end. Current time comes from the client's remote clock in both timing paths.
 */
using UnityEngine;

using SG2;

/// <summary>
/// Holds the texture id given at construction; it has no setter.
/// </summary>
public class HuntBannerInfo : BannerSlider.IBannerInfo
{
	protected string _textureResourceId;

	public HuntBannerInfo(string id)
	{
		_textureResourceId = id;
	}

	public string TextureResourceId
	{
		get
		{
			return _textureResourceId;
		}
	}
}

public class HuntBannerSlider : BannerSlider
{
	/// <summary>
	/// Cached from this object in OnConstruct.
	/// </summary>
	protected UISimpleGridCell _cell;

	public UnityEngine.GameObject missionInfo;
	public UISprite missionInfoIcon;
	public LocalizedUISysFontLabelHelper missionInfoMessage;

	/// <summary>
	/// Taken from missionInfo once FeatureStateMessage has activated it.
	/// </summary>
	protected UITweener missionInfoTween;

	public LocalizedUISysFontLabelHelper eventTimes;
	
	/// <summary>
	/// Both are set only by Load with a non-null entry. While null, the banner takes the "nothing
	/// scheduled" path and shows no feature panel.
	/// </summary>
	protected MasterDungeonEventData _eventData;
	protected MasterDungeonProxy _proxy;

	public SimpleButton questButton;
	public SimpleButton detailButton;
	public LocalizedUILabelHelper publishMessage;

	public GameObject huntDetailButton;

	public UISimpleGridCell Cell
	{
		get
		{
			return _cell;
		}
	}

	/// <summary>
	/// Base construction runs first, then the grid cell on the same transform is cached. It always
	/// reports success.
	/// </summary>
	protected override bool OnConstruct()
	{
		base.OnConstruct();
		_cell = _transform.GetComponent<UISimpleGridCell>();

		return (true);
	}

	/// <summary>
	/// A null entry or a null proxy leaves _proxy and _eventData as they were, but both display
	/// steps still run.
	/// </summary>
	public void Load(UserDungeonParticipationListProxy.DungeonParticipation participationProxy)
	{
		if (null != participationProxy && null != participationProxy.proxy)
		{
			_proxy = participationProxy.proxy;
			_eventData = participationProxy.proxy.CurrentEvent;
		}
		
		UpdatePublishButton();
		
		FeatureStateMessage();
	}

	protected void UpdatePublishButton()
	{
		// A missing proxy counts as status 0 (no event scheduled).
		uint publishStatus = (_proxy != null) ?  _proxy.GetPublishStatus() : 0;
		
		if (0 == publishStatus)
		{	// 予定無し
			NothingEventScheduled();
			return;
		}
		
		// Statuses other than 1–3 leave this empty, so the message key is set to an empty string.
		string messageKey = string.Empty;

		switch (publishStatus)
		{
			case 1:	// 開催前
				questButton.enabled = false;
				messageKey = "menu.hunt_event.publish_term.before.";
				NGUIUtils.SetActiveDownwards(detailButton.transform.parent, false);
				
				// Seconds until the dungeon starts, converted to a relative time with a unit key,
				// count and duration.
				uint currentTime = TimeUtils.LongToUint(SG2Instance.Client.CurrentRemoteTime);
				TimeUtils.RelativeTime remainingTime = TimeUtils.RelativeTimeFromNow(_proxy.DungeonStartDate - currentTime);
				
				// Under 600 seconds the key ends in "soon" with no count. Otherwise it ends in
				// "format", and its parameter is a separately translated phrase from
				// RemainingTimeParameters.
				if (600 > remainingTime.duration)
				{
					messageKey += "soon";
				}
				else
				{
					messageKey += "format";
					if (null == publishMessage.I18nParameters)
					{
						publishMessage.I18nParameters = new string[1];
					}
					
					publishMessage.I18nParameters[0] = RemainingTimeParameters(remainingTime);
				}
				break;
			case 2:	// 開催中
				questButton.enabled = true;
				messageKey = "menu.hunt_event.publish_term.action";
				NGUIUtils.SetActiveDownwards(detailButton.transform.parent, true);
				break;
			case 3:	// 終了
				questButton.enabled = false;
				messageKey = "menu.hunt_event.publish_term.expired";
				NGUIUtils.SetActiveDownwards(detailButton.transform.parent, true);
				break;
		}

		// The button is refreshed after its enabled flag changes, and the message key is set
		// before translating.
		questButton.ForceUpdate();
		publishMessage.I18nKey = messageKey;
		publishMessage.UpdateTranslation();
	}

	/// <summary>
	/// Hides both button groups and disables the inherited texture button, so the banner cannot be
	/// tapped.
	/// </summary>
	protected void NothingEventScheduled()
	{
		NGUIUtils.SetActiveDownwards(questButton.transform.parent, false);
		NGUIUtils.SetActiveDownwards(detailButton.transform.parent, false);
		textureButton.enabled = false;
	}

	protected void FeatureStateMessage()
	{
		// Only these four feature states show the bonus panel; any other state or missing event
		// data leaves the panel untouched.
		if (null == _eventData
			|| (_eventData.featureState != MasterDungeonEventFeatureStateMap.STATE_BENEFIT_COIN_DROP
				&& _eventData.featureState != MasterDungeonEventFeatureStateMap.STATE_REDUCE_STAMINA_REQUIRED
				&& _eventData.featureState != MasterDungeonEventFeatureStateMap.STATE_BOOST_EXPERIENCE_POINTS_RECEIVED
				&& _eventData.featureState != MasterDungeonEventFeatureStateMap.STATE_BOOST_CHARACTER_DROP))
		{
			return;
		}
		
		string messageKey = string.Empty;
		string iconSprite = string.Empty;
		object value = null;
		Color color = Color.black;
		
		switch (_eventData.featureState)
		{
			case MasterDungeonEventFeatureStateMap.STATE_BENEFIT_COIN_DROP:
				messageKey = "coins";
				iconSprite = "icon_SPgetChari_ja";
				value = _eventData.coinsDropMultiplier;
				// The coin, experience and character multipliers are shown as stored. Stamina is
				// shown as a percentage, e.g. 0.5 becomes RoundToInt(50.0) = 50.
				color = new Color32(255,153,00,255);	// FF9900
				break;
			case MasterDungeonEventFeatureStateMap.STATE_REDUCE_STAMINA_REQUIRED:
				messageKey = "stamina";
				iconSprite = "icon_SPreqStamina_ja";
				value = Mathf.RoundToInt(_eventData.staminaRequiredMultiplier * 100f);
				color = new Color32(31,184,16,255);
				break;
			case MasterDungeonEventFeatureStateMap.STATE_BOOST_EXPERIENCE_POINTS_RECEIVED:
				messageKey = "experience";
				iconSprite = "icon_SPgetExp_ja";
				value = _eventData.experiencePointsReceivedMultiplier;
				color = new Color32(20,37,51,255);
				break;
			case MasterDungeonEventFeatureStateMap.STATE_BOOST_CHARACTER_DROP:
				messageKey = "characters";
				iconSprite = "icon_SPdrop_ja";
				value = _eventData.characterDropMultiplier;
				color = new Color32(51,153,204,255);
				break;
		}
		
		// Gives keys such as "menu.dungeon_selection.feature.stamina", with the value as the only
		// parameter.
		missionInfoMessage.I18nKey = "menu.dungeon_selection.feature." + messageKey;
		if (null == missionInfoMessage.I18nParameters)
		{
			missionInfoMessage.I18nParameters = new string[1];
		}
		// Value is always set here because the guard above admits only the four handled states.
		missionInfoMessage.I18nParameters[0] = value.ToString();
		missionInfoMessage.UpdateTranslation();
		missionInfoMessage.Label.color = color;
		
		missionInfoIcon.spriteName = iconSprite;
		missionInfoIcon.MakePixelPerfect();

		NGUIUtils.SetActiveDownwards(missionInfo, true);
		// The tweener is fetched after the panel is activated.
		missionInfoTween = missionInfo.GetComponent<UITweener>();

		EventFeatureTimeMessage();
	}
	
	protected void EventFeatureTimeMessage()
	{
		// Called only after FeatureStateMessage has checked _eventData, so it is non-null here.
		uint endTime = _eventData.endDate;
		uint currentTime = TimeUtils.LongToUint(SG2Instance.Client.CurrentRemoteTime);
		
		// An end time at or before now leaves the event-time label as it was.
		if (endTime <= currentTime)
		{	// 不正な時間指定
			return;
		}
		
		TimeUtils.RelativeTime remainingTime = TimeUtils.RelativeTimeFromNow(endTime - currentTime);
		
		// Under a minute is shown as "1 minute" so no zero count appears. E.g. 45 s becomes time
		// 1, duration 60, which then also selects red below.
		if (remainingTime.duration < 60)
		{	// 終了近い
			remainingTime.timeKey = "minute";
			remainingTime.time = 1;
			remainingTime.duration = 60;
		}
		
		if (null == eventTimes.I18nParameters)
		{
			eventTimes.I18nParameters = new string[1];
		}
		
		// More than 600 seconds left uses the feature message colour; 600 or less uses red.
		eventTimes.Label.color = (600 < remainingTime.duration)
							? missionInfoMessage.Label.color : Color.red;
							
		eventTimes.I18nKey = "menu.dungeon_selection.due_in_format." + remainingTime.timeKey;
		eventTimes.I18nParameters[0] = remainingTime.time.ToString();
		eventTimes.UpdateTranslation();
		eventTimes.enabled = true;
	}
	
	/// <summary>
	/// Builds "menu.hunt_event.publish_term.before." plus the unit key, e.g. a count of 3 with that
	/// unit key, and returns it translated with the count as its argument.
	/// </summary>
	protected string RemainingTimeParameters(TimeUtils.RelativeTime remainingTime)
	{
		string i18nKeyBase = "menu.hunt_event.publish_term.before.";
		
		if (null != remainingTime)
		{
			i18nKeyBase += remainingTime.timeKey;
		}
		
		return I18nInstance.Translate(i18nKeyBase, new object[]{remainingTime.time});
	}
}
