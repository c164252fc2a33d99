/*
 * Base component for the Photon multiplayer connection. It connects and disconnects, kicks
 * players, reads and writes player and room custom properties, and logs or records Photon
 * callbacks. Each player's progress is an int bit set stored under the "multiPlayState" player
 * property. The MULTIPLAY_STATE_ constants are single bits, combined with the Add, Sub and Check
 * helpers. waitForAllMemberMultiplayState runs as a coroutine that polls CheckAllMemberSameState
 * every frame until every non-kicked player carries a given bit; as time passes it shows a delay
 * notice, kicks laggards, or times out. Failure callbacks store a code and message key in
 * errorInfo, and subclasses can override the virtual callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

public class RealTimeNetworkBase : Photon.MonoBehaviour {
	//共通
	public const string APPID = "YOUR_PHOTON_APP_ID";
	/// <summary>
	/// Passed to ConnectUsingSettings as the game version, so players only meet clients using the
	/// same string.
	/// </summary>
	public const string USE_PHOTON_VERSION = "1.0";
	public const int MAX_PLAYERS = 5;
	public const int REQUIRE_PARTY_MEMBERS = 4;
	/// <summary>
	/// Timing of the wait loop in seconds: a delay notice at 3, kicks of lagging players from 30,
	/// and a timeout error at 35, leaving five seconds for kicks before the timeout.
	/// </summary>
	public const float TIMEOUT_SECOND = 35.0f;
	public const float KICK_SECOND = 30.0f;
	public const float DELAY_NOTICE_SECOND = 3.0f;
	//ネットワークハンドラ
	public delegate void RealTimeNetworkExceptionHandler(RealTimeNetworkErrorInfo cause);
	/// <summary>
	/// Parameterless callback, used for the delay and completion notices of the wait loop.
	/// </summary>
	public delegate void RealTimeNetworkHandler();
	public delegate void RealTimeNetworkPlayerHandler(PhotonPlayer player);
	public delegate void RealTimeNetworkPropertiesHandler(object[] playerAndUpdatedProps);
	//ステート定義
	public const int MULTIPLAY_STATE_LOBBY = 0x0001;
	/// <summary>
	/// Each state is its own bit, so several can be held at once.
	/// </summary>
	public const int MULTIPLAY_STATE_MATCHING = 0x0002;
	public const int MULTIPLAY_STATE_MATCHING_READY = 0x0004;
	public const int MULTIPLAY_STATE_START_QUEST = 0x0008;
	public const int MULTIPLAY_STATE_READY_QUEST = 0x0010;
	public const int MULTIPLAY_STATE_PLAY_QUEST = 0x0020;
	public const int MULTIPLAY_STATE_FINISH_QUEST = 0x0040;
	public const int MULTIPLAY_STATE_QUIT_QUEST = 0x0080;
	public const int MULTIPLAY_STATE_SELECT_SUBLEADER = 0x0100;
	public const int MULTIPLAY_STATE_DONWLOAD_COMPLETE = 0x0200;
	/// <summary>
	/// Higher bits mark in-battle phases and the kick states. KICKING is set by the master while it
	/// closes a connection, and KICKED makes the wait loop ignore that player.
	/// </summary>
	public const int MULTIPLAY_STATE_EXECUTE_TURN = 0x10000;
	public const int MULTIPLAY_STATE_EXECUTE_SKILL = 0x20000;
	public const int MULTIPLAY_STATE_FINISH_SKILL = 0x40000;
	public const int MULTIPLAY_STATE_WAIT_BB_RESET = 0x80000;
	public const int MULTIPLAY_STATE_KICKING = 0x100000;
	public const int MULTIPLAY_STATE_KICKED = 0x200000;
	//Photon用
	protected PeerState beforePeerState;
	/// <summary>
	/// In this class errorInfo receives each failure from the callbacks and the wait loop.
	/// lastErrorInfo, returned by LastError, is only created in Awake and has its code zeroed when
	/// a wait succeeds.
	/// </summary>
	protected RealTimeNetworkErrorInfo errorInfo;
	protected RealTimeNetworkErrorInfo lastErrorInfo;
	//本端末のマルチプレイ状態
	public int MyMultiplayState { get { return (int)GetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState"); } }
	//接続状態
	public bool IsConnect {
		// True only while Photon reports a connection.
		get { if(PhotonNetwork.connected) { return true; } return false; }
	}
	//マスター端末か	
	public bool IsMaster { get { return PhotonNetwork.isMasterClient; } }
	//ルーム情報
	public Room MyRoom { get { return PhotonNetwork.room; } }
	//プレイヤー情報
	public PhotonPlayer MyPlayer { get { return PhotonNetwork.player; } }
	//ネットワーク状態
	public PeerState NetworkDetailState { get { return PhotonNetwork.connectionStateDetailed; } }
	//最後に認識したエラー
	public RealTimeNetworkErrorInfo LastError { get { return lastErrorInfo; } }

	#region MonoBehavior
	/// <summary>
	/// Creates both error holders before any callback can assign to them, and records the starting
	/// peer state for Update to compare against.
	/// </summary>
	protected void Awake() {
		PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;
		beforePeerState = PhotonNetwork.connectionStateDetailed;
		errorInfo = new RealTimeNetworkErrorInfo();
		lastErrorInfo = new RealTimeNetworkErrorInfo();
	}
	protected void Update() {
		//ネットワークの状態をチェック
		if(beforePeerState != PhotonNetwork.connectionStateDetailed) {
			Debug.Log(PhotonNetwork.connectionStateDetailed);
		}
		// Updated every frame so that each state change is logged once.
		beforePeerState = PhotonNetwork.connectionStateDetailed;
	}
	#endregion

	#region 共通メソッド
	/// <summary>
	/// フォトンの接続
	/// </summary>
	public void ConnectPhoton() {
		// Connects only from the freshly created peer state; in any other state, such as
		// connecting or connected, this call does nothing.
		if(PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated) {
			PhotonNetwork.PhotonServerSettings.AppID = APPID;
			PhotonNetwork.ConnectUsingSettings(USE_PHOTON_VERSION);
		}
	}
	/// <summary>
	/// フォトンの切断
	/// </summary>
	public void DisconnectPhoton(bool isClearPlayerProperty) {
		// When asked, empties this player's own property table and submits it before
		// disconnecting.
		if(isClearPlayerProperty) {
			ExitGames.Client.Photon.Hashtable setHashtable = PhotonNetwork.player.customProperties;
			setHashtable.Clear();
			PhotonNetwork.player.SetCustomProperties(setHashtable);
		}
		PhotonNetwork.Disconnect();
	}
	/// <summary>
	/// 指定のプレイヤーを追い出す
	/// </summary>
	/// <param name="kickPlayer"></param>
	public void KickPlayer(PhotonPlayer kickPlayer) {
		//マスター端末以外は実行しない
		if(!IsMaster) { return; }
		// The target must already hold a multiPlayState entry for this cast.
		int state = (int)GetPlayerCustomProperty(kickPlayer, "multiPlayState");
		//何らかの理由で同じ端末キックされる可能性があるのでチェック
		if(CheckMultiPlayState(state, MULTIPLAY_STATE_KICKING)) { return; }
		state = AddMultiPlayState(state, MULTIPLAY_STATE_KICKING);
		// raise_event true pushes the KICKING bit to the other clients before the connection is
		// closed.
		SetPlayerCustomProperty(kickPlayer, "multiPlayState", state, true);
		// Closes the target's connection from the master, then calls OnKickPlayer so subclasses
		// can react.
		PhotonNetwork.CloseConnection(kickPlayer);
		OnKickPlayer(kickPlayer);
	}
	/// <summary>
	/// マルチプレイ状態の確認
	/// </summary>
	/// <param name="multiPlayState"></param>
	/// <param name="MultiPlayStateFlag"></param>
	/// <returns></returns>
	public bool CheckMultiPlayState(int multiPlayState, int MultiPlayStateFlag) {
		// True when any bit of the flag is set. Example: state 0x0030 with flag 0x0020 gives true,
		// and with flag 0x0040 gives false.
		if ((multiPlayState & MultiPlayStateFlag) > 0) { return true; }
		return false;
	}
	/// <summary>
	/// マルチプレイ状態を加える
	/// MultiPlayStateFlagのBITを加える
	/// </summary>
	/// <param name="multiPlayState"></param>
	/// <param name="MultiPlayStateFlag"></param>
	/// <returns></returns>
	public int AddMultiPlayState(int multiPlayState, int MultiPlayStateFlag) {
		// Bitwise OR, so adding a bit that is already present leaves the state unchanged.
		return multiPlayState | MultiPlayStateFlag;
	}
	/// <summary>
	/// マルチプレイ状態を引く
	/// MultiPlayStateFlagのBITを引く
	/// </summary>
	/// <param name="multiPlayState"></param>
	/// <param name="MultiPlayStateFlag"></param>
	/// <returns></returns>
	public int SubMultiPlayState(int multiPlayState, int MultiPlayStateFlag) {
		// -1 ^ flag is the bitwise complement of the flag, so the AND clears only those bits.
		// Example: 0x0030 minus 0x0010 gives 0x0020.
		uint temp = (uint)(-1 ^ (int)MultiPlayStateFlag);
		uint value = ((uint)multiPlayState & temp);
		return (int)value;
	}
	/// <summary>
	/// マルチプレイ状態を置き変える
	/// </summary>
	/// <param name="MultiPlayStateFlag"></param>
	/// <returns></returns>
	public int ReplaceMultiPlayState(int MultiPlayStateFlag) {
		// Returns the flag unchanged, dropping every earlier bit.
		return MultiPlayStateFlag;
	}
	/// <summary>
	/// プレイヤーのカスタムプロパティの取得
	/// </summary>
	/// <param name="player"></param>
	/// <param name="key"></param>
	/// <returns></returns>
	public object GetPlayerCustomProperty(PhotonPlayer player, object key) {
		// Returns null when the key is absent, so callers that cast the result to int need the key
		// to be present.
		object value = null;
		ExitGames.Client.Photon.Hashtable getPropertyTable = player.customProperties;
		if(getPropertyTable.ContainsKey(key)) {
			return getPropertyTable[key];
		}
		return value;
	}
	/// <summary>
	/// プレイヤーのカスタムプロパティの設定
	/// </summary>
	/// <param name="player"></param>
	/// <param name="key"></param>
	/// <param name="value"></param>
	/// <param name="raise_event"></param>
	public void SetPlayerCustomProperty(PhotonPlayer player, object key ,object value, bool raise_event = false) {
		// Writes into the player's local property table in place. Only with raise_event is the
		// table passed to SetCustomProperties, which sends it to the room.
		if(player.customProperties.ContainsKey(key)) {
			player.customProperties[key] = value;
		} else {
			player.customProperties.Add(key, value);
		}
		if(raise_event) {
			ExitGames.Client.Photon.Hashtable setHashtable = player.customProperties;
			player.SetCustomProperties(setHashtable);
		}
	}
	/// <summary>
	/// ルームのカスタムプロパティの取得
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	public object GetRoomCustomProperty(object key) {
		object value = null;
		// Outside a room this returns null without reading anything.
		if(null != PhotonNetwork.room) {
			ExitGames.Client.Photon.Hashtable getPropertyTable = PhotonNetwork.room.customProperties;
			if(getPropertyTable.ContainsKey(key)) {
				return getPropertyTable[key];
			}
		}
		return value;
	}
	/// <summary>
	/// ルームのカスタムプロパティの設定
	/// </summary>
	/// <param name="key"></param>
	/// <param name="value"></param>
	public void SetRoomCustomProperty(object key, object value, bool raise_event = false) {
		// Unlike the getter, this requires being in a room; the same raise_event rule applies as
		// for player properties.
		if(PhotonNetwork.room.customProperties.ContainsKey(key)) {
			PhotonNetwork.room.customProperties[key] = value;
		} else {
			PhotonNetwork.room.customProperties.Add(key, value);
		}
		if(raise_event) {
			ExitGames.Client.Photon.Hashtable setHashtable = PhotonNetwork.room.customProperties;
			PhotonNetwork.room.SetCustomProperties(setHashtable);
		}
	}
	/// <summary>
	/// RoomPartyのシリアライズ
	/// </summary>
	/// <param name="roomParties"></param>
	/// <returns></returns>
	public string SerializeRoomParty(RoomParty[] roomParties) {
		// Serializes with JsonFx; DeserializeRoomParty reverses it.
		var Ret = JsonWriter.Serialize(roomParties);
		return Ret;
	}
	/// <summary>
	/// RoomPartyのデシリアライズ
	/// </summary>
	/// <param name="json"></param>
	/// <returns></returns>
	public RoomParty[] DeserializeRoomParty(string json) {
		var Ret = JsonReader.Deserialize<RoomParty[]>(json);
		return Ret;
	}
	/// <summary>
	/// RoomPlayerPartyのシリアライズ
	/// </summary>
	/// <param name="roomPlayerParty"></param>
	/// <returns></returns>
	public string SerializeRoomPlayerParty(RoomPlayerParty roomPlayerParty) {
		var Ret = JsonWriter.Serialize(roomPlayerParty);
		// Also logs the JSON it produced.
		Debug.Log(Ret);
		return Ret;
	}
	/// <summary>
	/// RoomPlayerPartyのデシリアライズ
	/// </summary>
	/// <param name="json"></param>
	/// <returns></returns>
	public RoomPlayerParty DeserializeRoomPlayerParty(string json) {
		var Ret = JsonReader.Deserialize<RoomPlayerParty>(json);
		return Ret;
	}
	/// <summary>
	/// 全員のマルチステートが修正するまで待機
	/// </summary>
	/// <returns></returns>
	public IEnumerator waitForAllMemberMultiplayState(int multiPlayState, 
		RealTimeNetworkExceptionHandler errorHadler = null,
		RealTimeNetworkHandler delayHandler = null,
		RealTimeNetworkHandler completeHandler = null) {
		// Counts elapsed seconds by adding Time.deltaTime after each check, and each yield waits
		// one frame.
		float overTimeCount = 0.0f;
		while(!CheckAllMemberSameState(multiPlayState, overTimeCount)) {
			//一定時間経過したら、通信中表示する
			if(overTimeCount < DELAY_NOTICE_SECOND && overTimeCount + Time.deltaTime >= DELAY_NOTICE_SECOND) {
				if(delayHandler != null) {
					delayHandler();
				}
			}
			overTimeCount = overTimeCount + Time.deltaTime;
			//一定時間経過したら、タイムアウトとして終了
			if(overTimeCount >= TIMEOUT_SECOND) {
				if(errorHadler != null) {
					DisconnectCause cause = DisconnectCause.Exception;
					errorInfo = new RealTimeNetworkErrorInfo(2001, cause, "multiplay_error.exception");
					errorHadler(errorInfo);
				}
				yield break;
			}
			yield return null;
		}
		//正しく動作したのでエラー情報は削除
		lastErrorInfo.ErrorCode = 0; //エラーなし
		// Reached only when every counted player holds the bit; lastErrorInfo's code was zeroed
		// just before.
		if(completeHandler != null) {
			completeHandler();
		}
		yield return true;
	}
	/// <summary>
	/// 全員のマルチステートが同じになっているかチェック
	/// </summary>
	/// <param name="mState"></param>
	/// <returns></returns>
    public bool CheckAllMemberSameState(int mState, float time) {
		// Stops at the first non-kicked player missing the bit, so later players are not checked
		// in that call.
		foreach(PhotonPlayer player in PhotonNetwork.playerList) {
			// Each player must have a multiPlayState entry for this cast.
			int state = (int)GetPlayerCustomProperty(player, "multiPlayState");
			// Players already marked KICKED do not hold up the wait.
			if(CheckMultiPlayState(state, MULTIPLAY_STATE_KICKED)) {
				//キックされたプレイヤーは無視する
				continue;
			}
			if(!CheckMultiPlayState(state, mState)) {
				//待ち状態がKICK時間以上ならそのプレイヤーをKICKする
				if(time >= KICK_SECOND && IsMaster && !player.isMasterClient){
				  KickPlayer(player);
				}
				return false;
			}
		}
		return true;
	}
	#endregion

	#region Photonコールバック
	/// <summary>
	/// フォトンに接続した時
	/// </summary>
	protected virtual void OnConnectedToPhoton() {
		Debug.Log("[******* Photon ********] OnConnectedToPhoton");
	}
	/// <summary>
	/// マスターに接続した時にコールされる
	/// </summary>
	protected virtual void OnConnectedToMaster() {
		Debug.Log("[******* Photon ********] OnConnectedToMaster");
	}
    /// <summary>
    /// プレイヤーをキックした時
    /// </summary>
    /// <param name="kickPlayer"></param>
    protected virtual void OnKickPlayer(PhotonPlayer kickPlayer) {
		Debug.Log("[******* Photon ********] OnKickPlayer");
	}
	/// <summary>
	/// マスター端末が交代した時
	/// </summary>
	/// <param name="newMasterClient"></param>
	protected virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
		Debug.Log("[******* Photon ********] OnPhotonPlayerPropertiesChanged: new Master " + newMasterClient.name);
	}	
	/// <summary>
	/// プレイヤーのカスタムプロパティが変更された時に呼ばれる
	/// </summary>
	/// <param name="playerAndUpdatedProps"></param>
	protected virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) {
		// Photon passes the player first and a table holding only the changed keys second.
		PhotonPlayer player = (PhotonPlayer)playerAndUpdatedProps[0];
		ExitGames.Client.Photon.Hashtable updatedProps = (ExitGames.Client.Photon.Hashtable)playerAndUpdatedProps[1];
		string keylog = string.Empty;
		// Builds a "key=value," list for the log line.
		foreach(object key in updatedProps.Keys) {
			keylog = keylog + key.ToString() + "=" + updatedProps[key] + ",";
		}
		Debug.Log("[******* Photon ********] OnPhotonPlayerPropertiesChanged:" + player.name + " " + keylog);
	}
	/// <summary>
	/// ルームのカスタムプロパティが変更された時
	/// </summary>
	/// <param name="propertiesThatChanged"></param>
	protected virtual void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged) {
		Debug.Log("[******* Photon ********] OnPhotonCustomRoomPropertiesChanged");
	}
	/// <summary>
	/// プレイヤーが接続した時
	/// </summary>
	/// <param name="player"></param>
	protected virtual void OnPhotonPlayerConnected(PhotonPlayer player) {
		Debug.Log("[******* Photon ********] OnPhotonPlayerConnected:" + player.name);
	}
	/// <summary>
	/// プレイヤーが切断した時
	/// </summary>
	/// <param name="player"></param>
	protected virtual void OnPhotonPlayerDisconnected(PhotonPlayer player) {
		Debug.Log("[******* Photon ********] OnPhotonPlayerDisconnected:" + player.name);
	}
	/// <summary>
	/// ルームを作成した時
	/// </summary>
	protected virtual void OnCreatedRoom() {
		Debug.Log("[******* Photon ********] OnCreatedRoom");
	}
	/// <summary>
	/// ロビーに入った時
	/// </summary>
	protected virtual void OnJoinedLobby() {
		Debug.Log("[******* Photon ********] OnJoinedLobby");
	}
	/// <summary>
	/// ルームに入った時
	/// </summary>
	protected virtual void OnJoinedRoom() {
		Debug.Log("[******* Photon ********] OnJoinedRoom");
	}
	/// <summary>
	/// ルームから出た時
	/// </summary>
	protected virtual void OnLeftRoom() {
		Debug.Log("[******* Photon ********] OnLeftRoom");
	}
	/// <summary>
	/// ロビーから出た時
	/// </summary>
	protected virtual void OnLeftLobby() {
		// Leaving the lobby also disconnects from Photon.
		Debug.Log("[******* Photon ********] OnLeftLobby");
		//明示的に切断
		PhotonNetwork.Disconnect();
	}
	/// <summary>
	/// フォトンから切断した時
	/// </summary>
	protected virtual void OnDisconnectedFromPhoton() {
		Debug.Log("[******* Photon ********] OnDisconnectedFromPhoton");
	}
	/// <summary>
	/// ルームを作成に失敗した時
	/// </summary>
	/// <param name="codeAndMsg"></param>
	protected virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) {
		Dbg.Error("[******* Photon ********] OnPhotonCreateRoomFailed");
		// Uses the two-argument constructor, so Cause keeps the enum's default value.
		errorInfo = new RealTimeNetworkErrorInfo(1101, "multiplay_error.create_room");
	}
	/// <summary>
	/// ルーム参加に失敗した時
	/// </summary>
	/// <param name="codeAndMsg"></param>
	protected virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) {
		Dbg.Error("[******* Photon ********] OnPhotonJoinRoomFailed");
		errorInfo = new RealTimeNetworkErrorInfo(1201, "multiplay_error.join_room");
	}
	/// <summary>
	/// ランダム参加に失敗した時
	/// </summary>
	/// <param name="codeAndMsg"></param>
	protected virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) {
		Dbg.Error("[******* Photon ********] OnPhotonRandomJoinFailed");
		errorInfo = new RealTimeNetworkErrorInfo(1202, "multiplay_error.join_quick_room");
	}
	/// <summary>
	/// フォトンの接続に失敗した時
	/// </summary>
	/// <param name="cause"></param>
	protected virtual void OnFailedToConnectToPhoton(DisconnectCause cause) {
		Debug.Log("[******* Photon ********] OnFailedToConnectToPhoton StatusCode: " + cause.ToString() + " ServerAddress: " + PhotonNetwork.networkingPeer.ServerAddress);
		// Maps each disconnect cause to a code and message key, and causes not listed fall to code
		// 1099. Several causes share a message key, such as both connection causes.
		switch(cause) {
		case DisconnectCause.ExceptionOnConnect:
            errorInfo = new RealTimeNetworkErrorInfo(1000, cause, "multiplay_error.connection");
			break;		
		case DisconnectCause.TimeoutDisconnect:
            errorInfo = new RealTimeNetworkErrorInfo(1001, cause, "multiplay_error.connection");
			break;
		case DisconnectCause.InternalReceiveException:
            errorInfo = new RealTimeNetworkErrorInfo(1002, cause, "multiplay_error.response_read");
			break;
		case DisconnectCause.DisconnectByServer:
            errorInfo = new RealTimeNetworkErrorInfo(1003, cause, "multiplay_error.disconnect_from_server");
			break;
		case DisconnectCause.DisconnectByServerUserLimit:
            errorInfo = new RealTimeNetworkErrorInfo(1004, cause, "multiplay_error.disconnect_from_server");
			break;
		case DisconnectCause.Exception:
            errorInfo = new RealTimeNetworkErrorInfo(1005, cause, "multiplay_error.exception");
			break;
		case DisconnectCause.InvalidRegion:
            errorInfo = new RealTimeNetworkErrorInfo(1006, cause, "multiplay_error.subscription_error");
			break;
		case DisconnectCause.MaxCcuReached:
            errorInfo = new RealTimeNetworkErrorInfo(1007, cause, "multiplay_error.auth_checks");
			break;
		default:
            errorInfo = new RealTimeNetworkErrorInfo(1099, cause, "multiplay_error.exception");
			break;
		}
	}
	/// <summary>
	/// フォトンの接続に失敗した時
	/// </summary>
	/// <param name="cause"></param>
	protected virtual void OnConnectionFail(DisconnectCause cause) {
		Debug.Log("[******* Photon ********] OnConnectionFail:" + cause.ToString());
		// Same mapping as OnFailedToConnectToPhoton, so both callbacks give the same code for a
		// given cause.
		switch(cause) {
		case DisconnectCause.ExceptionOnConnect:
			errorInfo = new RealTimeNetworkErrorInfo(1000, cause, "multiplay_error.connection");
			break;		
		case DisconnectCause.TimeoutDisconnect:
			errorInfo = new RealTimeNetworkErrorInfo(1001, cause, "multiplay_error.connection");
			break;
		case DisconnectCause.InternalReceiveException:
			errorInfo = new RealTimeNetworkErrorInfo(1002, cause, "multiplay_error.response_read");
			break;
		case DisconnectCause.DisconnectByServer:
			errorInfo = new RealTimeNetworkErrorInfo(1003, cause, "multiplay_error.disconnect_from_server");
			break;
		case DisconnectCause.DisconnectByServerUserLimit:
			errorInfo = new RealTimeNetworkErrorInfo(1004, cause, "multiplay_error.disconnect_from_server");
			break;
		case DisconnectCause.Exception:
			errorInfo = new RealTimeNetworkErrorInfo(1005, cause, "multiplay_error.exception");
			break;
		case DisconnectCause.InvalidRegion:
			errorInfo = new RealTimeNetworkErrorInfo(1006, cause, "multiplay_error.subscription_error");
			break;
		case DisconnectCause.MaxCcuReached:
			errorInfo = new RealTimeNetworkErrorInfo(1007, cause, "multiplay_error.auth_checks");
			break;
		default:
			errorInfo = new RealTimeNetworkErrorInfo(1099, cause, "multiplay_error.exception");
			break;
		}
	}
	#endregion
	/// <summary>
	/// リトライ用
	/// </summary>
	public enum NetworkRetryStatus {
		/// <summary>
		/// NONE is 0, and the rest count up from 1 in the order listed.
		/// </summary>
		NONE = 0,
		DOING,
		WAIT_RESPONSE,
		FINISHED,
	}
}
