/*
 * Reorders the helper list shown in a grid. The constructor takes the helper list and the grid's
 * cell list from the screen and makes the sort button open a SortMenuPopup. When the popup
 * confirms a different index, the matching entry in sorters runs. Each sorter deletes all grid
 * cells, sorts the helper list in place, then rebuilds through the delegate given to
 * SetInitializeGrid. Every comparer breaks ties by numeric user id. The current index also selects
 * the sort button's label key.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class SortHelperThumRows
{
	/// <summary>
	/// Values match sorter indices: LoginAt 0 → OnSortLogin, Attack 1, Hp 2, Recovary 3, WeaponType
	/// 4, Rank 5, Rarity 6, Ability 7. Other (8) has no entry in sorters.
	/// </summary>
	public enum SortType : int
	{	// sorters の並びと対応
		LoginAt = 0,
		Attack,
		Hp,
		Recovary,
		WeaponType,
		Rank,
		Rarity,
		Ability,
		Other,
	}
	
	public delegate void OnSorters(bool isDown, SimpleButton button);
	public delegate void InitializeGrid();

	/// <summary>
	/// Key prefix for menu entries and the button label, e.g. index 2 gives
	/// "menu.helper.action.sort_method.2".
	/// </summary>
	private const string i18nKey = "menu.helper.action.sort_method.";
	
	/// <summary>
	/// While null, UpdateGrid rebuilds nothing, so a sort leaves the grid empty.
	/// </summary>
	private InitializeGrid initializeGrid;

	/// <summary>
	/// Taken from the screen and grid at construction. Sorting and clearing act on these list
	/// objects.
	/// </summary>
	private List<SG2.UserPublicProfileProxy> helpers;
	private UISimpleGrid grid;
	private List<UISimpleGridCell> cells;

    private GameObject sortMenuPrefab;

	/// <summary>
	/// Starts at 0 (login order). It changes only when the popup confirms a different index.
	/// </summary>
	private int sortIndex = 0;
	private I18n.LocalizableBase localizeSortLabel = null;

	//----------------------------------------------
	// 実装順に格納しといてくれ
	//----------------------------------------------
	protected OnSorters[] sorters;

	//----------------------------------------------
	// コンストラクタ
	//----------------------------------------------
	public SortHelperThumRows
		(HelperSelectionScreen screen, SimpleButton sortButton, GameObject sortMenuPrefab)
	{
		this.helpers = screen.Helpers;
		this.grid = screen.Grid;
		this.cells = this.grid.Cells;
		this.sortMenuPrefab = sortMenuPrefab;

		// メニューボタンと処理内容の結びつけ
		sortButton.OnPressDelegate = SetSortMenu;
		
		// Array order must stay in step with SortType, and its length is passed to the popup as
		// the entry count.
		sorters =  new OnSorters[]
		{
			OnSortLogin,
			OnSortLeaderAttack,
			OnSortLeaderHP,
			OnSortLeaderRecovary,
			
			OnSortWeaponType,
			OnSortRank,
			OnSortRarity,
			OnSortAbility,
		};
	}
	
	//----------------------------------------------
	// ソートボタンのラベルを取得
	//----------------------------------------------
	public void SetSortButtonLabel(GameObject sortButtonRoot)
	{
		// Optional; until it is called, choosing a sort does not relabel the button.
		this.localizeSortLabel = sortButtonRoot.transform.FindChild("TextLabel").GetComponent<I18n.LocalizableBase>();
	}

	private void SetSortMenu(bool isDown, SimpleButton button)
    {
		// An enabled button returns on press-down and opens the menu on release.
		if (isDown && button.enabled) return;
		
        var popup = ScreenController.Instance.CreateTopPopup(sortMenuPrefab, true);
        popup.Show();
        var sortMenuPopup = (SortMenuPopup)popup;
        sortMenuPopup.Initialize(
			this.sortIndex, this.sorters.Length,
			SortHelperThumRows.i18nKey, (bool isDone) => {

			// Acts only on a confirmed choice while the popup is still enabled. Picking the
			// current index just closes it without re-sorting.
			if (popup.enabled && isDone)
			{
				popup.Close();
				if (this.sortIndex == sortMenuPopup.SelectedIndex) return;
				
				// The sorter is called as a release (isDown false), which is the only case in
				// which sorters act.
				this.sortIndex = sortMenuPopup.SelectedIndex;
				// (isDone, button) ヘルパ内でボタン情報を参照していなければ、nullで大丈夫
				this.sorters[this.sortIndex](false, null);
				
				if (null != this.localizeSortLabel)
				{
					this.localizeSortLabel.I18nKey = SortHelperThumRows.i18nKey + this.sortIndex.ToString();
					this.localizeSortLabel.UpdateTranslation();
				}
			}
		});
    }

	//----------------------------------------------
	// UIグリッドの構成、初期化のデリゲートを委ねる
	//----------------------------------------------
	public void SetInitializeGrid(InitializeGrid init)
	{
		this.initializeGrid = init;
	}

	protected void UpdateGrid()
	{
		if (null != this.initializeGrid)
		{
			this.initializeGrid();
		}
	}

	/// <summary>
	/// Destroys every grid child and empties the cell list; UpdateGrid must run afterwards to
	/// repopulate.
	/// </summary>
	protected void DeleteCells()
	{
		// The count is read once; Unity's Destroy takes effect at end of frame, so child indices
		// stay valid during the loop.
		int count = grid.transform.childCount;
		for (int i = 0; i < count; ++i)
		{
			UnityEngine.Object.Destroy(grid.transform.GetChild(i).gameObject);
		}
		this.cells.Clear();
	}


	//----------------------------------------------
	// ソートのヘルパ関数群
	//----------------------------------------------

	// レア度
	private void OnSortRarity(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareRareHelper);
			UpdateGrid();
		}
	}
	// レア度降順
	protected int CompareRareHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Higher rarity first; equal rarity falls back to user id.
		if (item1.Leader.rarityLevel < item2.Leader.rarityLevel)
		{
			return 1;
		}
		else if (item1.Leader.rarityLevel > item2.Leader.rarityLevel)
		{
			return -1;
		}
		return CompareUserID(item1, item2);		// 最後はユーザーID(FIFO)
	}

	// 武器種類
	protected void OnSortWeaponType(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareWeaponTypeHelper);
			UpdateGrid();
		}
	}
	// 武器種類昇順
	protected int CompareWeaponTypeHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Lower weapon type value first.
		if (item1.Leader.weaponType < item2.Leader.weaponType)
		{
			return -1;
		}
		else if (item1.Leader.weaponType > item2.Leader.weaponType)
		{
			return 1;
		}
		return CompareUserID(item1, item2);		// 最後はユーザーID(FIFO)
	}

	// リーダーキャラレベル
	protected void OnSortLeaderLevel(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareLeaderLevelHelper);
			UpdateGrid();
		}
	}
	// リーダーキャラレベル降順
	protected int CompareLeaderLevelHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Higher leader level first.
		if (item1.Leader.level < item2.Leader.level)
		{
			return 1;
		}
		else if (item1.Leader.level > item2.Leader.level)
		{
			return -1;
		}
		return CompareUserID(item1, item2);
	}

	// 部隊HP
	protected void OnSortLeaderHP(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareLeaderHPHelper);
			UpdateGrid();
		}
	}
	// 部隊HP降順
	protected int CompareLeaderHPHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Higher leader HP first.
		if (item1.Leader.hitPoints < item2.Leader.hitPoints)
		{
			return 1;
		}
		else if (item1.Leader.hitPoints > item2.Leader.hitPoints)
		{
			return -1;
		}
		return CompareUserID(item1, item2);
	}

	// 部隊攻撃力
	protected void OnSortLeaderAttack(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareLeaderAttackHelper);
			UpdateGrid();
		}
	}
	// 部隊攻撃力降順
	protected int CompareLeaderAttackHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Higher leader attack first.
		if (item1.Leader.attackPoints < item2.Leader.attackPoints)
		{
			return 1;
		}
		else if (item1.Leader.attackPoints > item2.Leader.attackPoints)
		{
			return -1;
		}
		return CompareUserID(item1, item2);
	}

	// 部隊回復力
	protected void OnSortLeaderRecovary(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareLeaderRecovaryHelper);
			UpdateGrid();
		}
	}
	// 部隊回復力降順
	protected int CompareLeaderRecovaryHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Higher leader recovery first.
		if (item1.Leader.recoveryPoints < item2.Leader.recoveryPoints)
		{
			return 1;
		}
		else if (item1.Leader.recoveryPoints > item2.Leader.recoveryPoints)
		{
			return -1;
		}
		return CompareUserID(item1, item2);
	}
	

	// リーダーアビリティ順
	protected void OnSortAbility(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareAbilityHelper);
			UpdateGrid();
		}
	}
	// リーダーアビリティ昇順
	protected int CompareAbilityHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Helpers whose leader has an ability come before those without. Two with abilities
		// compare the seq of their first ability, lower first. Two without fall back to user id.
		// E.g. item1 without and item2 with returns 1.
		if (!item1.Leader.HasAbility)
		{
			return item2.Leader.HasAbility ? 1 : CompareUserID(item1, item2);
		}
		else if (item2.Leader.HasAbility)
		{
			uint iSeq1 = item1.Leader.abilityDatas[0].seq;
			uint iSeq2 = item2.Leader.abilityDatas[0].seq;
			return iSeq1 < iSeq2 ? -1 : ((iSeq1 > iSeq2) ? 1 : CompareUserID(item1, item2));
		}
		return -1;
	}

	// 最終更新日時
	protected void OnSortLogin(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareLoginHelper);
			UpdateGrid();
		}
	}
	// 最終更新日時降順
	protected int CompareLoginHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Most recent access first.
		if (item1.lastAccessAt < item2.lastAccessAt)
		{
			return 1;
		}
		else if (item1.lastAccessAt > item2.lastAccessAt)
		{
			return -1;
		}
		return CompareUserID(item1, item2);
	}

	// ユーザーID順
	protected void OnSortStartUp(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareStartUpHelper);
			UpdateGrid();
		}
	}
	// ユーザーID順
	protected int CompareStartUpHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Plain ascending user-id order.
		return CompareUserID(item1, item2);
	}

	// リーダーキャラ運順
	protected void OnSortLuck(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareLuckHelper);
			UpdateGrid();
		}
	}
	// リーダーキャラ運降順
	protected int CompareLuckHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Higher leader luck first.
		if (item1.Leader.luck < item2.Leader.luck)
		{
			return 1;
		}
		else if (item1.Leader.luck > item2.Leader.luck)
		{
			return -1;
		}
		return CompareUserID(item1, item2);
	}

	// 提督レベル順
	protected void OnSortRank(bool isDown, SimpleButton button)
	{
		if (!isDown)
		{
			DeleteCells();
			helpers.Sort(CompareRankHelper);
			UpdateGrid();
		}
	}
	// 提督レベル降順
	protected int CompareRankHelper(
		SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		// Higher user rank first.
		if (item1.rank < item2.rank)
		{
			return 1;
		}
		else if (item1.rank > item2.rank)
		{
			return -1;
		}
		return CompareUserID(item1, item2);
	}

	// 友人優先
	protected int CompareFriend(SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		if (item1.IsFriend && !item2.IsFriend)
		{
			return -1;
		}
		else if (item2.IsFriend && !item1.IsFriend)
		{
			return 1;
		}
		return 0;
	}
	/// <summary>
	/// Compares ids numerically after parsing them as uint, which throws for non-numeric or
	/// out-of-range ids. It never returns 0: equal ids give 1.
	/// </summary>
	protected int CompareUserID(SG2.UserPublicProfileProxy item1, SG2.UserPublicProfileProxy item2)
	{
		if (uint.Parse(item1.userId) < uint.Parse(item2.userId))
		{
			return -1;
		}
		return 1;
	}

    /// <summary>
    /// Valid because SortType values equal sorter indices.
    /// </summary>
    public SortType GetCurrentSortType()
	{
        return (SortType)this.sortIndex;
	}

}
