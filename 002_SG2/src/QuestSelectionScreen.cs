/*
 * Lists the quests of one dungeon as scrollable rows and turns a tap on a row into the start of
 * that quest. LoadQuests must run first: it fills _questInfo, _quests, _participations and the
 * tutorial flag from dungeon master data, and it calls base.Instantiate only when the dungeon is
 * found. The grid overrides read those fields, and the Update* methods fill each row from quest
 * master data by quest id and wire its buttons back to this screen. A press checks rank
 * restrictions and disables the screen. By multiplay mode it then either refreshes helpers and
 * friends before pushing the helper or confirmation screen, or pushes party selection; popups and
 * callbacks re-enable the screen. _questInfo is shared by every step and gets the chosen quest
 * written into it before the next screen loads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SG2;

public class QuestSelectionScreen : SimpleListMenuScreen {

	/// <summary>
	/// Raised after each quest row is built, with the cell and its quest id, so an outside listener
	/// can adjust the row.
	/// </summary>
	public delegate void OnDidAddRowHandler(UISimpleGridCell cell, uint questId);
	/// <summary>
	/// Returning false from this check stops OnQuestPressed before any restriction check or
	/// navigation.
	/// </summary>
	public delegate bool OnWillSelectRowHandler(uint questId);
	/// <summary>
	/// Returning false cancels opening the achievement list.
	/// </summary>
	public delegate bool OnWillOpenAchievementHandler();

	/// <summary>
	/// Passed as maxDataAgeSeconds to the helper refresh (3600 s, one hour); the friends value
	/// below is used for both friends and friend requests (900 s).
	/// </summary>
	protected const uint HELPERS_MAX_DATA_AGE_SECONDS = 3600;
	protected const uint FRIENDS_MAX_DATA_AGE_SECONDS = 900;

	public GameObject rowPrefab;
	public GameObject selectHelperPrefab;
	public GameObject achievementListPrefab;
	public GameObject confirmQuestPrefab;
	public GameObject descriptionRowPrefab;
	public GameObject roomConfigPopup;
	public GameObject matchingRoomPrefab;
	public GameObject multiPlayPartySelectPrefab;

	/// <summary>
	/// Restriction text for the whole dungeon; when non-empty, BuildCells adds a description row
	/// first and CalculateScroll adds its height.
	/// </summary>
	protected string _dungeonRestInfo;

	protected IMasterQuestDataMap _quests;
	protected QuestStartDetailInfo _questInfo;
	protected bool _isTutorial;
	protected SyncAnimationManager _syncAnimationManager;

	/// <summary>
	/// Rows to show; null until LoadQuests finds the dungeon, and BuildCells yields nothing while
	/// it is null.
	/// </summary>
	protected IList<UserDungeonParticipationListProxy.QuestParticipation> _participations;

	public OnDidAddRowHandler OnDidAddRow;
	public OnWillSelectRowHandler OnWillSelectRow;
	public OnWillOpenAchievementHandler OnWillOpenAchievement;

	public Color32 disableNameColor;

	public Color32 disableRestrictionColor;

	public UIFont disableRestrictionFont;

	protected MatchingManager.MultiPlayMatchingInfo matchingInfo;

	public MatchingManager.MultiPlayMatchingInfo MatchingInfo
	{
		get { return this.matchingInfo; }
		set { this.matchingInfo = value; }
	}

	public override void Instantiate()
	{
		// Does not call base.Instantiate; LoadQuests calls it once the quest data is in place.
		MatchingInfo = new MatchingManager.MultiPlayMatchingInfo();	
	}

	#region grid management

	/// <summary>
	/// If the dungeon id is not in master data, _questInfo and _dungeonRestInfo are still replaced,
	/// but _quests, _participations and the tutorial flag keep their old values and the base
	/// instantiate is not called.
	/// </summary>
	public void LoadQuests(UserDungeonParticipationListProxy.DungeonParticipation dungeonParticipation, bool isTutorial = false)
	{
		_questInfo = new QuestStartDetailInfo();
		_questInfo.dungeonId = dungeonParticipation.proxy.DungeonId;
		_questInfo.dungeonEvent = dungeonParticipation.proxy.CurrentEvent;
		_questInfo.dungeonEventId = dungeonParticipation.proxy.CurrentEventId;
		_dungeonRestInfo = MissionUtils.BuildDungeonRestrictionMessage(dungeonParticipation.proxy.Restriction);

		MasterDungeonDataMap dungeons = SG2Instance.Master.Data.dungeons;
		if (dungeons.ContainsKey(_questInfo.dungeonId)) {
			_questInfo.dungeon = dungeons[_questInfo.dungeonId];
			_quests = _questInfo.dungeon.quests;
			_isTutorial = isTutorial;
			_participations = dungeonParticipation.questParticipations;

			base.Instantiate();
		}
	}

	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		// Reads _questInfo.dungeon, which LoadQuests sets only when the dungeon exists.
		localizedHeader.SetTranslated(_questInfo.dungeon.name.ToString());
	}

	protected override void InitializeGrid()
	{
		// Set before the base call so the base initialization sees it.
		_delayBuildEnabled = true;
		
		// analytics event
		MenuController.RaiseTutorialEvent(MenuTutorialEvent.OnQuestSelectionScreenDidInitialize, this);
		
		base.InitializeGrid();
	}

	protected override void CalculateScroll()
	{
		// Scroll range runs from the negated top margin to the bottom margin plus content height,
		// rounded to whole pixels. Example: margin.y 10, margin.w 20, row 100 plus stretch scale
		// 4, padding 6, three quests gives content (104+6)*3=330, so min (0,-10) and max (0,350).
		float minY = _grid.margin.y * -1;
		float maxY = _grid.margin.w;

		float rowHeight = 0.0f;
		if (rowPrefab != null) {
			UISimpleGridCell cell = rowPrefab.GetComponent<UISimpleGridCell>();
			rowHeight = cell.size.y;
			if (cell.stretch != null) {
				rowHeight += cell.stretch.gameObject.transform.localScale.y;
			}
		}

		int questCounts = 0;
		// One row in tutorial, matching BuildCells, which stops after its first row.
		if (_isTutorial) {
			questCounts = 1;
		}
		else {
			questCounts = _participations.Count;
		}

		float contentHeight = (rowHeight + _grid.padding.y) * questCounts;

		// note: add height for description row
		if (!String.IsNullOrEmpty(_dungeonRestInfo)) {
			// descriptionRowPrefab must be set whenever there is restriction text; only its height
			// is added, without grid padding.
			UISimpleGridCell cell = descriptionRowPrefab.GetComponent<UISimpleGridCell>();
			contentHeight += cell.size.y;
		}

		Vector2 min = new Vector2(0, Mathf.RoundToInt(minY));
		Vector2 max = new Vector2(0, Mathf.RoundToInt(maxY + contentHeight));

		_grid.useCalculateScroll = true;
		_grid.calculatedMinScroll = min;
		_grid.calculatedMaxScroll = max;
	}

	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		if (_participations == null) {
			yield break;
		}

        // note: add display for dungeon restriction info
        if (!string.IsNullOrEmpty(_dungeonRestInfo))
        {
            yield return BuildDescriptionRow(t);
        }

		Transform prefabTrans = this.rowPrefab.transform;

		// Fetched before the loop because UpdateClearState adds each New icon to it.
		_syncAnimationManager = base.gameObject.GetComponent<SyncAnimationManager>();

		// Walks participations from last to first, so rows appear in reverse list order.
		for (int i = _participations.Count - 1; i >= 0; i--) {
			UserDungeonParticipationListProxy.QuestParticipation participation = _participations[i];
			GameObject rowObj = NGUIUtils.InstantiateFarAway((GameObject)this.rowPrefab, t, prefabTrans);
			UISimpleGridCell cell = rowObj.GetComponent<UISimpleGridCell>();
			Transform trans = rowObj.transform;

			UpdateClearState(trans, participation.clearState);
			UpdateName(trans, participation.questId, participation.canParticipate);
			UpdateStamina(trans, participation.questId);
			UpdateRecomendType(trans, participation.questId);
			UpdateRestriction(trans, participation.questId, participation.canParticipate);
			UpdateAction(trans, participation);
			UpdateAchievementProgress(trans, participation.questId);
			UpdateAchievement(trans, participation.questId);
			UpdateMultiPlayMode (trans);
			
			if (this.OnDidAddRow != null) {
				this.OnDidAddRow(cell, participation.questId);
			}

			yield return cell;

			// note: for tutorial
			if (_isTutorial) {
				yield break;
			}
		}
	}

	/// <summary>
	/// Expects a child named "Label" carrying a localizable component, which receives the dungeon
	/// restriction text.
	/// </summary>
	public UISimpleGridCell BuildDescriptionRow(Transform t)
	{
		Transform prefabTrans = descriptionRowPrefab.transform;
		GameObject descriptionObj = NGUIUtils.InstantiateFarAway(descriptionRowPrefab, t, prefabTrans);
		UISimpleGridCell descriptionCell = descriptionObj.GetComponent<UISimpleGridCell>();
		
		I18n.LocalizableBase label = descriptionCell.transform.Find("Label").GetComponent<I18n.LocalizableBase>();
		label.SetTranslated(_dungeonRestInfo);
		
		return descriptionCell;
	}

	/// <summary>
	/// Only New and Cleared show an icon; every other state hides it.
	/// </summary>
	protected void UpdateClearState(Transform trans, UserDungeonParticipationListProxy.ClearState clearState)
	{
		UISprite imageCompletedSprite = trans.Find("ClearState").GetComponent<UISprite>();
		bool on = true;
		switch (clearState) {
		case UserDungeonParticipationListProxy.ClearState.New:
			imageCompletedSprite.spriteName = "icon_new_M";
			break;
		case UserDungeonParticipationListProxy.ClearState.Cleared:
			imageCompletedSprite.spriteName = "icon_clear_M";
			break;
		default:
			on = false;
			break;
		}

		UIWidget imageCompletedWidget = imageCompletedSprite.GetComponent<UIWidget>();
		// New icons are added to the shared animation manager so that they animate in step across
		// rows.
		if (imageCompletedSprite.spriteName == "icon_new_M") {
			_syncAnimationManager.AddTarget(imageCompletedWidget);
		}

		if (on) {
			imageCompletedSprite.MakePixelPerfect();
		}

		bool enableActive = on;
		// Writes enabled only when the value changes.
		if (imageCompletedSprite.enabled != enableActive) imageCompletedSprite.enabled = enableActive;
	}

	protected void UpdateName(Transform trans, uint questId, bool canParticipate)
	{
		LocalizedUISysFontLabelHelper questName = trans.Find("Name").GetComponent<LocalizedUISysFontLabelHelper>();
		// questId must be a key of the dungeon's quest map; the name turns the disable colour when
		// the quest cannot be entered.
		questName.SetTranslated(_quests[questId].name.ToString());

		if (!canParticipate) {
			questName.Label.color = disableNameColor;
		}
	}

	protected void UpdateStamina(Transform trans, uint questId)
	{
		UILabel questStamina = trans.Find("Stamina/Label").GetComponent<UILabel>();
		IMasterQuestData quest = _quests[questId];
		// Cost is staminaRequired times the multiplier bonus, rounded, never below 1. Example: 15
		// × 0.5 = 7.5 rounds to 8; 1 × 0.3 rounds to 0 and is raised to 1. OnQuestPressed uses the
		// same formula.
		uint spentStamina = (uint) Mathf.Max(1.0f, Mathf.Round(quest.staminaRequired * _questInfo.GetStaminaMultiplierBonus));
		questStamina.text = spentStamina.ToString();
	}

	protected void UpdateMultiPlayMode (Transform trans)
	{
		UISlicedSprite questMultiMode = trans.Find("Background").GetComponent<UISlicedSprite>();
		SimpleButton button = trans.Find("Background").GetComponent<SimpleButton>();

		// Solo keeps the prefab sprites; any other mode switches the row and achievement
		// backgrounds to red variants, and ForceUpdate applies the new normal sprite.
		if (MenuController.Instance.MultiplayModeState == MenuController.MultiplayMode.SOLO) {
		} else {
			SimpleButton m_button = trans.Find("Background").GetComponent<SimpleButton>();
			m_button.NormalSpriteName = "window_I_red";
			m_button.ForceUpdate();

			m_button = trans.Find("Achievement/Background").GetComponent<SimpleButton>();
			m_button.NormalSpriteName = "window_L_red";
			m_button.ForceUpdate();
		}
	}

	protected void UpdateRecomendType(Transform trans, uint questId)
	{
		UISprite questRecomendType = trans.Find("RecommendWeaponType").GetComponent<UISprite>();
		uint weaponType = _quests[questId].recommendedWeaponType;

		// Zero means no recommendation and hides the icon; otherwise the sprite name is the prefix
		// plus the number, e.g. type 3 gives "icon_effectively3".
		if (weaponType == 0) {
			questRecomendType.enabled = false;
			return;
		}

		questRecomendType.enabled = true;
		questRecomendType.spriteName = "icon_effectively" + weaponType;
		questRecomendType.MakePixelPerfect();
	}

	protected void UpdateRestriction(Transform trans, uint questId, bool canParticipate)
	{
		string questInfoLabel = MissionUtils.BuildQuestRestrictionMessage(_quests[questId].restriction);

		GameObject obj = trans.Find("Restriction").gameObject;
		// With no quest restriction, the name anchor is moved to offset -45 and the restriction
		// block is hidden.
		if (String.IsNullOrEmpty(questInfoLabel)) {
			var nameAnchor = trans.Find("Name").GetComponent<UIAnchorEx>();
			nameAnchor.pixelOffset.y = -45.0f;
			NGUIUtils.SetActiveDownwards(obj, false);
			return;
		}
		NGUIUtils.SetActiveDownwards(obj, true);

		LocalizedUILabelHelper label = obj.transform.Find("Label").GetComponent<LocalizedUILabelHelper>();
		label.SetTranslated(questInfoLabel);

		// A quest that cannot be entered gets the disable font, a white background and a hidden
		// arrow.
		if (!canParticipate) {
			label.Label.font = disableRestrictionFont;

			UISprite sprite = obj.transform.Find("Background").GetComponent<UISprite>();
			sprite.spriteName = "bg_conditional_white";

			UISprite arrow = trans.Find("Arrow").GetComponent<UISprite>();
			arrow.enabled = false;
		}
	}

	protected void UpdateAction(Transform trans, UserDungeonParticipationListProxy.QuestParticipation participation)
	{
		Transform button = trans.Find("Background");
		var simple = button.GetComponent<SimpleButton>();
		// The participation rides on the button; OnQuestPressed and OnDidUpdateFriendsSuccessfully
		// cast Data back to it.
		simple.Data = participation;

		simple.OnPressDelegate = OnQuestPressed;
	}

	protected void UpdateAchievementProgress(Transform trans, uint questId)
	{
		if (trans == null) {
			return;
		}

		uint masterCount = 0;
		uint clearedCount = 0;
		// Fills the total and cleared achievement counts for this quest; the icon, the complete
		// mark and the label are all derived from these two numbers.
		MissionUtils.GetQuestAchievementProgress(_questInfo.dungeonId, questId, out masterCount, out clearedCount);

		UpdateAchievementIcon(trans, clearedCount);
		UpdateAchievementComplete(trans, masterCount, clearedCount);

		UpdateAchievementLabel(trans, masterCount, clearedCount);
	}

	protected void UpdateAchievementIcon(Transform trans, uint clearedCount)
	{
		if (trans == null) {
			return;
		}

		Transform o = trans.Find("Achievement/Icon");
		if (o == null) {
			return;
		}

		UISprite achievementIcon = o.GetComponent<UISprite>();
		if (achievementIcon == null) {
			return;
		}

		string changed = string.Empty;
		// The icon depends only on whether any achievement is cleared, not on how many.
		if (clearedCount == 0) {
			changed = "icon_medal_off_S";
		}
		else {
			changed = "icon_medal_on_M";
		}

		achievementIcon.spriteName = changed;
		achievementIcon.MakePixelPerfect();
	}

	protected void UpdateAchievementComplete(Transform trans, uint masterCount, uint clearedCount)
	{
		if (trans == null) {
			return;
		}

		Transform o = trans.Find("Achievement/Complete");
		if (o == null) {
			return;
		}

		// The complete mark shows only when at least one is cleared and cleared reaches the total:
		// 3 of 3 shows, 2 of 3 hides, 0 of 0 hides.
		if (clearedCount == 0 || clearedCount < masterCount) {
			NGUIUtils.SetActiveDownwards(o.gameObject, false);
		}
		else {
			NGUIUtils.SetActiveDownwards(o.gameObject, true);
		}
	}

	protected void UpdateAchievementLabel(Transform trans, uint masterCount, uint clearedCount)
	{
		if (trans == null) {
			return;
		}

		Transform o = trans.Find("Achievement/Label");
		if (o == null) {
			return;
		}

		I18n.LocalizableBase text = o.GetComponent<I18n.LocalizableBase>();
		if (text == null) {
			return;
		}

		// Makes sure there are at least two parameters and reuses a longer array; slot 0 takes
		// cleared and slot 1 the total for the translated text.
		if (text.I18nParameters == null || text.I18nParameters.Length < 2) {
			text.I18nParameters = new object[ 2 ];
		}
		text.I18nParameters[0] = clearedCount;
		text.I18nParameters[1] = masterCount;

		text.UpdateTranslation();
	}

	protected void UpdateAchievement(Transform trans, uint questId)
	{
		Transform o1 = trans.Find("Achievement");
		if (o1 != null) {
			Transform o2 = o1.Find("Background");
			if (o2 != null) {
				SimpleButton s1 = o2.GetComponent<SimpleButton>();
				if (s1 != null) {
					// The quest id is boxed as uint, and OnQuestAchievementPressed unboxes it with
					// the same type.
					s1.Data = questId;
					s1.OnPressDelegate = OnQuestAchievementPressed;
				}
			}
		}
	}

	protected void OnQuestAchievementPressed(bool isDown, SimpleButton button)
	{
		// Acts on release only, and ignores presses while the screen is disabled during a quest
		// start.
		if (!this.enabled || isDown) {
			return;
		}

		uint questId = (uint)button.Data;

		OpenQuestAchievement(_questInfo.dungeonId, questId);
	}

	protected void OpenQuestAchievement(uint dungeonId, uint questId)
	{
		if (this.OnWillOpenAchievement != null && ! this.OnWillOpenAchievement()) {
			return;
		}

		// dungeonId and questId are captured by the closure and passed to the achievement screen
		// when it loads.
		ScreenController.Instance.PushScreen(achievementListPrefab, delegate(SimpleScreen screen) {
			QuestAchievementMainScreen s = (QuestAchievementMainScreen)screen;
			s.Load(dungeonId, questId, null);
		});
	}

	#endregion
	#region Quest Control

	protected delegate void OnDidUpdateHelpersSuccessfullyHandler(SimpleButton button);
	protected delegate void OnDidUpdateFriendsSuccessfullyHandler(SimpleButton button);

	/// <summary>
	/// Runs on row release: veto check, rank restriction, character limit, then the mode-specific
	/// start path.
	/// </summary>
	protected void OnQuestPressed(bool isDown, SimpleButton button)
	{
		if (!this.enabled || isDown) {
			return;
		}

		UserDungeonParticipationListProxy.QuestParticipation participation = (UserDungeonParticipationListProxy.QuestParticipation) button.Data;

		if (this.OnWillSelectRow != null && !this.OnWillSelectRow(participation.questId)) {
			return;
		}

		UserProxy proxy = new UserProxy();
		IMasterQuestData quest = _quests[participation.questId];
		uint userRank = proxy.rank;

		// Reached when RestrictByUserRank rejects the rank; it returns whether or not a popup
		// opened, and the screen is still enabled at this point.
		if (quest.restriction != null && !quest.restriction.RestrictByUserRank(userRank)) {
			// Equal nonzero min and max means one exact rank: with min = max = 10, rank 12 shows
			// the only-rank popup with 10.
			if (quest.restriction.minUserRank != 0 && quest.restriction.maxUserRank != 0
				&& quest.restriction.minUserRank == quest.restriction.maxUserRank) {
				if (userRank < quest.restriction.minUserRank || quest.restriction.maxUserRank < userRank) {
					Dbg.Warning("Restriction : onlyUserRank " + quest.restriction.ToLogString());
					RestrictByUserRankOnlyPopup(quest.restriction.minUserRank);
					return;
				}
			}

			// Otherwise the minimum is checked first: min 20 with rank 15 shows the less popup
			// with 20, and max 30 with rank 35 shows the over popup with 30.
			if (quest.restriction.minUserRank != 0 && userRank < quest.restriction.minUserRank) {
				Dbg.Warning("Restriction : minUserRank " + quest.restriction.ToLogString());
				RestrictByUserRankLessPopup(quest.restriction.minUserRank);
			}
			else if (quest.restriction.maxUserRank != 0 && quest.restriction.maxUserRank < userRank) {
				Dbg.Warning("Restriction : maxUserRank" + quest.restriction.ToLogString());
				RestrictByUserRankOverPopup(quest.restriction.maxUserRank);
			}

			return;
		}

		uint spentStamina = (uint) Mathf.Max(1.0f, Mathf.Round(quest.staminaRequired * _questInfo.GetStaminaMultiplierBonus));

		// Returns before the screen is disabled, so nothing needs re-enabling.
		if (!MenuController.Instance.CheckCharactersLimit ()) {
			return;
		}

		// Blocks further presses from here; later failure paths re-enable it in their callbacks.
		this.enabled = false;


		// SOLO and every mode other than MULTI_OWNER take the same helper path.
		if (MenuController.Instance.MultiplayModeState == MenuController.MultiplayMode.SOLO) {
			if (ShouldUpdateHelpers(quest)) {
				UpdateHelpers(button, OnDidUpdateHelpersSuccessfully);
			}
			else {
				OpenHelpers(participation);
			}
		}
		else if (MenuController.Instance.MultiplayModeState == MenuController.MultiplayMode.MULTI_OWNER){
			// MULTI_OWNER writes the quest into _questInfo and pushes party selection, passing the
			// same matching info on.
			uint questId = participation.questId;
			_questInfo.quest = _quests[questId];
			_questInfo.questId = questId;

			MenuController.Instance.PushScreen(multiPlayPartySelectPrefab, delegate(SimpleScreen screen) {
				MultiPlayPartySelectScreen s = (MultiPlayPartySelectScreen)screen;
				s.Load(this._questInfo);
				
				s.MatchingInfo = this.MatchingInfo;
			});
		}
		else {
			if (ShouldUpdateHelpers(quest)) {
				UpdateHelpers(button, OnDidUpdateHelpersSuccessfully);
			}
			else {
				OpenHelpers(participation);
			}
		}
	}
	
	/// <summary>
	/// Wires cancel, random match, friend match and disconnect handlers before the popup is shown.
	/// </summary>
	protected void ShowRoomConfigPopup()
	{
		RoomConfigPopup popup = (RoomConfigPopup)ScreenController.Instance.CreateTopPopup(this.roomConfigPopup, true);
		popup.Load ();

		popup.SetCancelEvent (OnRoomConfigCancelPressed);
		popup.SetRandomMatchEvent (OnRoomConfigRandomMatchPressed);
		popup.SetFriendMatchEvent (OnRoomConfigFriendMatchPressed);
		popup.SetDisconnectErrorEvent (OnRoomConfigDisconnectError);

		popup.Show();
	}

	protected void OnRoomConfigCancelPressed(RoomConfigPopup popup, bool isDown, SimpleButton button)
	{
		// Ignores press-down and presses on a popup that is already disabled.
		if (isDown || !popup.enabled) {
			return;
		}
		
		popup.Close();
		this.enabled = true;
	}

	protected void OnRoomConfigRandomMatchPressed(RoomConfigPopup popup, bool isDown, SimpleButton button)
	{
		if (isDown || !popup.enabled) {
			return;
		}

		popup.Close();
		// Random match and friend match both push the same matching room screen and re-enable this
		// one.
		MenuController.Instance.PushScreen(this.matchingRoomPrefab, delegate(SimpleScreen screen) {
			MatchingRoomScreen s = (MatchingRoomScreen)screen;
			s.Load();
		});

		this.enabled = true;
	}

	protected void OnRoomConfigFriendMatchPressed(RoomConfigPopup popup, bool isDown, SimpleButton button)
	{
		if (isDown || !popup.enabled) {
			return;
		}

		popup.Close();
		MenuController.Instance.PushScreen(this.matchingRoomPrefab, delegate(SimpleScreen screen) {
			MatchingRoomScreen s = (MatchingRoomScreen)screen;
			s.Load();
		});

		this.enabled = true;
	}

	/// <summary>
	/// Closes the popup, shows the multiplay error and re-enables this screen.
	/// </summary>
	protected void OnRoomConfigDisconnectError(RoomConfigPopup popup, RealTimeNetworkErrorInfo errorInfo)
	{
		popup.Close();
		ScreenController.Instance.ShowMultiPlayErrorPopup(errorInfo);
		this.enabled = true;
	}

	#endregion

	/// <summary>
	/// A refresh is needed unless the quest is null, its restriction forbids helpers, or it lists
	/// NPC helpers; a quest with no restriction always gets one.
	/// </summary>
	protected bool ShouldUpdateHelpers(IMasterQuestData quest)
	{
		if (quest == null)
			return false;
		IMasterQuestRestrictionData restriction = quest.restriction;
		if (restriction != null) {
			if (!restriction.allowHelper)
				return false;
			if (quest.npcHelpers != null && quest.npcHelpers.Count > 0)
				return false;
		}
		return true;
	}

	protected void UpdateHelpers(SimpleButton button, OnDidUpdateHelpersSuccessfullyHandler OnSuccess)
	{
		// On failure the screen is re-enabled and the chain stops; on success OnSuccess continues
		// it.
		MenuController.Instance.ContinueUpdateHelpers(
			callback: delegate(bool success) {
				if (!success) {
					this.enabled = true;
					return;
				}

				OnSuccess(button);
			},
			maxDataAgeSeconds: HELPERS_MAX_DATA_AGE_SECONDS
		);
	}

	protected void OnDidUpdateHelpersSuccessfully(SimpleButton button)
	{
		UpdateFriends(button, OnDidUpdateFriendsSuccessfully);
	}

	protected void UpdateFriends(SimpleButton button, OnDidUpdateFriendsSuccessfullyHandler OnSuccess)
	{
		// Registered accounts refresh friends and friend requests; the callback ignores the
		// success flag, so the flow continues even when the refresh fails. Other accounts skip
		// straight on.
		if (SG2Instance.UserAccount != null && SG2Instance.UserAccount.IsRegistered) {
			MenuController.Instance.ContinueUpdateFriendsAndFriendRequests(
				delegate(bool success) {
					OnSuccess(button);
				},
				needsFriendsUpdate: true,
				friendsMaxDataAgeSeconds: FRIENDS_MAX_DATA_AGE_SECONDS,
				needsFriendRequestsUpdate: true,
				friendRequestsMaxDataAgeSeconds: FRIENDS_MAX_DATA_AGE_SECONDS
			);
		}
		else {
			OnSuccess(button);
		}
	}

	/// <summary>
	/// Last link of the chain helpers → friends → OpenHelpers; the participation comes back from
	/// the button's Data.
	/// </summary>
	protected void OnDidUpdateFriendsSuccessfully(SimpleButton button)
	{
		OpenHelpers((UserDungeonParticipationListProxy.QuestParticipation) button.Data);
	}

	protected void OpenHelpers(UserDungeonParticipationListProxy.QuestParticipation participation)
	{		
		uint questId = participation.questId;
		// Overwrites the chosen quest in the shared _questInfo before the next screen reads it.
		_questInfo.quest = _quests[questId];
		_questInfo.questId = questId;

		// Helpers not allowed: the helper fields are cleared and the confirmation screen opens
		// directly; otherwise the helper selection screen opens.
		if (_questInfo.restriction != null && !_questInfo.restriction.allowHelper) {			
			Dbg.Warning("MasterQuestSelection allowHelper = " + _questInfo.restriction.allowHelper);
			_questInfo.helperId = null;
			_questInfo.npcData = null;
			_questInfo.helperNpcId = 0;

			SelectQuestAnalytics(participation);

			ScreenController.Instance.PushScreen(confirmQuestPrefab, delegate(SimpleScreen screen) {
				QuestConfirmationScreen s = (QuestConfirmationScreen)screen;
				s.LoadConfirm(_questInfo, null);
			});
		}
		else {
			Dbg.Warning("MasterQuestSelection allowHelper is true or restricionData Null");

			SelectQuestAnalytics(participation);

			ScreenController.Instance.PushScreen(selectHelperPrefab, delegate(SimpleScreen screen) {
				HelperSelectionScreen s = (HelperSelectionScreen)screen;
				s.LoadHelpers(_questInfo);
			});
		}
	}
	
	protected void ShowMaxStaminaInsufficientPopup()
	{
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("quest_start_maxstamina_insufficient");
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				this.enabled = true;
			}
		});
		popup.Show();
	}
	
	/// <summary>
	/// Spend popup first; on confirm the user is logged in again. Below max stamina with enough
	/// currency buys stamina, without enough it opens the shop-insufficient popup, and at full
	/// stamina it shows the limit popup.
	/// </summary>
	protected void ShowRecoveryStaminaConfirmation(UserProxy proxy, uint questId)
	{
		var spendType = SpendPopup.SpendType.Currency;
		uint spendAmount = 0;
		uint deviceCurrencyAmount = 0;
		uint recoveryStaminaCurrencyCost = SG2Instance.Master.Data.commonDefinitions.recoverStaminaPrice;
		
		spendType = SpendPopup.SpendType.Currency;
		spendAmount = recoveryStaminaCurrencyCost;
		deviceCurrencyAmount = proxy.GetDeviceCurrencyAmount ();

		ScreenController.Instance.ShowSpendPopup(SpendPopup.SpendSituation.Stamina, spendType, spendAmount, deviceCurrencyAmount, false, delegate(bool cancelled) {
			// Re-enabled as soon as the spend popup answers, before the login result arrives.
			this.enabled = true;
			if (!cancelled) {
				ScreenController.Instance.ContinueLoginUser(delegate(bool success) {
					if (!success) {
						this.enabled = true;
						return;
					}

					if (proxy.Stamina < proxy.maxStamina) {
						if (proxy.GetDeviceCurrencyAmount () >= recoveryStaminaCurrencyCost) {
							this.ShowRecoveryStaminaPopup (false, questId);
						} else {
							MenuController.Instance.ShowShopStoneInsufficient(delegate(bool success2) {
								this.enabled = true;
							});
						}
					}
					else {
						ShowRecoveryStaminaLimitPopup();
					}
				}, ScreenController.ShowLoginReason.LoginRequired);
			}
			else {
				// cancel
			}
		});
	}
	
	protected void ShowRecoveryStaminaLimitPopup()
	{
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("shop_stamina_recovery_limit");
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				this.enabled = true;
			}
		});
		popup.Show();
	}
	
	protected void ShowRecoveryStaminaPopup(bool useTickets, uint questId)
	{
		var request = new ShopStaminaRequest();
		request.useTickets = useTickets;
		var api = new ShopStaminaAPI(request);
		
		// The callback returns true in both paths; on error it re-enables the screen, on success
		// it records analytics with this screen name and the quest id, then shows the recovered
		// popup.
		ScreenController.Instance.ExecuteClientAPI(api, "shop_stamina", delegate(APIError error) {
			// error
			if (error != null) {
				this.enabled = true;
				return true;
			}			

			string screenName = "menu.quest_selection";
			ScreenController.Instance.RecoverStaminaAnalytics(request, screenName, questId.ToString());
			OnDidRecoverStaminaSuccessfully();
			return true;
		}, ScreenController.Instance.ShopStaminaErrorHandler);
	}
	
	protected void OnDidRecoverStaminaSuccessfully()
	{		
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("stamina_recovered");
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				this.enabled = true;
			}
		});
		popup.Show();
	}
	
	protected void RestrictByUserRankOverPopup(uint maxRank)
	{
		// The maximum rank is passed as the detail text's format parameter; the less and only
		// popups below do the same with their rank.
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(
			"quest_select_no_entry", 
			"quest_start_restriction_rank_over",
			null,
			new object[]{maxRank}
			);
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton popupButton) {
			if (!isDown && popup.enabled) {
				popup.Close();
				this.enabled = true;
			}
		});
		popup.Show();
	}
	
	protected void RestrictByUserRankLessPopup(uint minRank)
	{
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(
			"quest_select_no_entry", 
			"quest_start_restriction_rank_less",
			null,
			new object[]{minRank}
			);
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton popupButton) {
			if (!isDown && popup.enabled) {
				popup.Close();
				this.enabled = true;
			}
		});
		popup.Show();
	}
	
	protected void RestrictByUserRankOnlyPopup(uint onlyRank)
	{
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(
			"quest_select_no_entry", 
			"quest_start_restriction_rank_only",
			null,
			new object[]{onlyRank}
			);
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton popupButton) {
			if (!isDown && popup.enabled) {
				popup.Close();
				this.enabled = true;
			}
		});
		popup.Show();
	}

	#region analytics

	protected void SelectQuestAnalytics(UserDungeonParticipationListProxy.QuestParticipation participation)
	{
		uint dungeonId = this._questInfo.dungeonId;
		uint questId = this._questInfo.questId;
	
		// custom parameter
		Dictionary<string, string> segmentation = new Dictionary<string, string>(5);
		segmentation["clear_state"] = participation.clearState.ToString();
	
		// In tutorial the event name carries the quest id, e.g. quest 12 gives
		// "tutorial_quest_12.select", with only clear_state. Otherwise user segmentation is added,
		// then the dungeon and quest ids, under "quest.select".
		if (MenuController.IsTutorialEnabled) {
			CountlyManager.Emit("tutorial_quest_" + questId + ".select", 1, segmentation);
		}
		else {
			SG2Instance.AddUserSegmentation(segmentation);
			segmentation["dungeon_id"] = dungeonId.ToString();
			segmentation["quest_id"] = questId.ToString();
			CountlyManager.Emit("quest.select", 1, segmentation);
		}
	}

	#endregion
}
