/*
 * Bridges puzzle and battle events between the local QuestController and the other room members.
 * Each public Send method packs local state into a socket payload and passes it to Sender. Each
 * private OnRecv handler, wired to Receiver in Initialize, applies an incoming payload. Most
 * receive handlers start a coroutine that first waits until the puzzle reports IsInitialized, or
 * until BattlePlan.IsReceiveReadyOK, so messages that arrive early are held rather than dropped.
 * Many handlers call ResetThinkingTime, which restarts the master's idle-kick timer in
 * CountThinkingTime, and blood burst results are collected per user in _bloodBurstResult.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// マルチプレイ対戦中のルームを管理するクラス
/// 対戦中のユーザ状態と対戦の進行を管理する
/// </summary>
public partial class GameRoomManager
{
	//Puzzle操作

	//戦闘開始、落下後のセルを生成
	private void OnRecvProduceCellHander(SocketProducePuzzleData data)
	{
		// Applying is deferred to a coroutine so the handler returns at once even while the puzzle
		// is not ready yet.
		StartCoroutine(_RecvProduceCellHander(data));
	}

	private IEnumerator _RecvProduceCellHander(SocketProducePuzzleData data)
	{
		yield return StartCoroutine(WaitPuzzleInit());
		_questContoller.puzzle.ProduceRecvDataCells(data);
	}

	public void SendProduceCell(SocketProducePuzzleData data)
	{
		Sender.SendProducePuzzle(data);
	}

	//セルのタップ
	private void OnRecvConsumeCellHander(SocketConsumePuzzleData data)
	{
		StartCoroutine(_RecvConsumeCellHander(data));
	}

	private IEnumerator _RecvConsumeCellHander(SocketConsumePuzzleData data)
	{
		// Once the puzzle exists, the execute-skill state is cleared before the remote consumption
		// is replayed; then the idle timer restarts and the current member's thinking icon is
		// hidden if one is shown.
		yield return StartCoroutine(WaitPuzzleInit());

		RemoveStateExecuteSkill();
		_questContoller.puzzle.ConsumeRecvDataCells(data);
		ResetThinkingTime();
		if (_questContoller.menuBar.MultiplayIconManager.CurrentIcon != null)
		{
			_questContoller.menuBar.MultiplayIconManager.CurrentIcon.HydeThink();
		}
	}
		
	public void SendConsumeCell(Puzzle.CellList cellList)
	{
		// Stops the local control countdown, then converts the tapped cells to row/column pairs in
		// list order; a list of three cells yields puzzleCount 3 and three positions. The
		// execute-skill state is cleared only after sending.
		_questContoller.menuBar.MultiplayIconManager.FinishContollCountDown();
		SocketConsumePuzzleData data = new SocketConsumePuzzleData();

		data.puzzleCount = cellList.Count;
		data.consumePuzzle = new SocketPuzzlePosData[data.puzzleCount];
		for(int i = 0; i < data.puzzleCount; i++)
		{
			data.consumePuzzle[i] = new SocketPuzzlePosData();
			data.consumePuzzle[i].row = cellList[i].Row;
			data.consumePuzzle[i].column = cellList[i].Column;
		}
		Sender.SendConsumePuzzle(data);

		RemoveStateExecuteSkill();
	}

	//セルのスワイプ
	private void OnRecvConnectCellHander(SocketConnectPuzzleData data)
	{
		StartCoroutine(_RecvConnectCellHander(data));
		ResetThinkingTime();
	}

	private IEnumerator _RecvConnectCellHander(SocketConnectPuzzleData data)
	{
		yield return StartCoroutine(WaitPuzzleInit());
		_questContoller.puzzle.ConnectRecvDataCells(data);
	}

	public void SendConnectCell(Puzzle.CellList cellList)
	{
		// Same packing as SendConsumeCell, but for the swiped chain, without touching the
		// countdown or the skill state.
		SocketConnectPuzzleData data = new SocketConnectPuzzleData();

		data.puzzleCount = cellList.Count;
		data.connectPuzzle = new SocketPuzzlePosData[data.puzzleCount];
		for(int i = 0; i < data.puzzleCount; i++)
		{
			data.connectPuzzle[i] = new SocketPuzzlePosData();
			data.connectPuzzle[i].row = cellList[i].Row;
			data.connectPuzzle[i].column = cellList[i].Column;
		}
		Sender.SendConnectPuzzle(data);
	}

	//セルのキャンセル
	private void OnRecvConnectCellHander(SocketConnectCancelData data)
	{
		// Overload of the connect handler chosen by parameter type; Initialize registers it as
		// onRecvConnectCancelHandler.
		ResetThinkingTime();
		StartCoroutine(_RecvConnectCancelHander(data));
	}

	private IEnumerator _RecvConnectCancelHander(SocketConnectCancelData data)
	{
		yield return StartCoroutine(WaitPuzzleInit());
		_questContoller.puzzle.ConnectCancelRecvData(data);
	}

	public void SendConnectCancel()
	{
		// The cancel payload is sent with no fields set here.
		SocketConnectCancelData data = new SocketConnectCancelData();
		Sender.SendConnectCancel(data);
	}

	private void OnRecvHealPuzzleHander(SocketHealPuzzleData data)
	{
		StartCoroutine(_OnRecvHealPuzzleHander(data));
		ResetThinkingTime();
	}

	private IEnumerator _OnRecvHealPuzzleHander(SocketHealPuzzleData data)
	{
		// Spins one frame at a time until BattlePlan reports IsReceiveReadyOK, then hands over the
		// heal plan together with data.turn.
		while (_questContoller.battle.BattlePlan.IsReceiveReadyOK == false)
		{
			yield return null;
		}
		_questContoller.battle.BattlePlan.RecvHealPlan(data.turn, data.healInfo);
	}

	private void OnRecvAllyAttackHander(SocketAllyAttackData data)
	{
		StartCoroutine(_OnRecvAllyAttackHander(data));
		ResetThinkingTime();
	}

	private IEnumerator _OnRecvAllyAttackHander(SocketAllyAttackData data)
	{
		while (_questContoller.battle.BattlePlan.IsReceiveReadyOK == false)
		{
			yield return null;
		}
		_questContoller.battle.BattlePlan.RecvAllyAttackPlan(data.turn, data.attackInfos);
	}

	private void OnRecvEnemyAttackHander(SocketEnemyAttackData data)
	{
		StartCoroutine(_OnRecvEnemyAttackHander(data));
		ResetThinkingTime();
	}

	private IEnumerator _OnRecvEnemyAttackHander(SocketEnemyAttackData data)
	{
		while (_questContoller.battle.BattlePlan.IsReceiveReadyOK == false)
		{
			yield return null;
		}
		_questContoller.battle.BattlePlan.RecvEnemyAttackPlan(data.turn, data.attackInfos);
	}

	private void OnRecvEnemyPreemtiveAttackHander(SocketEnemyPreemtiveAttackData data)
	{
		StartCoroutine(_OnRecvEnemyPreemtiveAttackHander(data));
	}

	private IEnumerator _OnRecvEnemyPreemtiveAttackHander(SocketEnemyPreemtiveAttackData data)
	{
		// Unlike the other plan handlers, this applies immediately without waiting for
		// IsReceiveReadyOK and does not reset the thinking time.
		_questContoller.battle.BattlePlan.RecvEnemyPreemtiveAttackPlan(data.turn, data.attackInfos);
		yield return null;
	}


	public void SendBattleTurnPlan(BattleTurnAlliesPlan.BattleTurnPlanInfomation pInfo)
	{
		StartCoroutine(_SendBattleTurnPlan(pInfo));
	}

	private IEnumerator _SendBattleTurnPlan(BattleTurnAlliesPlan.BattleTurnPlanInfomation pInfo)
	{
		// Every part is sent with progress.nTrn, which CompleteUpdateTurn on the master sets from
		// eTrn; the three parts go out one frame apart in the order heal, ally attack, enemy
		// attack.
		RoomBattleProgressData progress = GetBattleProgressData();
		yield return null;
		//回復情報の送信
		SocketHealPuzzleData healData = new SocketHealPuzzleData();
		healData.healInfo = pInfo.healPlan;
		// A missing heal plan is replaced with an all-zero one, so the heal message is always sent
		// with a non-null healInfo.
		if (healData.healInfo == null)
		{
			healData.healInfo = new BattleTurnAlliesPlan.PlanHealInfomation();
			healData.healInfo.healPoint = 0;
			healData.healInfo.afterHP = 0;
			healData.healInfo.healCount = 0;
		}
		Sender.SendHealPuzzle(progress.nTrn, healData);
		yield return null;
		//攻撃情報の送信
		SocketAllyAttackData attackData = new SocketAllyAttackData();
		attackData.count = pInfo.allyPlan.Count;
		attackData.attackInfos = pInfo.allyPlan.ToArray();
		Sender.SendAllyAttack(progress.nTrn, attackData);
		yield return null;
		//敵の攻撃情報の送信
		SocketEnemyAttackData enemyAttackData = new SocketEnemyAttackData();
		enemyAttackData.count = pInfo.enemyPlan.Count;
		enemyAttackData.attackInfos = pInfo.enemyPlan.ToArray();
		Sender.SendEnemyAttack(progress.nTrn, enemyAttackData);
	}

	public void SendPreemtiveAttackPlan(BattleTurnAlliesPlan.PreemptivePlanInfomation pInfo)
	{
		SocketEnemyPreemtiveAttackData enemyAttackData = new SocketEnemyPreemtiveAttackData();
		enemyAttackData.count = pInfo.enemyPlan.Count;
		enemyAttackData.attackInfos = pInfo.enemyPlan.ToArray();
		// The preemptive plan is always sent with turn number 0 rather than progress.nTrn.
		Sender.SendEnemyPreemtiveAttack(0, enemyAttackData);
	}

	//パズルのセル状態変化
	private void OnRecvChangePuzzleHander(SocketChangePuzzleData data)
	{
		StartCoroutine(_RecvChangePuzzleHander(data));
	}

	private IEnumerator _RecvChangePuzzleHander(SocketChangePuzzleData data)
	{
		yield return StartCoroutine(WaitPuzzleInit());
		// Only MINE_RESET is forwarded to the gimmick handler; SKILL_CELL_CHANGE and any other
		// mode leave the board as is.
		switch (data.changeMode) 
		{
		case SocketChangePuzzleData.Mode.SKILL_CELL_CHANGE:
			break;
		case SocketChangePuzzleData.Mode.MINE_RESET:
			_questContoller.gimmick.recvGimmickRemove(data);
			break;
		}
	}

	public void SendChangeCell(SocketChangePuzzleData data)
	{
		Sender.SendChangePuzzle(data);
	}

	//コンティニューの通知
	private void OnRecvChangePuzzleHander(SocketContinueData data)
	{
		// Overload named like the change-puzzle handler but taking SocketContinueData; Initialize
		// registers it as onRecvContinueHandler, and it forwards the data straight to the quest
		// controller.
		this._questContoller.RecvContinueData(data);
	}

	public void SendContinue(SocketContinueData.Mode resultMode)
	{
		SocketContinueData data = new SocketContinueData();
		data.resultMode = resultMode;
		Sender.SendContinue(data);
	}
	//ターンスキップ

	private void OnRecvTurnSkipHandler(SocketTurnSkipData data)
	{
		// The banner names CurrentTurnUser, so this relies on currentTurnIdx still pointing at the
		// member who skipped. The skip is then replayed as a cancelled connection followed by
		// OnWillSucceedCompleteZeroChain.
		_questContoller.ShowTurnSkipBanner(CurrentTurnUser.userName);
		StartCoroutine(_turnSkip ());
		ResetThinkingTime();
	}

	private IEnumerator _turnSkip()
	{
		SocketConnectCancelData cancelData = new SocketConnectCancelData ();
		yield return StartCoroutine (_RecvConnectCancelHander (cancelData));
		_questContoller.puzzle.OnWillSucceedCompleteZeroChain ();
	}
	//ターンが切れた場合にユーザが切断するプロセス
	private void _disconnectForTurnSkip()
	{
		// Marks this client as quit, which also disconnects, before showing the no-input error;
		// UpdateTurn calls this for a non-master whose turnSkipCount has reached TURN_SKIP_LIMIT.
		this.SetQuitStatus();
		this._questContoller.MultiplayerDisconnectError("multiplay_error.no_input_quest");

	}

	public void SendTurnSkip()
	{
		// The count is only reset in Initialize and is sent with each skip; with TURN_SKIP_LIMIT
		// 2, a non-master who skips twice is disconnected at its next UpdateTurn.
		turnSkipCount++;
		if (IsMyTurn && _questContoller.battle.Allies.IsOpenSkilFirePopup)
		{
			_questContoller.battle.Allies.CloseSkillFirePopup();
			_questContoller.EnablePuzzle (false);
		}
		SocketTurnSkipData data = new SocketTurnSkipData();
		data.count = turnSkipCount;
		Sender.SendTurnSkip(data);
		_questContoller.menuBar.MultiplayIconManager.StopContollCountDown();
	}

	//スキルの振動発動アニメーションの終了
	public void SendExecuteSkill(SocketSkillData data, List<BattleTurnAlliesPlan.PlanEnemyInfomation> enemyCounters)
	{
		// Clearing the mask first and then adding MULTIPLAY_STATE_EXECUTE_SKILL leaves this flag
		// set whatever skill bits were there before; each call publishes the property.
		RemoveStateExecuteSkill();
		SetStateExecuteSkill();
		StartCoroutine (_sendExecuteSkill (data, enemyCounters));
	}

	private IEnumerator _sendExecuteSkill(SocketSkillData data, List<BattleTurnAlliesPlan.PlanEnemyInfomation> enemyCounters)
	{
		Sender.SendExecuteSkill (data);
		yield return null;
		//ターンスキルで反撃アニメが発生する場合のみ送信
		if ((data.infoBitFlg & 1L) > 0L)
		{
			SocketSkillCounterData enemyAttackData = new SocketSkillCounterData();
			enemyAttackData.count = enemyCounters.Count;
			enemyAttackData.attackInfos = enemyCounters.ToArray();
			Sender.SendSkillCounter(enemyAttackData);
		}
	}


	//スキルの振動発動アニメーションの終了
	private void OnRecvExecuteSkillHandler(SocketSkillData data)
	{
		ResetThinkingTime();
		// Mirrors SendExecuteSkill's state change on the receiving side, so each client publishes
		// its own execute-skill flag, then hands the skill to the quest controller.
		RemoveStateExecuteSkill();
		SetStateExecuteSkill();
		_questContoller.ReceiveSkillExecute(data);
	}

	private void OnRecvSkillCounterHandler(SocketSkillCounterData data)
	{
		// A counter that arrives while no SkillAlliesPlan exists is logged and dropped.
		if (_questContoller.battle.SkillAlliesPlan != null)
		{
			_questContoller.battle.SkillAlliesPlan.ReceiveEnemyCounter(data.attackInfos);
		}
		else
		{
			Dbg.Error("OnRecvSkillCounterHandler: SkillAlliesPlan is NULL");
		}
	}


	public void SendStartBloodBurst()
	{
		// The sender and every receiver reset the collected results, the participant count and the
		// BB reset-ready flag, then start the same delayed countdown, so all clients begin a blood
		// burst from the same empty state.
		_bloodBurstResult.Clear();
		_bloodBurstPlayerCount = 0;
		RemoveStateBloodBurstCellResetReady();
		Sender.SendStartBloodBurst();

		StartCoroutine(bloodBurstInputWait());
	}

	private void OnRecvStartBloodBurstHandler(SocketStartBloodBurstData data)
	{
		_bloodBurstResult.Clear();
		_bloodBurstPlayerCount = 0;
		RemoveStateBloodBurstCellResetReady();
		_questContoller.ReceiveStartBloodBurst();

		StartCoroutine(bloodBurstInputWait());

		ResetThinkingTime();
	}

	IEnumerator bloodBurstInputWait()
	{
		// After BLOOD_BURST_COUNTDOWN_WAIT_TIME (5 s), the super-chain countdown is forced to
		// start, but only if no chain has succeeded yet.
		yield return new WaitForSeconds(BLOOD_BURST_COUNTDOWN_WAIT_TIME);
		//合作だけコンボ入力時間停止する
		if(_questContoller.puzzle.SuccessChains.Count <= 0)
		{
			_questContoller.superChain.ForceStartCountDown();
		}
	}
		
	public void SendResultBloodBurst(BattleTurn turn)
	{
		// The result is keyed by this player's userId custom property, and
		// OnRecvResultBloodBurstHandler stores it under the same key.
		string userId = (string)GetPlayerCustomProperty(MyPlayer, "userId");
		Sender.SendResultBloodBurst (userId, turn);
	}

	private void OnRecvResultBloodBurstHandler(SocketResultBloodBurstData data)
	{
		// Only the first result per user is kept; later duplicates are ignored.
		if (_bloodBurstResult.ContainsKey(data.userId))
		{
			return;
		}
		// A fresh BattleTurn is rebuilt from the message. weaponType and consumeCount are read as
		// parallel arrays indexed by weaponType's length, with one AddChain per entry; an absent
		// weaponType adds no chains.
		BattleTurn turn = new BattleTurn(0,0);
		turn.BloodBurstChainCut = data.totalChain;
		turn.BiggestChainCount = (uint)data.biggestChain;
		if(data.weaponType != null)
		{
			for (int i = 0; i < data.weaponType.Length; i++)
			{
				turn.AddChain(data.weaponType[i], data.consumeCount[i]);
			}
		}
		_bloodBurstResult.Add(data.userId, turn);
		this._questContoller.ReceiveBloodBurstResultMember (data.userId, turn);
	}

	//ブラッドバーストの総ダメージ用データ 送信処理
	public void SendBloodBurstTotalDamage(int totalDamage)
	{
		Sender.SendBloodBurstTotalDamage(totalDamage);
	}

	//ブラッドバーストの総ダメージをレシーブした時に、掛け算を計算する処理
	private void OnRecvBloodBurstTotalDamageHandler(SocketBloodBurstTotalDamageData data)
	{
		_questContoller.ReceiveBloodBurstTotalDamage(data.totalDamage);
	}

	//エモ情報送信
	public void SendEmote(int iconId)
	{
		// The balloon is attached to this player's icon locally, and then the emote is sent with
		// the same userId.
		GameObject emoBalloonIcon = this._questContoller.emoWindow.GetBalloonIcon((uint)iconId);
		string userId = (string)GetPlayerCustomProperty(MyPlayer, "userId");
		this._questContoller.menuBar.MultiplayIconManager.AttachEmoBallonIcon(userId, emoBalloonIcon);

		Sender.SendEmote(userId, iconId);
	}

	private void OnRecvEmoteHandler(SocketEmoteData data)
	{
		GameObject emoBalloonIcon = this._questContoller.emoWindow.GetBalloonIcon((uint)data.iconId);
		this._questContoller.menuBar.MultiplayIconManager.AttachEmoBallonIcon(data.userId, emoBalloonIcon);

		//自分のターンだった場合はタイムオーバーしないようにする
		if (data.userId == CurrentTurnUser.userId)
		{
			ResetThinkingTime();
		}
	}

	private void OnRecvKickHandler(SocketKickData data)
	{
		PhotonPlayer kickPlayer = null;
		// Searches the room players for the one whose userId matches the kicked user; if none is
		// in the room, the message is ignored.
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			string otherUserId = (string)GetPlayerCustomProperty(player, "userId");
			int multiPlayState = (int)GetPlayerCustomProperty(player, "multiPlayState");
			if (otherUserId == data.userId)
			{
				kickPlayer = player;
				break;
			}
		}
		if (kickPlayer == null)
		{
			return;
		}

		// Only the master writes the kicked flag onto that player's properties. Every client then
		// marks the user offline through _disconnectOtherPlayer, which returns early if the user
		// is already offline.
		if (IsMaster)
		{
			int multiPlayState = (int)GetPlayerCustomProperty(kickPlayer, "multiPlayState");
			multiPlayState = AddMultiPlayState(multiPlayState, RealTimeNetworkBase.MULTIPLAY_STATE_KICKED);
			this.SetPlayerCustomProperty(kickPlayer, "multiPlayState", multiPlayState, true);
		}

		this._disconnectOtherPlayer(kickPlayer);
	}

	public void SendKick(string userId)
	{
		Sender.SendKick(userId);
	}
	public void SendKick(PhotonPlayer kickPlayer)
	{
		// Resolves the userId from the player's custom property; OnKickPlayer uses this overload.
		string userId = (string)GetPlayerCustomProperty(kickPlayer, "userId");
		Sender.SendKick(userId);
	}

	// PUZZLE初期化待機処理
	private IEnumerator WaitPuzzleInit()
	{
		// Yields one frame at a time until the puzzle reports IsInitialized, with no timeout.
		while (_questContoller.puzzle.IsInitialized == false)
		{
			yield return null;
		}
	}
}
