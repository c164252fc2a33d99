/*
 * Shows a multiplayer matching room: five player rows, the owner's buttons, the invite password,
 * and a sub-leader selection popup. The rows and popup are kept in step with a shared room
 * property holding party JSON and with per-player "multiPlayState" values read as bit flags
 * through MatchingManager. Load must run first, because it stores the manager, hooks the room
 * callbacks and builds the rows. After that, the Photon callbacks drive refreshes and state
 * changes. A quest start runs in this order: the owner sets flag 8, members copy it, a coroutine
 * waits for everyone, StartQuest calls the server API and stores the participation data, resources
 * download, and the "Quest" scene loads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MatchingRoomMenu : MonoConstructable
{
    /// <summary>
    /// Seconds, after the last room property change, before the update message may appear for a
    /// user who is not in the party.
    /// </summary>
    private const float ROOM_UPDATE_MESSAGE_DISPLAY_TIME = 3;
    /// <summary>
    /// Fixed number of row objects; party entries are drawn into rows by index.
    /// </summary>
    private const int PARTY_PLAYER_NUMBER = 5;

    public enum PlayerType
    {
        Owner,
        Guest,
        Recruitment,
    }

    [SerializeField]
    protected GameObject ownerInfoPrefab;
    [SerializeField]
    protected GameObject playerInfoPrefab;
    [SerializeField]
    protected GameObject memberRootObject;

    [SerializeField]
    protected float rowInterval;
    [SerializeField]
    protected float rowPositionX;

    [SerializeField]
    protected SimpleButton btnKickoff;
    [SerializeField]
    protected SimpleButton btnDissolution;
    [SerializeField]
    protected GameObject multiBattleCode;
    [SerializeField]
    protected GameObject matchingInfoUpdatePrefab;

    /// <summary>
    /// Created once in the first Load and reused on later calls; index 0 is the larger first row.
    /// </summary>
    protected GameObject[] playerInfos = null;

    public GameObject inviteRoot;
    public SimpleButton btnReadyOk;
    public SimpleButton btnReadyCancel;
    public SimpleButton btnGoQuest;
    public SimpleButton.OnPressHandler OnScreenBack = null;

    private MatchingManager _matchingManager;

    bool allCompleted = false;

    public SimpleButton BtnDissolution { get { return btnDissolution; } }

    public GameObject selLeaderSkillPopupPrefab;
    protected SelectLeaderSkillPopup subLeaderPopup;
    /// <summary>
    /// Time.time of the last room property change; Load resets it to 0, so an absent user sees the
    /// message almost at once.
    /// </summary>
    protected float roomPropatiesUpdateTime;
    /// <summary>
    /// Created on first need, then only shown or hidden again.
    /// </summary>
    protected GameObject updateMessageObject;
    static readonly Dictionary<string, int> avl = new Dictionary<string, int>();

	/// <summary>
	/// Each frame, reads the party JSON; if it is missing, nothing is done.
	/// </summary>
	void Update()
	{
		string partyJson = (string)_matchingManager.GetRoomCustomProperty("partyInfo");
		if(partyJson == null)
		{
			return;
		}
		
		RoomParty[] roomPartiesNull = _matchingManager.DeserializeRoomParty(partyJson);
		
		bool isIn = false;
		if(roomPartiesNull != null)
		{
			foreach(var room in roomPartiesNull)
			{
				if(room.uid == SG2Instance.User.Data.registry.userId)
				{
					isIn = true;
					break;
				}
			}
		}
		
		
		// Example: a change at t=10 leaves the message hidden until t is over 13; it appears only
		// while the local user id is in no party entry.
		if(Time.time - MatchingRoomMenu.ROOM_UPDATE_MESSAGE_DISPLAY_TIME > roomPropatiesUpdateTime && !isIn)
		{
			if(updateMessageObject == null)
			{
				Transform orgMsgTransform = matchingInfoUpdatePrefab.transform;
				updateMessageObject = NGUIUtils.InstantiateFarAway(matchingInfoUpdatePrefab, _transform);
				updateMessageObject.transform.localPosition = new Vector3(0, 0, orgMsgTransform.localPosition.z);
			}
			else
			{
				updateMessageObject.SetActive(true);	
			}
		}

	}
	/// <summary>
	/// Registering the callbacks here replaces any handlers set earlier on the same manager.
	/// </summary>
	public void Load(MatchingManager matchingManager)
	{
        allCompleted = false;

        _matchingManager = matchingManager;

        _matchingManager.onPhotonCustomRoomPropertiesChanged = new RealTimeNetworkBase.RealTimeNetworkHandler(_OnPhotonCustomRoomPropertiesChanged);
        _matchingManager.onPhotonPlayerPropertiesChanged = new RealTimeNetworkBase.RealTimeNetworkPlayerHandler(_OnPhotonPlayerPropertiesChanged);
        _matchingManager.onPhotonPlayerConnected = new RealTimeNetworkBase.RealTimeNetworkPlayerHandler(_OnPhotonPlayerConnected);
        _matchingManager.onPhotonPlayerDisconnected = new RealTimeNetworkBase.RealTimeNetworkPlayerHandler(_OnPhotonPlayerDisconnected);
        _matchingManager.onLeftRoom = new RealTimeNetworkBase.RealTimeNetworkHandler(_OnLeftRoom);

        // Rows stack downward. Each row after the first moves down half its Background y-scale,
        // and every row then adds the other half plus rowInterval. Example: scale 100 and interval
        // 10 put rows at 0, -110, -220.
        if (playerInfos == null)
        {
            playerInfos = new GameObject[PARTY_PLAYER_NUMBER];
            float posy = 0;

			for(int i = 0; i < PARTY_PLAYER_NUMBER; ++i)
			{
				playerInfos[i] = NGUIUtils.InstantiateFarAway(playerInfoPrefab, memberRootObject.transform);
				
				Transform childFrame = playerInfos[i].transform.Find("Background");
				
				if(i > 0)
				{
					posy -= childFrame.localScale.y * 0.5f;
				}
				
				playerInfos[i].transform.localPosition = new Vector3(rowPositionX, posy, 0);

                if (i == 0)
                {
                    MatchingPlayerRow row = playerInfos[i].GetComponent<MatchingPlayerRow>();

                    row.SetBackgroundHight(160f);
                    row.SetThumbnailScale(1f, 1f, 1f);
                    row.SetThumbnailAnchorPositionX(63f);
                }

				posy -= childFrame.localScale.y * 0.5f + rowInterval;
			}
        }

		UpdateActionButton();

		UpdateInviteMode();

        // The master lays out the parties with UpdateRoomParties. Guests only redraw from the room
        // property already present.
        if (PhotonNetwork.isMasterClient)
        {
			btnKickoff.OnPressDelegate = new SimpleButton.OnPressHandler(OnSelectLeaderSkillPopup);

			_matchingManager.UpdateRoomParties();
        }
        else
        {
            UpdatePartyList();
        }

        roomPropatiesUpdateTime = 0f;

		// A guest joining while the master's state has flag 256 opens the sub-leader popup at
		// once.
		if(_matchingManager.IsMaster == false)
		{
			int state = (int)_matchingManager.GetPlayerCustomProperty(PhotonNetwork.masterClient, "multiPlayState");
			if(_matchingManager.CheckMultiPlayState(state, 256))
			{
				if(subLeaderPopup == null)
				{
					ShowSubLeaderPopup();
				}
			}
		}
	}
	
    /// <summary>
    /// Owner buttons are visible only to the master. Kickoff is enabled, at full panel alpha, only
    /// while the room has more than one player; otherwise it is dimmed to 0.5.
    /// </summary>
    public void UpdateActionButton()
    {
		if (_matchingManager.IsMaster)
		{
			btnKickoff.transform.parent.gameObject.SetActive(true);
            btnDissolution.transform.parent.gameObject.SetActive(true);
			UIPanel panel = btnKickoff.transform.parent.GetComponent<UIPanel> ();
			if ( panel!=null)
			{
				if ( _matchingManager.MyRoom.playerCount > 1)
				{
					btnKickoff.enabled = true;
					panel.alpha = 1f;
				}
				else
				{
					btnKickoff.enabled = false;
					panel.alpha = 0.5f;
				}
			}
		}
		else
		{
            btnKickoff.transform.parent.gameObject.SetActive(false);
            btnDissolution.transform.parent.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// 招待モードの時は、ルームパスワードを表示する.
	/// </summary>
	private void UpdateInviteMode()
	{
		// The property is stored as an int and cast to the mode enum. In FRIEND mode the password
		// string is written into the "Number" label under inviteRoot.
		LobbyManager.MatchingMode matchingMode = (LobbyManager.MatchingMode)((int)_matchingManager.GetRoomCustomProperty("matchingMode"));
		/// 招待専用モードチェック.
		if (matchingMode == LobbyManager.MatchingMode.FRIEND)
		{
			string matchingPassword = (string)_matchingManager.GetRoomCustomProperty("password");
			inviteRoot.SetActive(true);
            UISysFontLabel invitePasswordLabel = inviteRoot.transform.FindChild("Number").GetComponent<UISysFontLabel>();
			invitePasswordLabel.Text = matchingPassword;
		}
		else
		{
            multiBattleCode.SetActive(false);
            inviteRoot.SetActive(false);
		}
	}

    /// <summary>
    /// Redraws each row from the party JSON. Rows are filled in party order, and rows past the end
    /// are set empty. This returns early when the manager reports no player.
    /// </summary>
    protected void UpdatePartyList()
    {
        _matchingManager.UpdateMemberSyncInfo();

        if (!_matchingManager.IsExistsPlayer())
        {
            return;
        }

        string not_leaderSkill = I18nInstance.Translate("menu.character_info.not_leaderskill");
        string not_leader = I18nInstance.Translate("menu.character_info.not_leader");

        string partyJson = (string)_matchingManager.GetRoomCustomProperty("partyInfo");
        RoomParty[] roomParties = _matchingManager.DeserializeRoomParty(partyJson);
        var i = 0;

        // Tracks uids already drawn, so the first entry of a user is shown normally and later ones
        // are dimmed. Example: uids A, A, B give row 1 alpha 0.75 and a Recruitment background.
        Dictionary<string, int> flags = new Dictionary<string, int>();
        for(i = 0; i < roomParties.Length; i++)
        {

            RoomParty room = roomParties[i];
            MatchingPlayerRow info = playerInfos[i].GetComponent<MatchingPlayerRow>();

            // 空データの状態なら加入者募集行
            if (string.IsNullOrEmpty(room.uid))
            {
                info.SetThumb((SG2.UserCharacterProxy)null, null);
                info.SetEmpty(false);
                info.SetBackgroundSprite(PlayerType.Recruitment);
                info.SetIndexSprite(_matchingManager.GetPlayerIndexTextureName(room.uid), false);
                continue;
            }

			SyncMatchingUserinfo userinfo = _matchingManager.GetUserSyncInfo(room.uid);

			string syncNickName = string.Empty;
			int multiPlayState = 0;

			info.SetEmpty(true);
			info.ResetThumb();

			bool notExistsFlags = (flags.ContainsKey(room.uid) == false);

			if (notExistsFlags == true)
			{
				info.ThumbPressedColor = 0.8f;
				info.ThumbailAlpha = 1.0f;

				// The Owner background needs sync info whose Photon player is the master client.
				// Without sync info the row falls back to Guest.
				if (userinfo != null && userinfo.photonPlayer.isMasterClient == true)
				{
					info.SetBackgroundSprite(PlayerType.Owner);
				}
				else
				{
					info.SetBackgroundSprite(PlayerType.Guest);
				}
			}
			else
			{
				info.ThumbPressedColor = 0.6f;
				info.ThumbailAlpha = 0.75f;
				info.SetBackgroundSprite(PlayerType.Recruitment);
			}

			info.SetIndexSprite(_matchingManager.GetPlayerIndexTextureName(room.uid), true);
			info.SetThumb((uint)room.cid, (uint)room.plv, (uint)room.slv, null);
			string uidStr = room.uid;
			// uint.Parse throws if ucid is not a number.
			info.SetThumbnailPressEventForMultiPlay(uidStr, uint.Parse(room.ucid), _matchingManager);
			int rank = room.rank;
			info.UpdateRank((uint)rank);


			if(userinfo != null)
			{
                syncNickName = userinfo.userName;
				multiPlayState = userinfo.multiPlayState;

				// For a repeated uid, SetEmpty(false) is applied to the row, and the name is
				// written only on a user's first entry.
				if (notExistsFlags == false)
				{
					info.SetEmpty(false);
				}
				else
				{
					info.UpdatePlayerName(syncNickName);
				}
			}
			else
			{
				// Without sync info, the ready state and nickname are cleared.
				info.UpdateReadyState(false);
				info.UpdateNickName(string.Empty);
			}

            if (notExistsFlags == true)
            {
                flags.Add(room.uid, 1);
            }
		}

        for (; i < playerInfos.Length; i++)
        {
            GameObject playerInfoElement = playerInfos[i];
            
            MatchingPlayerRow info = playerInfoElement.GetComponent<MatchingPlayerRow>();
            info.SetEmpty(false);
        }


    }

    /// <summary>
    /// Does nothing unless the popup is open. If the master is left alone, and the master client
    /// has not switched, it closes the popup, tells the user there is no guest, and cancels the
    /// selection. Otherwise it refreshes the popup's party list.
    /// </summary>
    protected void UpdateSubLeaderList()
	{
		if(subLeaderPopup != null)
		{
			string partyJson = (string)_matchingManager.GetRoomCustomProperty("partyInfo");
			RoomParty[] roomParties = _matchingManager.DeserializeRoomParty(partyJson);

			if(_matchingManager.MyRoom.playerCount == 1 && _matchingManager.IsMaster == true && _matchingManager.IsSwitchMasterClient == false)
			{
				subLeaderPopup.Close();
				
				SimpleMessagePopup cancelPopup = ScreenController.Instance.CreateSimpleMessagePopup("multiplay_error.not_exists_guest_user");
				cancelPopup.SetupMiddleButton("ok", (isDown, button)=>
					 {
                		if (!isDown && cancelPopup.enabled)
                		{
                            cancelPopup.Close();
                        }
            		});
				
				cancelPopup.Show();
				
				_matchingManager.SetSelectSubLeaderCancel();
			}
			else
			{
				subLeaderPopup.UpdatePartyList(roomParties);
			}
        }
    }

    /// <summary>
    /// Both ready handlers act on release, and only while this component is enabled.
    /// </summary>
    protected void OnReadyOKPressed(bool isDown, SimpleButton btn)
    {
        if (!isDown && enabled)
        {
			_matchingManager.SetReadyOK();
        }
    }

    protected void OnReadyCancelPressed(bool isDown, SimpleButton btn)
    {
        if (!isDown && enabled)
        {
			_matchingManager.SetReadyCancel();
        }
    }

    /// <summary>
    /// Master only. On release with more than one player, starts the quest only if the master's own
    /// state lacks flag 8, so a repeated press does not start it again.
    /// </summary>
    protected void OnGoQuestPressed(bool isDown, SimpleButton btn)
    {
		if(_matchingManager.IsMaster == false)
		{
			return;
		}
		
        if (!isDown && enabled)
        {
       		if (_matchingManager.MyRoom.playerCount > 1)
			{
				if (!_matchingManager.CheckMultiPlayState(_matchingManager.MyMultiplayState, 8))
				{
                   	_matchingManager.SetQuestStartForMaster();
					StartCoroutine(WaitiQuestStart());
				}
			}
        }
    }

    /// <summary>
    /// This handler is given to the kickoff button in Load for the master.
    /// </summary>
    protected void OnSelectLeaderSkillPopup(bool isDown, SimpleButton button)
    {
		if(_matchingManager.IsMaster == false)
		{
			return;
		}
		
        if (!isDown && enabled)
        {
			ShowSubLeaderPopup();
        }
   }

	/// <summary>
	/// At most one popup exists at a time. Its kickoff button goes to OnGoQuestPressed, and
	/// SetSelectSubLeader is called before the popup is shown.
	/// </summary>
	protected void ShowSubLeaderPopup()
	{
		if(subLeaderPopup != null)
		{
			return;
		}
		
		string partyJson = (string)_matchingManager.GetRoomCustomProperty("partyInfo");
		RoomParty[] roomParties = _matchingManager.DeserializeRoomParty(partyJson);

		subLeaderPopup = (SelectLeaderSkillPopup)ScreenController.Instance.CreateTopPopup(selLeaderSkillPopupPrefab, true);
		subLeaderPopup.InitializePopup(roomParties, _matchingManager, _matchingManager.IsMaster);
		subLeaderPopup.OnKickOffButtonPressed(OnGoQuestPressed);
		_matchingManager.SetSelectSubLeader();
		subLeaderPopup.Show();
	}

    /// <summary>
    /// Stamping the time and hiding the message restarts the wait that Update uses.
    /// </summary>
    protected void _OnPhotonCustomRoomPropertiesChanged()
    {
        roomPropatiesUpdateTime = Time.time;
        if(updateMessageObject != null)
        {
            updateMessageObject.SetActive(false);
        }
        
        UpdatePartyList();

        if (_matchingManager.IsMaster == false && subLeaderPopup != null)
        {
            subLeaderPopup.UpdateMemberCellsPosition(_matchingManager.GetSubLeaderIndex());
        }
        
        // A guest looks for the party entry whose player is master client; if that player's state
        // has flag 256, the popup opens. The scan stops at that entry.
        if(_matchingManager.IsMaster == false)
        {
            string partyJson = (string)_matchingManager.GetRoomCustomProperty("partyInfo");
            RoomParty[] roomParties = _matchingManager.DeserializeRoomParty(partyJson);
            
            // GetUserSyncInfo is used without a null check here, unlike in UpdatePartyList.
            foreach(var room in roomParties)
            {
                SyncMatchingUserinfo userinfo = _matchingManager.GetUserSyncInfo(room.uid);
                PhotonPlayer photonPlayer = userinfo.photonPlayer;
                
                // Master client が対象の場合.
                if (photonPlayer.isMasterClient && !_matchingManager.IsMaster)
                {
                    int state = (int)_matchingManager.GetPlayerCustomProperty(photonPlayer, "multiPlayState");
                    
                    // サブ オーナー選出.
                    if (_matchingManager.CheckMultiPlayState(state, 256) == true)
                    {
                        if (subLeaderPopup == null)
                        {
                            ShowSubLeaderPopup();
                        }
                        
                        break;
                    }
                }
            }
        }
        
        /// サブリーダー選択プロパティーのリストを更新.
        UpdateSubLeaderList();
    }

    /// <summary>
    /// Runs for every player property change. It refreshes the buttons and rows first, then returns
    /// if no player exists.
    /// </summary>
    protected void _OnPhotonPlayerPropertiesChanged(PhotonPlayer player)
	{
		UpdateActionButton();
		UpdatePartyList();
        
		if (!_matchingManager.IsExistsPlayer())
		{
			return;
		}

		// On a guest, a master state with flag 8 starts the member side once, while the guest's
		// own state lacks flag 8. A master state with flag 256 opens or refreshes the popup;
		// without it, any open popup is closed.
		if (player.isMasterClient == true && _matchingManager.IsMaster == false)
		{
			int multiPlayState = (int)_matchingManager.GetPlayerCustomProperty(player, "multiPlayState");
			if (_matchingManager.CheckMultiPlayState(multiPlayState, 8) == true)
			{
				if(_matchingManager.CheckMultiPlayState(_matchingManager.MyMultiplayState, 8) == false)
				{
					_matchingManager.SetQuestStartForMember();
					StartCoroutine(WaitiQuestStart());
				}
			}

			if(_matchingManager.CheckMultiPlayState(multiPlayState, 256) == true)
			{
				ShowSubLeaderPopup();
				UpdateSubLeaderList();
			}
			else if(subLeaderPopup != null)
			{
				subLeaderPopup.CloseSubLeaderPopup();
			}
		}

		int state1 = (int)_matchingManager.GetPlayerCustomProperty(player, "multiPlayState");
		// On the master, a player whose state has flag 1048576 but not 2097152 is marked with
		// SetKicked, and the parties are rebuilt.
		if (_matchingManager.IsMaster == true && _matchingManager.CheckMultiPlayState(state1, 1048576) == true)
        {
   			if (_matchingManager.CheckMultiPlayState(state1, 2097152) == false)
   			{
                 _matchingManager.SetKicked(player);
                 _matchingManager.UpdateRoomParties();
       		}
        }
    }

    /// <summary>
    /// Passes the seconds waited to the manager each frame until it reports that all members
    /// started. It then starts the quest if still in the room, or goes back.
    /// </summary>
    protected IEnumerator WaitiQuestStart()
    {
        float elapsed = 0f;
        while (!_matchingManager.CheckAllMemberQuestStart(elapsed))
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        if (_matchingManager.IsConnectRoom)
        {
            StartQuest(null, OnStartQuest);
        }
        else
        {
            ScreenBack();
        }
    }
 
    /// <summary>
    /// Connect and disconnect both rebuild the parties on the master, and both refresh the buttons
    /// because kickoff depends on the player count.
    /// </summary>
    protected void _OnPhotonPlayerConnected(PhotonPlayer player)
    {
		if(PhotonNetwork.isMasterClient == true)
		{
			_matchingManager.UpdateRoomParties();
		}
		else
		{
        }
		
		UpdateActionButton();
    }

    protected void _OnLeftRoom()
    {
        // The value 3145728 is the sum of 1048576 and 2097152. When the check passes, a popup
        // appears, and its OK button closes it and leaves the screen.
        if (_matchingManager.CheckMultiPlayState(_matchingManager.MyMultiplayState, 3145728))
        {
            SimpleMessagePopup kickPopup = ScreenController.Instance.CreateSimpleMessagePopup("multiplay_error.connect_fail_room");
            
            SimpleButton.OnPressHandler handler = (isDown, button) =>
            {
                if (!isDown)
                {
                    if (kickPopup.enabled)
                    {
                        kickPopup.Close();
                        ScreenBack();
                    }
                }
            };
            
            kickPopup.SetupMiddleButton("ok", handler);
            kickPopup.Show();
        }
    }
 
    protected void _OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
		if(PhotonNetwork.isMasterClient == true)
		{
			_matchingManager.UpdateRoomParties();
		}
		else
		{
		}
		
		UpdateActionButton();
    }


	/// <summary>
	/// Builds per-member arrays, calls the quest start API, and on success stores a participation
	/// record and downloads its resources. The callback receives the API error or the resource
	/// error. After the fail-safe download it receives (null, null).
	/// </summary>
	public void StartQuest(SG2.UserCurrentQuestParticipationData participation, MenuController.OnStartQuestHandler callback)
    {
		MenuController menuController = MenuController.Instance;

		SG2.QuestStartDetailInfo questInfo = _matchingManager.GetQuestStartInfo();
        RoomParty[] roomParties = _matchingManager.GetPartyMember();
        List<string> memberList = new List<string>();
        int j = 0;
        // Arrays are filled once per distinct uid, then cut to the j players found. Example: 3 rows
        // for 2 users fill indexes 0 and 1 and keep those two.
        string[] multiplayUserIds = new string[roomParties.Length];
        string[] multiplayNicknames = new string[roomParties.Length];
        uint[] multiplayUserRanks = new uint[roomParties.Length];
        int[] multiplayCharacterIds = new int[roomParties.Length];
        int[] multiplayCharacterLevels = new int[roomParties.Length];
        int[] multiplayCharacterSkillLevels = new int[roomParties.Length];
        uint[] multiplayUserCharacterIds = new uint[roomParties.Length];

        // Each distinct uid fills one slot in party order, and the arrays are then cut to the
        // count found.
        foreach (RoomParty room in roomParties)
        {
            if (!memberList.Contains(room.uid))
            {
				SyncMatchingUserinfo userinfo = _matchingManager.GetUserSyncInfo(room.uid);
                multiplayUserIds[j] = userinfo.userId;
                multiplayNicknames[j] = userinfo.userName;
                multiplayUserRanks[j] = (uint)userinfo.rank;
                multiplayCharacterIds[j] = room.cid;
                multiplayCharacterLevels[j] = room.plv;
                multiplayCharacterSkillLevels[j] = room.slv;
                multiplayUserCharacterIds[j] = uint.Parse(room.ucid);
                memberList.Add(room.uid);
                j++;
            }
        }
        Array.Resize(ref multiplayUserIds, j);
        Array.Resize(ref multiplayNicknames, j);
        Array.Resize(ref multiplayUserRanks, j);
        Array.Resize(ref multiplayCharacterIds, j);
        Array.Resize(ref multiplayCharacterLevels, j);
        Array.Resize(ref multiplayCharacterSkillLevels, j);
        Array.Resize(ref multiplayUserCharacterIds, j);
        
        // request用のユーザーキャラIDを取得.
        uint characterId = 0;

        // The local user's first entry supplies characterId. If ucid cannot be parsed, the error
        // is logged and characterId stays 0.
        foreach (RoomParty room in roomParties)
		{
			if (room.uid == SG2Instance.User.Data.registry.userId)
			{
                try
                {
                    characterId = uint.Parse(room.ucid);
                }
                catch (Exception)
                {
                    Dbg.Error(string.Format("[MatchingRoomMenu] Invalid Character Used : userCharacterId = {0}", room.ucid));
                }
				break;
			}
		}

        SG2.MultiPlayQuestStartRequest request = new SG2.MultiPlayQuestStartRequest();
        request.dungeonId = questInfo.dungeonId;
        request.questId = questInfo.questId;
        request.roomId = _matchingManager.MyRoom.name;
        request.playerCategory = MatchingManager.GetPlayerCategory(PhotonNetwork.isMasterClient);
        request.characterId = characterId;
        // Only the master sends MultiplaySubmitToken; guests send 0, and the same value is copied
        // into participation.request.
        if (_matchingManager.IsMaster)
        {
            request.submitToken = MenuController.Instance.MultiplaySubmitToken;
        }
        else
        {
            request.submitToken = 0;
        }

        var multiPlayQuestStartAPI = new SG2.MultiPlayQuestStartAPI(request);
        ScreenController.Instance.ExecuteClientAPI(multiPlayQuestStartAPI, "quests_start", (apiError) =>
        {
            // エラーあり.
            if (apiError != null)
            {
                callback(apiError, null);
                return true;
            }

            // 接続してない場合終了.
            if (!_matchingManager.IsConnectRoom)
            {
                SimpleMessagePopup kickPopup = ScreenController.Instance.CreateSimpleMessagePopup("multiplay_error.connect_fail_room");
                
                SimpleButton.OnPressHandler handler = (isDown, button) =>
                {
                    if (!isDown)
                    {
                        if (kickPopup.enabled)
                        {
                            kickPopup.Close();
                            ScreenBack();
                        }
                    }
                };
                
                kickPopup.SetupMiddleButton("ok", handler);
                kickPopup.Show();
                
                return true;
            }

			if(participation == null)
			{
				participation = new SG2.UserCurrentQuestParticipationData();
			}

			// Starts from a new record when none is passed in. It combines quest info, the API
			// response and the member arrays, with stones, tickets and hunt points set to 0.
			participation.state = SG2.UserCurrentQuestParticipationState.Undecided;

			participation.multiplaySubmitToken	= multiPlayQuestStartAPI.Response.submitToken;

			participation.request = new SG2.UserQuestStartRequest();
			participation.request.dungeonId = questInfo.dungeonId;
			participation.request.questId = questInfo.questId;
			participation.request.submitToken = request.submitToken;
			participation.request.helperUserId = null;

			participation.response = new SG2.UserQuestStartResponse();
			var apiResp = multiPlayQuestStartAPI.Response;
			participation.response.dungeonEventId = questInfo.dungeonEventId;
			participation.response.battles = apiResp.battles;
			participation.response.stamina = apiResp.stamina;
			participation.response.coins = apiResp.coins;
			participation.response.stones = 0;
			participation.response.experiencePoints = apiResp.experiencePoints;
			participation.response.isFriendHelper = false;
			participation.response.score = apiResp.score;
			participation.response.friendPointsGrant = apiResp.friendPointsGrant;
			participation.response.tickets = 0;
			participation.response.huntPoints = 0;

            participation.multiplayUserIds = multiplayUserIds;
            participation.multiplayNicknames = multiplayNicknames;
            participation.multiplayUserRanks = multiplayUserRanks;
            participation.multiplayCharacterIds = multiplayCharacterIds;
            participation.multiplayCharacterLevels = multiplayCharacterLevels;
            participation.multiplayCharacterSkillLevels = multiplayCharacterSkillLevels;
            participation.multiplayUserCharacterIds = multiplayUserCharacterIds;
            participation.playerCategory = MatchingManager.GetPlayerCategory(PhotonNetwork.isMasterClient);
            participation.roomId = request.roomId;

			SG2.UserCurrentQuestParticipationDataUtilsMultyplay participationUtils = new SG2.UserCurrentQuestParticipationDataUtilsMultyplay(participation);
            participationUtils.InstantiateBattleState(_matchingManager);
            
            // ユーザーデータ更新.
            SG2Instance.User.UpdateData((prevData, curData, now) =>
            {
                curData.currentQuestParticipation = participation;
                
                return true;
            }, true);

            List<string> resourceIds = participationUtils.GetResourceIds();
            // ScreenBack and _OnAllDownloadCompleted are passed in. The last lambda handles a
            // resource error by closing the popup and reporting it. Otherwise it downloads the
            // fail-safe ids, reports the quest start, calls the callback with (null, null) and
            // marks this client's download complete.
            return menuController.MatchingDownloadResourcesWithPopup(resourceIds, roomParties, questInfo, _matchingManager, ScreenBack, _OnAllDownloadCompleted, (resourceError, downloadStates, popup) =>
            {
                // local リソース有りリソース無しチェック.
                if (resourceError != null)
                {
                    // Popup を閉じる.
                    if (popup != null)
                    {
                        popup.Close();
                    }

                    callback(null, resourceError);
                    return;
                }

                // WhenPermissionDeniedIgnore なリソース DL.
                List<string> failSafeIds = participationUtils.GetFailedSafeResourceIds();
                menuController.DownloadResources(failSafeIds, null, null, null, null, (resourceError_fs, downloadStates_fs) =>
                {
                    menuController.FiveRocksSendMultiPlayQuestStart(request.questId, request.dungeonId);
					
                    callback.Invoke(null, null);
                    popup.CompleteMyDownloaded();
                });
            });
        }, QuestsStartAPIErrorDialogTypeHandler, true, false);
    }

    /// <summary>
    /// Each listed error code, and any code not listed, maps to the OK dialog type.
    /// </summary>
    private ScreenController.APIErrorDialogType QuestsStartAPIErrorDialogTypeHandler(SG2.APIError error, string context)
    {
        ScreenController.APIErrorDialogType dialogType = ScreenController.APIErrorDialogType.OK;
        switch (error.Code)
        {
            case "system_timeout":
            case "system_failure":
            case "unspecified":
                dialogType = ScreenController.APIErrorDialogType.OK;
                break;
            case "status_invalid":
            case "self_found":
            case "stamina_insufficient":
            case "not_found":
            case "friend_points_limit":
            case "characters_limit":
            case "tickets_limit":
            case "allow_helper_restriction":
            case "syntax_invalid":
            case "invalid_npc_helper":
            case "min_user_rank_restriction":
            case "max_user_rank_restriction":
            case "min_character_rarity_restriction":
            case "max_character_rarity_restriction":
            case "character_weapon_type_restriction":
            case "account_invalid":
            case "gone":
            case "invalid_submit_token":
                dialogType = ScreenController.APIErrorDialogType.OK;
                break;
            case "internet_unreachable":
            case "connection":
            case "response_read":
            case "response_parse":
                dialogType = ScreenController.APIErrorDialogType.OK;
                break;
        }
        return dialogType;
    }

    /// <summary>
    /// After every download completes, the quest scene loads unless the popup reports a kick.
    /// </summary>
    protected void _OnAllDownloadCompleted( MatchingSyncDownloadPopup popup ) {
      if (popup.IsKick) {
        return;
      }
	    base.StartCoroutine (LoadQuestSceneDelayed (popup));
    }

	/// <summary>
	/// After one second, stops all sounds with the 1.5 argument, destroys the AGPManager object if
	/// it exists, and loads the "Quest" scene.
	/// </summary>
	protected IEnumerator LoadQuestSceneDelayed(MatchingSyncDownloadPopup popup)
	{
        yield return new WaitForSeconds(1f);

        // 演出の中断.
        SoundManager.Instance.UnloadAndStopAll(1.5f);
        
        if (AGPManager.Instance != null)
        {
            AGPManager.Instance.DestroyAGP();
        }

        // クエストシーンへ.
		Application.LoadLevel("Quest");
	}

	/// <summary>
	/// Acts only on failure: it leaves the room if still connected, then calls OnScreenBack.
	/// Success leaves the scene load to _OnAllDownloadCompleted.
	/// </summary>
	protected void OnStartQuest(SG2.APIError apiError, SG2.ClientResourceError resourceError)
	{
		var isFailed = apiError != null || resourceError != null;
		if (isFailed)
		{
            if (_matchingManager.IsConnect)
            {
                _matchingManager.LeaveRoom();
            }
            
            // メニューへ戻る.
            if (OnScreenBack != null)
            {
                (OnScreenBack as SimpleButton.OnPressHandler)(false, null);
            }
		}
	}

    /// <summary>
    /// OnScreenBack is called with (false, null), which the screen's back handlers treat as a
    /// release.
    /// </summary>
    protected void ScreenBack()
    {
        if (_matchingManager.IsConnect)
        {
            _matchingManager.LeaveRoom();
        }
        
        // メニューへ戻る.
        if (OnScreenBack != null)
        {
            (OnScreenBack as SimpleButton.OnPressHandler)(false, null);
        }
    }

	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus) {
			Debug.Log("applicationWillResignActive or onPause");
		} else  {
			Debug.Log("applicationDidBecomeActive or onResume");
		}
	}
}
