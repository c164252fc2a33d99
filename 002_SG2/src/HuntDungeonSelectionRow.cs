/*
 * Fills one hunt-event row in dungeon selection from a participation entry: the user's hunt points
 * and trophies, the points left to the next reward, and the reward and exchange buttons. When the
 * current event has a point-drop or trophy multiplier, an info line with the multiplier and the
 * event's remaining time is also shown and tweened. Load is the entry point. It stores the
 * participation and then runs the button, score and feature-message updates in that order.
 */
using UnityEngine;
using SG2;

public class HuntDungeonSelectionRow : MonoBehaviourBase
{
	public GameObject rewardListPrefab;
	public GameObject exchangeListPrefab;
	public SimpleButton rewardListButton;
	public SimpleButton exchangeListButton;
	public GameObject missionInfo;
	public UISprite missionInfoIcon;
	public LocalizedUISysFontLabelHelper missionInfoMessage;
	protected UITweener _missionInfoTween;
	public LocalizedUISysFontLabelHelper eventTimes;
	public LocalizedUISysFontLabelHelper nextRewardMessage;
	public LocalizedUILabelHelper userHuntPointLabel;
	public LocalizedUILabelHelper userHuntTrophiesLabel;
	protected MasterDungeonEventData _eventData;
	protected uint _userHuntPoints;
	protected uint _userHuntTrophies;
	protected UserDungeonParticipationListProxy.DungeonParticipation _data;

	public UserDungeonParticipationListProxy.DungeonParticipation Participation {
		get {
			return _data;
		}
	}

	/// <summary>
	/// Scores are reset to 0 first, so a row with no participation or proxy shows zeros. Real
	/// values come from a fresh UserProxy keyed by the dungeon id.
	/// </summary>
	public void UpdateUserHuntScore ()
	{
		_userHuntPoints = 0;
		_userHuntTrophies = 0;
		if (_data != null && _data.proxy != null) {
			UserProxy user = new UserProxy ();

			_userHuntPoints = user.GetHuntPoint (_data.proxy.DungeonId);
			_userHuntTrophies = user.GetHuntTrophies (_data.proxy.DungeonId);
		}
		UpdateHuntPoint ();
		UpdateHuntTrophy ();
		UpdateMessage ();
	}

	public void Load (UserDungeonParticipationListProxy.DungeonParticipation data)
	{
		_data = data;
		UpdateAction ();
		UpdateUserHuntScore ();
		// The event info line is only refreshed when a proxy exists. A row without one keeps
		// whatever info line it showed before.
		if (_data != null && _data.proxy != null) {
			_eventData = _data.proxy.CurrentEvent;
			FeatureStateMessage();
		}
	}

	protected void UpdateHuntPoint ()
	{
		// ハントポイント表示用
		if (userHuntPointLabel.I18nParameters == null) {
			userHuntPointLabel.I18nParameters = new object[1];
		}
		userHuntPointLabel.I18nParameters [0] = _userHuntPoints;
		userHuntPointLabel.UpdateTranslation ();
	}

	protected void UpdateHuntTrophy ()
	{
		// ハントトロフィー表示用
		if (userHuntTrophiesLabel.I18nParameters == null) {
			userHuntTrophiesLabel.I18nParameters = new object[1];
		}
		userHuntTrophiesLabel.I18nParameters [0] = _userHuntTrophies;
		userHuntTrophiesLabel.UpdateTranslation ();
	}

	protected void UpdateMessage()
	{
		//報酬アイテム表示用
		MasterHuntPointRewardListProxy huntRewardList = null;
		MasterHuntPointRewardProxy huntReward = null;
		
		if (_data != null && _data.proxy != null && _data.proxy.huntReward != null) {
			// Finds the first reward above the user's points. For example, a reward at 500 with
			// 320 points shows 180. A negative result after the cast is shown as 0. When there is
			// no next reward, or no reward data at all, the "reward_end" text is shown.
			if ((huntRewardList = new MasterHuntPointRewardListProxy (_data.proxy.huntReward)) != null) {
				if ((huntReward = huntRewardList.NextPointReward (_userHuntPoints)) != null) {
					int next = (int)(huntReward.points - _userHuntPoints);
					if (next < 0) {
						next = 0;
					}
					nextRewardMessage.I18nKey = "menu.hunt_event.next_reward";
					if (nextRewardMessage.I18nParameters == null) {
						nextRewardMessage.I18nParameters = new object[1];
					}
					nextRewardMessage.I18nParameters [0] = next;
				} else {
					nextRewardMessage.I18nKey = "menu.hunt_event.reward_end";
				}
			}
		} else {
			nextRewardMessage.I18nKey = "menu.hunt_event.reward_end";
		}
		nextRewardMessage.UpdateTranslation ();
	}
	
	protected void FeatureStateMessage ()
	{
		
		// Only the two multiplier states produce an info line; any other state leaves missionInfo
		// as it is.
		if (_eventData == null || (_eventData.featureState != (uint)MasterEventState.HuntPointDropMulti && _eventData.featureState != (uint)MasterEventState.HuntTrophyMulti)) {
			return;
		}
		//情報行表示用
		if (missionInfoMessage.I18nParameters == null) {
			missionInfoMessage.I18nParameters = new string[1];
		}
		Color fontColor = Color.black;
		UIAnchorEx anchor = missionInfo.transform.GetComponent<UIAnchorEx> ();
		switch (_eventData.featureState) {
		case (uint)MasterEventState.HuntPointDropMulti:
			// ハントポイント
			missionInfoMessage.I18nParameters [0] = _eventData.huntPointDropMultiplier.ToString ();
			// The info line is re-anchored to the button for the boosted resource: rewards for
			// points, exchange for trophies. ForceUpdate applies the new anchor at once.
			anchor.widgetContainer = rewardListButton.Sprite;
			fontColor = new Color32 (14, 26, 36, 255);
			break;
		case (uint)MasterEventState.HuntTrophyMulti:
			// ハントトロフィー
			missionInfoMessage.I18nParameters [0] = _eventData.huntTrophyMultiplier.ToString ();
			anchor.widgetContainer = exchangeListButton.Sprite;
			fontColor = new Color32 (203, 0, 2, 255);
			break;
		}

		anchor.ForceUpdate ();
		missionInfoMessage.UpdateTranslation ();
		missionInfoMessage.Label.color = fontColor;
		NGUIUtils.SetActiveDownwards (missionInfo, true);
		// Must run after the message colour is set above, because the time label copies that
		// colour unless it turns red.
		EventFeatureTimeMessage ();
		_missionInfoTween = missionInfo.GetComponent<UITweener>();
		_missionInfoTween.enabled = true;
		_missionInfoTween.Play(true);
	}
	
	protected void EventFeatureTimeMessage ()
	{
		uint endDate = _eventData.endDate;
		uint nowTime = TimeUtils.LongToUint(SG2Instance.Client.CurrentRemoteTime);

		// An event that has already ended shows no time, and eventTimes stays as it was.
		if (endDate <= nowTime) {
			return;
		}

		//時刻表示用
		TimeUtils.RelativeTime time = TimeUtils.RelativeTimeFromNow (endDate - nowTime);
		// Anything under a minute is shown as "1 minute". The label turns red at 10 minutes (600
		// s) or less.
		if (time.duration < 60) {
			time.timeKey = "minute";
			time.time = 1;
			time.duration = 60;
		}
		if (eventTimes.I18nParameters == null) {
			eventTimes.I18nParameters = new string[1];
		}
		eventTimes.Label.color = time.duration <= 10 * 60 ? Color.red : missionInfoMessage.Label.color;
		// The unit from RelativeTimeFromNow, such as "minute", selects the key suffix.
		eventTimes.I18nKey = "menu.dungeon_selection.due_in_format." + time.timeKey;
		eventTimes.I18nParameters [0] = time.time.ToString ();
		eventTimes.UpdateTranslation ();
		eventTimes.enabled = true;
	}

	protected void UpdateAction()
	{
		// Both buttons are usable only when the participation has hunt data.
		rewardListButton.enabled = (_data != null && _data.proxy.hunt != null);
		exchangeListButton.enabled = (_data != null && _data.proxy.hunt != null);
		rewardListButton.ForceUpdate();
		exchangeListButton.ForceUpdate();
	}
}
