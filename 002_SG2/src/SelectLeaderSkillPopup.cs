/*
 * Builds and runs a popup in which the room owner picks which helper's leader skill acts as the
 * sub-leader. InitializePopup stores the parties and reads any earlier selection from the matching
 * manager. It then instantiates the list and fills the grid through InitializeGrid, whose
 * enumeration of BuildCells also fills helpersList. The grid holds the player row, then a
 * description row, then one row per helper, and selectData tracks the chosen helper by party index
 * and user id. A selection can come from a row press (OnUpdateCellsPosition), from an index
 * (UpdateMemberCellsPosition) or from a party change (UpdatePartyList); each path enlarges the
 * chosen row, shrinks the others and, when the choice changed, lays out the grid again and pushes
 * the index to the matching manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelectLeaderSkillPopup : SimplePopup
{
    public GameObject listPrefab;
    protected UISimpleGrid _grid;
    protected GameObject _contentsGo;
    protected static readonly string _gridPath = "Contents/MiddlePanel/List/Container/Grid";
    protected static readonly string _outlinePath = "Contents/MiddlePanel/List/Outline";
    protected static readonly string _scrollBarPath = "Contents/MiddlePanel/List/DynamicPanel/Scroll Bar";
    protected static readonly string _leaderSkillPath = "JoinedRoot/UserData/LeaderSkill";
    protected SelectCellData selectData = new SelectCellData();
    public SimpleButton kickOffButton;
    protected static readonly float _maxRowDelay = 0.35f;
    public GameObject playerThumbPrefab;
    public GameObject descriptionPrefab;
    public GameObject helperThumbPrefab;
    protected List<RoomParty> parties = new List<RoomParty>();
    protected MatchingManager matchingManager;
    protected List<SelectLeaderSkillThumbRow> helpersList = new List<SelectLeaderSkillThumbRow>();
    protected bool isOwner;
    public bool isPressedKickOff;

    /// <summary>
    /// partyIndex counts from 1 because party 0 is the player, who has no entry in helpersList.
    /// helperListIndex converts it, so partyIndex 1 maps to helpersList[0].
    /// </summary>
    protected struct SelectCellData
    {
        public string userId;
        public int partyIndex;
        public int helperListIndex
        {
            get
            {
                return partyIndex - 1;
            }
        }
    }

    public void InitializePopup(RoomParty[] parties, MatchingManager matchingManager, bool isOwner)
    {
        // parties[0] becomes the player row and every later entry a helper row, so the array needs
        // at least one entry.
        this.parties.AddRange(parties);
        this.matchingManager = matchingManager;
        this.isOwner = isOwner;

        // The sync state is read from party 0's player. The sub-leader index is kept only once
        // that state carries MULTIPLAY_STATE_SELECT_SUBLEADER; otherwise the first helper is the default.
        SyncMatchingUserinfo partyInfo = matchingManager.GetUserSyncInfo(parties[0].uid);
        object multiPlayStateObj = matchingManager.GetPlayerCustomProperty(partyInfo.photonPlayer, "multiPlayState");

        if (multiPlayStateObj != null)
        {
            int multiPlayState = (int)multiPlayStateObj;

            if (matchingManager.CheckMultiPlayState(multiPlayState, MatchingManager.MULTIPLAY_STATE_SELECT_SUBLEADER) == true)
            {
                this.selectData.partyIndex = matchingManager.GetSubLeaderIndex();
            }
            else
            {
                selectData.partyIndex = 1;
            }
        }
        else
        {
            selectData.partyIndex = 1;
        }

        // The TopPanel lookup below reads _contentsGo, which only this branch sets.
        if (this.listPrefab != null)
        {
            // make contents from prefab,
            GameObject contents = NGUIUtils.Instantiate(this.listPrefab, _transform);
            contents.name = "Contents";

            // setup content related object,
            _contentsGo = contents;
        }

        Transform gridTrans = _transform.Find(SelectLeaderSkillPopup._gridPath);
        _grid = gridTrans.GetComponent<UISimpleGrid>();

        Transform topPanel = this._contentsGo.transform.FindChild("TopPanel");
        topPanel.gameObject.SetActive(false);

        // Non-owners lose the kick-off button through its parent object; CreateMemberRow also
        // disables their row select buttons.
        if (isOwner == false)
        {
            GameObject parentObj = this.kickOffButton.transform.parent.gameObject;
            GameObject.Destroy(parentObj);
        }

        // Outline must be updated first
        var outlineTrans = _transform.Find(SelectLeaderSkillPopup._outlinePath);
        UpdateStretch(outlineTrans);

        // The vertical margin is set before InitializeGrid and the layout passes that follow.
        Vector2 gridMargin = _grid.margin;
        gridMargin.y = 70f;
        _grid.margin = gridMargin;

        InitializeGrid();

        var scrollBar = _transform.Find(SelectLeaderSkillPopup._scrollBarPath + "/Background");
        UpdateStretch(scrollBar);

        // helpersList is filled only once InitializeGrid has enumerated BuildCells, so this lookup
        // must come after it. The stored partyIndex must name an existing helper row.
        this.helpersList[selectData.helperListIndex].UpdateSelectedRow();

        _grid.UpdateCellsPosition();
        // The index is pushed back to the matching manager even when it was just read from it.
        selectData.userId = this.helpersList[selectData.helperListIndex].UserId;
        matchingManager.SetSubLeaderIndex(selectData.partyIndex);
    }

    // 초기 그리드 생성
    protected void InitializeGrid()
    {
        _grid.Initialize();

        // Rows are named in enumeration order as ten-digit zero-padded ids starting at 1, e.g.
        // Row0000000001.
        uint id = 1;
        float delay = 0;

        // Cell을 만든다.
        foreach (var cell in BuildCells(_grid.transform))
        {
            // Row[id] 으로 이름 변경
            cell.gameObject.name = string.Format("Row{0:0000000000}", id++);

            // grid에 붙인다.
            _grid.AddCell(cell, true);
        }

        if (_grid.Cells != null)
        {
            // Each row starts 0.05 s later and runs 0.05 s shorter, so all finish near 0.35 s. Row
            // 0 has delay 0 and duration 0.35; row 3 has delay 0.15 and duration 0.20; from row 6
            // on, delay stays at 0.30 and duration at its floor of 0.05.
            foreach (var cell in _grid.Cells)
            {
                Transform rowTrans = cell.Transform;
                UIAnchorExAnimator anchorAnimator = rowTrans.GetComponent<UIAnchorExAnimator>();
                anchorAnimator.duration = Mathf.Max(0.05f, _maxRowDelay - delay);
                anchorAnimator.delay = Mathf.Min(delay, _maxRowDelay - 0.05f);

                delay += 0.05f;

                Vector3 localPosition = rowTrans.localPosition;
                
                rowTrans.localPosition = localPosition;
                anchorAnimator.Play(true);
            }
        }
    }

    /// <summary>
    /// Rows are created lazily, one each time the caller's foreach asks for the next cell. The
    /// player row gets key 0 and is not added to helpersList. The description row has no thumb
    /// script.
    /// </summary>
    protected IEnumerable<UISimpleGridCell> BuildCells(Transform t)
    {
        var playerRow = NGUIUtils.InstantiateFarAway(this.playerThumbPrefab, _grid.transform);
        var playerCell = playerRow.GetComponent<UISimpleGridCell>();
        var playerThumb = playerRow.GetComponent<SelectLeaderSkillThumbRow>();
        playerThumb.Initialize(0);
        playerThumb.SetThumb((uint)this.parties[0].cid, (uint)this.parties[0].plv, (uint)this.parties[0].slv, _grid);
        SyncMatchingUserinfo info = this.matchingManager.GetUserSyncInfo(parties[0].uid);
        playerThumb.UpdateNickName(info.userName);
        yield return playerCell;
        
        var descriptionRow = NGUIUtils.InstantiateFarAway(this.descriptionPrefab, _grid.transform);
        var descriptionCell = descriptionRow.GetComponent<UISimpleGridCell>();
        yield return descriptionCell;

        // The player's uid is seeded, so a helper with the same uid is not counted as distinct.
        // Duplicate helpers still get a row here; only the count of distinct uids is tracked.
        Dictionary<string, uint> checkUsers = new Dictionary<string, uint>();
        checkUsers.Add(this.parties[0].uid, 1);

        for (int i = 1; i < this.parties.Count; i++)
        {
            var helperCell = CreateMemberRow(this.parties[i], i);

            if (checkUsers.ContainsKey(this.parties[i].uid) == false)
            {
                checkUsers.Add(this.parties[i].uid, 1);
            }

            yield return helperCell;
        }

        // helpersList.Count equals parties.Count - 1. The rows past the number of distinct helpers
        // (checkUsers.Count - 1) are hidden; UpdateRoomParties fills the slots round-robin, so these
        // are the duplicate rows. Their UserId is cleared, as in UpdateHelperCells, so they can
        // never match a selection.
        for (int i = checkUsers.Count - 1; i < helpersList.Count; i++)
        {
            helpersList[i].gameObject.SetActive(false);
            helpersList[i].UserId = string.Empty;
        }
    }

    /// <summary>
    /// The key is the party index and is passed back through the selection callback. Rows are
    /// appended in party order, so helpersList[key - 1] is this row. The row starts unselected, and
    /// SetRedFrame caches its red frame hidden so the row-size methods can toggle it later.
    /// </summary>
    protected UISimpleGridCell CreateMemberRow(RoomParty party, int key)
    {
        var helperRow = NGUIUtils.InstantiateFarAway(this.helperThumbPrefab, _grid.transform);
        var helperCell = helperRow.GetComponent<UISimpleGridCell>();
        var helperThumb = helperRow.GetComponent<SelectLeaderSkillThumbRow>();
        helperThumb.Initialize(key);
        helperThumb.SetThumb((uint)party.cid, (uint)party.plv, (uint)party.slv, _grid);
        helperThumb.UpdateUserId(party.uid);
        helperThumb.UpdateLeaderSkill();

        UIAnchorEx leaderSkillAnchor = helperRow.transform.FindChild(_leaderSkillPath).GetComponent<UIAnchorEx>();
        leaderSkillAnchor.widgetContainer = helperThumb.Thumb.character.Texture;
        helperThumb.OnSetSelectedLeaderSkill(OnUpdateCellsPosition);
        helperThumb.SetRedFrame(false);
        helperThumb.UpdateUnSelectedRow();
        helpersList.Add(helperThumb);

        // Non-owners see the rows but cannot select one, since OnSelectLeaderSkillPress ignores a
        // disabled button.
        if (isOwner == false)
        {
            helperThumb.UnSetSelectButton();
        }


        return helperCell;
    }

    /// <summary>
    /// Forces a UIStretchEx recompute; a missing transform or component is skipped without error.
    /// </summary>
    protected void UpdateStretch(Transform t)
    {
        if (t != null)
        {
            UIStretchEx stretchObj = t.GetComponent<UIStretchEx>();

            if (stretchObj != null)
                stretchObj.ForceUpdate();
        }
    }

    /// <summary>
    /// The matching manager is told the selection was cancelled before the popup closes.
    /// </summary>
    public void CloseSubLeaderPopup()
    {
        matchingManager.SetSelectSubLeaderCancel();
        Close();
    }

    /// <summary>
    /// The popup is closed first. Then the button's handler is replaced, not appended to, by
    /// OnPress, with OnSetDisabledKickOff chained after it. Nothing happens when kickOffButton is
    /// null.
    /// </summary>
    public void OnKickOffButtonPressed(SimpleButton.OnPressHandler OnPress)
    {
        if (this.kickOffButton != null)
        {
            CloseSubLeaderPopup();
            this.kickOffButton.OnPressDelegate = OnPress;
            this.kickOffButton.OnPressDelegate += OnSetDisabledKickOff;
        }
    }

    /// <summary>
    /// Acts once: after the first release the button is disabled, so later releases fail the
    /// enabled check. isPressedKickOff exposes that the press happened.
    /// </summary>
    protected void OnSetDisabledKickOff(bool isDown, SimpleButton button)
    {
        if (isDown == false && button.enabled)
        {
            isPressedKickOff = true;
            button.enabled = false;
        }
    }

    /// <summary>
    /// Row-press callback. The key argument only seeds partyIndex: the loop replaces it with the
    /// matching row's position plus one, e.g. a match at helpersList[2] gives 3. With no match, the
    /// first helper row is chosen. Every row that does not match is shrunk.
    /// </summary>
    public void OnUpdateCellsPosition(int key, string userId)
    {
        SelectCellData prevSelectData = new SelectCellData();
        prevSelectData.partyIndex = selectData.partyIndex;
        prevSelectData.userId = selectData.userId;

        selectData.partyIndex = key;

        bool isThereTarget = false;

        for (int i = 0; i < this.helpersList.Count; i++)
        {
            if (this.helpersList[i].UserId == userId)
            {
                isThereTarget = true;
                selectData.partyIndex = i + 1;
                selectData.userId = this.helpersList[i].UserId;
                this.helpersList[i].UpdateSelectedRow();
            }
            else
            {
                this.helpersList[i].UpdateUnSelectedRow();
            }
        }

        // Falls back to the first helper row, the same default InitializePopup uses.
        if (isThereTarget == false)
        {
            selectData.partyIndex = 1;
            selectData.userId = this.helpersList[0].UserId;
            this.helpersList[0].UpdateSelectedRow();
        }                
        
        // If the user and its index are unchanged, the index is not resynced and the grid is not
        // laid out again. The row sizes were still refreshed above.
        if (selectData.userId == prevSelectData.userId && selectData.partyIndex == prevSelectData.partyIndex)
        {
            return;
        }

        matchingManager.SetSubLeaderIndex(selectData.partyIndex);
        _grid.UpdateCellsPosition();
    }

    /// <summary>
    /// Selects by party index. Repeating the current index, a key of 0 or less, and a hidden
    /// duplicate row are all ignored. Only the owner writes the index to the matching manager; a
    /// non-owner only updates its own display.
    /// </summary>
    public void UpdateMemberCellsPosition(int key)
    {
        if (selectData.partyIndex == key)
        {
            return;
        }
        
        if (key <= 0 || this.helpersList[key - 1].gameObject.activeSelf == false)
        {
            return;
        }

        this.helpersList[selectData.helperListIndex].UpdateUnSelectedRow();

        selectData.partyIndex = key;
        this.helpersList[selectData.helperListIndex].UpdateSelectedRow();
        selectData.userId = this.helpersList[selectData.helperListIndex].UserId;
        if (isOwner)
        {
            matchingManager.SetSubLeaderIndex(selectData.partyIndex);
        }
        _grid.UpdateCellsPosition();
    }

    /// <summary>
    /// Refreshes the rows in place, then reapplies the selection by userId. If the selected helper
    /// moved, the selection follows them; if they left, it falls back to the first row. The final
    /// layout runs even when OnUpdateCellsPosition returned early, so visibility changes are laid
    /// out.
    /// </summary>
    public void UpdatePartyList(RoomParty[] newParties)
    {
        UpdateHelperCells(newParties);
        OnUpdateCellsPosition(selectData.partyIndex, selectData.userId);
        _grid.UpdateCellsPosition();
    }

    /// <summary>
    /// Entry i of the array updates helpersList[i - 1], so rows are reused rather than rebuilt, and
    /// the array must be no longer than it was at InitializePopup. The first row for each uid is
    /// shown and rebuilt with SetThumb. A repeated uid, or a helper with the player's uid, has its
    /// row hidden and its UserId cleared. Row keys are not changed.
    /// </summary>
    protected void UpdateHelperCells(RoomParty[] parties)
    {
        Dictionary<string, int> checkUsers = new Dictionary<string, int>();
        checkUsers.Add(parties[0].uid, 1);

        for (int i = 1; i < parties.Length; i++)
        {
            RoomParty newParty = parties[i];
            int key = i - 1;

            if (checkUsers.ContainsKey(newParty.uid) == false)
            {
                helpersList[key].gameObject.SetActive(true);
                helpersList[key].SetThumb((uint)newParty.cid, (uint)newParty.plv, (uint)newParty.slv, _grid);
                helpersList[key].UpdateUserId(newParty.uid);
                helpersList[key].UpdateLeaderSkill();
                checkUsers.Add(newParty.uid, 1); 
            }
            else
            {
                helpersList[key].gameObject.SetActive(false);
                helpersList[key].UserId = string.Empty;
            }
        }
    }
}
