/*
 * Runs the matching phase of a Photon room. Each action writes the local player's multiPlayState
 * flag value, or a room custom property, with AddMultiPlayState and SubMultiPlayState. The Check
 * methods read every player's properties to decide whether the whole room is ready, has started
 * the quest or has finished downloading. UpdateRoomParties turns each player's published party
 * into the room's partyInfo slot list, which GetPartyMember and GetPlayerIndex read back.
 * Overridden Photon callbacks open or close the room as players come and go, then forward to the
 * public delegate fields.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ExitGames.Client.Photon;

/// <summary>
/// マッチング画面マネージャ
/// </summary>
public class MatchingManager : RealTimeNetworkBase
{
    /// <summary>
    /// Holds a quick-match switch and a matching mode. A new instance starts with quick match off
    /// and mode RANDOM.
    /// </summary>
    public class MultiPlayMatchingInfo
    {
        private bool isEnableQuickMatch;

        private LobbyManager.MatchingMode matchingMode;

        #region Constructor
        public MultiPlayMatchingInfo()
        {
            isEnableQuickMatch	= false;
            matchingMode		= LobbyManager.MatchingMode.RANDOM;
        }
        #endregion

        #region Public Method
        public bool IsEnableQuickMatch
        {
            get { return isEnableQuickMatch; }
            set { isEnableQuickMatch = value; }
        }

        public LobbyManager.MatchingMode Mode
        {
            get { return matchingMode; }
            set { matchingMode = value; }
        }
        #endregion
    }

    /// <summary>
    /// プレイヤー情報用　プレイヤーカテゴリ＝マスタークライアント
    /// </summary>
	public const string	PLAYER_CATEGORY_OWNER				= "owner";
    /// <summary>
    /// プレイヤー情報用　プレイヤーカテゴリ＝マスター以外のクライアント
    /// </summary>
	public const string PLAYER_CATEGORY_GUEST				= "guest";

    /// <summary>
    /// プレイヤー番号用　スプライト名フォーマット
    /// </summary>
    public const string	USER_INDEX_ICON_SMALL_NAME_TEMPLATE	= "{0}p_small";
    /// <summary>
    /// プレイヤー番号用　スプライト名フォーマット
    /// </summary>
    public const string USER_INDEX_ICON_BIG_NAME_TEMPLATE   = "{0}p_big";

    /// <summary>
    /// プレイヤー無効番号
    /// </summary>
    public const int	INVALID_MEMBER_INDEX				= -1;

    /// <summary>
    /// プレイヤー画像番号の基本文字列フォーマット
    /// </summary>
    protected const string PLAYER_INDEX_PICTURE_NAME_BASE   = "{0}p_big";

	/// <summary>
	/// ルーム編成中の最大待機時間
	/// </summary>
	public const float QUEST_START_KICK_SECOND = 10.0f;

    /// <summary>
    /// Roomから退出した時のハンドラ
    /// </summary>
    public RealTimeNetworkBase.RealTimeNetworkHandler onLeftRoom = null;

    /// <summary>
    /// Roomのプロパティが変更された時のハンドラ
    /// </summary>
    public RealTimeNetworkBase.RealTimeNetworkHandler onPhotonCustomRoomPropertiesChanged;
	
    /// <summary>
    /// プレイヤーのプロパティが変更された時のハンドラ
    /// </summary>
    public RealTimeNetworkBase.RealTimeNetworkPlayerHandler onPhotonPlayerPropertiesChanged;
	
    /// <summary>
    /// プレイヤーが入ってきた時のハンドラ
    /// </summary>
    public RealTimeNetworkBase.RealTimeNetworkPlayerHandler onPhotonPlayerConnected;
	
    /// <summary>
    /// プレイヤーが抜けた時のハンドラ
    /// </summary>
    public RealTimeNetworkBase.RealTimeNetworkPlayerHandler onPhotonPlayerDisconnected;
	
    /// <summary>
    /// MasterClientが交代した時のハンドラ
    /// </summary>
    public RealTimeNetworkBase.RealTimeNetworkPlayerHandler onMasterClientSwitched;

    /// <summary>
    /// 接続失敗時のハンドラ
    /// </summary>
    public RealTimeNetworkBase.RealTimeNetworkExceptionHandler onErrorDisconected;

	/// <summary>
	/// Backs the outer IsEnableQuickMatch property. It is a separate value from the field of the
	/// same name inside MultiPlayMatchingInfo.
	/// </summary>
	protected bool isEnableQuickMatch;
	
	/// <summary>
	/// Within this class it is only read and written through IsSwitchMasterClient; no method here
	/// changes it.
	/// </summary>
	protected bool isSwitchMasterClient;

    /// <summary>
    /// マッチングしているプレイヤーの活性情報
    /// キー＝ユーザーID
    /// </summary>
    private Dictionary<string, SyncMatchingUserinfo> hashMatchingPlayerInfo;

    /// <summary>
    /// 初期化
    /// </summary>
    private void Awake()
    {
        // The dictionary is created only here. UpdateMemberSyncInfo and GetUserSyncInfo throw
        // NullReferenceException if they run before Awake.
        base.Awake();
        hashMatchingPlayerInfo = new Dictionary<string, SyncMatchingUserinfo>();
    }


	public bool IsEnableQuickMatch
	{ get { return isEnableQuickMatch; } set { isEnableQuickMatch = value; } }
	
	/// <summary>
	/// True only when all three hold: the peer is connected, Photon reports the Joined state, and
	/// the local state has no KICKING flag.
	/// </summary>
	public bool IsConnectRoom
	{
        get
        {
            if (!IsConnect) { return false; }
            if(PhotonNetwork.connectionStateDetailed != PeerState.Joined)   { return false; }
            if(CheckMultiPlayState(MyMultiplayState, MULTIPLAY_STATE_KICKING))          { return false;}
            return true;
        }
	}
	
	public bool IsSwitchMasterClient
    { get { return isSwitchMasterClient; } set { isSwitchMasterClient = value; } }

	
	/// <summary>
	/// Roomから退出
	/// </summary>
	public void LeaveRoom()
	{
		// Replaces the whole state with 1 instead of adding a flag, so any ready or quest-start
		// value is dropped. It is published before the leave request.
		SetPlayerCustomProperty(MyPlayer, "multiPlayState", 1, true);
		PhotonNetwork.LeaveRoom();
	}


    /// <summary>
    /// マッチング中のユーザー情報同期
    /// </summary>
    public void UpdateMemberSyncInfo()
    {
        // Cleared first so the dictionary becomes a fresh snapshot of the current playerList, and
        // players who have left disappear.
        hashMatchingPlayerInfo.Clear();

        PhotonPlayer[] playerList   = PhotonNetwork.playerList;
        foreach(PhotonPlayer wkPlayer in playerList)
        {
            string uid      = (string)GetPlayerCustomProperty(wkPlayer, "userId");
            // Players without a userId are skipped. Every player that has one must also have rank,
            // partyIdx and multiPlayState stored as ints, because unboxing a missing value to int
            // throws.
            if(String.IsNullOrEmpty(uid))   { continue; }

            SyncMatchingUserinfo newInfo         = new SyncMatchingUserinfo(
                uid, 
                wkPlayer.name, 
                (int)GetPlayerCustomProperty(wkPlayer, "rank"), 
                (int)GetPlayerCustomProperty(wkPlayer, "partyIdx"),
                (string)GetPlayerCustomProperty(wkPlayer, "myPartyInfo"));
            newInfo.multiPlayState  = (int)GetPlayerCustomProperty(wkPlayer, "multiPlayState");
            newInfo.photonPlayer    = wkPlayer;
            // Add throws ArgumentException if two players publish the same userId.
            hashMatchingPlayerInfo.Add(uid, newInfo);
        }
    }


    /// <summary>
    /// ルームにプレイヤーが存在しているか
    /// </summary>
    public bool IsExistsPlayer()
    {
        // Returns true as soon as one player has a non-empty userId. It returns false for an empty
        // list, or when nobody has published a userId yet.
        bool result = false;
        PhotonPlayer[] playerList = PhotonNetwork.playerList;
        foreach(PhotonPlayer wkPlayer in playerList)
        {
            // 名前非同期対策　引数:注意
            string uid   = (string)GetPlayerCustomProperty(wkPlayer, "userId");
            if(String.IsNullOrEmpty(uid))
            {
                continue;
            }

            result = true;
            break;
        }

        return  result;
    }

    /// <summary>
    /// ユーザーID指定でのマッチングしているユーザーの活性情報を取得する
    /// </summary>
    /// <param name="userId">マッチングしているユーザー情報</param>
    public SyncMatchingUserinfo GetUserSyncInfo(string userId)
    {
        // Returns null for an unknown id. The data comes from the last UpdateMemberSyncInfo
        // snapshot, not from live properties.
        if(!hashMatchingPlayerInfo.ContainsKey(userId))
        {
            return null;
        }
        return hashMatchingPlayerInfo[userId];
    }


    /// <summary>
    /// 準備完了にする
    /// </summary>
    public void SetReadyOK()
    {
        // Reads the local state, adds the value 4 and publishes the result. CheckAllMemberReadyOK
        // tests for this value.
        int setState    = MyMultiplayState;
        setState        = AddMultiPlayState(setState, 4);
        SetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState", setState, true);
    }
    /// <summary>
    /// 準備完了キャンセル
    /// </summary>
    public void SetReadyCancel()
    {
        // Removes the value 4 added by SetReadyOK and publishes the result; the other flags are
        // kept.
        int setState    = MyMultiplayState;
        setState        = SubMultiPlayState(setState, 4);
        SetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState", setState, true);
    }

	/// <summary>
    /// サブリーダー選択開始
    /// </summary>
    public void SetSelectSubLeader()
    {
		// Only the master client sets the sub-leader selection flag; on other clients the call
		// does nothing.
		if(IsMaster)
		{
			int setState    = MyMultiplayState;
			setState        = AddMultiPlayState(setState, MULTIPLAY_STATE_SELECT_SUBLEADER);
			SetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState", setState, true);
		}
    }

	/// <summary>
    /// サブリーダー選択終了
    /// </summary>
    public void SetSelectSubLeaderCancel()
    {
		// Mirrors SetSelectSubLeader: only the master removes the flag.
		if(IsMaster)
		{
			int setState    = MyMultiplayState;
			setState        = SubMultiPlayState(setState, MULTIPLAY_STATE_SELECT_SUBLEADER);
			SetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState", setState, true);
		}
    }

    /// <summary>
    /// クエストスタート
    /// </summary>
    /// <remarks>
    /// マッチング開始時とマッチングキャンセル時はRoomが公開状態になるが
    /// クエスト開始時は公開状態にせず固定メンバーでのクエスト受注をおこなうため
    /// Roomの公開状態を非公開にする
    /// </remarks>
    public void SetQuestStartForMaster()
    {
        if (!IsMaster)
        {
            return;
        }

		int setState = MyMultiplayState;
		// If 8 is already set, the method returns, so the room status and the open and visible
		// switches are not written a second time.
		if( CheckMultiPlayState(setState, 8) )
		{
			return;
		}

        // 12 is the sum of the ready value 4 and the quest-start value 8 that this class tests
        // elsewhere.
        setState = AddMultiPlayState(setState, 12);
        SetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState", setState, true);

        RoomProperties.Status status = (RoomProperties.Status)GetRoomCustomProperty("status");
        status = RoomProperties.Status.QUEST;
        // Publishes QUEST as the room status. The cast above throws if "status" is missing or
        // holds a different type.
        SetRoomCustomProperty("status", status, true);
        // Closing the room stops new joins, and hiding it removes it from lobby listings. The
        // members present stay fixed for the quest.
        PhotonNetwork.room.open     = false;
        PhotonNetwork.room.visible  = false;
    }

    /// <summary>
    /// クエストスタート
    /// </summary>
    public void SetQuestStartForMember()
    {
        // The member version skips the master and has no already-started guard, so every call adds
        // 12 again.
        if (IsMaster)
        {
            return;
        }

        int setState = MyMultiplayState;
		setState = AddMultiPlayState(setState, 12);
        SetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState", setState, true);
    }

    /// <summary>
    /// 全員の準備完了状態確認
    /// </summary>
    /// <param name="includeMaster">マスター含めるかどうか</param>
    public bool CheckAllMemberReadyOK(bool includeMaster)
    {
        // Returns false at the first counted player without 4, and true for an empty list. The
        // state is read before the master check, so the master must have multiPlayState set even
        // when it is excluded.
        PhotonPlayer[] playerList = PhotonNetwork.playerList;
        foreach(PhotonPlayer wkPlayer in playerList)
        {
            int state = (int)GetPlayerCustomProperty(wkPlayer, "multiPlayState");

            //マスターうんぬんは状況により必要
            if(wkPlayer.isMasterClient && !includeMaster)
            {
                continue;
            }

            if(!CheckMultiPlayState(state, 4))
            {
                return false;
            }
        }
        return true;
    }


	/// <summary>
	/// 全員クエストスタート状態
	/// </summary>
	/// <remarks>
	/// クエストスタートできない人はルーム外に蹴る
	/// </remarks>
	public bool CheckAllMemberQuestStart(float time)
	{
		// Players flagged KICKED are ignored. The first other player missing 8 makes the method
		// return false.
		PhotonPlayer[] playerList = PhotonNetwork.playerList;
		foreach(PhotonPlayer wkPlayer in playerList)
		{
			int state = (int)GetPlayerCustomProperty(wkPlayer, "multiPlayState");
			
			//キックされた人はスルー
			if( CheckMultiPlayState(state, MULTIPLAY_STATE_KICKED) )
			{
				continue;
			}
			
			if(!CheckMultiPlayState(state, 8))
			{
				// Only the master kicks, and only a non-master player. Example: at time 10.0 a
				// guest without 8 is kicked and false is returned; at 9.9 only false is returned.
				// Because the method returns right away, at most one player is kicked per call.
				if( time >= QUEST_START_KICK_SECOND && IsMaster && !wkPlayer.isMasterClient )
				{
					KickPlayer(wkPlayer);
				}
				
				return false;
			}
		}
		return true;
	}

    /// <summary>
    /// 部屋の構成を反映
    /// ※この関数で反映する前に
    /// 　全ユーザー情報の登録が完了しているのであとはルームに反映するだけ
    /// </summary>
    public RoomParty[] UpdateRoomParties()
    {
        // Reads the room's current slot list. Each slot is reset below, so slots left unfilled
        // come out empty.
        string jsonString       = (string)GetRoomCustomProperty("partyInfo");
        RoomParty[] roomParties = DeserializeRoomParty(jsonString);

        //ここでいったん初期化しておく
        for(int i = 0; i < roomParties.Length; i ++)
        {
            roomParties[i].uid  = string.Empty;
            roomParties[i].cid  = 0;
			roomParties[i].ucid = String.Empty;
            roomParties[i].lse  = string.Empty;
            roomParties[i].lsn  = string.Empty;
            roomParties[i].plv  = 0;
            roomParties[i].rank = 0;
        }

        //ルームに参加しているユーザー一覧の構成情報
        Dictionary<string, RoomPlayerParty>  playerPartyTable = new Dictionary<string, RoomPlayerParty>();

        PhotonPlayer[] playerList = PhotonNetwork.playerList;

        // Builds a table, keyed by userId, of every player not flagged KICKED. Add throws if two
        // players share a userId.
        foreach(PhotonPlayer wkPlayer in playerList)
        {
            int userStatus = (int)GetPlayerCustomProperty(wkPlayer, "multiPlayState");

            //放り出されているユーザーは外す
            if(CheckMultiPlayState(userStatus, MULTIPLAY_STATE_KICKED))
            {
                continue;
            }
            RoomPlayerParty roomPlayerparty = DeserializeRoomPlayerParty((string)GetPlayerCustomProperty(wkPlayer, "myPartyInfo"));

            string uid      = (string)GetPlayerCustomProperty(wkPlayer, "userId");
            playerPartyTable.Add(uid, roomPlayerparty);            
        }

        //ルームの編成を（具体的なメンバー）に置き換える

        int memCnt = 0;
        int partyIdx = 0;

        // Fills slots round-robin. Pass 0 takes each player's party member 0, pass 1 takes member
        // 1, and so on, stopping at 5 slots or 4 passes. With players A and B the slots become A0,
        // B0, A1, B1, A2. With A alone they become A0 to A3, and the fifth slot stays reset.
        while(memCnt < 5)
        {
            foreach(PhotonPlayer wkPlayer in playerList)
            {
                string uid                  = (string)GetPlayerCustomProperty(wkPlayer, "userId");
                //放り出されているユーザーは外す
                if(!playerPartyTable.ContainsKey(uid)) { continue; }
                int rank                    = (int)GetPlayerCustomProperty(wkPlayer, "rank");

                RoomPlayerParty wkParty     = playerPartyTable[uid];
                // roomParties needs at least as many entries as slots filled. Each player's ucid,
                // cid, plv and slv arrays need an entry for every pass reached, or indexing
                // throws.
                RoomParty newRoomParty      = roomParties[memCnt];


                newRoomParty.uid    = uid;
                newRoomParty.rank   = rank;
                newRoomParty.ucid   = wkParty.ucid[partyIdx];
                newRoomParty.cid    = wkParty.cid[partyIdx];
                newRoomParty.plv    = wkParty.plv[partyIdx];
                newRoomParty.slv    = wkParty.slv[partyIdx];

                // lsn and lse are copied only on pass 0, so only slots holding a player's member 0
                // carry them.
                if( partyIdx == 0 )
                {
                    newRoomParty.lsn    = wkParty.lsn;
                    newRoomParty.lse    = wkParty.lse;
                }

                memCnt ++;
                if(memCnt >= 5) { break;}
            }

            partyIdx ++;
            if(partyIdx >= 4)
            {
                break;
            }
        }

        // The filled list is serialized back into partyInfo for every client. The same array is
        // returned to the caller.
        jsonString  = SerializeRoomParty(roomParties);
        SetRoomCustomProperty("partyInfo", jsonString, true);

        return roomParties;
    }

	
    /// <summary>
    /// クエスト開始で必要なデータを取得
    /// </summary>
    public SG2.QuestStartDetailInfo GetQuestStartInfo()
    {
        SG2.QuestStartDetailInfo info = new SG2.QuestStartDetailInfo();

        // Room ids are stored as int and cast to uint. A negative value wraps, for example -1
        // becomes 4294967295.
        int dungeonId               = (int)GetRoomCustomProperty("dungeonId");
        int dungeonEventId          = (int)GetRoomCustomProperty("dungeonEventId");
        int questId                 = (int)GetRoomCustomProperty("questId");

        info.dungeonId              = (uint)dungeonId;
        info.dungeonEventId         = (uint)dungeonEventId;
        info.questId                = (uint)questId;

        // Helper fields are fixed to none: no helper id, NPC 0, party 0 and no helper NPC.
        info.helperId               = null;
        info.helperNpcId            = 0;
        info.partyIndex             = 0;
        info.useHelperNpc           = false;

        return info;
    }


    /// <summary>
    /// サブリーダーを設定（サーバーからのレスポンスコールバック）
    /// </summary>
    public void SetSubLeaderIndex(int index)
    {
        //0は未設定なので絶対に来ない
        if( index == 0 )
        {
            // Index 0 is logged as an error and ignored, so the room property is never set to 0
            // through this method.
            Dbg.Error("################### SetSubLeaderIndex index=0");
            return;
        }

        // Non-master clients accept the call but do not write the property.
        if(IsMaster)
        {
            SetRoomCustomProperty("subleader", index, true);
        }
    }
    /// <summary>
    /// サブリーダーを取得
    /// </summary>
    public int GetSubLeaderIndex()
    {
        // The unboxing cast throws if the master has never set "subleader".
        return (int)GetRoomCustomProperty("subleader");
    }

	
	/// <summary>
	/// ダウンロードの進捗をセット
	/// </summary>
	/// <param name="progress">(0 ~ 100)％指定</param>
	public void SetDownloadProgress(int progress)
	{
		// The value is published exactly as given; nothing here limits it to 0 to 100.
		SetPlayerCustomProperty(MyPlayer, "downloadProgress", progress, true);
	}
	
	/// <summary>
	/// ダウンロード情報取得
	/// </summary>
	/// <param name="player">取得したいUserのplayerInfo</param>
	/// <return>’プラス0~100までダウンロードの進捗, プラス1000で破損が原因でダウンロード失敗</return>
	public int GetDownloadProgress(PhotonPlayer player)
	{
		// A null player and a missing property both return 0, so a player who has not reported yet
		// reads as 0 percent.
		if(player != null)
		{
			object progress = GetPlayerCustomProperty(player, "downloadProgress");
			if(progress == null) { return 0; }
			
			return (int)progress;
		}
		
		return 0;
	}

	/// <summary>
	/// ダウンロード完了状態を設定
	/// </summary>
	public void SetDownloadCompleted()
	{
		int setState	= MyMultiplayState;
		setState		= AddMultiPlayState(setState,  MULTIPLAY_STATE_DONWLOAD_COMPLETE);
		SetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState", setState, true);
	}

	/// <summary>
	/// プレイヤーをキックする状態を設定
	/// </summary>
	/// <param name="player">キック対象</param>
	public void SetKicked(PhotonPlayer player)
	{
		// Reads the target player's state, not the local one, adds KICKED and writes it back to
		// that player. The Check methods then skip that player.
		int setState	= (int)GetPlayerCustomProperty(player, "multiPlayState");
		setState		= AddMultiPlayState(setState,  MULTIPLAY_STATE_KICKED);
		SetPlayerCustomProperty(player, "multiPlayState", setState, true);
	}
	
	/// <summary>
	/// 全員のダウンロード完了確認
	/// </summary>
	public bool CheckAllMemberDownloadCompleted()
	{
		// Kicked players are skipped. The method returns false at the first remaining player
		// without the download-complete flag, and true for an empty list.
		PhotonPlayer[] playerList = PhotonNetwork.playerList;
		foreach(PhotonPlayer wkPlayer in playerList)
		{
			int state = (int)GetPlayerCustomProperty(wkPlayer, "multiPlayState");
			if(CheckMultiPlayState(state,  MULTIPLAY_STATE_KICKED))	{	continue;	}
			
			if(!CheckMultiPlayState(state,  MULTIPLAY_STATE_DONWLOAD_COMPLETE))
			{
				return false;
			}
		}
		return true;
	}

    #region onRealtimeNetwork

    protected override void OnLeftRoom()
    {
        Debug.Log("[******* MatchingManager ********] OnLeftRoom");
        // Every forwarding callback in this region checks for null, so an unset delegate is
        // allowed.
        if (onLeftRoom != null)
        {
            onLeftRoom();
        }
    }

    protected override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        Debug.Log("[******* MatchingManager ********] OnPhotonCustomRoomPropertiesChanged");
        if (onPhotonCustomRoomPropertiesChanged != null)
        {
            onPhotonCustomRoomPropertiesChanged();
        }
    }


    protected override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        Debug.Log("[******* MatchingManager ********] OnPhotonPlayerPropertiesChanged");
        if (onPhotonPlayerPropertiesChanged != null)
        {
            // Only element 0, the player, is forwarded. Subscribers must read the changed values
            // from that player again.
            onPhotonPlayerPropertiesChanged((PhotonPlayer)playerAndUpdatedProps[0]);
        }
    }

    protected override void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        Debug.Log("[******* MatchingManager ********] OnPhotonPlayerConnected:" + player.name);
        // Once the master sees the room full, it closes and hides the room so no one else can
        // join.
        if (IsMaster && PhotonNetwork.room.playerCount >= PhotonNetwork.room.maxPlayers)
        {
            PhotonNetwork.room.visible  = false;
            PhotonNetwork.room.open     = false;		
        }

        if (onPhotonPlayerConnected != null)
        {
            onPhotonPlayerConnected(player);
        }
    }

    protected override void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        Debug.Log("[******* MatchingManager ********] OnPhotonPlayerDisconnected:" + player.name);
		//クエストスタート前はルーム状態をコントロール
        bool isQuestStart           = CheckMultiPlayState(MyMultiplayState, 8);
        bool isCanJoinRoom          = (PhotonNetwork.room.playerCount < PhotonNetwork.room.maxPlayers);
        // The room is reopened only while it is below capacity and before quest start. This undoes
        // the closing done on connect, but not the closing done by SetQuestStartForMaster.
        if( IsMaster && (isCanJoinRoom && !isQuestStart) )
        {
            PhotonNetwork.room.open     = true;
            PhotonNetwork.room.visible  = true;		
        }

        if(onPhotonPlayerDisconnected != null)
        {
            onPhotonPlayerDisconnected(player);
        }
    }

    protected override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        Debug.Log("[******* MatchingManager ********] OnPhotonPlayerPropertiesChanged: new Master " + newMasterClient.name);
        if(onMasterClientSwitched != null)
        {
            onMasterClientSwitched(newMasterClient);
        }
    }


    protected override void OnConnectionFail(DisconnectCause cause)
    {
        // The base handler runs first. errorInfo, a base-class field, is then passed to
        // subscribers unchanged.
        base.OnConnectionFail(cause);
        Dbg.Error("[******* MatchingManager ********] OnConnectionFail:" + cause.ToString());
        // シーン遷移
        if(onErrorDisconected != null)
        {
            onErrorDisconected(errorInfo);
        }
    }

    /// <summary>
    /// ルームに参加しているユーザー一覧情報を取得する
    /// </summary>
    public RoomParty[] GetPartyMember()
    {
        // Deserializes partyInfo on every call; nothing is cached.
        string partyInfoString  = (string)GetRoomCustomProperty("partyInfo");
        RoomParty[] roomParties = DeserializeRoomParty(partyInfoString);
        return roomParties;
    }

	/// <summary>
    /// プレイヤ番号のスプライト名を取得
    /// </summary>
    /// <param name="userId">ユーザーID</param>
    /// <returns>空のときはルーム内部に存在していない</returns>
    public string GetPlayerIndexTextureName(string userId)
    {
        // Example: index 0 gives "1p_big". A user not found gives an empty string.
        int userIndex           = GetPlayerIndex(userId);
        string ret              = string.Empty;
        if(userIndex != INVALID_MEMBER_INDEX)
        {
            ret = string.Format(PLAYER_INDEX_PICTURE_NAME_BASE, userIndex + 1);
        }
        return ret;
    }

    /// <summary>
    /// プレイヤー番号を取得
    /// </summary>
    /// <param name="userId">ユーザーID</param>
    /// <returns>０はじまり　存在してない場合は-1</returns>
    public int GetPlayerIndex(string userId)
    {
        // Starts at -1 and increments before each compare, so the first slot is 0 and the third
        // slot is 2. When no slot matches, an error is logged and -1 is returned.
        int result              = INVALID_MEMBER_INDEX;
        int index               = INVALID_MEMBER_INDEX;
        RoomParty[] roomParties = GetPartyMember();
        foreach(RoomParty wkParty in roomParties)
        {
            index ++;
            if(wkParty.uid == userId)
            {
                result = index;
                break;
            }
        }
        if(result == INVALID_MEMBER_INDEX)
        {
            Dbg.Error(string.Format("<<MatchingManager>> user is not exists : userId = {0}", userId));
        }
        return result;
    }

    #endregion


    // =======================================================

    /// <summary>
    /// プレイヤー情報取得
    /// </summary>
    public static string GetPlayerCategory(bool isMasterClient)
    {
        // The master client maps to "owner"; every other player maps to "guest".
        string retValue				= PLAYER_CATEGORY_GUEST;
		if(isMasterClient)			{	retValue	= PLAYER_CATEGORY_OWNER;}
        return retValue;
    }

    /// <summary>
    /// プレイヤー番号のスプライト取得
    /// </summary>
    public static string GetPlayerIndexSmallSpriteName(string userIndex)
    {
        // The index arrives as a string and is inserted as given, for example "2" becomes
        // "2p_small".
        string retValue				= string.Format(USER_INDEX_ICON_SMALL_NAME_TEMPLATE, userIndex);
        return retValue;
    }

    /// <summary>
    /// プレイヤー番号のスプライト取得
    /// </summary>
    public static string GetPlayerIndexBigSpriteName(string userIndex)
    {
        // Same as the small version with the big template, for example "2" becomes "2p_big".
        string retValue				= string.Format(USER_INDEX_ICON_BIG_NAME_TEMPLATE, userIndex);
        return retValue;
    }
}
