/*
 * Lists the player and NPC helpers that can join a quest and records the chosen one. LoadHelpers
 * builds the helper list with the quest's restriction filters and the restriction message, then
 * instantiates the list and adds the sort button; this happens only once. BuildCells yields an
 * optional description row, then one row per helper, with hooks that can skip, replace or decorate
 * rows. CalculateScroll sets explicit scroll bounds. Tapping a row writes the helper into the
 * shared QuestStartDetailInfo and pushes the quest confirmation screen; tapping a thumb opens
 * character details. An empty list offers to start without a helper, and each selection emits
 * analytics.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using I18n;
using SG2;

public class HelperSelectionScreen : SimpleListMenuScreen
{
	public GameObject rowPrefab;
	public GameObject infoPrefab;
	public GameObject confirmQuestPrefab;
	public GameObject descriptionRowPrefab;
	
	/**
	 * 使うヘルパーの一覧
	 */
	protected UserHelperListProxy _helpers;
	public List<UserPublicProfileProxy> Helpers {
		// Throws until LoadHelpers has set _helpers.
		get { return _helpers.All; }
	}
	
	/**
	 * グリッドへのアクセス用
	 */
	public UISimpleGrid Grid
	{
		get { return _grid; }
	}
	
	/// <summary>
	/// May return a different helper for the row, or null to skip it.
	/// </summary>
	public delegate UserPublicProfileProxy OnWillAddHelperHandler (UserPublicProfileProxy helper);
	public OnWillAddHelperHandler OnWillAddHelper;

	public delegate void OnDidAddRowHandler (CharacterThumbRowContents row);
	public OnDidAddRowHandler OnDidAddRow;

	/// <summary>
	/// Returning false cancels the selection before the quest info is touched.
	/// </summary>
	public delegate bool OnWillSelectRowHandler (UserPublicProfileProxy helper);
	public OnWillSelectRowHandler OnWillSelectRow;

	/// <summary>
	/// Returning false stops the character detail screen from opening.
	/// </summary>
	public delegate bool OnWillPressThumbHandler (CharacterThumb row);
	public OnWillPressThumbHandler OnWillPressThumb;

	private string _questRestInfo;
	
	/**
	 * クエストへの参照
	 */
	protected QuestStartDetailInfo _questInfo;

	public GameObject sortButtonPrefab;
	public GameObject sortMenuPopupPrefab;
	private SortHelperThumRows sortHelper;

	/// <summary>
	/// Left empty so the list is built only from LoadHelpers, after the helpers and restriction
	/// message exist.
	/// </summary>
	public override void Instantiate()
	{
	}
	
	public override void PopContext()
	{
		base.PopContext();
		
		// ヘルパーが居なくなっちゃったら、ここから出ていく
		if ((_helpers.All.Count <= 0)) {
			ReturnBack ();
			return;
		}
	}
	
	/**
	 * ヘルパーの一覧を格納するために、UserHelperListを作る.
	 */
	public void LoadHelpers(QuestStartDetailInfo questInfo)
	{
		// ソートボタン生成前の初回のみ、リストを読み込む
		if (sortHelper == null)
		{
			_questInfo = questInfo;
	        UserHelperListProxy helperListProxy = new UserHelperListProxy();
	
			if (_questInfo.restriction != null)
	        {
	            // Keeps only helpers whose leader character satisfies the quest restriction.
	            helperListProxy.OnWillRestriction = (UserPublicProfileProxy helper) => {
	                return MissionUtils.UserCharacterRestriction(helper.Leader, _questInfo.restriction);
	            };
				_helpers = helperListProxy;
	        }
			
			_helpers = helperListProxy;
	        // NPCの一覧を作る
	        _helpers.NpcHelpers = null;
	        if (_questInfo.quest.npcHelpers != null && _questInfo.quest.npcHelpers.Count > 0)
	        {
	            UserNpcHelperListProxy npcListProxy = new UserNpcHelperListProxy(_questInfo.quest.npcHelpers);
				if (_questInfo.restriction != null)
				{
		            npcListProxy.OnWillRestriction = (UserPublicProfileProxy helper) => {
		                return MissionUtils.UserCharacterRestriction(helper.Leader, _questInfo.restriction);
		            };
				}
	            _helpers.NpcHelpers = npcListProxy;
	        }
			
			// 制限情報メッセージ生成
			_questRestInfo = MissionUtils.BuildQuestRestrictionMessage(_questInfo.restriction);
			
			base.Instantiate();
			
			InitializeSortButton ();
		}
    }
	
	
	
	/**
	 * ヘッダータイトルを設定する
	 */
	protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.quest.select_helper";
		localizedHeader.UpdateTranslation();
	}
	
	protected override void InitializeGrid()
	{
		// ヘルパー選択画面
		// ヘルパー選択イベントを投げる
		MenuController.RaiseTutorialEvent(MenuTutorialEvent.OnHelperSelectionScreenDidInitialize, this);
		
		base.InitializeGrid();
	}
	
	protected override void CalculateScroll()
	{
		// Grid にuseCalculateScrollを有効にしてスクロール情報を強制設定する.
		// useCalculateScroll = true の際は、NGUIによるScrollView情報の自動計算は無視され、
		// ここで渡した値が有効になる.
		// 単位はすべてピクセル.
		
		// 座標の都合で常にマイナスの値を入れる.
		// (SimpleListMenu.cs でScroll範囲が0(固定)→マイナスに変更されているため)
		
		// type INSET の場合、端数が出ると、 UIScrollView.RestrainWithinBounds で axis.scrollMin と axis.scrollMax の誤差不一致によりスナップしてしまい、範囲内外に関わらず強制的に小数位置まで飛んでしまう事があるため、 整数に丸める.
		float topPadding = _grid.margin.y * -1f;
		float btmPadding = _grid.margin.w;

		float rowHeight = 0.0f;

		if( rowPrefab != null ){
			UISimpleGridCell cell = rowPrefab.GetComponent<UISimpleGridCell>();
			rowHeight = cell.size.y;

			// The stretch object's Y scale is added to the cell's base height.
			if (cell.stretch != null) {
				rowHeight += cell.stretch.gameObject.transform.localScale.y;
			}
		}

		int rowCount = 0;
		if (OnWillAddHelper != null) {
			// When a hook can filter rows, the height assumes exactly one row remains.
			rowCount = 1;
		} else {
			rowCount = _helpers.All.Count;
		}
		// E.g. a row height of 120, padding of 10 and 5 helpers give 650 pixels before the
		// description row is added.
		float contentsHeight = (rowHeight + _grid.padding.y) * rowCount;

		// Descriptionの高さを加算する
		if (!string.IsNullOrEmpty(_questRestInfo)) {
			UISimpleGridCell cell = descriptionRowPrefab.GetComponent<UISimpleGridCell>();
			contentsHeight += cell.size.y;
		}
		
		// Rounded to whole pixels so the scroll view does not snap to fractional positions.
		Vector2 scrollMin = new Vector2(0f, Mathf.RoundToInt(topPadding));
		Vector2 scrollMax = new Vector2(0f, Mathf.RoundToInt(btmPadding + contentsHeight));
		
		_grid.useCalculateScroll = true;
		_grid.calculatedMinScroll = scrollMin;
		_grid.calculatedMaxScroll = scrollMax;
	}
	

	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		// An empty list yields no cells and opens the no-helper popup.
		if (_helpers.All.Count > 0)
		{

			if (!string.IsNullOrEmpty(_questRestInfo)) {
				yield return BuildDescriptionRow(t, _questRestInfo);
			}
			
			// Prefab の Transform を格納しておく.
			// これをグリッド登録すると、実体がなくてもグリッドに登録されてしまうので注意.
			Transform prefabTrans = rowPrefab.transform;

			SG2.MasterCommonDefinitionsData commonDefinitions = SG2Instance.Master.Data.commonDefinitions;

			// 現在のサーバー時刻
			uint serverTimeNow = SG2Instance.Client.CurrentRemoteTime;


			foreach(UserPublicProfileProxy curHelper in _helpers.All){

				UserPublicProfileProxy helper = curHelper;

				// ヘルパー設定前の処理 (メンバーが空に出来る)
				if (OnWillAddHelper != null)
				{
					helper = OnWillAddHelper(helper);
					// A null from the hook drops this helper from the grid.
					if (helper == null) { continue; }
				}

				GameObject go = NGUIUtils.InstantiateFarAway (rowPrefab, t, prefabTrans);
				Transform trans = go.transform;
				UISimpleGridCell cell = go.GetComponent<UISimpleGridCell> ();
				
				HelperThumbRowContents row = go.GetComponent<HelperThumbRowContents> ();
				row.SetThumb (helper.Leader.characterId, helper.Leader.level, helper.Leader.skillLevel, _grid);
				row.UpdateNickName (helper.nickName);
				
				UpdateLevelLabel (go, helper);
				
				// 親Popupが以下の場合に有効
				// 親がない場合またはポップアップ以外の場合は、invalidのままにして、親ポップアップがあると判定される事を防ぐ
				bool isExistsParentPopup = false;
				if (MenuController.IsTutorialEnabled){
					isExistsParentPopup = true;
				}
				row.SetAbilityIcon (helper.Leader, _grid, MenuController.IsTutorialEnabled, !MenuController.IsTutorialEnabled, 0.0f);
				
				// フレンドかどうか
				bool isFriend = helper.IsFriend;
				bool isNpc = helper.IsNpc;
				row.UpdateRank (helper.rank);
				row.UpdateNpc(isNpc);
				
				// 絆ポイント
				uint points = (isFriend || isNpc) ? commonDefinitions.isFriendPoints : commonDefinitions.isNotFriendPoints;
				row.UpdateFriendPoints (points);
				row.UpdateIsFriend (isFriend, isNpc);
				
				// STAMINA FULL 時刻
				if (helper.IsFriend && !helper.IsNpc)
				{
					int remainingTime = HelperUtils.CalculateRemainingTime(helper, serverTimeNow);
					string time = HelperUtils.RemainingTimeToHHFormat(remainingTime);
					row.UpdateRemainingTime(time);
				}
				
				// リーダースキル
				UserCharacterProxy leader = helper.Leader;
				string leaderSkillTitle;
				string leaderSkillExplanation;
				string leaderSkillTitleNone;
				// Exactly one of the title and "none" labels gets text; the other gets an empty
				// string.
				if (leader.HasLeaderSkill)
				{
					leaderSkillTitle       = leader.leaderSkillName;
					leaderSkillExplanation = leader.LeaderSkillExplanation;
					leaderSkillTitleNone      = string.Empty;
				}
				else
				{
					leaderSkillTitle       = string.Empty;
					leaderSkillExplanation = string.Empty;
					leaderSkillTitleNone      = I18nInstance.Translate("menu.character_info.not_leaderskill");
				}
				row.UpdateLeaderSkill(leaderSkillTitle);
				row.UpdateLeaderSkillExplanation(leaderSkillExplanation);
				row.UpdateLeaderSkillNone(leaderSkillTitleNone);
				
				// アクティブスキル
				row.UpdateSkill(leader.skillName, leader.skillLevel);
				row.UpdateSkillExplanation(leader.SkillExplanation);
				
				row.Thumb.OnPressDelegate = OnThumbPressed;
				// Thumb details are disabled while the tutorial runs.
				row.Thumb.OnDetail = (MenuController.Instance.tutorial.IsEnabled) ? false : true;
				UpdateAction (trans, helper);

				// ヘルパー追加操作時の処理
				if (OnDidAddRow != null)
				{
					OnDidAddRow(row);
				}

				// The cell is yielded after OnDidAddRow, so hooks see a fully filled row.
				yield return cell;
	
			} // for each
		} else {
			ShowNoneHelperPopup();
		}
	}
	
	public UISimpleGridCell BuildDescriptionRow(Transform t, string restrictionExplanation)
	{
		// Prefab の Transform を格納しておく.
		// これをグリッド登録すると、実体がなくてもグリッドに登録されてしまうので注意.
		Transform prefabTrans = descriptionRowPrefab.transform;
		
		GameObject go = NGUIUtils.InstantiateFarAway(descriptionRowPrefab, t, prefabTrans);
		UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
		
		LocalizableBase label = cell.transform.Find ("Label").GetComponent<LocalizableBase> ();
		label.SetTranslated (restrictionExplanation);
		
		return cell;
	}

	protected void UpdateAction(Transform trans, UserPublicProfileProxy helper)
	{
		Transform tr = trans.Find ("Background");
		SimpleButton button = tr.GetComponent<SimpleButton>();
		// The helper rides on the button so OnHelperPressed can recover it.
		button.Data = helper;
		button.OnPressDelegate = OnHelperPressed;
	}

	protected void OnHelperPressed (bool isDown, SimpleButton button)
	{
		if (enabled && !isDown){
			
			UserPublicProfileProxy helper = (UserPublicProfileProxy) button.Data;

			// ヘルパー選択時の制御チェック
			if (OnWillSelectRow != null && ! OnWillSelectRow(helper)) { return; }
			
			// All three helper fields are cleared first, so only the current choice remains from
			// any earlier selection.
			_questInfo.helperId = null;
			_questInfo.npcData = null;
			_questInfo.helperNpcId = 0;
			if (! helper.IsNpc)
			{
				_questInfo.helperId = helper.userId;
			} else {
				UserNpcHelperProxy npcHelper = (UserNpcHelperProxy)button.Data;
				
				_questInfo.npcData = npcHelper.NpcData;
				// NPC ids are stored as text; uint.Parse throws if the text is not a non-negative
				// integer.
				_questInfo.helperNpcId = uint.Parse(npcHelper.userId);
			}
			
			ShowQuestConfirmScreen(helper);
		}
	}

	protected void OnThumbPressed (CharacterThumb thumb, bool isDown)
	{
		if (enabled && !isDown){

			// キャラクターThumb選択の制御チェック
			if (OnWillPressThumb != null && ! OnWillPressThumb(thumb)) { return; }
			
			// Blocks further presses on this screen while the detail screen is pushed.
			enabled = false;
			ScreenController.Instance.PushScreen(infoPrefab, delegate (SimpleScreen screen) {
				CharacterDetailSliderScreen sliderScreen = (CharacterDetailSliderScreen)screen;
				sliderScreen.LoadCharacter(thumb.Proxy);
			});
		}

	}
	
	protected void ShowNoneHelperPopup()
	{
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup("quest_not_find_helper","quest_not_find_helper");

		popup.SetupRightButton("yes_", delegate(bool isDown, SimpleButton popupButton) {
			if (! isDown && popupButton.enabled)
			{
				popup.Close();
				
				if (_questInfo.restriction != null) {
					Dbg.Warning("Restriction : no Helper = " + _questInfo.restriction.ToLogString());
				} else {
					Dbg.Warning("Restriction : no Helper = null");
				}
				
				// Continues to confirmation with a null helper, so no selection analytics are
				// sent.
				ShowQuestConfirmScreen(null);
			}
		});
		
		popup.SetupLeftButton("no_", delegate(bool isDown, SimpleButton popupButton) {
			if (! isDown && popupButton.enabled)
			{
				popup.Close();
				ReturnBack ();
			}
		});
		
		popup.Show();
	}

	protected void ShowQuestConfirmScreen(UserPublicProfileProxy helper)
	{
		// Analytics
		if (helper != null)
		{
			if (helper.IsNpc) {
				SelectNpcHelperAnalytics (helper);
			} else {
				SelectHumanHelperAnalytics (helper);
			}
		}
		// The confirmation screen gets the same QuestStartDetailInfo instance that row presses
		// update.
		ScreenController.Instance.PushScreen(confirmQuestPrefab, delegate (SimpleScreen screen) {
			QuestConfirmationScreen questConfirmScreen = (QuestConfirmationScreen)screen;
			questConfirmScreen.LoadConfirm(_questInfo, helper);
		});
	}


	/// <summary>
	/// ソートボタンを生成して、設定する
	/// </summary>
	protected void InitializeSortButton()
	{
		// ソートボタンの生成
		Transform parentTrans = this.transform.FindChild("Contents/MiddlePanel/List");
		GameObject buttonObj = NGUIUtils.Instantiate(sortButtonPrefab, parentTrans);
		SimpleButton button = buttonObj.transform.FindChild("Button").GetComponent<SimpleButton>();
		UIAnchorEx anchor = buttonObj.GetComponent<UIAnchorEx>();
		UIWidget widget = this.transform.FindChild("Contents/TopPanel/Bar/Caption/Background").GetComponent<UIWidget>();
		// Anchors the sort button to the header caption background.
		anchor.widgetContainer = widget;

		// SortHelper のインスタンスを生成
		sortHelper = new SortHelperThumRows(this, button, sortMenuPopupPrefab);
		// ソートボタンのSortType表示ラベルの更新
		sortHelper.SetSortButtonLabel(buttonObj);
		// 初期化処理として、意図的に指定順にデリゲートの実行を行いたいため、SortHelper側で調節
		sortHelper.SetInitializeGrid(new SortHelperThumRows.InitializeGrid(base.InitializeGrid));

		// 遅延ビルドを有効にする
		_delayBuildEnabled = true;
	}

	/// <summary>
	/// Level表記をソート順に合わせて変更する
	/// </summary>
	/// <param name="go">行のオブジェクト</param>
	/// <param name="helper">ヘルパー</param>
	protected void UpdateLevelLabel(GameObject go, UserPublicProfileProxy helper)
	{
		// ソート順に合わせて、Level部分の表記を変更する
		SortHelperThumRows.SortType currentSortType;
		// Without a sort helper, the type is Other and falls to the default case, which shows the
		// level.
		if (sortHelper != null)
		{
			currentSortType = sortHelper.GetCurrentSortType();
		}
		else
		{
			// 通常現れない
			currentSortType = SortHelperThumRows.SortType.Other;
		}

		LocalizableBase localizedHeader = go.transform.FindChild("Thumbnail/CharacterThumb(Clone)/Level").GetComponent<LocalizableBase>();

		uint value = 0;
		string key = string.Empty;
		// E.g. Attack sort shows the leader's attack points with the attack format key; the first
		// five sort types all show the level.
		switch(currentSortType)
		{
		case SortHelperThumRows.SortType.LoginAt:
		case SortHelperThumRows.SortType.WeaponType:
		case SortHelperThumRows.SortType.Rank:
		case SortHelperThumRows.SortType.Rarity:
		case SortHelperThumRows.SortType.Ability:
			key = "menu.helper_thumb.level.format";
			value = helper.Leader.level;
			break;
		case SortHelperThumRows.SortType.Attack:
			key = "menu.helper_thumb.attack.format";
			value = helper.Leader.attackPoints;
			break;
		case SortHelperThumRows.SortType.Hp:
			key = "menu.helper_thumb.hp.format";
			value = helper.Leader.hitPoints;
			break;
		case SortHelperThumRows.SortType.Recovary:
			key = "menu.helper_thumb.recovary.format";
			value = helper.Leader.recoveryPoints;
			break;
		default:
			key = "menu.helper_thumb.level.format";
			if (helper != null && helper.Leader != null)
			{
				value = helper.Leader.level;
			}
			else
			{
				// helper、またはleaderがnullの時は、1をセットする
				value = 1;
			}
			break;
		}
		localizedHeader.I18nKey = key;
		// Assumes the row prefab already supplies a parameter array with at least one slot.
		localizedHeader.I18nParameters[0] = value.ToString();
		localizedHeader.UpdateTranslation();
	}

	protected void SelectNpcHelperAnalytics (UserPublicProfileProxy helper)
	{
		// Reads the id that OnHelperPressed stored just before the confirmation screen was pushed.
		uint helper_id = _questInfo.helperNpcId;
		
		IDictionary<string, string> segments = new Dictionary<string, string> (1);
		segments["helper_id"] = helper_id.ToString();
		
		CountlyManager.Emit ("helper_npc.select", 1L, segments);
	}
	
	protected void SelectHumanHelperAnalytics (UserPublicProfileProxy helper)
	{
		Dictionary<string, string> segments = new Dictionary<string, string> (8);
		SG2Instance.AddUserSegmentation(segments);
		segments["helper_rank"] = helper.rank.ToString();
		segments["is_friend"] = (helper.IsFriend ? "yes" : "no");
		// Leader fields are added only when a leader exists; rank and friend status are always
		// sent.
		if (helper.Leader != null)
		{
			segments["leader_id"] = helper.Leader.characterId.ToString();
			segments["leader_level"] = helper.Leader.level.ToString();
			segments["leader_skill_level"] = helper.Leader.skillLevel.ToString();
		}
		
		CountlyManager.Emit ("helper_human.select", 1L, segments);
	}
}
