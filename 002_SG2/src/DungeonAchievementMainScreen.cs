/*
 * Builds a scrolling screen for one dungeon: a header cell, then one row per quest that has
 * achievements, all drawn inside a single background frame. Load must run first. It records the
 * dungeon name, the completion reward and the row data, then calls base.Instantiate, because the
 * Instantiate override here does nothing. InitializeGrid sizes the frame from the prefab heights
 * and the row count. CreateFrame stores the frame's background sprite in _background, and every
 * header and row cell anchors to that sprite. CalculateScroll derives the scroll limits from the
 * same heights and the same reward test.
 */
using System;
using System.Collections.Generic;
using I18n;
using SG2;
using UnityEngine;

public class DungeonAchievementMainScreen : SimpleListMenuScreen
{
	/// <summary>
	/// One quest row. isKnown is set when the user has a participation entry for the quest.
	/// masterCount and clearedCount come from GetQuestAchievementProgress.
	/// </summary>
	protected class RowData
	{
		public bool isKnown;

		public string name;

		public uint masterCount;

		public uint clearedCount;
	}

	public float frameMarginTop;

	public float framePaddingTop;

	public float framePaddingBottom;

	public GameObject windowPrefab;

	public GameObject headerPrefab;

	public GameObject headerNoRewardPrefab;

	public GameObject rowPrefab;

	protected uint _dungeonId;

	protected MasterDungeonCompleteAchievementData _dungeonCompleteAchievement;

	protected List<DungeonAchievementMainScreen.RowData> _rowDatas;

	protected UserAchievementDataMap _achievements;

	protected UISprite _background;

	protected string _name = string.Empty;

	public override void Instantiate()
	{
	}

	/// <summary>
	/// If the dungeon has no master data, _name stays empty and _dungeonCompleteAchievement stays
	/// null, so the no-reward header is used.
	/// </summary>
	public void Load(uint dungeonId)
	{
		this._dungeonId = dungeonId;
		if (SG2Instance.User != null && SG2Instance.User.Data != null && SG2Instance.User.Data.achievements != null)
		{
			this._achievements = SG2Instance.User.Data.achievements;
		}
		MasterDungeonData masterDungeonData = MissionUtils.GetMasterDungeonData(this._dungeonId);
		if (masterDungeonData != null)
		{
			this._name = masterDungeonData.name;
			this._dungeonCompleteAchievement = masterDungeonData.completeAchievement;
		}
		// Row data must be ready before base.Instantiate, because both the frame height and the
		// cells depend on the row count.
		this._rowDatas = this.GetRowDatas(dungeonId);
		base.Instantiate();
	}

	/// <summary>
	/// The frame is created before base.InitializeGrid. GetHeaderCells and GetRowCells read
	/// _background, which only CreateFrame sets.
	/// </summary>
	protected override void InitializeGrid()
	{
		this._delayBuildEnabled = true;
		this._grid.Initialize();
		this._grid.margin.y = this.frameMarginTop + this.framePaddingTop;
		float num = 0f;
		int num2 = 0;
		if (this._rowDatas != null)
		{
			num2 = this._rowDatas.Count;
		}
		float num3 = 0f;
		if (this._dungeonCompleteAchievement != null && this._dungeonCompleteAchievement.reward != null && this._dungeonCompleteAchievement.reward.type != 0u)
		{
			// The header height comes from the prefab that matches the reward case, as does the
			// header GetHeaderCells instantiates.
			num3 = this.headerPrefab.GetComponent<UISimpleGridCell>().GetSize(false).y;
		}
		else
		{
			num3 = this.headerNoRewardPrefab.GetComponent<UISimpleGridCell>().GetSize(false).y;
		}
		// Frame height is top padding + header + row height × count + bottom padding. For example,
		// with padding 10/20, a header of 100 and 3 rows of 80, the height is 10 + 100 + 240 + 20
		// = 370.
		num += this.framePaddingTop;
		num += num3;
		num += this.rowPrefab.GetComponent<UISimpleGridCell>().GetSize(false).y * (float)num2;
		num += this.framePaddingBottom;
		this.CreateFrame(this._grid.transform, num);
		base.InitializeGrid();
	}

	/// <summary>
	/// Does nothing when windowPrefab is unset, which leaves _background null.
	/// </summary>
	public void CreateFrame(Transform t, float frameHeight)
	{
		if (this.windowPrefab == null)
		{
			return;
		}
		GameObject gameObject = NGUIUtils.Instantiate(this.windowPrefab, t, null);
		if (gameObject != null)
		{
			Vector3 localPosition = gameObject.transform.localPosition;
			// Shifts the frame down by the top padding, matching the padding already added to the
			// grid's top margin.
			localPosition.y = this.framePaddingTop;
			gameObject.transform.localPosition = localPosition;
			Transform transform = gameObject.transform.Find("Background");
			if (transform != null)
			{
				UIStretchEx component = transform.GetComponent<UIStretchEx>();
				if (component != null)
				{
					// The background stretches by the computed height through its pixel offset.
					component.pixelOffset.y = frameHeight;
				}
				this._background = transform.GetComponent<UISprite>();
			}
		}
	}

	protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.quest.dungeon_achievement";
		localizedHeader.UpdateTranslation();
	}

	/// <summary>
	/// The minimum scroll is the negated top margin. The maximum is the bottom margin plus the
	/// content height. Row and header heights each add the localScale.y of their stretch target
	/// when one exists.
	/// </summary>
	protected override void CalculateScroll()
	{
		float num = this._grid.margin.y * -1f;
		float num2 = this._grid.margin.w;
		float num3 = 0f;
		float num4 = 0f;
		if (this._dungeonCompleteAchievement != null && this._dungeonCompleteAchievement.reward != null && this._dungeonCompleteAchievement.reward.type != 0u)
		{
			if (this.headerPrefab != null)
			{
				UISimpleGridCell component = this.headerPrefab.GetComponent<UISimpleGridCell>();
				if (component != null)
				{
					num3 += component.size.y;
					if (component.stretch != null)
					{
						num3 += component.stretch.gameObject.transform.localScale.y;
					}
				}
			}
		}
		else if (this.headerNoRewardPrefab != null)
		{
			UISimpleGridCell component2 = this.headerNoRewardPrefab.GetComponent<UISimpleGridCell>();
			if (component2 != null)
			{
				num3 += component2.size.y;
				if (component2.stretch != null)
				{
					num3 += component2.stretch.gameObject.transform.localScale.y;
				}
			}
		}
		if (this.rowPrefab != null)
		{
			UISimpleGridCell component3 = this.rowPrefab.GetComponent<UISimpleGridCell>();
			if (component3 != null)
			{
				num4 += component3.size.y;
				if (component3.stretch != null)
				{
					num4 += component3.stretch.gameObject.transform.localScale.y;
				}
			}
		}
		int num5 = 0;
		if (this._rowDatas != null)
		{
			num5 = this._rowDatas.Count;
		}
		// Each cell, header included, adds grid padding.y. For example, with a header of 100,
		// padding 4, 3 rows of 80 and bottom padding 20, the content is 100 + 4 + 84 × 3 + 20 =
		// 376.
		float num6 = num3 + this._grid.padding.y + (num4 + this._grid.padding.y) * (float)num5 + this.framePaddingBottom;
		Vector2 calculatedMinScroll = new Vector2(0f, (float)Mathf.RoundToInt(num));
		Vector2 calculatedMaxScroll = new Vector2(0f, (float)Mathf.RoundToInt(num2 + num6));
		this._grid.useCalculateScroll = true;
		this._grid.calculatedMinScroll = calculatedMinScroll;
		this._grid.calculatedMaxScroll = calculatedMaxScroll;
	}

	/// <summary>
	/// Yields the header first and then the rows, so the grid lays them out in that order.
	/// </summary>
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		foreach (UISimpleGridCell cell in this.GetHeaderCells(t))
		{
			yield return cell;
		}
		foreach (UISimpleGridCell cell in this.GetRowCells(t))
		{
			yield return cell;
		}
	}

	protected IEnumerable<UISimpleGridCell> GetHeaderCells(Transform t)
	{
		// Uses the same reward test as InitializeGrid, so the header cell and the reserved height
		// come from one prefab. A missing prefab yields no header.
		GameObject prefab = (this._dungeonCompleteAchievement != null && this._dungeonCompleteAchievement.reward != null && this._dungeonCompleteAchievement.reward.type != 0u) ? this.headerPrefab : this.headerNoRewardPrefab;
		if (prefab == null)
		{
			yield break;
		}
		GameObject go = NGUIUtils.InstantiateFarAway(prefab, t, null);
		if (go != null)
		{
			DungeonAchievementHeader header = go.GetComponent<DungeonAchievementHeader>();
			if (header != null)
			{
				header.Initialize(this._name, this._dungeonCompleteAchievement);
			}
			UIAnchorEx anchor = go.GetComponent<UIAnchorEx>();
			if (anchor != null)
			{
				// Anchoring each cell to the frame's background makes cell widths follow the
				// frame.
				anchor.widgetContainer = this._background;
				anchor.ForceUpdate();
			}
			UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
			yield return cell;
		}
		yield break;
	}

	protected IEnumerable<UISimpleGridCell> GetRowCells(Transform t)
	{
		if (this._rowDatas != null)
		{
			foreach (DungeonAchievementMainScreen.RowData rowData in this._rowDatas)
			{
				// Rows whose prefab fails to instantiate are skipped, but the frame height still
				// counts them.
				GameObject go = NGUIUtils.Instantiate(this.rowPrefab, t, null);
				if (go != null)
				{
					DungeonAchievementRow row = go.GetComponent<DungeonAchievementRow>();
					if (row != null)
					{
						row.Initialize(this._background, rowData.isKnown, rowData.name, rowData.masterCount, rowData.clearedCount);
					}
					UIAnchorEx anchor = go.GetComponent<UIAnchorEx>();
					if (anchor != null)
					{
						anchor.widgetContainer = this._background;
						anchor.ForceUpdate();
					}
					UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
					yield return cell;
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Quests appear in descending number order. Quests with a zero master count are left out, and
	/// those rows are not counted in the frame height either.
	/// </summary>
	protected List<DungeonAchievementMainScreen.RowData> GetRowDatas(uint dungeonId)
	{
		List<DungeonAchievementMainScreen.RowData> list = new List<DungeonAchievementMainScreen.RowData>();
		MasterDungeonData masterDungeonData = MissionUtils.GetMasterDungeonData(dungeonId);
		if (masterDungeonData != null && masterDungeonData.quests != null)
		{
			List<uint> sortedQuests = this.GetSortedQuests(masterDungeonData.quests);
			Dictionary<uint, uint> knownQuestIds = this.GetKnownQuestIds(dungeonId);
			list.Capacity = masterDungeonData.quests.Count;
			foreach (uint current in sortedQuests)
			{
				if (masterDungeonData.quests.ContainsKey(current))
				{
					MasterQuestData masterQuestData = masterDungeonData.quests[current];
					uint num = 0u;
					uint num2 = 0u;
					MissionUtils.GetQuestAchievementProgress(masterQuestData, out num, out num2);
					if (num != 0u)
					{
						DungeonAchievementMainScreen.RowData rowData = new DungeonAchievementMainScreen.RowData();
						// Unknown quests still get a row; the row shows a placeholder title
						// instead of the name.
						rowData.isKnown = knownQuestIds.ContainsKey(current);
						rowData.name = masterQuestData.name;
						rowData.masterCount = num;
						rowData.clearedCount = num2;
						list.Add(rowData);
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// The comparator returns -1 when s1 has the larger number, so higher quest numbers come first.
	/// For example, numbers 1, 3, 2 sort to 3, 2, 1. Equal numbers compare as 0.
	/// </summary>
	protected List<uint> GetSortedQuests(IMasterQuestDataMap quests)
	{
		List<uint> list = new List<uint>(quests.Count);
		foreach (uint current in quests.Keys)
		{
			list.Add(current);
		}
		list.Sort((uint s1, uint s2) => (quests[s1].number >= quests[s2].number) ? ((quests[s1].number <= quests[s2].number) ? 0 : -1) : 1);
		return list;
	}

	/// <summary>
	/// The dictionary serves only as a set of quest ids. Duplicate participations for the same
	/// quest are added once.
	/// </summary>
	protected Dictionary<uint, uint> GetKnownQuestIds(uint dungeonId)
	{
		Dictionary<uint, uint> dictionary = new Dictionary<uint, uint>();
		UserDungeonParticipationListProxy.DungeonParticipation dungeonParticipationFromDungeonId = MissionUtils.GetDungeonParticipationFromDungeonId(dungeonId);
		if (dungeonParticipationFromDungeonId != null && dungeonParticipationFromDungeonId.questParticipations != null)
		{
			foreach (UserDungeonParticipationListProxy.QuestParticipation current in dungeonParticipationFromDungeonId.questParticipations)
			{
				if (!dictionary.ContainsKey(current.questId))
				{
					dictionary.Add(current.questId, current.questId);
				}
			}
		}
		return dictionary;
	}
}
