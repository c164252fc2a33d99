/*
 * Multiplayer lobby screen: through the LobbyManager on the same GameObject it connects to the
 * real-time lobby, lists searched rooms as RoomInfoRow cells, and lets the player join a chosen
 * room, quick-match, or find a room by a share code. Load must run first, because it wires the
 * buttons and lobby callbacks and then connects. Joining the lobby starts a search, and its
 * completion rebuilds the grid. searchRoomState lets the update button start a new search only
 * after the previous cells are built. executeMode records which join path was taken so failures
 * can be reported for that path. A successful room join pushes the matching room screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SG2;

public class RoomSearchScreen : SimpleListMenuScreen
{
    private const int CONNECT_RETRY_MAX = 5;

    [SerializeField] protected GameObject roomInfoRowPrefab;
    public GameObject matchingRoomPrefab;
    public SimpleButton btnUpdate;
    public SimpleButton btnQuickMatch;
    public SimpleButton btnSearch;

    public UISysFontLabel txtPassword;

    [SerializeField] protected GameObject unitedFrontCodeInputPopup;    //入力ポップアップ

    LobbyManager _lobbyManager = null;
    UserProxy _proxy = null;                                //自分のユーザー情報
    UserPartyProxy _party = null;                           //自分のパーティー情報
    UserCharacterProxy _leaderProxy = null;                 //リーダー

    MultiPlayFindRoomAPI multiPlayFindRoomAPI = null;       //合言葉検索
    /// <summary>
    /// Room chosen in the confirm popup, held until quest validation succeeds so that JoinRoom can
    /// use it.
    /// </summary>
    SearchedRoomData targetRoomData = null;
    /// <summary>
    /// Room id returned by the share-code lookup, held for OnDidQuestValidate.
    /// </summary>
    string findingRoomId = null;

    SyncMatchingUserinfo _syncUserInfo = null;

    /// <summary>
    /// Moves from READY to SEARCHING in SearchRooms, to BUILD_CELL in OnCompleteSearchRooms, and
    /// back to READY at the end of BuildCells.
    /// </summary>
    public enum SearchRoomState : int
    {
        READY,
        SEARCHING,
        BUILD_CELL,
    };
    /// <summary>
    /// Set just before each join request and read by the join-failure callbacks.
    /// </summary>
    public enum ExecuteMode : int
    {
        NONE,
        SELECT_JOIN,
        QUICK_JOIN,
        INVITE_JOIN,
    }


    SearchRoomState searchRoomState = SearchRoomState.READY;
    ExecuteMode executeMode = ExecuteMode.NONE;

    /// <summary>
    /// Left empty; the base Instantiate runs from Load instead, after the buttons are wired.
    /// </summary>
    public override void Instantiate()
    {
    }

    public override void PopContext()
    {
        Debug.Log("############ PopContext LOBBY");

        // Old cells are cleared on return. A new search runs only while still connected and in the
        // joined-lobby state.
        ClearCells();
        base.PopContext();

        if (_lobbyManager.IsConnect && (_lobbyManager.NetworkDetailState == PeerState.JoinedLobby))
        {
            SearchRooms();
        }
    }


    protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
    {
        localizedHeader.I18nKey = "menu.screen.header.quest.lobby";
        localizedHeader.UpdateTranslation();
    }


    protected override void OnBackPressed(bool isDown, SimpleButton button)
    {
        // Leaving the screen disconnects from the lobby first, but only on release, while enabled
        // and while connected.
        if (this.enabled && isDown == false && _lobbyManager.IsConnect)
        {
            _lobbyManager.DisconnectLobby();
        }

        base.OnBackPressed(isDown, button);
    }

    public void Load()
    {
        // LobbyManager must be on the same GameObject, since every other method uses it without a
        // null check.
        _lobbyManager = gameObject.GetComponent<LobbyManager>();

        _syncUserInfo = null;

        searchRoomState = SearchRoomState.READY;
        executeMode = ExecuteMode.NONE;

        btnUpdate.OnPressDelegate = new SimpleButton.OnPressHandler(OnUpdatePressed);
        btnSearch.OnPressDelegate = new SimpleButton.OnPressHandler(OnInvitePressed);
        btnQuickMatch.OnPressDelegate = new SimpleButton.OnPressHandler(OnQuickMatchPressed);

        base.Instantiate();

        // Handlers are assigned, not added, so any earlier handlers on the manager are replaced.
        _lobbyManager.onJoindLobby = new RealTimeNetworkBase.RealTimeNetworkHandler(_OnJoinedLobby);
        _lobbyManager.onJoindRoom = new RealTimeNetworkBase.RealTimeNetworkHandler(_OnJoinedRoom);
        _lobbyManager.onPhotonJoinRoomFailed = new RealTimeNetworkBase.RealTimeNetworkExceptionHandler(_OnPhotonJoinRoomFailed);
        _lobbyManager.onPhotonRandomJoinFailed = new RealTimeNetworkBase.RealTimeNetworkExceptionHandler(_OnPhotonRandomJoinFailed);
        _lobbyManager.onErrorDisconected = new RealTimeNetworkBase.RealTimeNetworkExceptionHandler(_OnDisconnectError);

        // The manager is initialized before connecting. The lobby-joined callback wired above then
        // starts the first search.
        _lobbyManager.Initialize(true);
        ConnectLobby();
    }

    void ConnectLobby()
    {
        // Builds the player's party from the multiplay party index chosen in the menu, serializes
        // it to JSON and sends it with user id, nickname and rank as the lobby user info.
        int partyIndex = (int)MenuController.Instance.MultiplayPartyIndex;
        _proxy = new SG2.UserProxy();
        _party = new UserPartyProxy();
        _leaderProxy = _party.GetLeaderUserCharacterFromPartyIndex(partyIndex);

        RoomPlayerParty call_user_party = _lobbyManager.CreateRoomPlayerParty(_proxy, _party, partyIndex);
        string party_json = _lobbyManager.SerializeRoomPlayerParty(call_user_party);

        _syncUserInfo = new SyncMatchingUserinfo(
            _proxy.userId,
            _proxy.nickName,
            (int)_proxy.rank,
            partyIndex,
            party_json
            );

        _lobbyManager.ConnectLobby(_syncUserInfo);
    }

    void SearchRooms()
    {
        // Marked SEARCHING before the request, so the update button ignores presses until the
        // cells are rebuilt.
        searchRoomState = SearchRoomState.SEARCHING;
        _lobbyManager.SearchRooms(new RealTimeNetworkBase.RealTimeNetworkHandler(OnCompleteSearchRooms));
    }

    protected override void InitializeGrid()
    {
        // Set before the base setup so it applies when the grid is created.
        _grid.showScrollBars = UISimpleGrid.ShowCondition.WhenDragging;
        base.InitializeGrid();
    }


    /// <summary>
    /// Runs as an iterator, building one row per searched room as the grid pulls cells. The state
    /// goes back to READY only when the whole sequence has been read, including the case of no
    /// manager or an empty result.
    /// </summary>
    protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
    {
        if (_lobbyManager != null)
        {
            // Roomを更新
            var rooms = _lobbyManager.SearchedRoomResultData;
            if (rooms != null && rooms.Count > 0)
            {
                foreach (SearchedRoomData room in rooms)
                {
						Debug.Log("SearchedRoomData leaderCharacterId"+room.leaderCharacterId);
                    // 行作成
                    GameObject   go = NGUIUtils.InstantiateFarAway( roomInfoRowPrefab, t, null);
                    Transform    trans = go.transform;

                    UISimpleGridCell   cell = go.GetComponent< UISimpleGridCell>();
                    RoomInfoRow rinfo = go.GetComponent<RoomInfoRow>();

                    // Dungeon and quest are looked up in master data by the ids the room carries.
                    var dungeon = SG2Instance.Master.Data.dungeons[(uint)room.dungeonId];
                    var quest = dungeon.quests[(uint)room.questId];

                    rinfo.Load(_lobbyManager, dungeon, quest, new SimpleButton.OnPressHandler(OnRoomPressed));
                    rinfo.SetThumb((uint)room.leaderCharacterId, (uint)room.leaderLevel, (uint)room.leaderSkillLevel);
                    rinfo.SetUserParam(room.ownerNickName, room.ownerRank);
                    rinfo.SetRoomInfo(room.playerCount, room.maxPlayer, room.comment);
                    rinfo.SetSearchedRoomData(room);

                    rinfo.SetRecomendType();

                    // leaderUserCharacterId arrives as a string and must hold a decimal number for
                    // uint.Parse to succeed.
                    rinfo.SetThumbnailPressEventForMultiPlay(room.ownerUserId,uint.Parse(room.leaderUserCharacterId), null);

                    yield return cell;
                }
            }
        }
        searchRoomState = SearchRoomState.READY;
    }

    //--- press ----------------------------------------
    public void OnUpdatePressed(bool isDown, SimpleButton button)
    {
        if ((isDown == false) && (this.enabled))
        {
            //再検索
            if(searchRoomState == SearchRoomState.READY) SearchRooms();
        }
    }

    public void OnInvitePressed(bool isDown, SimpleButton button)
    {
        if ((isDown == false) && (this.enabled))
        {
            //合言葉入力
            var unitedFrontCodeInput = (UnitedFrontCodeInputPopup)ScreenController.Instance.CreateTopPopup(this.unitedFrontCodeInputPopup, true);
            unitedFrontCodeInput.Load();
            unitedFrontCodeInput.SetOnPressParticipationButton(SearchRoom);
            unitedFrontCodeInput.Show();
        }
    }

    /// <summary>
    /// Sends the entered code to the find-room API. On success it stores the returned room id and
    /// runs quest validation, whose callback OnDidQuestValidate then joins by invite. On an error
    /// nothing more happens here.
    /// </summary>
    protected void SearchRoom(UnitedFrontCodeInputPopup popup, bool isDown, SimpleButton button)
    {
        string shareId = popup.GetUnitedFrontCode();

        // 合言葉で部屋検索
        var request = new SG2.MultiPlayFindRoomRequest();
        request.shareId = popup.GetUnitedFrontCode();
        var api = new SG2.MultiPlayFindRoomAPI(request);
        ScreenController.Instance.ExecuteClientAPI(api
                                                        , "multiplay_room_find"
                                                        , (SG2.APIError error) => {

                                                            if (error != null) return true;
                                                            findingRoomId = api.Response.roomId;
                                                            MultiPlayPartySelectScreen.CallMultiPlayQuestValidateAPI(findingRoomId, MatchingManager.GetPlayerCategory(false), OnDidQuestValidate);
                                                            return true;

                                                        }
                                                        , MultiPlayFindRoomAPIErrorDialogTypeHandler
                                                        , true
                                                        , false);
    }

    protected void GetJoinRoomFunction(string roomId)
    {
        // Recorded before the join so a failure shows the invite-specific error.
        executeMode = ExecuteMode.INVITE_JOIN;
        _lobbyManager.JoinRoomInvite(roomId);
    }

    protected ScreenController.APIErrorDialogType MultiPlayFindRoomAPIErrorDialogTypeHandler(SG2.APIError error, string context)
    {
        // Codes not listed keep CANCEL_RETRY; for example "not_found" gives a plain OK dialog and
        // "connection" offers RETRY.
        var retval = ScreenController.APIErrorDialogType.CANCEL_RETRY;

        switch (error.Code)
        {
            case "system_timeout":
            case "system_failure":
            case "unspecified":
                retval = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                break;

            case "not_found":
            case "account_invalid":
            case "syntax_invalid":
                retval = ScreenController.APIErrorDialogType.OK;
                break;

            case "internet_unreachable":
            case "connection":
            case "response_read":
            case "response_parse":
                retval = ScreenController.APIErrorDialogType.RETRY;
                break;
        };

        return retval;
    }

    protected bool OnDidQuestValidate(SG2.APIError error)
    {
        // Runs after quest validation; on an error no join is attempted.
        if (error != null) return true;

        GetJoinRoomFunction(findingRoomId);
        return true;
    }

    public void OnQuickMatchPressed(bool isDown, SimpleButton button)
    {
        if ((isDown == false) && (this.enabled))
        {
            ShowQuickMatchPopup();
        }
    }

    public void OnRoomPressed(bool isDown, SimpleButton button)
    {
        if ((isDown == false) && (this.enabled))
        {
            // Presses are ignored unless the peer is in the joined-lobby state.
            if (_lobbyManager.NetworkDetailState != PeerState.JoinedLobby) 
            {
                return;
            }

            // The row is found from the pressed button's parent, so the button must be a direct
            // child of the RoomInfoRow object.
            RoomInfoRow roomInfoRow = button.transform.parent.gameObject.GetComponent<RoomInfoRow>();
            if (roomInfoRow == null) return;

            SearchedRoomData searchedRoomData = roomInfoRow.RoomData;

            // The screen is disabled while the confirm popup is open; each popup button enables it
            // again.
            base.enabled = false;
            ShowConfirmPopup(searchedRoomData);
        }
    }


    #region - Popup -

    protected void ShowConfirmPopup(SearchedRoomData room)
    {
        // The room owner's nickname is passed as the message parameter.
        var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup("multiplay.join_confirm_title", "multiplay.join_confirm", null, new string[] { room.ownerNickName });

        popup.SetupLeftButton("no_", (bool isDown, SimpleButton button) => {
            if (isDown == false && popup.enabled) {
                popup.Close();

                // エラーを表示しないようにenabled有効に戻す
                base.enabled = true;
            }
        });

        popup.SetupRightButton("yes_", (bool isDown, SimpleButton button) => {
            if (isDown == false && popup.enabled) {
                popup.Close();

                // The room is stored before validation because JoinRoom reads it later. The room's
                // name serves as the room id for validation.
                targetRoomData = room;
                MultiPlayPartySelectScreen.CallMultiPlayQuestValidateAPI(room.name, MatchingManager.GetPlayerCategory(false),  JoinRoom);

                // エラーを表示しないようにenabled有効に戻す
                base.enabled = true;
            }
        });

        popup.Show();
    }

    protected bool JoinRoom(SG2.APIError error)
    {
        if (error != null) return true;

        // Select mode is set before the join so a failure is reported as a normal join error.
        executeMode = ExecuteMode.SELECT_JOIN;
        _lobbyManager.JoinRoom(targetRoomData);

        return true;
    }

    protected void ShowQuickMatchPopup()
    {
        var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup("multiplay.join_quick_title", "multiplay.join_quick", null, null);

        popup.SetupLeftButton("no_", (bool isDown, SimpleButton button) => {
            if (isDown == false && popup.enabled) {
                popup.Close();
                
                // エラーを表示しないようにenabled有効に戻す
                base.enabled = true;
            }
        });

        popup.SetupRightButton("yes_", (bool isDown, SimpleButton button) => {
            if (isDown == false && popup.enabled)
            {
                popup.Close();

            // No validation step here; the manager joins a random room.
            executeMode = ExecuteMode.QUICK_JOIN;
                _lobbyManager.JoinRoomQuickMatch();

                // エラーを表示しないようにenabled有効に戻す
                base.enabled = true;
            }
        });

        popup.Show();
    }

    #endregion - Popup -

    // -------------------------------------------------- //
    // callback
    // -------------------------------------------------- //
    private void OnCompleteSearchRooms()
    {
        Debug.Log("OnCompleteSearchRooms");
        // Rebuilds the grid through the base method directly, which pulls BuildCells again from
        // the new results.
        searchRoomState = SearchRoomState.BUILD_CELL;    // 部屋検索結果を受け取りセル作成できる状態にする
        base.InitializeGrid();
    }
    private void _OnJoinedLobby()
    {
        // Each time the lobby is joined, a search starts.
        SearchRooms();
    }
    private void _OnJoinedRoom()
    {
        // The pushed screen is loaded as soon as it is created.
        MenuController.Instance.PushScreen(matchingRoomPrefab,(SimpleScreen screen) => { 

            MatchingRoomScreen matchingRoomScreen = (MatchingRoomScreen)screen;
            matchingRoomScreen.Load();
        });
    }

    private void _OnDisconnectError(RealTimeNetworkErrorInfo errorInfo)
    {
        Dbg.Error("####### [RoomSearch]OnDisconnectError ####");
    }

    private void _OnPhotonJoinRoomFailed(RealTimeNetworkErrorInfo errorInfo)
    {
        Dbg.Error("####### [RoomSearch]_OnPhotonJoinRoomFailed ####");
        // For an invite join the error is replaced with a fixed code and an invite-specific
        // message key; other modes show the error as received.
        if (executeMode == ExecuteMode.INVITE_JOIN)
        {
            errorInfo = new RealTimeNetworkErrorInfo(1203, "multiplay_error.join_invite");
        }
        ShowNetworkErrorPopup(errorInfo,OnRoomJoinErrorComfirmed);
    }

    private void _OnPhotonRandomJoinFailed(RealTimeNetworkErrorInfo errorInfo)
    {
        Dbg.Error("####### [RoomSearch]_OnPhotonRandomJoinFailed ####");
        if (executeMode == ExecuteMode.INVITE_JOIN)
        {
            errorInfo = new RealTimeNetworkErrorInfo(1203, "multiplay_error.join_invite");
        }
        ShowNetworkErrorPopup(errorInfo, OnRoomJoinErrorComfirmed);
    }
    protected void OnRoomJoinErrorComfirmed(bool isDown, SimpleButton button)
    {
        // After the error is confirmed, the list is searched again, but only while still
        // connected.
        if (_lobbyManager.IsConnect)
        {
            SearchRooms();
        }
    }



    protected void ShowNetworkErrorPopup(RealTimeNetworkErrorInfo errorInfo,SimpleButton.OnPressHandler callback)
    {
        ScreenController.Instance.ShowMultiPlayErrorPopup(errorInfo, callback);
    }

}
