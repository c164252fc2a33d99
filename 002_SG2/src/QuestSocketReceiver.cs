/*
 * Receives multiplayer quest events as Photon RPCs, turns each call's arguments into a
 * SocketDataCore message object, and queues it rather than acting on it right away. FixedUpdate
 * then takes at most one message per physics step, and only while the Photon client is in the
 * Joined state. It picks a private handler by using the message's MessageType as an index into a
 * table built in Awake. Each private handler casts the message to its concrete class and passes it
 * to the matching public delegate field, if one is set. The RPC methods feed the queue,
 * FixedUpdate drains it, and the public delegates are the only way out to the rest of the game.
 */
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

public class QuestSocketReceiver : MonoBehaviour {
	/// <summary>
	/// Each public delegate type takes one concrete message class, and so fixes what a subscriber
	/// receives for that event.
	/// </summary>
	public delegate void OnRecvAllyAttackHander(SocketAllyAttackData data);

	public delegate void OnRecvBloodBurstTotalDamageHandler(SocketBloodBurstTotalDamageData data);

	public delegate void OnRecvChangePuzzleHandler(SocketChangePuzzleData data);

	public delegate void OnRecvConnectCancelHander(SocketConnectCancelData data);

	public delegate void OnRecvConnectCellHander(SocketConnectPuzzleData data);

	public delegate void OnRecvConsumeCellHander(SocketConsumePuzzleData data);

	public delegate void OnRecvContinueHandler(SocketContinueData data);

	public delegate void OnRecvEmoteHandler(SocketEmoteData data);

	public delegate void OnRecvEnemyAttackHander(SocketEnemyAttackData data);

	public delegate void OnRecvEnemyPreemtiveAttackHander(SocketEnemyPreemtiveAttackData data);

	public delegate void OnRecvExecuteSkillHandler(SocketSkillData data);

	public delegate void OnRecvHealPuzzleHander(SocketHealPuzzleData data);

	public delegate void OnRecvKickHandler(SocketKickData data);

	public delegate void OnRecvProduceCellHander(SocketProducePuzzleData data);

	public delegate void OnRecvResultBloodBurstHandler(SocketResultBloodBurstData data);

	public delegate void OnRecvSkillCounterHandler(SocketSkillCounterData data);

	public delegate void OnRecvStartBloodBurstHandler(SocketStartBloodBurstData data);

	public delegate void OnRecvTurnSkipHandler(SocketTurnSkipData data);

	/// <summary>
	/// Internal dispatch signature; every entry in recvHandler takes the base message type and
	/// casts it itself.
	/// </summary>
	private delegate void SocketReceiveHandler(SocketDataCore data);

	/// <summary>
	/// Dispatch table indexed by the numeric MessageType value. Its order is a contract: entry N
	/// must be the handler for the message type whose value is N.
	/// </summary>
	private QuestSocketReceiver.SocketReceiveHandler[] recvHandler;

	/// <summary>
	/// Subscriber callbacks. When one is null, the matching message is still dequeued but is
	/// dropped without notice.
	/// </summary>
	public QuestSocketReceiver.OnRecvAllyAttackHander onRecvAllyAttackHandler;

	public QuestSocketReceiver.OnRecvBloodBurstTotalDamageHandler onRecvBloodBurstTotalDamageHandler;

	public QuestSocketReceiver.OnRecvChangePuzzleHandler onRecvChangePuzzleHandler;

	public QuestSocketReceiver.OnRecvConnectCancelHander onRecvConnectCancelHandler;

	public QuestSocketReceiver.OnRecvConnectCellHander onRecvConnectCellHandler;

	public QuestSocketReceiver.OnRecvConsumeCellHander onRecvConsumeCellHandler;

	public QuestSocketReceiver.OnRecvContinueHandler onRecvContinueHandler;

	public QuestSocketReceiver.OnRecvEmoteHandler onRecvEmoteHandler;

	public QuestSocketReceiver.OnRecvEnemyAttackHander onRecvEnemyAttackHandler;

	public QuestSocketReceiver.OnRecvEnemyPreemtiveAttackHander onRecvEnemyPreemtiveAttackHander;

	public QuestSocketReceiver.OnRecvExecuteSkillHandler onRecvExecuteSkillHandler;

	public QuestSocketReceiver.OnRecvHealPuzzleHander onRecvHealPuzzleHandler;

	public QuestSocketReceiver.OnRecvKickHandler onRecvKickHandler;

	public QuestSocketReceiver.OnRecvProduceCellHander onRecvProduceCellHandler;

	public QuestSocketReceiver.OnRecvResultBloodBurstHandler onRecvResultBloodBurstHandler;

	public QuestSocketReceiver.OnRecvSkillCounterHandler onRecvSkillCounterHandler;

	public QuestSocketReceiver.OnRecvStartBloodBurstHandler onRecvStartBloodBurstHandler;

	public QuestSocketReceiver.OnRecvTurnSkipHandler onRecvTurnSkipHandler;

	/// <summary>
	/// FIFO buffer between RPC arrival and FixedUpdate dispatch. It is created in Awake, so reading
	/// QueueCount or enqueuing before Awake runs would hit a null list.
	/// </summary>
	private List<SocketDataCore> _recvQueue;

	public int QueueCount
	{
		get
		{
			return this._recvQueue.Count;
		}
	}

	/// <summary>
	/// Builds the queue and the dispatch table. The 19 entries fill indices 0 to 18, and index 0 is
	/// the fallback that only logs an error.
	/// </summary>
	private void Awake()
	{
		this._recvQueue = new List<SocketDataCore>();
		// Adding a new message type means inserting its handler at the position equal to its
		// MessageType value. A shifted entry would send messages to the wrong handler, whose cast
		// would then throw.
		this.recvHandler = new QuestSocketReceiver.SocketReceiveHandler[]
		{
			new QuestSocketReceiver.SocketReceiveHandler(this.UnknownDataReceived),
			new QuestSocketReceiver.SocketReceiveHandler(this.ProducePuzzle),
			new QuestSocketReceiver.SocketReceiveHandler(this.ConsumePuzzle),
			new QuestSocketReceiver.SocketReceiveHandler(this.ConnectPuzzle),
			new QuestSocketReceiver.SocketReceiveHandler(this.ConnectCancel),
			new QuestSocketReceiver.SocketReceiveHandler(this.UseHealPuzzle),
			new QuestSocketReceiver.SocketReceiveHandler(this.AllyAttack),
			new QuestSocketReceiver.SocketReceiveHandler(this.EnemyAttack),
			new QuestSocketReceiver.SocketReceiveHandler(this.EnemyPreemtiveAttack),
			new QuestSocketReceiver.SocketReceiveHandler(this.ChangePuzzle),
			new QuestSocketReceiver.SocketReceiveHandler(this.Continue),
			new QuestSocketReceiver.SocketReceiveHandler(this.TurnSkip),
			new QuestSocketReceiver.SocketReceiveHandler(this.ExecuteSkill),
			new QuestSocketReceiver.SocketReceiveHandler(this.SkillCounter),
			new QuestSocketReceiver.SocketReceiveHandler(this.StartBloodBurst),
			new QuestSocketReceiver.SocketReceiveHandler(this.ResultBloodBurst),
			new QuestSocketReceiver.SocketReceiveHandler(this.BloodBurstTotalDamage),
			new QuestSocketReceiver.SocketReceiveHandler(this.Emote),
			new QuestSocketReceiver.SocketReceiveHandler(this.Kick)
		};
	}

	/// <summary>
	/// Returns the oldest message, or null when the queue is empty, so callers can poll without
	/// checking QueueCount first.
	/// </summary>
	public SocketDataCore DequeueRecvData()
	{
		if (this._recvQueue.Count <= 0)
		{
			return null;
		}
		SocketDataCore result = this._recvQueue[0];
		// Remove drops the first occurrence, and that is the element just read from index 0, so
		// order stays first-in, first-out. Every remaining element shifts down by one.
		this._recvQueue.Remove(result);
		return result;
	}

	public void EnqueueRecvData(SocketDataCore data)
	{
		this._recvQueue.Add(data);
	}

	/// <summary>
	/// Handles a single message per fixed step, so a burst of RPCs is spread over several steps.
	/// Nothing is dequeued unless the peer state is Joined, so messages wait until then.
	/// </summary>
	private void FixedUpdate()
	{
		if (PhotonNetwork.connectionStateDetailed == PeerState.Joined && this.QueueCount > 0)
		{
			SocketDataCore data = this.DequeueRecvData();
			// The enum value is used as an index with no range check, so a value outside 0 to 18
			// would throw here after the message was already removed.
			this.recvHandler[(int)data.MessageType](data);
		}
	}

	/// <summary>
	/// Fallback for MessageType value 0. It logs and does nothing with the data.
	/// </summary>
	private void UnknownDataReceived(SocketDataCore recvData)
	{
		Dbg.Error("[******** QuestSocketReceiver ********]UnknownDataReceived", null);
	}

	/// <summary>
	/// Gives the number of entries that can be read safely from every parallel array. It clamps a
	/// negative count to 0 and then lowers it to the shortest array, and a null array counts as
	/// length 0. Example: count 5 with arrays of lengths 3 and 4 gives 3; count -2 gives 0; any
	/// null array gives 0.
	/// </summary>
	private static int BoundedCount(int count, params System.Array[] arrays)
	{
		int result = (count < 0) ? 0 : count;
		for (int i = 0; i < arrays.Length; i++)
		{
			int length = (arrays[i] != null) ? arrays[i].Length : 0;
			if (length < result)
			{
				result = length;
			}
		}
		return result;
	}

	/// <summary>
	/// Rebuilds produced puzzle cells from five parallel arrays, where index i in each array
	/// describes the same cell.
	/// </summary>
	[RPC]
	private void PhotonRecv_ProducePuzzle(int count, int[] row, int[] col, int[] value, int[] gValue, int[] rightCol)
	{
		// After bounding, every index the loop reads exists in all five arrays, whatever count the
		// sender passed.
		count = QuestSocketReceiver.BoundedCount(count, row, col, value, gValue, rightCol);
		SocketProducePuzzleData socketProducePuzzleData = new SocketProducePuzzleData();
		socketProducePuzzleData.puzzleCount = count;
		// With a bounded count of 0 this is an empty array, not null, unlike the attack messages
		// below.
		socketProducePuzzleData.puzzleData = new SocketPuzzleData[count];
		for (int i = 0; i < socketProducePuzzleData.puzzleCount; i++)
		{
			socketProducePuzzleData.puzzleData[i] = new SocketPuzzleData();
			socketProducePuzzleData.puzzleData[i].row = row[i];
			socketProducePuzzleData.puzzleData[i].column = col[i];
			socketProducePuzzleData.puzzleData[i].value = value[i];
			socketProducePuzzleData.puzzleData[i].gimmickValue = gValue[i];
			socketProducePuzzleData.puzzleData[i].rightCol = rightCol[i];
		}
		this.EnqueueRecvData(socketProducePuzzleData);
	}

	/// <summary>
	/// A message whose MessageType points here but whose class is not SocketProducePuzzleData would
	/// throw at this cast. The same holds for every handler below.
	/// </summary>
	private void ProducePuzzle(SocketDataCore recvData)
	{
		SocketProducePuzzleData obj = (SocketProducePuzzleData)recvData;
		if (this.onRecvProduceCellHandler != null)
		{
			this.onRecvProduceCellHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_ConsumePuzzle(int count, int[] row, int[] col)
	{
		count = QuestSocketReceiver.BoundedCount(count, row, col);
		SocketConsumePuzzleData socketConsumePuzzleData = new SocketConsumePuzzleData();
		socketConsumePuzzleData.puzzleCount = count;
		socketConsumePuzzleData.consumePuzzle = new SocketPuzzlePosData[count];
		for (int i = 0; i < socketConsumePuzzleData.puzzleCount; i++)
		{
			socketConsumePuzzleData.consumePuzzle[i] = new SocketPuzzlePosData();
			socketConsumePuzzleData.consumePuzzle[i].row = row[i];
			socketConsumePuzzleData.consumePuzzle[i].column = col[i];
		}
		this.EnqueueRecvData(socketConsumePuzzleData);
	}

	private void ConsumePuzzle(SocketDataCore recvData)
	{
		SocketConsumePuzzleData obj = (SocketConsumePuzzleData)recvData;
		if (this.onRecvConsumeCellHandler != null)
		{
			this.onRecvConsumeCellHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_ConnectPuzzle(int count, int[] row, int[] col)
	{
		count = QuestSocketReceiver.BoundedCount(count, row, col);
		SocketConnectPuzzleData socketConnectPuzzleData = new SocketConnectPuzzleData();
		socketConnectPuzzleData.puzzleCount = count;
		socketConnectPuzzleData.connectPuzzle = new SocketPuzzlePosData[count];
		for (int i = 0; i < socketConnectPuzzleData.puzzleCount; i++)
		{
			socketConnectPuzzleData.connectPuzzle[i] = new SocketPuzzlePosData();
			socketConnectPuzzleData.connectPuzzle[i].row = row[i];
			socketConnectPuzzleData.connectPuzzle[i].column = col[i];
		}
		this.EnqueueRecvData(socketConnectPuzzleData);
	}

	private void ConnectPuzzle(SocketDataCore recvData)
	{
		SocketConnectPuzzleData socketConnectPuzzleData = (SocketConnectPuzzleData)recvData;
		if (this.onRecvConnectCellHandler != null)
		{
			this.onRecvConnectCellHandler(socketConnectPuzzleData);
		}
	}

	[RPC]
	private void PhotonRecv_ConnectCancel(int count)
	{
		SocketConnectCancelData data = new SocketConnectCancelData();
		this.EnqueueRecvData(data);
	}

	private void ConnectCancel(SocketDataCore recvData)
	{
		SocketConnectCancelData obj = (SocketConnectCancelData)recvData;
		if (this.onRecvConnectCancelHandler != null)
		{
			this.onRecvConnectCancelHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_HealPuzzle(int turn, int healPoint, int afterHP, int healCount)
	{
		SocketHealPuzzleData socketHealPuzzleData = new SocketHealPuzzleData();
		socketHealPuzzleData.healInfo = new BattleTurnAlliesPlan.PlanHealInfomation();
		socketHealPuzzleData.turn = turn;
		socketHealPuzzleData.healInfo.healPoint = (uint)healPoint;
		socketHealPuzzleData.healInfo.afterHP = (uint)afterHP;
		socketHealPuzzleData.healInfo.healCount = (uint)healCount;
		this.EnqueueRecvData(socketHealPuzzleData);
	}

	private void UseHealPuzzle(SocketDataCore recvData)
	{
		SocketHealPuzzleData obj = (SocketHealPuzzleData)recvData;
		if (this.onRecvHealPuzzleHandler != null)
		{
			this.onRecvHealPuzzleHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_AllyAttack(int turn, int count, string[] allyName, string[] enemyName, int[] damage, int[] orgDamage, int[] bitFlg, int[] afterHP)
	{
		// Example: count 3 with a bitFlg array of length 2 yields 2 entries, and the third attack
		// is dropped instead of throwing.
		count = QuestSocketReceiver.BoundedCount(count, allyName, enemyName, damage, orgDamage, bitFlg, afterHP);
		SocketAllyAttackData socketAllyAttackData = new SocketAllyAttackData();
		socketAllyAttackData.count = count;
		socketAllyAttackData.turn = turn;
		if (socketAllyAttackData.count > 0)
		{
			socketAllyAttackData.attackInfos = new BattleTurnAlliesPlan.PlanAllyInfomation[socketAllyAttackData.count];
			for (int i = 0; i < socketAllyAttackData.count; i++)
			{
				socketAllyAttackData.attackInfos[i] = new BattleTurnAlliesPlan.PlanAllyInfomation();
				BattleTurnAlliesPlan.PlanAllyInfomation planAllyInfomation = socketAllyAttackData.attackInfos[i];
				planAllyInfomation.attackAllyName = allyName[i];
				planAllyInfomation.targetEnemyName = enemyName[i];
				planAllyInfomation.dmgBitFlag = bitFlg[i];
				planAllyInfomation.damageInfo = new BattleController.DamageInformation();
				planAllyInfomation.damageInfo.damagePoints = (uint)damage[i];
				planAllyInfomation.damageInfo.damagePointsOriginal = (uint)orgDamage[i];
				planAllyInfomation.damageInfo.enemyAfterHP = afterHP[i];
			}
		}
		else
		{
			// When nothing is left after bounding, attackInfos is null rather than empty, so
			// subscribers must null-check before iterating.
			socketAllyAttackData.attackInfos = null;
		}
		this.EnqueueRecvData(socketAllyAttackData);
	}

	private void AllyAttack(SocketDataCore recvData)
	{
		SocketAllyAttackData obj = (SocketAllyAttackData)recvData;
		if (this.onRecvAllyAttackHandler != null)
		{
			this.onRecvAllyAttackHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_EnemyAttack(int turn, int count, string[] enemyName, int[] damage, int[] afterHP, int[] bitFlg, int[] skillIdx, string[] skillEffectJson)
	{
		// Bounding covers both string arrays as well as the int arrays, because params
		// System.Array accepts both.
		count = QuestSocketReceiver.BoundedCount(count, enemyName, damage, afterHP, bitFlg, skillIdx, skillEffectJson);
		SocketEnemyAttackData socketEnemyAttackData = new SocketEnemyAttackData();
		socketEnemyAttackData.count = count;
		socketEnemyAttackData.turn = turn;
		if (socketEnemyAttackData.count > 0)
		{
			socketEnemyAttackData.attackInfos = new BattleTurnAlliesPlan.PlanEnemyInfomation[socketEnemyAttackData.count];
			for (int i = 0; i < socketEnemyAttackData.count; i++)
			{
				socketEnemyAttackData.attackInfos[i] = new BattleTurnAlliesPlan.PlanEnemyInfomation();
				BattleTurnAlliesPlan.PlanEnemyInfomation planEnemyInfomation = socketEnemyAttackData.attackInfos[i];
				planEnemyInfomation.attackEnemyName = enemyName[i];
				planEnemyInfomation.damagePoint = damage[i];
				planEnemyInfomation.damageAfterHP = afterHP[i];
				planEnemyInfomation.infoBitFlag = bitFlg[i];
				planEnemyInfomation.skillEffectJson = skillEffectJson[i];
				planEnemyInfomation.skillIdx = skillIdx[i];
			}
		}
		else
		{
			// As with ally attacks, an empty result leaves attackInfos null.
			socketEnemyAttackData.attackInfos = null;
		}
		this.EnqueueRecvData(socketEnemyAttackData);
	}

	private void EnemyAttack(SocketDataCore recvData)
	{
		SocketEnemyAttackData obj = (SocketEnemyAttackData)recvData;
		if (this.onRecvEnemyAttackHandler != null)
		{
			this.onRecvEnemyAttackHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_EnemyPreemAttack(int turn, int count, string[] enemyName, int[] damage, int[] afterHP, int[] bitFlg, int[] skillIdx, string[] skillEffectJson)
	{
		count = QuestSocketReceiver.BoundedCount(count, enemyName, damage, afterHP, bitFlg, skillIdx, skillEffectJson);
		SocketEnemyPreemtiveAttackData socketEnemyPreemtiveAttackData = new SocketEnemyPreemtiveAttackData();
		socketEnemyPreemtiveAttackData.count = count;
		socketEnemyPreemtiveAttackData.turn = turn;
		if (socketEnemyPreemtiveAttackData.count > 0)
		{
			socketEnemyPreemtiveAttackData.attackInfos = new BattleTurnAlliesPlan.PlanEnemyInfomation[socketEnemyPreemtiveAttackData.count];
			for (int i = 0; i < socketEnemyPreemtiveAttackData.count; i++)
			{
				socketEnemyPreemtiveAttackData.attackInfos[i] = new BattleTurnAlliesPlan.PlanEnemyInfomation();
				BattleTurnAlliesPlan.PlanEnemyInfomation planEnemyInfomation = socketEnemyPreemtiveAttackData.attackInfos[i];
				planEnemyInfomation.attackEnemyName = enemyName[i];
				planEnemyInfomation.damagePoint = damage[i];
				planEnemyInfomation.damageAfterHP = afterHP[i];
				planEnemyInfomation.infoBitFlag = bitFlg[i];
				planEnemyInfomation.skillEffectJson = skillEffectJson[i];
				planEnemyInfomation.skillIdx = skillIdx[i];
			}
		}
		else
		{
			socketEnemyPreemtiveAttackData.attackInfos = null;
		}
		this.EnqueueRecvData(socketEnemyPreemtiveAttackData);
	}

	private void EnemyPreemtiveAttack(SocketDataCore recvData)
	{
		SocketEnemyPreemtiveAttackData obj = (SocketEnemyPreemtiveAttackData)recvData;
		if (this.onRecvEnemyPreemtiveAttackHander != null)
		{
			this.onRecvEnemyPreemtiveAttackHander(obj);
		}
	}

	[RPC]
	private void PhotonRecv_ChangePuzzle(int count, int mode, int[] row, int[] col, int[] value, int[] gValue)
	{
		// rightCol is not part of this message, so only four arrays bound the count.
		count = QuestSocketReceiver.BoundedCount(count, row, col, value, gValue);
		SocketChangePuzzleData socketChangePuzzleData = new SocketChangePuzzleData();
		socketChangePuzzleData.count = count;
		socketChangePuzzleData.changeMode = (SocketChangePuzzleData.Mode)mode;
		// A count of 0 gives an empty array, matching the produce message.
		socketChangePuzzleData.puzzleData = new SocketPuzzleData[count];
		for (int i = 0; i < socketChangePuzzleData.count; i++)
		{
			socketChangePuzzleData.puzzleData[i] = new SocketPuzzleData();
			socketChangePuzzleData.puzzleData[i].row = row[i];
			socketChangePuzzleData.puzzleData[i].column = col[i];
			socketChangePuzzleData.puzzleData[i].value = value[i];
			socketChangePuzzleData.puzzleData[i].gimmickValue = gValue[i];
		}
		this.EnqueueRecvData(socketChangePuzzleData);
	}

	private void ChangePuzzle(SocketDataCore recvData)
	{
		SocketChangePuzzleData obj = (SocketChangePuzzleData)recvData;
		if (this.onRecvChangePuzzleHandler != null)
		{
			this.onRecvChangePuzzleHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_Continue(int mode)
	{
		SocketContinueData socketContinueData = new SocketContinueData();
		socketContinueData.resultMode = (SocketContinueData.Mode)mode;
		this.EnqueueRecvData(socketContinueData);
	}

	private void Continue(SocketDataCore recvData)
	{
		SocketContinueData obj = (SocketContinueData)recvData;
		if (this.onRecvContinueHandler != null)
		{
			this.onRecvContinueHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_TurnSkip(int count)
	{
		SocketTurnSkipData socketTurnSkipData = new SocketTurnSkipData();
		socketTurnSkipData.count = count;
		this.EnqueueRecvData(socketTurnSkipData);
	}

	private void TurnSkip(SocketDataCore recvData)
	{
		SocketTurnSkipData obj = (SocketTurnSkipData)recvData;
		if (this.onRecvTurnSkipHandler != null)
		{
			this.onRecvTurnSkipHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_ExecuteSkill(int count, string allyName, string json, int infoBitFlg, string otherLogicJson)
	{
		SocketSkillData data = new SocketSkillData
		{
			count = count,
			allyName = allyName,
			jsonData = JsonReader.Deserialize<SkillDamageJsonData[]>(json),
			infoBitFlg = infoBitFlg,
			otherLogicJson = otherLogicJson
		};
		this.EnqueueRecvData(data);
	}

	private void ExecuteSkill(SocketDataCore recvData)
	{
		SocketSkillData obj = (SocketSkillData)recvData;
		if (this.onRecvExecuteSkillHandler != null)
		{
			this.onRecvExecuteSkillHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_SkillCounter(int count, string[] enemyName, int[] damage, int[] afterHP, int[] bitFlg, int[] skillIdx, string[] skillEffectJson)
	{
		count = QuestSocketReceiver.BoundedCount(count, enemyName, damage, afterHP, bitFlg, skillIdx, skillEffectJson);
		SocketSkillCounterData socketSkillCounterData = new SocketSkillCounterData();
		socketSkillCounterData.count = count;
		if (socketSkillCounterData.count > 0)
		{
			socketSkillCounterData.attackInfos = new BattleTurnAlliesPlan.PlanEnemyInfomation[socketSkillCounterData.count];
			for (int i = 0; i < socketSkillCounterData.count; i++)
			{
				socketSkillCounterData.attackInfos[i] = new BattleTurnAlliesPlan.PlanEnemyInfomation();
				BattleTurnAlliesPlan.PlanEnemyInfomation planEnemyInfomation = socketSkillCounterData.attackInfos[i];
				planEnemyInfomation.attackEnemyName = enemyName[i];
				planEnemyInfomation.damagePoint = damage[i];
				planEnemyInfomation.damageAfterHP = afterHP[i];
				planEnemyInfomation.infoBitFlag = bitFlg[i];
				planEnemyInfomation.skillEffectJson = skillEffectJson[i];
				planEnemyInfomation.skillIdx = skillIdx[i];
			}
		}
		else
		{
			socketSkillCounterData.attackInfos = null;
		}
		this.EnqueueRecvData(socketSkillCounterData);
	}

	private void SkillCounter(SocketDataCore recvData)
	{
		SocketSkillCounterData obj = (SocketSkillCounterData)recvData;
		if (this.onRecvSkillCounterHandler != null)
		{
			this.onRecvSkillCounterHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_StartBloodBurst(int count)
	{
		SocketStartBloodBurstData socketStartBloodBurstData = new SocketStartBloodBurstData();
		socketStartBloodBurstData.count = count;
		this.EnqueueRecvData(socketStartBloodBurstData);
	}

	private void StartBloodBurst(SocketDataCore recvData)
	{
		SocketStartBloodBurstData obj = (SocketStartBloodBurstData)recvData;
		if (this.onRecvStartBloodBurstHandler != null)
		{
			this.onRecvStartBloodBurstHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_ResultBloodBurst(string userId, int totalChain, int biggestChain, int[] weaponType, int[] consumeCount)
	{
		SocketResultBloodBurstData socketResultBloodBurstData = new SocketResultBloodBurstData();
		socketResultBloodBurstData.userId = userId;
		socketResultBloodBurstData.totalChain = totalChain;
		socketResultBloodBurstData.biggestChain = biggestChain;
		// A null or zero-length array leaves the field unassigned, so subscribers cannot assume it
		// holds an array.
		if (weaponType != null && weaponType.Length > 0)
		{
			socketResultBloodBurstData.weaponType = new int[weaponType.Length];
			// Copying into a fresh array means the stored data does not share the array instance
			// the RPC received.
			for (int i = 0; i < weaponType.Length; i++)
			{
				socketResultBloodBurstData.weaponType[i] = weaponType[i];
			}
		}
		if (consumeCount != null && consumeCount.Length > 0)
		{
			socketResultBloodBurstData.consumeCount = new int[consumeCount.Length];
			for (int j = 0; j < consumeCount.Length; j++)
			{
				socketResultBloodBurstData.consumeCount[j] = consumeCount[j];
			}
		}
		this.EnqueueRecvData(socketResultBloodBurstData);
	}

	private void ResultBloodBurst(SocketDataCore recvData)
	{
		SocketResultBloodBurstData obj = (SocketResultBloodBurstData)recvData;
		if (this.onRecvResultBloodBurstHandler != null)
		{
			this.onRecvResultBloodBurstHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_BloodBurstTotalDamage(int totalDamage)
	{
		SocketBloodBurstTotalDamageData data = new SocketBloodBurstTotalDamageData
		{
			totalDamage = totalDamage
		};
		this.EnqueueRecvData(data);
	}

	private void BloodBurstTotalDamage(SocketDataCore recvData)
	{
		SocketBloodBurstTotalDamageData obj = (SocketBloodBurstTotalDamageData)recvData;
		if (this.onRecvBloodBurstTotalDamageHandler != null)
		{
			this.onRecvBloodBurstTotalDamageHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_Emote(string userId, int iconId)
	{
		SocketEmoteData data = new SocketEmoteData
		{
			userId = userId,
			iconId = iconId
		};
		this.EnqueueRecvData(data);
	}

	private void Emote(SocketDataCore recvData)
	{
		SocketEmoteData obj = (SocketEmoteData)recvData;
		if (this.onRecvEmoteHandler != null)
		{
			this.onRecvEmoteHandler(obj);
		}
	}

	[RPC]
	private void PhotonRecv_Kick(string userId)
	{
		SocketKickData data = new SocketKickData
		{
			userId = userId
		};
		this.EnqueueRecvData(data);
	}

	/// <summary>
	/// If no subscriber is attached, the kick message is consumed from the queue and has no effect.
	/// </summary>
	private void Kick(SocketDataCore recvData)
	{
		SocketKickData obj = (SocketKickData)recvData;
		if (this.onRecvKickHandler != null)
		{
			this.onRecvKickHandler(obj);
		}
	}
}
