/*
 * Turns battle events into Photon RPCs for the other players in a multiplayer quest. Each Send
 * method flattens its data object into an ordered object array of ints, strings and parallel
 * arrays. It then calls RPC on the PhotonView found on the same GameObject. The receiver is
 * matched by the method-name string and by argument position, so renaming a string or reordering
 * an entry breaks the remote side. Most calls target Others. SendTurnSkip, SendResultBloodBurst
 * and SendKick target All, so the sender also runs the receiver.
 */
#define SYSLOG_ERROR

using UnityEngine;
using JsonFx.Json;
using System.Collections.Generic;

public class QuestSocketSender : MonoBehaviour {
	/// <summary>
	/// Index i in rows, columns, values, gimmicks and cols describes the same cell. The arrays are
	/// sized by puzzleCount, so puzzleData must hold at least that many entries. A count of 0 sends
	/// empty arrays, unlike the attack methods below.
	/// </summary>
	public void SendProducePuzzle(SocketProducePuzzleData data) {
		int count = data.puzzleCount;
		int[] rows = new int[count];
		int[] columns = new int[count];
		int[] values = new int[count];
		int[] gimmicks = new int[count];
		int[] cols = new int[count];
		for(int loopIndex = 0; loopIndex < count; loopIndex++) {
			rows[loopIndex] = data.puzzleData[loopIndex].row;
			columns[loopIndex] = data.puzzleData[loopIndex].column;
			values[loopIndex] = data.puzzleData[loopIndex].value;
			gimmicks[loopIndex] = data.puzzleData[loopIndex].gimmickValue;
			cols[loopIndex] = data.puzzleData[loopIndex].rightCol;
		}

		// PhotonView.Get finds the view on this component's GameObject, and the RPC is routed
		// through that view.
		PhotonView photonView = PhotonView.Get(this);
		// Payload order is count, rows, columns, values, gimmicks, cols, and the receiver reads
		// them by position.
		photonView.RPC(
			"PhotonRecv_ProducePuzzle"
			,PhotonTargets.Others
			,new object[]{
				count
				,rows
				,columns
				,values
				,gimmicks
				,cols
			}
		);
	}

	/// <summary>
	/// Sends only the coordinates of the consumed cells, as two parallel arrays after the count.
	/// </summary>
	public void SendConsumePuzzle(SocketConsumePuzzleData data) {
		int count = data.puzzleCount;
		int[] rows = new int[count];
		int[] columns = new int[count];
		for(int loopIndex = 0; loopIndex < count; loopIndex++) {
			rows[loopIndex] = data.consumePuzzle[loopIndex].row;
			columns[loopIndex] = data.consumePuzzle[loopIndex].column;
		}
		
		PhotonView photonView = PhotonView.Get(this);
		photonView.RPC(
			"PhotonRecv_ConsumePuzzle"
			,PhotonTargets.Others
			,new object[]{
				count
				,rows
				,columns
			}
		);
	}

	/// <summary>
	/// Same shape as SendConsumePuzzle but reads connectPuzzle; only the RPC name tells the
	/// receiver which case it is.
	/// </summary>
	public void SendConnectPuzzle(SocketConnectPuzzleData data) {
		int count = data.puzzleCount;
		int[] rows = new int[count];
		int[] columns = new int[count];
		for(int loopIndex = 0; loopIndex < count; loopIndex++) {
			rows[loopIndex] = data.connectPuzzle[loopIndex].row;
			columns[loopIndex] = data.connectPuzzle[loopIndex].column;
		}
		
		PhotonView photonView = PhotonView.Get(this);
		photonView.RPC(
			"PhotonRecv_ConnectPuzzle"
			,PhotonTargets.Others
			,new object[]{
				count
				,rows
				,columns
			}
		);
	}

	/// <summary>
	/// The whole payload is the single constant 1.
	/// </summary>
	public void SendConnectCancel(SocketConnectCancelData data) {
		PhotonView photonView = PhotonView.Get(this);
		photonView.RPC(
			"PhotonRecv_ConnectCancel"
			,PhotonTargets.Others
			,new object[]{
				1
			}
		);
	}

	public void SendHealPuzzle(int turn, SocketHealPuzzleData data) {
		PhotonView photonView = PhotonView.Get(this);
		// The heal values are cast to int so the RPC carries plain ints, sent after the turn in
		// the order point, resulting HP, count.
		int healPoint = (int)data.healInfo.healPoint;
		int afterHealpoint = (int)data.healInfo.afterHP;
		int healCount = (int)data.healInfo.healCount;
		photonView.RPC(
			"PhotonRecv_HealPuzzle"
			,PhotonTargets.Others
			,new object[]{
				turn
				,healPoint
				,afterHealpoint
				,healCount
			}
		);
	}

	/// <summary>
	/// Builds six parallel arrays with one entry per attack. When count is 0, each array instead
	/// holds one fixed entry ("dummy" or 0) while count is still sent as 0. Receivers must
	/// therefore go by count, not by array length.
	/// </summary>
	public void SendAllyAttack(int turn, SocketAllyAttackData data) {
		string[] attackAllyNames;
		string[] targetEnemyNames;
		int[] damagePoints;
		int[] damagePointOriginals;
		int[] targetEnemyAfterHPs;
		int[] dmgBitFlags;
		if( data.count > 0) {
			attackAllyNames		= new string[data.count];
			targetEnemyNames	= new string[data.count];
			damagePoints		= new int[data.count];
			damagePointOriginals= new int[data.count];
			dmgBitFlags			= new int[data.count];
			targetEnemyAfterHPs	= new int[data.count];
			for(int ii = 0; ii < data.count; ii++) {
				attackAllyNames[ii]	 	 = data.attackInfos[ii].attackAllyName;
				targetEnemyNames[ii]	 = data.attackInfos[ii].targetEnemyName;
				damagePoints[ii]		 = (int)data.attackInfos[ii].damageInfo.damagePoints;
				damagePointOriginals[ii] = (int)data.attackInfos[ii].damageInfo.damagePointsOriginal;
				targetEnemyAfterHPs[ii]	 = data.attackInfos[ii].damageInfo.enemyAfterHP;
				dmgBitFlags[ii]			 = data.attackInfos[ii].dmgBitFlag;
			}
		} else {
			attackAllyNames		= new string[] { "dummy" };
			targetEnemyNames	= new string[] { "dummy" };
			damagePoints		= new int[] { 0 };
			damagePointOriginals= new int[] { 0 };
			dmgBitFlags			= new int[] { 0 };
			targetEnemyAfterHPs = new int[] { 0 };
		}
		
		PhotonView photonView = PhotonView.Get(this);
		// The payload puts dmgBitFlags before targetEnemyAfterHPs, the reverse of the order in
		// which they are filled above.
		photonView.RPC(
			"PhotonRecv_AllyAttack"
			,PhotonTargets.Others
			,new object[]{
				turn
				,data.count
				,attackAllyNames
				,targetEnemyNames
				,damagePoints
				,damagePointOriginals
				,dmgBitFlags
				,targetEnemyAfterHPs
			}
		);
	}

	/// <summary>
	/// Same empty-case rule as SendAllyAttack: with count 0 each array has one entry, and
	/// skillEffectJsons carries an empty string.
	/// </summary>
	public void SendEnemyAttack(int turn, SocketEnemyAttackData data) {
		string[] attackEnemyNames;
		int[] damagePoints;
		int[] damageAfterHPs;
		int[] infoBitFlags;
		int[] skillIdxs;
		string[] skillEffectJsons;
		if( data.count > 0) {
			attackEnemyNames 	= new string[data.count];
			damagePoints 		= new int[data.count];
			damageAfterHPs 		= new int[data.count];
			infoBitFlags 		= new int[data.count];
			skillIdxs 			= new int[data.count];
			skillEffectJsons 	= new string[data.count];
			for(int ii = 0; ii < data.count; ii++) {
				attackEnemyNames [ii] = data.attackInfos[ii].attackEnemyName;
				damagePoints[ii] = data.attackInfos[ii].damagePoint;
				damageAfterHPs[ii] = data.attackInfos[ii].damageAfterHP;
				infoBitFlags[ii] = data.attackInfos[ii].infoBitFlag;
				skillEffectJsons[ii] = data.attackInfos[ii].skillEffectJson;
				skillIdxs[ii] = data.attackInfos[ii].skillIdx;
			}
		} else {
			attackEnemyNames	= new string[] { "dummy" };
			damagePoints 		= new int[] { 0 };
			damageAfterHPs 		= new int[] { 0 };
			infoBitFlags 		= new int[] { 0 };
			skillIdxs 			= new int[] { 0 };
			skillEffectJsons 	= new string[] { string.Empty };
		}
		
		PhotonView photonView = PhotonView.Get(this);
		// Order after turn and count: names, damage points, HP after damage, info bit flags, skill
		// indexes, skill effect JSON strings.
		photonView.RPC(
			"PhotonRecv_EnemyAttack"
			,PhotonTargets.Others
			,new object[]{
				turn
				,data.count
				,attackEnemyNames
				,damagePoints
				,damageAfterHPs
				,infoBitFlags
				,skillIdxs
				,skillEffectJsons
			}
		);
	}

	/// <summary>
	/// Builds the same payload as SendEnemyAttack; only the RPC name differs.
	/// </summary>
	public void SendEnemyPreemtiveAttack(int turn, SocketEnemyPreemtiveAttackData data) {
		string[] attackEnemyNames;
		int[] damagePoints;
		int[] damageAfterHPs;
		int[] infoBitFlags;
		int[] skillIdxs;
		string[] skillEffectJsons;
		if( data.count > 0) {
			attackEnemyNames 	= new string[data.count];
			damagePoints 		= new int[data.count];
			damageAfterHPs 		= new int[data.count];
			infoBitFlags 		= new int[data.count];
			skillIdxs 			= new int[data.count];
			skillEffectJsons 	= new string[data.count];
			for(int ii = 0; ii < data.count; ii++) {
				attackEnemyNames [ii] = data.attackInfos[ii].attackEnemyName;
				damagePoints[ii] = data.attackInfos[ii].damagePoint;
				damageAfterHPs[ii] = data.attackInfos[ii].damageAfterHP;
				infoBitFlags[ii] = data.attackInfos[ii].infoBitFlag;
				skillEffectJsons[ii] = data.attackInfos[ii].skillEffectJson;
				skillIdxs[ii] = data.attackInfos[ii].skillIdx;
			}
		} else {
			attackEnemyNames	= new string[] { "dummy" };
			damagePoints 		= new int[] { 0 };
			damageAfterHPs 		= new int[] { 0 };
			infoBitFlags 		= new int[] { 0 };
			skillIdxs 			= new int[] { 0 };
			skillEffectJsons 	= new string[] { string.Empty };
		}
		
		PhotonView photonView = PhotonView.Get(this);
		// The receiver name differs from this method's name, so it has to be matched exactly as
		// written here.
		photonView.RPC(
			"PhotonRecv_EnemyPreemAttack"
			,PhotonTargets.Others
			,new object[]{
				turn
				,data.count
				,attackEnemyNames
				,damagePoints
				,damageAfterHPs
				,infoBitFlags
				,skillIdxs
				,skillEffectJsons
			}
		);
	}
	
	/// <summary>
	/// Like SendProducePuzzle without the cols array, with changeMode sent as an int right after
	/// the count; the count comes from data.count.
	/// </summary>
	public void SendChangePuzzle(SocketChangePuzzleData data) {
		int count = data.count;
		int[] rows = new int[count];
		int[] columns = new int[count];
		int[] values = new int[count];
		int[] gimmicks = new int[count];
		for(int loopIndex = 0; loopIndex < count; loopIndex++) {
			rows[loopIndex] = data.puzzleData[loopIndex].row;
			columns[loopIndex] = data.puzzleData[loopIndex].column;
			values[loopIndex] = data.puzzleData[loopIndex].value;
			gimmicks[loopIndex] = data.puzzleData[loopIndex].gimmickValue;
		}
		
		PhotonView photonView = PhotonView.Get(this);
		// changeMode is cast to int so only an integer crosses the network, and the receiver has
		// to turn it back into its type.
		photonView.RPC(
			"PhotonRecv_ChangePuzzle"
			,PhotonTargets.Others
			,new object[]{
				count
				,(int)data.changeMode
				,rows
				,columns
				,values
				,gimmicks
			}
		);
	}

	/// <summary>
	/// resultMode is sent as its int value, the only argument.
	/// </summary>
	public void SendContinue(SocketContinueData data) {
		PhotonView photonView = PhotonView.Get(this);
		photonView.RPC(
			"PhotonRecv_Continue"
			,PhotonTargets.Others
			,new object[]{
				(int)data.resultMode
			}
		);
	}
	
	public void SendTurnSkip(SocketTurnSkipData data) {
		PhotonView photonView = PhotonView.Get(this);
		// Targets All, so the sending client also receives its own turn skip.
		photonView.RPC(
			"PhotonRecv_TurnSkip"
			,PhotonTargets.All
			,new object[]{
				data.count
			}
		);
	}

	public void SendExecuteSkill(SocketSkillData data) {
		PhotonView photonView = PhotonView.Get(this);
		// jsonData is serialized into a JSON string with JsonFx before sending, while
		// otherLogicJson is passed as it is.
		var skillInfo = JsonWriter.Serialize(data.jsonData);
		photonView.RPC(
			"PhotonRecv_ExecuteSkill"
			,PhotonTargets.Others
			,new object[]{
				data.count
				,data.allyName
				,skillInfo
				,data.infoBitFlg
				,data.otherLogicJson
			}
		);
	}
	
	/// <summary>
	/// Same arrays and empty-case rule as SendEnemyAttack, but no turn is sent: the payload starts
	/// with count.
	/// </summary>
	public void SendSkillCounter(SocketSkillCounterData data) {
		string[] attackEnemyNames;
		int[] damagePoints;
		int[] damageAfterHPs;
		int[] infoBitFlags;
		int[] skillIdxs;
		string[] skillEffectJsons;
		if( data.count > 0) {
			attackEnemyNames 	= new string[data.count];
			damagePoints 		= new int[data.count];
			damageAfterHPs 		= new int[data.count];
			infoBitFlags 		= new int[data.count];
			skillIdxs 			= new int[data.count];
			skillEffectJsons 	= new string[data.count];
			for(int ii = 0; ii < data.count; ii++) {
				attackEnemyNames [ii] = data.attackInfos[ii].attackEnemyName;
				damagePoints[ii] = data.attackInfos[ii].damagePoint;
				damageAfterHPs[ii] = data.attackInfos[ii].damageAfterHP;
				infoBitFlags[ii] = data.attackInfos[ii].infoBitFlag;
				skillIdxs[ii] = data.attackInfos[ii].skillIdx;
				skillEffectJsons[ii] = data.attackInfos[ii].skillEffectJson;
			}
		} else {
			attackEnemyNames	= new string[] { "dummy" };
			damagePoints 		= new int[] { 0 };
			damageAfterHPs 		= new int[] { 0 };
			infoBitFlags 		= new int[] { 0 };
			skillIdxs 			= new int[] { 0 };
			skillEffectJsons 	= new string[] { string.Empty };
		}
		
		PhotonView photonView = PhotonView.Get(this);
		photonView.RPC(
			"PhotonRecv_SkillCounter"
			,PhotonTargets.Others
			,new object[]{
				data.count
				,attackEnemyNames
				,damagePoints
				,damageAfterHPs
				,infoBitFlags
				,skillIdxs
				,skillEffectJsons
			}
		);
	}

	public void SendStartBloodBurst() {
		// The data object only carries the fixed count of 1 into the payload.
		SocketStartBloodBurstData data = new SocketStartBloodBurstData();
		data.count = 1;

		PhotonView photonView = PhotonView.Get(this);
		photonView.RPC(
			"PhotonRecv_StartBloodBurst"
			,PhotonTargets.Others
			,new object[]{
				data.count
			}
		);
	}

	[RPC]
	public void SendResultBloodBurst(string userId, BattleTurn turn) {
		// Flattens turn.Chains, a map from an int key to a list of counts, into two parallel
		// arrays. Example: {1:[3,4], 2:[5]} gives weaponType [1,1,2] and consumeCount [3,4,5].
		SocketResultBloodBurstData data = new SocketResultBloodBurstData();
		data.totalChain = turn.BloodBurstChainCut;
		data.biggestChain = (int)turn.BiggestChainCount;
		// A first pass totals the list lengths so both arrays can be sized exactly.
		int cnt = 0;
		foreach(KeyValuePair<int, List<int>> item in turn.Chains) {
			cnt += item.Value.Count;
		}
		if(cnt > 0) {
			data.weaponType = new int[cnt];
			data.consumeCount = new int[cnt];
			cnt = 0;
			// cnt is reused as the write index, and entries follow the enumeration order of
			// Chains.
			foreach(KeyValuePair<int, List<int>> item in turn.Chains) {
				foreach(var count in item.Value) {
					data.weaponType[cnt] = item.Key;
					data.consumeCount[cnt] = count;
					cnt++;
				}
			}
		} else {
			// With no entries, both arrays are sent as null rather than empty.
			data.weaponType = null;
			data.consumeCount = null;
		}
		
		PhotonView photonView = PhotonView.Get(this);
		// Targets All, so the sending client also receives its own result, tagged with userId.
		photonView.RPC(
			"PhotonRecv_ResultBloodBurst"
			,PhotonTargets.All
			,new object[]{
				userId
				,data.totalChain
				,data.biggestChain
				,data.weaponType
				,data.consumeCount
			}
		);
	}

	/// <summary>
	/// Sends the total damage as the single int argument.
	/// </summary>
	public void SendBloodBurstTotalDamage(int totalDamage) {
		SocketBloodBurstTotalDamageData data = new SocketBloodBurstTotalDamageData();
		data.totalDamage = totalDamage;

		PhotonView photonView = PhotonView.Get(this);
		photonView.RPC(
			"PhotonRecv_BloodBurstTotalDamage"
			,PhotonTargets.Others
			,new object[]{
				data.totalDamage
			}
		);
	}

	/// <summary>
	/// Sends the user id and then the icon id, to the other clients only.
	/// </summary>
	public void SendEmote(string userId, int iconId) {
		SocketEmoteData data = new SocketEmoteData();
		data.userId = userId;
		data.iconId = iconId;

		PhotonView photonView = PhotonView.Get(this);
		photonView.RPC(
			"PhotonRecv_Emote"
			,PhotonTargets.Others
			,new object[]{
				data.userId
				,data.iconId
			}
		);
	}

	public void SendKick(string userId) {
		SocketKickData data = new SocketKickData();
		data.userId = userId;
		
		PhotonView photonView = PhotonView.Get(this);
		// Targets All, so every client, the sender included, receives the kicked user's id.
		photonView.RPC(
			"PhotonRecv_Kick"
			,PhotonTargets.All
			,new object[]{
				data.userId
			}
		);
	}
}
