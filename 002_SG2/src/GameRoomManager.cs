/*
 * Runs the turn cycle of a multiplayer quest room on top of RealTimeNetworkBase and the Photon
 * player and room custom properties. Initialize builds _userInfos from the room's partyInfo and
 * wires the Receiver callbacks. The master owns the battleProgress room property, advancing eTrn
 * and the turn-holder index pTrn, and each client acknowledges by copying eTrn into its
 * executeTurn property. UpdateTurn and UpdateTurnBack wait until every non-kicked player has
 * acknowledged, and then CompleteUpdateTurn adopts pTrn as currentTurnIdx. Timers in Update and in
 * the wait loops kick unresponsive players, and disconnect handling marks users offline and may
 * step the turn back.
 */
#define SYSLOG_ERROR

using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// マルチプレイ対戦中のルームを管理するクラス
/// 対戦中のユーザ状態と対戦の進行を管理する
/// </summary>
public partial class GameRoomManager : RealTimeNetworkBase
{
	/// <summary>
	/// Seconds; CheckAllUpdateTurn kicks lagging players once the wait reaches twice this value, 30
	/// s.
	/// </summary>
	public const float CONTROLL_TIMEOUT   = 15.0f;
	/// <summary>
	/// UpdateTurn disconnects a non-master whose turnSkipCount has reached this value.
	/// </summary>
	public const int TURN_SKIP_LIMIT      = 2;
	/// <summary>
	/// Seconds the master waits in CountThinkingTime before kicking the current turn holder;
	/// BB_TURN_KICK_SECOND replaces it in super-chain mode and also bounds the blood burst result
	/// wait.
	/// </summary>
	public const float NORMAL_TURN_KICK_SECOND = 25.0f;
	public const float BB_TURN_KICK_SECOND     = 37.0f;

	public const float BLOOD_BURST_COUNTDOWN_WAIT_TIME = 5.0f;

	public delegate void GameRoomManagerCommonCallBack();

	public enum UpdateTurnState : int
	{
		NONE = 0,
		UPDATED = 1,
	}

	#region Quest Socket Members

	[SerializeField]
	private QuestSocketReceiver _receiver;
	[SerializeField]
	private QuestSocketSender _sender;

	private int totalTurnCount; // 総ターン数
	private int currentTurnIdx; // 現在のターンユーザのインデックス
	/// <summary>
	/// Turn order, with one entry per distinct uid in partyInfo in first-appearance order;
	/// currentTurnIdx and pTrn index into it.
	/// </summary>
	private List<MultiplayGameUserInfo> _userInfos;

	private RoomParty[] _roomParties;
	private QuestController _questContoller;
	/// <summary>
	/// Seconds the current turn holder has been idle; the master accumulates it in
	/// CountThinkingTime and ResetThinkingTime zeroes it.
	/// </summary>
	private float turnThinkingTime;
	private int turnSkipCount;

	//ブラッドバースト専用resultデータ
	private Dictionary<string, BattleTurn> _bloodBurstResult;
	/// <summary>
	/// Number of results merged by the last CombineBloodBurstResult; it is reset to zero when a
	/// blood burst starts.
	/// </summary>
	private int _bloodBurstPlayerCount;

	/// <summary>
	/// NONE until this client has acknowledged the pending turn, UPDATED once UpdateTurnForMaster
	/// or UpdateTurnForMember has written executeTurn, and back to NONE in CompleteUpdateTurn.
	/// </summary>
	private UpdateTurnState _updateTurnState;

	public QuestSocketReceiver Receiver
	{
		get { return _receiver; }
	}

	public QuestSocketSender Sender
	{
		get { return _sender; }
	}
	#endregion

	//現在のターンユーザのインデックス
	public int CurrentTurnIdx
	{
		get
		{
			return currentTurnIdx;
		}
	}

	//現在のターンユーザの情報
	public MultiplayGameUserInfo CurrentTurnUser
	{
		get
		{
			return _userInfos[currentTurnIdx];
		}
	}

	/// <summary>
	/// 自分の順番がくるまで見た目上のターン数を取得する
	/// 。最大4行動
	/// </summary>
	public int RemainForMyTurn
	{
		get
		{
			int actionCount = 0;
			string myUserId = (string)GetPlayerCustomProperty(PhotonNetwork.player, "userId");
			if (_userInfos[currentTurnIdx].userId == myUserId)
			{
				return 0;
			}

			// Walks forward from currentTurnIdx with wrap-around, counting the online users met
			// before this player and stepping over offline ones. Example: four users,
			// currentTurnIdx 1, user 2 offline, this player at 3. Index 1 counts 1, index 2 is
			// skipped, and index 3 stops, giving 1. The loop runs at most Count times.
			int idx = currentTurnIdx;
			for (int i = 0; i < _userInfos.Count; i++)
			{
				if (_userInfos[idx].userId == myUserId)
				{
					break;
				}
				if(_userInfos[idx].networkState == MultiplayGameUserInfo.NetworkState.OFFLINE)
				{
					idx = (idx + 1) % _userInfos.Count;
					continue;
				}
				actionCount++;
				idx = (idx + 1) % _userInfos.Count;
			}
			return actionCount;
		}
	}

	//自分のターンかどうか
	public bool IsMyTurn
	{
		get
		{
			string myUserId = (string)GetPlayerCustomProperty(PhotonNetwork.player, "userId");
			if (_userInfos[currentTurnIdx].userId == myUserId)
			{
				return true;
			}
			return false;
		}
	}

	//現在の参加プレイヤー数
	public int PlayerCount
	{
		get
		{
			int count = 0;
			foreach (PhotonPlayer player in PhotonNetwork.playerList)
			{
				// Counts the room players that lack the kicked flag.
				int multiPlayState = (int)GetPlayerCustomProperty(player, "multiPlayState");
				if (CheckMultiPlayState(multiPlayState, MULTIPLAY_STATE_KICKED))
				{
					continue;
				}
				count++;
			}
			return count;
		}
	}
	public List<MultiplayGameUserInfo> UserInfos
	{
		get { return _userInfos; }
	}

	public int BloodBurstPlayerCount
	{
		get
		{
			return _bloodBurstPlayerCount;
		}
	}

	#region Set Up
	private void Awake()
	{
		// Chains to RealTimeNetworkBase.Awake, then creates the result dictionary that the blood
		// burst start paths clear.
		base.Awake();

		_bloodBurstResult = new Dictionary<string, BattleTurn>();
	}

	public bool Initialize()
	{
		_questContoller = QuestController.Instance;
		turnSkipCount = 0;

		//サーバに接続していない場合
		if (IsConnect == false)
		{
			return false;
		}
		//ゲーム開始リクエストが送信できる状態ではない場合
		if (PhotonNetwork.connectionStateDetailed != PeerState.Joined)
		{
			return false;
		}
		//部屋情報を取得
		this.CreateParties();

		//部屋主の端末でない場合
		string masterUid = _roomParties[0].uid;
		bool isCorrect = false;
		foreach (PhotonPlayer otherPlayer in PhotonNetwork.playerList)
		{
			string otherUserId = (string)GetPlayerCustomProperty(otherPlayer, "userId");
			if (otherUserId == masterUid)
			{
				isCorrect = true;
				break;
			}
		}
		if (isCorrect == false)
		{
			return false;
		}

		//部屋のユーザ情報を取得
		this.CreateUserInfoTurnTable();

		// ハンドラーをセットする
		Receiver.onRecvProduceCellHandler = this.OnRecvProduceCellHander;
		Receiver.onRecvConsumeCellHandler = this.OnRecvConsumeCellHander;
		Receiver.onRecvConnectCellHandler = this.OnRecvConnectCellHander;
		// Two receive slots share overloaded names: the cancel and continue delegates bind the
		// OnRecvConnectCellHander and OnRecvChangePuzzleHander overloads whose parameter types
		// match them.
		Receiver.onRecvConnectCancelHandler = this.OnRecvConnectCellHander;
		Receiver.onRecvHealPuzzleHandler = this.OnRecvHealPuzzleHander;
		Receiver.onRecvAllyAttackHandler = this.OnRecvAllyAttackHander;
		Receiver.onRecvEnemyAttackHandler = this.OnRecvEnemyAttackHander;
		Receiver.onRecvEnemyPreemtiveAttackHander = this.OnRecvEnemyPreemtiveAttackHander;
		Receiver.onRecvChangePuzzleHandler = this.OnRecvChangePuzzleHander;
		Receiver.onRecvContinueHandler = this.OnRecvChangePuzzleHander;
		Receiver.onRecvTurnSkipHandler = this.OnRecvTurnSkipHandler;
		Receiver.onRecvExecuteSkillHandler = this.OnRecvExecuteSkillHandler;
		Receiver.onRecvSkillCounterHandler = this.OnRecvSkillCounterHandler;
		Receiver.onRecvStartBloodBurstHandler = this.OnRecvStartBloodBurstHandler;
		Receiver.onRecvResultBloodBurstHandler = this.OnRecvResultBloodBurstHandler;
		Receiver.onRecvBloodBurstTotalDamageHandler = this.OnRecvBloodBurstTotalDamageHandler;
		Receiver.onRecvEmoteHandler = this.OnRecvEmoteHandler;
		Receiver.onRecvKickHandler = this.OnRecvKickHandler;


		return true;
	}

	//マルチユーザ情報の作成
	private void CreateParties()
	{
		// partyInfo holds one RoomParty per character, and Initialize checks entry 0 against the
		// room's players.
		string partyInfo = (string)GetRoomCustomProperty("partyInfo");
		this._roomParties = DeserializeRoomParty(partyInfo);
	}

	//マルチユーザ情報の作成
	private void CreateUserInfoTurnTable()
	{
		this.currentTurnIdx = 0;
		this._userInfos = new List<MultiplayGameUserInfo>();

		// characterSameDic serves only as a set of uids already turned into users. Entries [A, A,
		// B, C, B] yield users A, B and C with two, two and one characters.
		Dictionary<string, int> characterSameDic = new Dictionary<string, int>();
		for (int i = 0; i < _roomParties.Length; i++)
		{
			RoomParty party = _roomParties[i];
			//すでに追加されているユーザである場合
			if (characterSameDic.ContainsKey(party.uid))
			{
				continue;
			}

			//マルチプレイ用ユーザ情報を作成
			MultiplayGameUserInfo userInfo = new MultiplayGameUserInfo();
			userInfo.userId = party.uid;
			userInfo.iconCharacterId = party.cid;
			bool isPlay = false;
			// A user is ONLINE only if a room player carries the same userId and lacks the kicked
			// flag; userName stays unset when no such player exists.
			foreach (PhotonPlayer otherPlayer in PhotonNetwork.playerList)
			{
				if ((string)GetPlayerCustomProperty(otherPlayer, "userId") == userInfo.userId)
				{
					userInfo.userName = otherPlayer.name;

					int multiPlayState = (int)GetPlayerCustomProperty(otherPlayer, "multiPlayState");
					if (CheckMultiPlayState(multiPlayState, MULTIPLAY_STATE_KICKED))
					{
						isPlay = false;
					}
					else
					{
						isPlay = true;
					}
					break;
				}
			}
			userInfo.rank = party.rank;
			if (isPlay)
			{
				userInfo.networkState = MultiplayGameUserInfo.NetworkState.ONLINE;
			}
			else
			{
				userInfo.networkState = MultiplayGameUserInfo.NetworkState.OFFLINE;
			}

			//ユーザのキャラクタを作成
			userInfo.characters = new List<MultiplayGameCharacterInfo>();
			// Starting at j = i is enough because i is the uid's first occurrence; it also
			// guarantees that characters has at least one entry, which the leader loop below
			// relies on.
			for (int j = i; j < _roomParties.Length; j++)
			{
				RoomParty charParty = _roomParties[j];
				if (charParty.uid != userInfo.userId)
				{
					continue;
				}

				MultiplayGameCharacterInfo characterInfo = new MultiplayGameCharacterInfo();
				characterInfo.userCharacterId = charParty.ucid;
				characterInfo.characterId = charParty.cid;
				characterInfo.skillLevel = charParty.slv;
				characterInfo.level = charParty.plv;
				characterInfo.luck = 1; // ※クエスト中は現在使用しないので適当に入れておく
				characterInfo.useLeaderSkill = false;
				userInfo.characters.Add(characterInfo);
			}
			this._userInfos.Add(userInfo);
			characterSameDic.Add(party.uid, 1);
		}

		//ターン順序を作成
		for (int i = 0; i < 2 && i < this._userInfos.Count; i++)
		{
			// Only the first character of at most the first two users gets useLeaderSkill.
			this._userInfos[i].characters[0].useLeaderSkill = true;
		}

		Debug.Log("[******** GameRoomManager ********]MultiplayGameUserInfo count:" + this._userInfos.Count);
	}

	//対戦開始時に準備完了を通知する。
	public void SetQuestStartState()
	{
		int multiPlayState = this.MyMultiplayState;
		// Adds 16 to the multiplay state and resets executeTurn to 0, which matches the eTrn 0
		// that createProgressData writes on the master.
		multiPlayState = AddMultiPlayState(multiPlayState , 16);
		SetPlayerCustomProperty(MyPlayer, "multiPlayState", multiPlayState, false);
		SetPlayerCustomProperty(MyPlayer, "executeTurn", 0, true);

		if (IsMaster)
		{
			this.createProgressData();
		}
		this._updateTurnState = UpdateTurnState.NONE;
	}

	//戦闘時ジャマーにてプログレスデータを作成するマスタークライント
	private void createProgressData()
	{
		RoomBattleProgressData progressData = new RoomBattleProgressData();
		// All three counters start at 0, so the first UpdateTurnForMaster keeps pTrn at 0 and only
		// raises eTrn to 1.
		progressData.eTrn = 0;
		progressData.pTrn = 0;
		progressData.nTrn = 0;

		string json = JsonWriter.Serialize(progressData);
		SetRoomCustomProperty ("battleProgress", json, true);

	}
	#endregion

	private void Update()
	{
		CountThinkingTime();
	}

	private void CountThinkingTime()
	{
		// Only the master times the turn, and only while the puzzle component is enabled, it is
		// someone else's turn and no battle plan is pending.
		if (this._questContoller == null)
		{
			return;
		}
		if (this._questContoller.puzzle.enabled == false)
		{
			return;
		}
		
		if (IsMaster == false)
		{
			return;
		}

		if (IsMyTurn)
		{
			return;
		}

		//選択中のカードがある場合は、制限時間なし
		BattleTurnAlliesPlan.BattleTurnPlanInfomation planInfo = _questContoller.battle.BattlePlan.GetPlanInfomation();
		if (planInfo == null)
		{
			float kickTiime = NORMAL_TURN_KICK_SECOND;
			if (_questContoller.IsSuperChainMode)
			{
				kickTiime = BB_TURN_KICK_SECOND;
			}

			// Fires once, on the frame the running time crosses the limit. With a 25 s limit,
			// 24.98 + 0.03 crosses; after that turnThinkingTime is already past the limit, so the
			// check stays false until ResetThinkingTime. If the holder is not in the room, the
			// method returns before adding deltaTime, so the crossing is retried next frame.
			if (turnThinkingTime < kickTiime && turnThinkingTime + Time.deltaTime >= kickTiime)
			{
				PhotonPlayer kickPlayer = GetPlayer(CurrentTurnUser.userId);
				if (kickPlayer == null)
				{
					return;
				}
				KickPlayer(kickPlayer);
			}
			turnThinkingTime += Time.deltaTime;
		}
	}

	private PhotonPlayer GetPlayer(string userId)
	{
		// Linear search of the room players by userId property; returns null when none matches.
		PhotonPlayer iPlayer = null;
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			string otherUserId = (string)GetPlayerCustomProperty(player, "userId");

			if (userId == otherUserId)
			{
				iPlayer = player;
				break;
			}
		}
		return iPlayer;
	}

	/// <summary>
	/// マスター用のターン更新
	/// </summary>
	public void UpdateTurnForMaster(bool isForward)
	{
		//マスターでない場合は処理しない
		if (IsMaster == false)
		{
			return;
		}

		RoomBattleProgressData battleProgress = GetBattleProgressData();
		// If the property is missing, a fresh one is published and a zeroed local copy is used, so
		// this update behaves like the first one.
		if (battleProgress == null)
		{
			this.createProgressData();
			battleProgress = new RoomBattleProgressData();
		}

		//ブラッドバースト受信中でない場合は、プッシュ側が次のユーザを決める
		if (battleProgress.eTrn != 0)
		{
			// pTrn moves only once eTrn is non-zero, so the very first update leaves user 0 as the
			// turn holder. Forward steps wrap with modulo: with three users and pTrn 2, the next
			// candidate is 0, then 1 if 0 is offline. With nobody online, pTrn ends where it
			// started after userCount steps.
			int userCount = this._userInfos.Count;
			if (isForward)
			{
				for (int i = 0; i < userCount; i++)
				{
					battleProgress.pTrn = (battleProgress.pTrn + 1) % userCount;

					if (_userInfos[battleProgress.pTrn].networkState == MultiplayGameUserInfo.NetworkState.ONLINE)
					{
						break;
					}
				}
			}
			else
			{
				for (int i = 0; i < userCount; i++)
				{
					// Steps backwards, wrapping from 0 to userCount - 1, and stops at the first
					// online user.
					battleProgress.pTrn--;
					if (battleProgress.pTrn < 0)
					{
						battleProgress.pTrn = userCount - 1;
					}
					if (_userInfos[battleProgress.pTrn].networkState == MultiplayGameUserInfo.NetworkState.ONLINE)
					{
						break;
					}
				}
			}
		}

		// eTrn rises on every update, even when pTrn does not move, and the master acknowledges at
		// once through its own executeTurn, which CheckAllUpdateTurn compares.
		battleProgress.eTrn++;
		string json = JsonWriter.Serialize(battleProgress);
		SetRoomCustomProperty("battleProgress", json, true);
		SetPlayerCustomProperty(MyPlayer, "executeTurn", battleProgress.eTrn, true);

		this._updateTurnState = UpdateTurnState.UPDATED;
	}


	/// <summary>
	/// マスター以外用のターン更新
	/// </summary>
	public void UpdateTurnForMember()
	{
		//マスターにはない処理
		if (IsMaster)
		{
			return;
		}

		RoomBattleProgressData battleProgress = GetBattleProgressData();
		if (battleProgress == null)
		{
			return;
		}

		//ターン更新処理が完了している場合は、何もしない
		if (this._updateTurnState == UpdateTurnState.NONE)
		{
			//自分のターンを完了させる
			int executeTurn = (int)GetPlayerCustomProperty(MyPlayer, "executeTurn");
			if (executeTurn != battleProgress.eTrn)
			{
				SetPlayerCustomProperty(MyPlayer, "executeTurn", battleProgress.eTrn, true);
				_updateTurnState = UpdateTurnState.UPDATED;
			}
		}
	}

	//各ユーザの準備完了ステータスをチェック
	public bool CheckAllUpdateTurn(float time)
	{
		// Stays false until this client has acknowledged; after that, every non-kicked player's
		// executeTurn must equal eTrn. The first lagging player ends the check, so at most one
		// player is kicked per call: only by the master, only a non-master player, and only after
		// 30 s.
		if (this._updateTurnState == UpdateTurnState.NONE)
		{
			return false;
		}


		RoomBattleProgressData battleProgress = GetBattleProgressData();
		if (battleProgress == null)
		{
			return false;
		}

		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			int multiPlayState = (int)GetPlayerCustomProperty(player, "multiPlayState");
			if (CheckMultiPlayState(multiPlayState, MULTIPLAY_STATE_KICKED))
			{
				continue;
			}
			int executeTurn = (int)GetPlayerCustomProperty(player, "executeTurn");
			if (executeTurn != battleProgress.eTrn)
			{
				//30秒待ってもターンが更新されないならKick
				if (time >= CONTROLL_TIMEOUT*2.0f && IsMaster && !player.isMasterClient)
				{
					KickPlayer(player);

				}
				return false;
			}
		}
		return true;
	}

	//ターン更新処理を完了する
	public void CompleteUpdateTurn()
	{
		RoomBattleProgressData battleProgress = GetBattleProgressData();
		//マスターの場合
		if (IsMaster)
		{
			// Only the master commits nTrn = eTrn, which SendBattleTurnPlan later sends as the
			// turn number.
			battleProgress.nTrn = battleProgress.eTrn;
			string json = JsonWriter.Serialize(battleProgress);
			SetRoomCustomProperty("battleProgress", json, true);
		}

		RemoveStateExecuteSkill();
		//ターンを更新
		this.currentTurnIdx = battleProgress.pTrn;
		ResetThinkingTime();
		this._updateTurnState = UpdateTurnState.NONE;
	}

	private void ResetThinkingTime()
	{
		turnThinkingTime = 0.0f;
	}

	/// <summary>
	/// ターンを更新し、すべてのユーザがターンを更新するまで待つコルーチン
	/// </summary>
	public IEnumerator UpdateTurn()
	{
		//切断時間ルール
		if (turnSkipCount >= TURN_SKIP_LIMIT && (IsMaster == false))
		{
			// A non-master who has skipped TURN_SKIP_LIMIT times quits instead of taking part in
			// the update.
			_disconnectForTurnSkip();
			yield break;
		}

		if (IsMaster)
		{
			this.UpdateTurnForMaster(true);
		}

		float time = 0.0f;

		while (this.CheckAllUpdateTurn(time) == false)
		{
			// Each frame, a waiting notice is shown once, on the frame the wait crosses 3 s, and a
			// non-master retries its acknowledgement. At 35 s the wait ends with error 2001
			// through OnWaitStateError, which quits the room, so the 30 s kick in
			// CheckAllUpdateTurn comes first.
			if ((time < 3.0f) && (time + Time.deltaTime >= 3.0f))
			{
				OnWaitStateDelay();
			}

			if (IsMaster == false)
			{
				this.UpdateTurnForMember();
			}
			time += Time.deltaTime;
			if (time >= 35.0f)
			{
				DisconnectCause cause = DisconnectCause.Exception;
				this.errorInfo = new RealTimeNetworkErrorInfo(2001, cause, "multiplay_error.exception");

				OnWaitStateError(errorInfo);
				yield break;
			}
			yield return null;
		}

		// The notice is removed before the turn is committed.
		OnWaitStateComplete();

		this.CompleteUpdateTurn();
	}

	/// <summary>
	/// ターンを更新し、すべてのユーザがターンを更新するまで待つコルーチン
	/// </summary>
	public IEnumerator UpdateTurnBack()
	{
		// Same wait as UpdateTurn, except that the master moves pTrn backwards and no turn-skip
		// limit applies.
		if (IsMaster)
		{
			this.UpdateTurnForMaster(false);
		}

		float time = 0.0f;

		while (this.CheckAllUpdateTurn(time) == false)
		{
			if ((time < 3.0f) && (time + Time.deltaTime >= 3.0f))
			{
				OnWaitStateDelay();
			}

			if (IsMaster == false)
			{
				this.UpdateTurnForMember();
			}
			time += Time.deltaTime;
			if (time >= 35.0f)
			{
				DisconnectCause cause = DisconnectCause.Exception;
				this.errorInfo = new RealTimeNetworkErrorInfo(2001, cause, "multiplay_error.exception");

				OnWaitStateError(errorInfo);
				yield break;
			}
			yield return null;
		}

		OnWaitStateComplete();

		this.CompleteUpdateTurn();
	}

	/// <summary>
	/// ルームカスタムプロパティから現在の進行状況を取得します
	/// </summary>
	public RoomBattleProgressData GetBattleProgressData()
	{
		string json = (string)GetRoomCustomProperty("battleProgress");
		// Returns null when the property is missing or empty. UpdateTurnForMaster recreates it,
		// and UpdateTurnForMember and CheckAllUpdateTurn return early.
		if (string.IsNullOrEmpty(json))
		{
			return null;
		}

		RoomBattleProgressData battleProgress = JsonReader.Deserialize<RoomBattleProgressData>(json);
		return battleProgress;
	}


	//対戦終了の状態になったことを通知
	public void SetFinishStatus()
	{
		int state = MyMultiplayState;
		// Adds 64 to the multiplay state; WaitFinishStatus waits for all members to reach 64, and
		// the disconnect handlers stop reacting once this client has it.
		state = AddMultiPlayState(this.MyMultiplayState, 64);
		SetPlayerCustomProperty(MyPlayer, "multiPlayState", state, true);
	}

	public void SetQuitStatus()
	{
		int state = MyMultiplayState;
		// Adds 128 before disconnecting, so the master-switch and player-disconnect handlers
		// ignore later events on this client.
		state = AddMultiPlayState(this.MyMultiplayState, 128);
		SetPlayerCustomProperty(MyPlayer, "multiPlayState", state, true);
		Disconnect();
	}

	//ルームから退場する。
	public void Disconnect()
	{
		if (IsConnect)
		{
			PhotonNetwork.Disconnect();
		}
	}


	//同期コルーチン
	public IEnumerator WaitFinishStatus(GameRoomManagerCommonCallBack waitCompleted, RealTimeNetworkExceptionHandler errorHandler)
	{
		//全員が完了状態になるまで待つ
		yield return StartCoroutine(this.waitForAllMemberMultiplayState(64, errorHandler));

		//エラーがない
		if (this.LastError.ErrorCode == 0)
		{
			// waitCompleted runs only when the wait ended with LastError code 0.
			if (waitCompleted != null)
			{
				waitCompleted();
			}
		}
	}

	//自分がスキルを発動を実行している場合
	public void SetStateExecuteSkill()
	{
		int multiPlayState = AddMultiPlayState(MyMultiplayState, MULTIPLAY_STATE_EXECUTE_SKILL);
		SetPlayerCustomProperty(MyPlayer, "multiPlayState", multiPlayState, true);
	}

	public void SetStateFinishSkill()
	{
		int multiPlayState = AddMultiPlayState(MyMultiplayState, MULTIPLAY_STATE_FINISH_SKILL);
		SetPlayerCustomProperty(MyPlayer, "multiPlayState", multiPlayState, true);
	}

	public void RemoveStateExecuteSkill()
	{
		// Clears the mask 393216 with SubMultiPlayState and publishes the result; SendExecuteSkill
		// and its receive side call this before SetStateExecuteSkill.
		int multiPlayState = SubMultiPlayState(MyMultiplayState, 393216);
		SetPlayerCustomProperty(MyPlayer, "multiPlayState", multiPlayState, true);
	}

	public int GetSubLeaderIndex()
	{
		// Unboxes the subleader room property straight to int.
		return (int)GetRoomCustomProperty("subleader");
	}

	#region Room State Events
	public void OnWaitStateError(RealTimeNetworkErrorInfo errorInfo)
	{
		Dbg.Error("[******* GameRoomManager ********] OnWaitStateError" + errorInfo.ErrorCode);

		// Any wait failure ends the session for this client: it quits the room and shows the
		// wait-state error.
		this.SetQuitStatus();
		this._questContoller.MultiplayerDisconnectError("multiplay_error.wait_state_quest");
	}

	public void OnWaitStateDelay()
	{
		Dbg.Error("[******* GameRoomManager ********] OnWaitStateDelay" + errorInfo.ErrorCode);

		// Shown once per wait through the 3 s crossing check in UpdateTurn and UpdateTurnBack;
		// OnWaitStateComplete removes it.
		_questContoller.InstantiateMultiNotice("他のメンバーの準備を待っているぞ");
	}

	public void OnWaitStateComplete()
	{
		Dbg.Error("[******* GameRoomManager ********] OnWaitStateComplete" + errorInfo.ErrorCode);

		_questContoller.DeleteMultiNotice();
	}
	#endregion

	#region RealTimeNetworkBase オーバーライド イベント

	protected override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		Debug.Log("[******* GameRoomManager ********] OnPhotonPlayerPropertiesChanged: new Master " + newMasterClient.name);
		//クエスト正常終了後
		if ((MyMultiplayState & 64) > 0)
		{
			return;
		}

		//自分が切断した
		if ((MyMultiplayState & 128) > 0)
		{
			return;
		}
		// If neither the finish (64) nor the quit (128) flag is set, this client quits and shows
		// the owner-left error, because turn progress was driven by the old master.
		this.SetQuitStatus();

		//マスターが切断する前にゲームが終了していない場合
		//これ以上の処理が不可能なため、致命的なエラーを表示する
		this._questContoller.OwnerLeftError();
	}


	//他のプレイヤが切断した
	protected override void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		Debug.Log("[******* GameRoomManager ********] OnPhotonPlayerDisconnected:" + player.name);

		_disconnectOtherPlayer(player);
	}

	private void _disconnectOtherPlayer(PhotonPlayer player)
	{
		//クエスト正常終了後
		if ((MyMultiplayState & 64) > 0)
		{
			return;
		}

		//自分が切断した
		if ((MyMultiplayState & 128) > 0)
		{
			return;
		}

		// Marks the matching user OFFLINE once; a second disconnect or kick for the same user
		// returns before the banner.
		string userId = (string)GetPlayerCustomProperty(player, "userId");
		foreach (MultiplayGameUserInfo memberInfo in _userInfos)
		{
			if (memberInfo.userId == userId)
			{
				//既に切断しているユーザである場合
				if (memberInfo.networkState == MultiplayGameUserInfo.NetworkState.OFFLINE)
				{
					return;
				}

				memberInfo.networkState = MultiplayGameUserInfo.NetworkState.OFFLINE;
				break;
			}
		}
		_questContoller.ShowLeaveBanner(player.name);
		_questContoller.menuBar.MultiplayIconManager.SetOffline(userId);

		//現在切断したユーザのターンである場合
		if (CurrentTurnUser.userId == userId)
		{
			// If the leaving user held the turn and no plan is pending, normal mode cancels their
			// partial chain and reopens input, while super-chain mode steps the turn back to an
			// earlier online user. When both the ally and enemy attacks of the plan have been
			// received, nothing is rolled back.
			BattleTurnAlliesPlan.BattleTurnPlanInfomation planInfo = _questContoller.battle.BattlePlan.GetPlanInfomation();
			if (planInfo == null)
			{
				if (!_questContoller.IsSuperChainMode)
				{
					SocketConnectCancelData data = new SocketConnectCancelData();
					StartCoroutine(this._RecvConnectCancelHander(data));
					StartCoroutine(this._questContoller.StartTurnInputEnable());
				}
				else
				{
					StartCoroutine (_backTurn());
				}
			}
			else if (planInfo.recvState == (BattleTurnAlliesPlan.BattleTurnPlanInfomation.RECV_ALLY_ATTACK | BattleTurnAlliesPlan.BattleTurnPlanInfomation.RECV_ENEMY_ATTACK))
			{
				//ターンを巻き戻さない
			}
		}
	}

	private IEnumerator _backTurn()
	{
		// Repeats UpdateTurnBack until the turn holder is online, each step waiting for all
		// acknowledgements, then refreshes the turn icons.
		yield return StartCoroutine(UpdateTurnBack());

		while (CurrentTurnUser.networkState == MultiplayGameUserInfo.NetworkState.OFFLINE)
		{
			yield return StartCoroutine(UpdateTurnBack());
		}

		this._questContoller.menuBar.MultiplayIconManager.SwitchPlayerTurn(CurrentTurnIdx, IsMyTurn);
	}

	//ルームへの接続に失敗
	protected override void OnConnectionFail (DisconnectCause cause)
	{
		base.OnConnectionFail (cause);

		Dbg.Error("[******* GameRoomManager ********] OnConnectionFail:" + cause.ToString());
		//部屋主であった場合、オフラインモードに移行し、ゲームを継続
		if (IsMaster)
		{
			// The master continues alone, with the turn index reset to 0 and solo mode entered;
			// any other client shows the connect-fail error.
			currentTurnIdx = 0;
			_questContoller.ChangeSoloMode (true);
		}
		else
		{
			this._questContoller.MultiplayerDisconnectError("multiplay_error.connect_fail_quest");
		}
			
	}
		
	/// <summary>
	/// オフラインモードへ移行
	/// </summary>
	protected IEnumerator _changeOfflineMode()
	{
		// After disconnecting, waits frame by frame until Photon reports PeerCreated, then turns
		// on offlineMode and switches to solo with turn index 0.
		PhotonNetwork.Disconnect ();
		while (PhotonNetwork.connectionStateDetailed != PeerState.PeerCreated)
		{
			yield return null;
		}
		PhotonNetwork.offlineMode = true;
		currentTurnIdx = 0;
		_questContoller.ChangeSoloMode (true);
	}	

	/// <summary>
	/// 自分がルームから退場したイベント
	/// </summary>
	protected override void OnLeftRoom()
	{
		Debug.Log("[******* GameRoomManager ********] OnLeftRoom");
		// Leaving the room, for any reason, is reported as a connection failure.
		this._questContoller.MultiplayerDisconnectError("multiplay_error.connect_fail_quest");
	}
	/// <summary>
	/// ユーザをKICKした
	/// </summary>
	protected override void OnKickPlayer(PhotonPlayer kickPlayer)
	{
		// Broadcasts the kick by userId, so other clients can mark the user through
		// OnRecvKickHandler.
		Debug.Log("[******* GameRoomManager ********] OnKickPlayer");
		//KICK情報を通知
		this.SendKick(kickPlayer);
	}
	#endregion

	#region Blood Burst Operation

	public IEnumerator waitBloodBurstFinished()
	{
		//全員が完了状態になるまで待つ
		float time = 0.0f;
		// Polls every frame; after 60 s without all results, the client quits with the wait-state
		// error. On success, the last error code is cleared and true is yielded.
		while(CheckAllMemberBloodBurstFinished(time) == false)
		{
			time += Time.deltaTime;
			if (time >= 60.0f)
			{
				this.SetQuitStatus();
				this._questContoller.MultiplayerDisconnectError("multiplay_error.wait_state_quest");
				yield break;
			}
			yield return null;
		}
		this.lastErrorInfo.ErrorCode = 0;
		yield return true;
	}

	/// <summary>
	/// 全員がブラッドバーストの終了条件を満たしているか
	/// </summary>
	/// <returns>The all member blood burst finished.</returns>
	private bool CheckAllMemberBloodBurstFinished(float time)
	{
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			int multiPlayState = (int)GetPlayerCustomProperty(player, "multiPlayState");

			if (CheckMultiPlayState(multiPlayState, MULTIPLAY_STATE_KICKED))
			{
				continue;
			}

			// Each non-kicked room player must have a stored result. The first missing one ends
			// the check, and after BB_TURN_KICK_SECOND (37 s) the master kicks that player unless
			// it is the master itself.
			string userId = (string)GetPlayerCustomProperty(player, "userId");
			if (_bloodBurstResult.ContainsKey(userId) == false)
			{
				//37秒待っても結果が届かないならKick
				if (time >= BB_TURN_KICK_SECOND && IsMaster && !player.isMasterClient)
				{
					KickPlayer(player);
				}

				return false;
			}
		}
		return true;
	}

	public BattleTurn CombineBloodBurstResult(BattleTurn turn)
	{
		// Clears the chain info of turn, then merges the stored result of each room player that
		// sent one; _bloodBurstPlayerCount ends as the number merged. Stored results of users no
		// longer in the room are skipped.
		turn.ResetCurrentChainInfo();
		_bloodBurstPlayerCount = 0;
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			//リザルトを送っていないプレイヤーは無視(接続切れなど)
			string userId = (string)GetPlayerCustomProperty(player, "userId");
			if (_bloodBurstResult.ContainsKey(userId) == false)
			{
				continue;
			}
			BattleTurn resultTurn = _bloodBurstResult[userId];
			turn.CombineChain(resultTurn);
			_bloodBurstPlayerCount++;
		}

		return turn;
	}

	/// <summary>
	/// CellResetReadyのState通知
	/// </summary>
	public void SetStateBloodBurstCellResetReady()
	{
		// SendStartBloodBurst and OnRecvStartBloodBurstHandler clear this flag when a blood burst
		// starts.
		int multiPlayState = AddMultiPlayState (MyMultiplayState, RealTimeNetworkBase.MULTIPLAY_STATE_WAIT_BB_RESET);
		SetPlayerCustomProperty (MyPlayer, "multiPlayState", multiPlayState, true);
	}

	public void RemoveStateBloodBurstCellResetReady()
	{
		int multiPlayState = SubMultiPlayState (MyMultiplayState, RealTimeNetworkBase.MULTIPLAY_STATE_WAIT_BB_RESET);
		SetPlayerCustomProperty (MyPlayer, "multiPlayState", multiPlayState, true);
	}

	#endregion
}
