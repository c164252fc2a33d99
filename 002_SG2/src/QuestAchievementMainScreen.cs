/*
 * Builds a scrolling list of one quest's achievements: a header cell for the quest and its
 * completion reward, then one row per conditional achievement, all set over a stretched window
 * frame. Load must be called first. It gathers the quest's master data, the user's achievements
 * narrowed to this quest's conditions, and the given condition state, then starts the base list
 * build, since the public Instantiate override does nothing. InitializeGrid sizes and creates the
 * frame and keeps its background sprite in _background, which cells are anchored to.
 * CalculateScroll derives the scroll range from the same prefab sizes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I18n;

public class QuestAchievementMainScreen : SimpleListMenuScreen
{
	public float frameMarginTop;
	public float framePaddingTop;
	public float framePaddingBottom;

	public GameObject windowPrefab;
	public GameObject headerPrefab;
	public GameObject headerNoRewardPrefab;
	public GameObject rowPrefab;

	protected uint _dungeonId;
	protected uint _questId;

	protected SG2.MasterQuestCompleteAchievementData _questCompleteAchievement;
	protected List<SG2.MasterQuestConditionalAchievementData> _masterQuestConditionalAchievements;
	protected SG2.UserAchievementDataMap _userAchievements;
	protected SG2.UserBattleAchievementConditionStateDataMap _conditionState;

	/// <summary>
	/// Starts empty, so the header gets an empty string rather than null when the quest's master
	/// data is not found.
	/// </summary>
	protected string _name = string.Empty;

	protected UISprite _background;

	/// <summary>
	/// Does nothing; the list is built only through Load, which calls base.Instantiate after its
	/// fields are filled.
	/// </summary>
	public override void Instantiate()
	{
	}

	public void Load(
			uint dungeonId,
			uint questId,
			SG2.UserBattleAchievementConditionStateDataMap conditionState
			)
	{
		_dungeonId = dungeonId;
		_questId = questId;


		SG2.MasterQuestData questData = MissionUtils.GetMasterQuestData(_dungeonId, _questId);
		if (questData != null)
		{
			_name = questData.name;
			_questCompleteAchievement = questData.completeAchievement;
			_masterQuestConditionalAchievements = questData.conditionalAchievements;
		}

		SG2.UserAchievementDataMap user_achievements = null;
		if (SG2Instance.User != null &&
			SG2Instance.User.Data != null &&
			SG2Instance.User.Data.achievements != null)
		{
			user_achievements = SG2Instance.User.Data.achievements;
		}

		// The copy keeps only entries whose ids belong to this quest's conditions: user
		// achievements 1, 4 and 9 against conditions 4 and 5 give a map holding just 4. If either
		// source is null, _userAchievements keeps its earlier value, which is null on a fresh
		// screen.
		if(_masterQuestConditionalAchievements != null &&
			user_achievements != null)
		{
			_userAchievements = new SG2.UserAchievementDataMap();

			foreach(SG2.MasterQuestConditionalAchievementData conditional in _masterQuestConditionalAchievements)
			{
				if(user_achievements.ContainsKey(conditional.achievementId) == false)
				{
					continue;
				}

				_userAchievements.Add(conditional.achievementId, user_achievements[conditional.achievementId]);
			}
		}

		_conditionState = conditionState;

		base.Instantiate();
	}

	protected override void InitializeGrid()
	{
		_delayBuildEnabled = true;

		_grid.Initialize();
		// The first cell starts below the frame's top margin plus its inner top padding.
		_grid.margin.y = frameMarginTop + framePaddingTop;

		float height = 0;
		int count = 0;

		if(_masterQuestConditionalAchievements != null)
		{
			count = _masterQuestConditionalAchievements.Count;
		}

		float headerHeight = 0f;
		if (_questCompleteAchievement != null &&
			_questCompleteAchievement.reward != null &&
			_questCompleteAchievement.reward.type != 0)
		{
			headerHeight = headerPrefab.GetComponent<UISimpleGridCell>().GetSize().y;
		}
		else
		{
			headerHeight = headerNoRewardPrefab.GetComponent<UISimpleGridCell>().GetSize().y;
		}

		// Frame height is the two paddings plus the header plus all rows: top 10, header 120,
		// three rows of 80 and bottom 10 give 380.
		height += framePaddingTop;
		height += headerHeight;
		height += rowPrefab.GetComponent<UISimpleGridCell>().GetSize().y * count;
		height += framePaddingBottom;

		// _background must exist before cells are built, since the header and rows anchor to it.
		// With no windowPrefab or no Background child, it stays null.
		CreateFrame(_grid.transform, height);

		base.InitializeGrid();
	}

	public void CreateFrame(Transform t, float frameHeight)
	{
		if (windowPrefab == null) { return; }

		GameObject window = NGUIUtils.Instantiate(windowPrefab, t);
		if (window != null)
		{
			Vector3 pos = window.transform.localPosition;
			pos.y = framePaddingTop;
			window.transform.localPosition = pos;

			Transform background = window.transform.Find("Background");
			if (background != null)
			{
				UIStretchEx stretch = background.GetComponent<UIStretchEx>();
				if (stretch != null)
				{
					// The stretch's vertical pixel offset is set to the computed height, so the
					// background grows to cover the header and every row.
					stretch.pixelOffset.y = frameHeight;
				}

				_background = background.GetComponent<UISprite>();
			}
		}
	}

	protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.quest.quest_achievement";
		localizedHeader.UpdateTranslation();
    }

	protected override void CalculateScroll()
	{
		// The scroll range runs from minus the top margin to the bottom margin plus the content
		// height, and both ends are rounded to whole pixels.
		float scroll_min = _grid.margin.y * -1;
		float scroll_max = _grid.margin.w;

		float headerHeight = 0f;
		if (_questCompleteAchievement != null &&
			_questCompleteAchievement.reward != null &&
			_questCompleteAchievement.reward.type != 0)
		{
			if (headerPrefab != null)
			{
				UISimpleGridCell grid = headerPrefab.GetComponent<UISimpleGridCell>();
				if (grid != null)
				{
					headerHeight += grid.size.y;
					if (grid.stretch != null)
					{
						headerHeight += grid.stretch.gameObject.transform.localScale.y;
					}
				}
			}
		}
		else
		{
			if (headerNoRewardPrefab != null)
			{
				UISimpleGridCell grid = headerNoRewardPrefab.GetComponent<UISimpleGridCell>();
				if (grid != null)
				{
					headerHeight += grid.size.y;
					if (grid.stretch != null)
					{
						headerHeight += grid.stretch.gameObject.transform.localScale.y;
					}
				}
			}
		}

		float rowHeight = 0f;
		if (rowPrefab != null)
		{
			UISimpleGridCell grid = rowPrefab.GetComponent<UISimpleGridCell>();
			if (grid != null)
			{
				rowHeight += grid.size.y;
				if (grid.stretch != null)
				{
					rowHeight += grid.stretch.gameObject.transform.localScale.y;
				}
			}
		}

		int rowNum = 0;
		if (_masterQuestConditionalAchievements != null)
		{
			rowNum = _masterQuestConditionalAchievements.Count;
		}

		// Each row adds its height plus one padding step, and the header adds one more step. With
		// header 120, padding 4, three rows of 80 and bottom padding 10, the height is 120 + 4 +
		// 84 × 3 + 10 = 386.
		float height = headerHeight + _grid.padding.y + (rowHeight + _grid.padding.y) * rowNum;

		height += framePaddingBottom;

		Vector2 min = new Vector2(0.0f, Mathf.RoundToInt(scroll_min));
		Vector2 max = new Vector2(0.0f, Mathf.RoundToInt((scroll_max + height)));

		_grid.useCalculateScroll = true;
		_grid.calculatedMinScroll = min;
		_grid.calculatedMaxScroll = max;
	}

	/// <summary>
	/// Header cells are yielded before rows, so the header is the grid's first cell.
	/// </summary>
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		foreach (UISimpleGridCell cell in GetHeaderCells(t))
		{
			yield return cell;
		}

		foreach (UISimpleGridCell cell in GetRowCells(t))
		{
			yield return cell;
		}
	}

	protected IEnumerable<UISimpleGridCell> GetHeaderCells(Transform t)
	{
		GameObject prefab = null;
		if (_questCompleteAchievement != null &&
			_questCompleteAchievement.reward != null &&
			_questCompleteAchievement.reward.type != 0)
		{
			prefab = headerPrefab;
		}
		else
		{
			prefab = headerNoRewardPrefab;
		}

		// With no prefab for the chosen case, no header cell is produced and the list starts with
		// the rows.
		if (prefab == null) { yield break; }

		GameObject go = NGUIUtils.InstantiateFarAway(prefab, t);
		if (go != null)
		{
			QuestAchievementHeader header = go.GetComponent<QuestAchievementHeader>();
			if (header != null)
			{
				header.Initialize(
						_name,
						_questCompleteAchievement,
						_masterQuestConditionalAchievements,
						_userAchievements,
						_conditionState
						);
			}

			UIAnchorEx anchor = go.GetComponent<UIAnchorEx>();
			if (anchor != null)
			{
				anchor.widgetContainer = _background;
				anchor.ForceUpdate();
			}

			UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
			yield return cell;
		}
	}

	protected IEnumerable<UISimpleGridCell> GetRowCells(Transform t)
	{
		//*** 既読・未読逆表示OFF***
		bool isOldCheck = true;
		if (rowPrefab == null) { yield break; }

		if (_masterQuestConditionalAchievements != null)
		{
			foreach (SG2.MasterQuestConditionalAchievementData achievement in _masterQuestConditionalAchievements)
			{
				GameObject go = NGUIUtils.Instantiate(rowPrefab, t);
				if (go != null)
				{
					QuestAchievementRow row = go.GetComponent<QuestAchievementRow>();
					if (row != null)
					{
						// A missing name or an unknown condition type leaves the title or
						// description as an empty string rather than null.
						string title = string.Empty;
						string description = string.Empty;
						bool isCleared = false;
						bool isNew = false;

						if (achievement.name != null)
						{
							title = achievement.name;
						}

						SG2.MasterQuestAchievementConditionDataUtils.Data data = SG2.MasterQuestAchievementConditionDataUtils.GetById(achievement.condition.type);
						if (data != null)
						{
							description = data.Translate(achievement.condition);
						}

						// isCleared comes from the user's stored achievements, and isNew from the
						// condition state passed to Load.
						if (_userAchievements != null &&
							_userAchievements.ContainsKey(achievement.achievementId))
						{
							isCleared = true;
						}

						if (_conditionState != null &&
							_conditionState.ContainsKey(achievement.achievementId) &&
							_conditionState[achievement.achievementId].isCleared)
						{
							isNew = true;
						}

                        //*** 既読・未読逆表示***
                        bool displayIsCleard = isCleared || isNew == isOldCheck;

                        // == binds tighter than ||, and isOldCheck is true, so the flag passed is
                        // isCleared || isNew: a row shows as cleared when either source marks it.
                        row.Initialize(
                                _background,
                                title,
                                description,
                                achievement.reward,
                                displayIsCleard,
                                achievement.hasLimit
                                );
					}

					UIAnchorEx anchor = go.GetComponent<UIAnchorEx>();
					if (anchor != null)
					{
						anchor.widgetContainer = _background;
						anchor.ForceUpdate();
					}

					UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
					yield return cell;
				}
			}
		}
	}
}
