/*
 * Fills one row of the dungeon list from a participation record. Load stores the record, looks up
 * the current event, then runs a fixed sequence of updaters. They set the icon, title, clear
 * badge, event and schedule text, restriction note, button handlers, achievement medal and
 * multiplayer sprites. Some steps depend on earlier ones: LabelAdjustment reads the restriction
 * label's enabled flag that UpdateRestrictionMessage sets, and SetSyncAnimationManager reads the
 * sprite name UpdateClearState chose, so it must follow Load. FeatureStateMessage also caches the
 * mission-info tweener that EventFeatureTween starts or resets as the owning list scrolls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SG2;

public class DungeonSelectionRow : MonoBehaviourBase {
	public ResourceUITexture icon;
	public UISprite clearState;
    public LocalizedUISysFontLabelHelper localizedTitle;
    
	public SimpleButton button;
	public SimpleButton dungeonAchievementButton;
	public GameObject missionInfo = null;
    public UISprite missionInfoIcon;
    public LocalizedUISysFontLabelHelper missionInfoMessage;
    public GameObject dungeonTimes = null;
    public LocalizedUISysFontLabelHelper dungeonTimesLabel = null;
	public LocalizedUISysFontLabelHelper eventTimes = null;
	protected MasterDungeonEventData _eventData = null;
    public GameObject restrictionInfo = null;
    public UISprite restrictionBackground = null;
    public LocalizedUILabelHelper restrictionMessage = null;
	public UISprite achievementIcon = null;
	public GameObject achievementComplete = null;
	public I18n.LocalizableBase achievementLabel = null;

	/// <summary>
	/// Set only by FeatureStateMessage when an event feature is shown. It stays null otherwise,
	/// which makes EventFeatureTween do nothing for this row.
	/// </summary>
	protected UITweener missionInfoTween = null;
	/// <summary>
	/// Last state passed to EventFeatureTween, so the tween is restarted or reset only when the
	/// requested visibility changes.
	/// </summary>
	protected bool _isTweenDisplay = false;
    
	protected UserDungeonParticipationListProxy.DungeonParticipation _data = null;
	public UserDungeonParticipationListProxy.DungeonParticipation Participation { get { return _data; } }
	
	/// <summary>
	/// Maps an icon id to its resource path; for example, 12 gives dungeons/icons/12.png.
	/// </summary>
	public static string GetResourceId(uint iconId) {
		return string.Format("dungeons/icons/{0}.png", iconId);
	}
	
	public void Load(UserDungeonParticipationListProxy.DungeonParticipation data, SimpleButton.OnPressHandler handler, SimpleButton.OnPressHandler onDungeonAchievementPressedHandler) {
        _data = data;
		// Null when no event is running now; FeatureStateMessage and UpdateMessage then show no
		// event text.
		_eventData = _data.proxy.CurrentEvent as MasterDungeonEventData;
		UpdateIcon();
        UpdateName();
		UpdateClearState();
		UpdateMessage();
	    UpdateRestrictionMessage();
        LabelAdjustment();
		UpdateAction(handler);
		UpdateAchievementProgress();
		UpdateAchievement(onDungeonAchievementPressedHandler);
        UpdateMultiPlayMode();
    }
    
    /// <summary>
    /// Only non-solo multiplayer modes touch the row. Both buttons get red background sprites, and
    /// ForceUpdate applies the new sprite name. In solo mode the sprites are left as they are.
    /// </summary>
    protected void UpdateMultiPlayMode ()
    {
        if ( MenuController.Instance.MultiplayModeState == MenuController.MultiplayMode.SOLO )
        {
            return;
        }
        Debug.Log ("DungeonSelectionRow UpdateMultiPlayMode");

        button.NormalSpriteName = "window_I_red";
        button.ForceUpdate();

        dungeonAchievementButton.NormalSpriteName = "window_L_red";
        dungeonAchievementButton.ForceUpdate();
    }
    
	protected void UpdateIcon() {
		string resourceId = GetResourceId(_data.proxy.iconId);
		
		//プロパティ設定。描画基準は画像の下端に。
		icon.Texture.pivot = UIWidget.Pivot.Bottom;
		// The callback enables the icon on a successful load and hides it on failure. A false
		// return from Load also hides it straight away.
		bool success = icon.Load(resourceId, true, true, (texture, isSuccess) => {
			if (isSuccess) {
				if (!icon.enabled) {
					icon.enabled = true;
				}
			}
			else {
				icon.enabled = false;
			}
		});
		
		if (!success) {
			icon.enabled = false;
		}
	}
    
	protected void UpdateName() {
		localizedTitle.SetTranslated(_data.proxy.name.ToString());
	}
	
    protected void UpdateClearState()
    {
        // Cleared and New each pick a badge sprite, sized with MakePixelPerfect, and any other
        // state hides the badge. enabled is written only when it differs.
        bool updateEnabled = true;

        switch (_data.clearState)
        {
            case UserDungeonParticipationListProxy.ClearState.Cleared:
                clearState.spriteName = "icon_clear_M";
                break;
            case UserDungeonParticipationListProxy.ClearState.New:
                clearState.spriteName = "icon_new_M";
                break;
            default:
                updateEnabled = false;
                break;
        }

        if (updateEnabled)
        {
            clearState.MakePixelPerfect();
        }

        if (clearState.enabled != updateEnabled)
        {
            clearState.enabled = updateEnabled;
        }
    }

	/// <summary>
	/// Relies on the sprite name set by UpdateClearState, so it has an effect only after Load. Only
	/// rows showing the New badge join the shared blink, so their marks flash together.
	/// </summary>
	public void SetSyncAnimationManager(SyncBlinkAnimManager sync)
	{
		//NewMarkのWidgetを登録する
		if (clearState.spriteName == "icon_new_M")
		{
			var widget = clearState.GetComponent<UIWidget>();
			sync.AddTarget(widget);
		}
	}

	/// <summary>
	/// Feature text is built first. Schedule text follows only for dungeons with a nonzero type
	/// while an event runs. A day flag of 1111111 means every day, so the countdown from
	/// EventTimeMessage is used instead of a weekday list.
	/// </summary>
	protected void UpdateMessage() {
		FeatureStateMessage();
		
		if (_data.proxy.type != 0u && _eventData != null) {
			if (_eventData.dayOfWeekFlg == 1111111) {								
				EventTimeMessage();
			} else {
				WeekDayEventTimeMessage();
			}
		}
	}
	
	protected void UpdateRestrictionMessage() {
		// A null or empty message hides the whole restriction block and disables its label.
		// LabelAdjustment later reads that enabled flag to place the title.
		string restrictionMessageString = MissionUtils.BuildDungeonRestrictionMessage(_data.proxy.Restriction);
		if (string.IsNullOrEmpty(restrictionMessageString)) {
			NGUIUtils.SetActiveDownwards(restrictionInfo, false);
			restrictionMessage.Label.enabled = false;
		} else {
			NGUIUtils.SetActiveDownwards(restrictionInfo, true);
			restrictionMessage.Label.enabled = true;
			restrictionMessage.SetTranslated (restrictionMessageString);
		}
	}

	/// <summary>
	/// 週間スケジュールのメッセージを組み立てる
	/// </summary>
	protected void WeekDayEventTimeMessage()
	{
		uint dayOfWeekFlg = _eventData.dayOfWeekFlg;

		//開催曜日の意味
		//1000000 = 日曜日、0100000 = 月曜日... 「1」となっている曜日が開催される
		List<uint> dayOfWeek = new List<uint>();
		uint cnt = 7;
		uint excelDate = 1000000;
		// Walks the seven decimal digits from the highest. Example: flag 100010 (that is, 0100010)
		// gives 100010/100000%10 = 1 at i=1 and 100010/10%10 = 1 at i=5, so days 1 and 5 are
		// collected.
		for (uint i = 0; i < cnt; i++)
		{
			//曜日の情報を配列に格納する
			if (dayOfWeekFlg / excelDate % 10 == 1)
			{
				dayOfWeek.Add(i);
			}
			excelDate /= 10;
		}

		//格納した曜日がある場合は
		if (dayOfWeek.Count > 0)
		{
			string dayOfWeekTranslate = string.Empty;
			foreach (uint day in dayOfWeek)
			{
				// Every day but the last uses the days key, and the last uses the day key.
				// Comparing values works because each index is added only once.
				if (day != dayOfWeek[dayOfWeek.Count - 1])
				{
					dayOfWeekTranslate += I18nInstance.Translate("menu.dungeon_selection.week_time.days." + day);
				}
				else
				{
					dayOfWeekTranslate += I18nInstance.Translate("menu.dungeon_selection.week_time.day." + day);
				}
			}

			//表示文章を作成する
			dungeonTimesLabel.I18nKey = "menu.dungeon_selection.week_time.format";
			if (dungeonTimesLabel.I18nParameters == null)
			{
				dungeonTimesLabel.I18nParameters = new string[1];
			}
			dungeonTimesLabel.I18nParameters[0] = dayOfWeekTranslate;

			//残り時間の取得
			JstDateTime now = new JstDateTime(TimeUtils.FromUnixTime(SG2Instance.Client.CurrentRemoteTime));
			now.Date = now.Date.AddSeconds(-now.Date.Second);			//秒を切って時刻を計算する

			//とりえあずの対応として、翌日の00時の情報を取得しています。
			JstDateTime endTime = ScheduleManager.GetScheduleValidTime(new JstDateTime(now.Date.AddDays(1)), "0000");

			// Only the Hours and Minutes of the difference are counted. If the next midnight is 1
			// to 1439 minutes away (e.g. 3 h 20 min gives 200), the label switches to a
			// three-parameter key that ScheduleManager picks from the hours and minutes. Otherwise
			// the one-parameter weekday format stays.
			TimeSpan subDate = endTime.Date - now.Date;
			int subDateMinute = (subDate.Hours * 60 + subDate.Minutes);
			if (0 < subDateMinute && subDateMinute < 1440)
			{
				dungeonTimesLabel.I18nParameters = new string[3];
				dungeonTimesLabel.I18nParameters[0] = dayOfWeekTranslate;
				dungeonTimesLabel.I18nParameters[1] = subDate.Hours.ToString();
				dungeonTimesLabel.I18nParameters[2] = subDate.Minutes.ToString();

				string typeKey = ScheduleManager.GetDungeonRemainOpenTimeI18nKey("format", 0, subDate.Hours, subDate.Minutes);
				dungeonTimesLabel.I18nKey = string.Format("menu.dungeon_selection.week_time.{0}", typeKey);
			}

			// Reached only when at least one day digit is set; with none set, the times block is
			// left untouched.
			dungeonTimesLabel.UpdateTranslation();
			NGUIUtils.SetActiveDownwards(dungeonTimes, true);
		}
	}

	protected void EventTimeMessage() {
		// Looks up the event at ValidEventId and shows the remaining open time only when that
		// event has a schedule.
		if (_data.proxy.IsExistSchedule(_data.proxy.events[_data.proxy.ValidEventId]))
		{
			ScheduleManager.SetRemainOpenTime(_data.proxy.RemainOpenTime, dungeonTimes, dungeonTimesLabel);
		}
	}

	protected void LabelAdjustment() {
		//状態によってラベルの位置を微調整する
		bool isActiveRestrictionMessage = restrictionMessage.Label.enabled;
		UIAnchorEx questName = localizedTitle.transform.GetComponent<UIAnchorEx>();
		UIAnchorEx limitation = restrictionInfo.transform.GetComponent<UIAnchorEx>();

		if (isActiveRestrictionMessage)
		{
			//制限表示が有効の場合はダンジョン情報を上部へ
			limitation.pixelOffset.y = 40;
			questName.pixelOffset.y = 15;
		}
		else
		{
			questName.pixelOffset.y = 5;
		}
	}

	protected void FeatureStateMessage() {
		// With no current event, or a feature state of 0, nothing is shown, so missionInfo keeps
		// its prior state and missionInfoTween stays null.
		if ( null == _eventData || _eventData.featureState == 0 )
		{
			return;
		}

		//変数初期化
		string featureName = string.Empty;
		string featureIconString = string.Empty;
		object addMathData = null;
		Color displayColor = Color.black;

		// ステータスによって、変数を初期化する
		switch ( _eventData.featureState )
		{
			case 1:
				featureName = "coins";
				featureIconString = "icon_SPgetChari_ja";
				addMathData = _eventData.coinsDropMultiplier;
				displayColor = new Color32(255, 153, 000, 255);
				break;
			case 2:
				featureName = "stamina";
				featureIconString = "icon_SPreqStamina_ja";
				addMathData = Mathf.RoundToInt(_eventData.staminaRequiredMultiplier * 100f);
				displayColor = new Color32(031, 184, 016, 255);
				break;
			case 3:
				featureName = "experience";
				featureIconString = "icon_SPgetExp_ja";
				addMathData = _eventData.experiencePointsReceivedMultiplier;
				displayColor = new Color32(20, 037, 051, 255);
				break;
			case 4:
				featureName = "characters";
				featureIconString = "icon_SPdrop_ja";
				addMathData = _eventData.characterDropMultiplier;
				displayColor = new Color32(051, 153, 204, 255);
				break;
		}

		//文字の語列を作る
		missionInfoMessage.I18nKey = "menu.dungeon_selection.feature." + featureName;
		if (missionInfoMessage.I18nParameters == null)
		{
			missionInfoMessage.I18nParameters = new string[1];
		}
		missionInfoMessage.I18nParameters[0] = addMathData.ToString();
		missionInfoMessage.UpdateTranslation();
		missionInfoMessage.Label.color = displayColor;

		//イベント告知アイコンを更新する
		missionInfoIcon.spriteName = featureIconString;
		missionInfoIcon.MakePixelPerfect();

		NGUIUtils.SetActiveDownwards(missionInfo, true);
		// Caching the tweener here is what lets the screen's scroll handler animate this row.
		missionInfoTween = missionInfo.GetComponent<UITweener>();

		EventFeatureTimeMessage();
	}

	protected void EventFeatureTimeMessage() {

		//今のサーバー時間と終了時間を設定
		uint endTime = _eventData.endDate;
		// Nothing is shown once the event's end time has been reached. Otherwise the gap to the
		// end becomes a relative time with a unit key.
		uint serverTime = TimeUtils.LongToUint(SG2Instance.Client.CurrentRemoteTime);

		if (endTime <= serverTime)
		{
			return;
		}

		//相対時間計算
		TimeUtils.RelativeTime relative = TimeUtils.RelativeTimeFromNow(endTime - serverTime);

		//小さすぎる場合は、微調整（とはいえありえないはず）
		if (relative.duration < 60) {
			relative.timeKey = "minute";
			relative.time = 1;
			relative.duration = 60;
		}
		
		if (eventTimes.I18nParameters == null) {
			eventTimes.I18nParameters = new string[1];
		}

		// The countdown turns red at a duration of 600 or less, in the units where 60 pairs with
		// one minute above. Otherwise it matches the feature text color.
		eventTimes.Label.color = relative.duration <= 600 ? Color.red : missionInfoMessage.Label.color;
		eventTimes.I18nKey = "menu.dungeon_selection.due_in_format." + relative.timeKey;
		eventTimes.I18nParameters[0] = relative.time.ToString();
		eventTimes.UpdateTranslation();
		eventTimes.enabled = true;
	}

	protected void UpdateAction(SimpleButton.OnPressHandler handler) {
		// The participation is stored on the button so the screen's press handler can cast it
		// back.
		button.Data = _data;
		button.OnPressDelegate = handler;
	}
	
	protected void UpdateAchievementProgress() {
		if (_data == null || _data.proxy == null) {
			return;
		}
		
		uint masterCount = 0;
		uint clearedCount = 0;

		// Counts come from MissionUtils for this dungeon id. Each updater below returns early if
		// its widget is not assigned.
		MissionUtils.GetDungeonAchievementProgress(_data.proxy.DungeonId, out masterCount, out clearedCount);
		
		UpdateAchievementIcon(clearedCount);
		UpdateAchievementComplete(masterCount, clearedCount);
		UpdateAchievementLabel(masterCount, clearedCount);
	}
	
	protected void UpdateAchievementIcon(uint clearedCount) {
		if (achievementIcon == null) {
			return;
		}

		string spriteName = string.Empty;
		
		// Any cleared achievement lights the medal; zero keeps the off sprite.
		if (clearedCount == 0) {
			spriteName = "icon_medal_off_S";
		}
		else {
			spriteName = "icon_medal_on_M";
		}
		
		achievementIcon.spriteName = spriteName;
		achievementIcon.MakePixelPerfect();
	}
	
	protected void UpdateAchievementComplete(uint masterCount, uint clearedCount) {
		if (achievementComplete == null) {
			return;
		}
		
		// The complete mark shows only when at least one achievement is cleared and the cleared
		// count reaches the total. So 0 of 0 stays hidden and 3 of 3 shows.
		if (clearedCount == 0 || clearedCount < masterCount) {
			NGUIUtils.SetActiveDownwards(achievementComplete, false);
		}
		else {
			NGUIUtils.SetActiveDownwards(achievementComplete, true);
		}
	}
	
	protected void UpdateAchievementLabel(uint masterCount, uint clearedCount) {
		if (achievementLabel == null) {
			return;
		}
		
		// The array is reallocated when missing or shorter than two. The parameters are the
		// cleared count, then the total, e.g. 2 and 5.
		if (achievementLabel.I18nParameters == null || achievementLabel.I18nParameters.Length < 2) {
			achievementLabel.I18nParameters = new object[2];
		}
		
		achievementLabel.I18nParameters[0] = clearedCount;
		achievementLabel.I18nParameters[1] = masterCount;
		achievementLabel.UpdateTranslation();
	}

    protected void UpdateAchievement(SimpleButton.OnPressHandler handler) {
		if (dungeonAchievementButton == null || _data == null || _data.proxy == null) {
            return;
        }
        
        // The dungeon id goes on the button as Data, and OnDungeonAchievementPressed casts it back
        // to uint.
        dungeonAchievementButton.Data = _data.proxy.DungeonId;
        dungeonAchievementButton.OnPressDelegate = handler;
    }
	
	/// <summary>
	/// Called by the screen for every cell on each scroll, but only a change in the requested state
	/// does anything. True enables the tween and plays it forward; false disables and resets it.
	/// </summary>
	public void EventFeatureTween(bool animation) {
		if (missionInfoTween == null) {
			return;
		}

		if (_isTweenDisplay != animation) {
			_isTweenDisplay = animation;
			missionInfoTween.enabled = _isTweenDisplay;
			if (_isTweenDisplay) {
				missionInfoTween.Play(true);
			}
			else {
				missionInfoTween.Reset();
			}
		}
	}
}
