/*
 * Lists dungeon rows for one mode and routes presses on them to the quest selection and
 * achievement screens. Instantiate copies the static type into _type, which chooses the switch
 * button, badge count, header and participation list. SwitchMode flips the static type between 0
 * and 1, then replaces the screen with a fresh copy of itself. Rows are built lazily in reverse
 * list order, over the same index range used for the scroll limits, and each scroll runs
 * EventFeatureTween so rows in view animate. Optional OnWill hooks can veto selection, achievement
 * opening and mode switches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SG2;

public class DungeonSelectionScreen : SimpleListMenuScreen {
	/// <summary>
	/// Shared across instances, so the mode chosen by SwitchMode carries into the replacement
	/// screen. CalculateScroll, BuildCells and SwitchMode read it directly.
	/// </summary>
	[NonSerialized]
	public static uint type = 0;

	public GameObject rowPrefab = null;
	public GameObject dungeonAchievementPrefab = null;
	public GameObject selectQuestPrefab = null;
	
	protected uint _type = 0;
	
	protected UserDungeonParticipationListProxy _proxy = null;
	
	protected bool _isTutorial = false;
    
	public delegate void OnDidAddRowHandler(DungeonSelectionRow row);
	public OnDidAddRowHandler OnDidAddRow = null;

	/// <summary>
	/// Returning false from any OnWill hook cancels the matching action; a null hook lets it
	/// proceed.
	/// </summary>
	public delegate bool OnWillSelectRowHandler(UserDungeonParticipationListProxy.DungeonParticipation participation);
	public OnWillSelectRowHandler OnWillSelectRow = null;

	public delegate bool OnWillOpenAchievementHandler();
	public OnWillOpenAchievementHandler OnWillOpenAchievement = null;
	
	public delegate bool OnWillSwitchModeHandler(uint type);
	public OnWillSwitchModeHandler OnWillSwitchMode = null;

	public GameObject normalModeButton = null;
	public GameObject specialModeButton = null;
	public GameObject huntModeButton = null;
	public BadgeController changeModeBadge;

	protected SimpleButton _changeModeButton;

	//タブレット対応で、何Pixセル分前の段階からスクロールを見て表示させるか
	public Vector4 tweenDisplayOffset = Vector4.zero;

	protected MatchingManager.MultiPlayMatchingInfo matchingInfo;
	public MatchingManager.MultiPlayMatchingInfo MatchingInfo { get { return matchingInfo; } set { matchingInfo = value; } }

	public override void Instantiate() {
		// _type must be set before the button lookup and base.Instantiate. Each screen gets its
		// own MatchingInfo.
		_type = type;
		InitializeChangeModeButton();
		this.MatchingInfo = new MatchingManager.MultiPlayMatchingInfo();
		base.Instantiate();
	}

	protected void InitializeChangeModeButton() {
		GameObject buttonObj = null;
		// Type 1 uses the normal-mode button, and every other type the special-mode one. The
		// SimpleButton sits on its Background child.
		switch (_type) {
		case 1:
			buttonObj = normalModeButton;
			break;
		case 3:
            buttonObj = specialModeButton;
		    break;
		default:
			buttonObj = specialModeButton;
			break;
		}
		
		NGUIUtils.SetActiveDownwards(buttonObj, true); 
		buttonObj = buttonObj.transform.Find("Background").gameObject;
		_changeModeButton = buttonObj.GetComponent<SimpleButton>();
	}
	
	protected override void InitializeActions() {
		base.InitializeActions();
		
		_changeModeButton.OnPressDelegate = OnSwitchModePressed;
		_changeModeButton.enabled = true;
		
		// The switch button's badge counts missions: special for type 0 and hunt for type 1. It
		// shows zero while the tutorial is on.
		switch (_type) {
		case 0:
			changeModeBadge.SetupChangeBadgeCountHandler((badgeCountManager) => {
				if ( MenuController.IsTutorialEnabled )
				{
					return 0;
				}
				return badgeCountManager.SpecialMissionCount;
			});
			break;
		case 1:
			changeModeBadge.SetupChangeBadgeCountHandler((badgeCountManager) => {
				if ( MenuController.IsTutorialEnabled )
				{
					return 0;
				}
				return badgeCountManager.HuntMissionCount;
			});
			break;
		}
	}
	
	public void UpdateBaseActions(){
		base.InitializeActions();
	}

	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader) {
		// Type 0 shows the normal header, and any other type the special one.
		string typeKey = _type == 0 ? "normal" : "special";
		localizedHeader.I18nKey = string.Format("menu.screen.header.quest.dungeon_selection_{0}", typeKey);
        localizedHeader.UpdateTranslation();
    }
    
    protected override void InitializeGrid() {
		_delayBuildEnabled = true;
		
		// The proxy must exist before base.InitializeGrid, since BuildCells and CalculateScroll
		// read its participations.
		_proxy = new UserDungeonParticipationListProxy(_type, false);
		//チュートリアルイベントを発行
		MenuController.RaiseTutorialEvent(MenuTutorialEvent.OnDungeonSelectionScreenDidInitialize,this);
		
		base.InitializeGrid();
		
		//画面スクロール時に呼ばれる
		_grid.OnListScroll -= EventFeatureTween;
		_grid.OnListScroll += EventFeatureTween;
	}

	protected override void CalculateScroll() {
		// The margins give the base range. Each counted row adds its cell height, plus the stretch
		// scale, plus the grid padding.
		float minY = _grid.margin.y * -1;
		float maxY = _grid.margin.w;
		
		float height = 0;
		
		if (rowPrefab != null) {
			var cell = rowPrefab.GetComponent<UISimpleGridCell>();
			height = cell.size.y;
			if(cell.stretch!=null)
			{
				height+=cell.stretch.gameObject.transform.localScale.y;
			}
		}
		
		var participations = _proxy.Participations;
		int startIndex = participations.Count - 1;
		int endIndex = 0;
		
		// Mode 0 leaves out index 0 once the tutorial is cleared, and shows only index 0 before
		// then. Example: 5 participations give indices 4 down to 1, which is 4 rows; before
		// clearing, 1 row.
		if (type == 0) {
			if (_proxy.IsTutorialCleared == true) {
				endIndex = Mathf.Min(startIndex, 1);
			} else {
				startIndex = endIndex = 0;
			}
		}

		int max = startIndex - endIndex + 1;
		// For example, a row height of 100 with padding 10 makes four rows add 440 to the maximum
		// scroll.
		float addHeight = (height + _grid.padding.y) * max;
		
		Vector2 min = new Vector2(0, Mathf.RoundToInt(minY));
		Vector2 max2 = new Vector2(0, Mathf.RoundToInt(maxY + addHeight));
		
		_grid.useCalculateScroll = true;
		_grid.calculatedMinScroll = min;
		_grid.calculatedMaxScroll = max2;
	}

	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t) {
		Transform prefabTrans = rowPrefab.transform;
		
		var participations = _proxy.Participations;
		int startIndex = participations.Count - 1;
		int endIndex = 0;
		
		// Uses the same index range as CalculateScroll. The _isTutorial flag set here is later
		// handed to QuestSelectionScreen.LoadQuests.
		if (type == 0) {
			if (_proxy.IsTutorialCleared == true) {
				endIndex = Mathf.Min(startIndex, 1);
			} else {
				// hack: ダンジョン画面に閉じ込める
				_isTutorial = true;
				
				startIndex = endIndex = 0;
			}
		}
        
		var sync = gameObject.GetComponent<SyncBlinkAnimManager>();
		// Rows go from the highest index down and skip participations whose publishAt is still
		// ahead of their current date. Cells are yielded one at a time, so each row is loaded as
		// the caller enumerates it.
		for (int i = startIndex; i >= endIndex; i--) {
			if (participations[i].proxy.publishAt > participations[i].proxy.GetNowDate()) {
				continue;
			}

			GameObject go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
			var cell = go.GetComponent<UISimpleGridCell>();
			var row = go.GetComponent<DungeonSelectionRow>();
			row.Load(participations[i], OnDungeonPressed, OnDungeonAchievementPressed);
            row.SetSyncAnimationManager(sync);
			
			if (OnDidAddRow != null) {
				OnDidAddRow(row);
			}
            
            yield return cell;
		}
	}
	
    protected void OnDungeonAchievementPressed(bool isDown, SimpleButton button) {
        // Acts only on release, and only while the screen is enabled.
        if (enabled == true && isDown == false) {
            uint dungeonId = (uint)button.Data;
            OpenDungeonAchievement(dungeonId);
        }
    }
    
	protected void OpenDungeonAchievement(uint dungeonId) {
		if (OnWillOpenAchievement != null) {
			if (OnWillOpenAchievement() == false) {
				return;
			}
		}
		// Once pushed, the achievement screen is loaded with the pressed dungeon's id.
		ScreenController.Instance.PushScreen(dungeonAchievementPrefab, (screen) => {
            var dungeonAchievement = (DungeonAchievementMainScreen)screen;
            dungeonAchievement.Load(dungeonId);
		});
	}

	protected void OnDungeonPressed(bool isDown, SimpleButton button) {
		if (enabled == true && isDown == false) {
			UserDungeonParticipationListProxy.DungeonParticipation participation = (UserDungeonParticipationListProxy.DungeonParticipation)button.Data;
			if (OnWillSelectRow != null) {
				if (OnWillSelectRow(participation) == false) {
					return;
				}
			}
			// Disabling the screen ignores further presses while the quest screen is pushed. The
			// participation, tutorial flag and matching info are handed to it.
			enabled = false;
            
			SelectDungeonAnalytics(participation);
            
			ScreenController.Instance.PushScreen(selectQuestPrefab, (screen) => {
				var questSelection = (QuestSelectionScreen)screen;
				questSelection.LoadQuests(participation, _isTutorial);
				questSelection.MatchingInfo = this.MatchingInfo;
			});
		}
	}
    
	protected void OnSwitchModePressed(bool isDown, SimpleButton button) {
		if (enabled == true && isDown == false) {
			SwitchMode();
		}
	}
    
	/// <summary>
	/// Blocks re-entry while the screen is disabled. The hook sees the current type; the update
	/// then flips it (0 to 1, 1 to 0), and the screen replaces itself so Instantiate picks up the
	/// new type.
	/// </summary>
	public void SwitchMode() {
		if (enabled == false) {
			return;
		}
		if (OnWillSwitchMode != null) {
			if (OnWillSwitchMode(type) == false) {
				return;
			}
		}
		enabled = false;
		
		type = (type + 1) % 2;
		if (type == 3) {
			MenuController.Instance.ShowQuestScreenFromDungeonType(type, false, false, 0, false);
		} else {
			ScreenController.Instance.PushAndReplaceScreenWithSelf(this, OnDidReplaceScreenWithSelf);
		}
	}

	protected void OnDidReplaceScreenWithSelf(SimpleScreen screen)
	{
		// The replacement builds its own MatchingInfo in Instantiate, so the matching mode is
		// copied across here.
		if (screen.GetType() == typeof(DungeonSelectionScreen))
		{
			((DungeonSelectionScreen)screen).MatchingInfo.Mode = this.MatchingInfo.Mode;
		}
	}

	// トップ画面から来る
	public void SelectDungeon(uint dungeonId, bool force = false) {
		// Ignores unknown dungeon ids and, unless force is set, cleared dungeons. Otherwise it
		// follows the same hook, disable and push steps as a row press, without passing
		// MatchingInfo.
		UserDungeonParticipationListProxy.DungeonParticipation participation = MissionUtils.GetDungeonParticipationFromDungeonId(dungeonId);
		if (enabled == true && participation != null) {
			if (force == true || participation.clearState != UserDungeonParticipationListProxy.ClearState.Cleared) {
				if (OnWillSelectRow != null) {
					if (OnWillSelectRow(participation) == false) {
						return;
					}
				}
				enabled = false;
				
				SelectDungeonAnalytics(participation);
                
				ScreenController.Instance.PushScreen(selectQuestPrefab, (screen) => {
					var questSelection = (QuestSelectionScreen)screen;
					questSelection.LoadQuests(participation, _isTutorial);
				});
			}
		}
	}
    
	protected void EventFeatureTween(UISimpleGrid grid) {
		//セルスタート位置
		float startY = 0f;

		//現在アクティブなセル
		DungeonSelectionRow row = null;
		
		//今の画面表示エリア
		Vector4 displayArea = Vector4.zero;
		// The visible band is the grid's position plus or minus half its area, reduced by the
		// margins and adjusted by tweenDisplayOffset.
		displayArea.x = grid.transform.localPosition.x - ((grid.Area.x / 2f) - grid.margin.x - tweenDisplayOffset.x);
		displayArea.y = grid.transform.localPosition.y - ((grid.Area.y / 2f) - grid.margin.y - tweenDisplayOffset.y);
		displayArea.z = grid.transform.localPosition.x + ((grid.Area.x / 2f) - grid.margin.z - tweenDisplayOffset.z);
		displayArea.w = grid.transform.localPosition.y + ((grid.Area.y / 2f) - grid.margin.w - tweenDisplayOffset.w);

		//現在のセルの情報
		float cellStartY = 0f;
		float cellEndY = 0f;

		//表示されているセルをチェックし、動かす
		foreach (UISimpleGridCell cell in grid.Cells)
		{
			float height = cell.size.y;
			if (cell.stretch != null)
			{
				height += cell.stretch.transform.localScale.y;
			}
			row = cell.GetComponent<DungeonSelectionRow>();

			//セル範囲
			cellStartY = startY;
			cellEndY = startY + height;

			//もし表示画面域内
			if (cellEndY >= displayArea.y && cellStartY <= displayArea.w) {
				row.EventFeatureTween(true);
			}
			//表示画面域外
			else {
				row.EventFeatureTween(false);
			}

			startY += height;
		}
	}

	protected void SelectDungeonAnalytics(UserDungeonParticipationListProxy.DungeonParticipation participation) {
		var dungeonId = participation.proxy.DungeonId;
		var temp = new Dictionary<string, string>();
		temp["clear_state"] = participation.clearState.ToString();
		// Tutorial selections go out under a per-dungeon event name. Otherwise clear_state is
		// passed to user segmentation, and the event also carries dungeon_id, which is added after
		// that call.
		if (MenuController.IsTutorialEnabled)
		{
			CountlyManager.Emit("tutorial_dungeon_" + dungeonId + ".select", 1, temp);
		}
		else
		{
			SG2Instance.AddUserSegmentation(temp);
			temp["dungeon_id"] = dungeonId.ToString();
			CountlyManager.Emit("dungeon.select", 1, temp);
		}
	}
}
