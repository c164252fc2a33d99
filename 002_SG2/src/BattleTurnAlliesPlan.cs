/*
 * Builds, stores, exchanges and plays back per-turn battle plans: how much the party heals, which
 * enemy each ally hits and for how much, and the enemy attack plan. CreateBattlePlanInfomation
 * simulates a turn offline or on the client taking the turn, fills _allies, _enemies and _moves,
 * and stores the result in planInfo under a turn key. Receiving clients rebuild the same state
 * through the Recv methods instead. Execute then chains charge, super chain grade, heal, ally
 * attacks and the enemy death wait through callbacks, and each receiving stage waits up to 15
 * seconds for its data. Target choice reads shared scratch arrays that PickAliveEnemies refills
 * from the moves planned so far.
 */
#define SYSLOG_ERROR
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using SG2;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;
using SkillEffect = System.Collections.Generic.Dictionary<string, object>;

public class BattleTurnAlliesPlan
{
	/// <summary>
	/// Cap for DamageInformation.effectCount. Both planned and received attacks clamp the value
	/// from GetCellTypeLength into the range 1 to this value, so a length of 20 is stored as 15 and
	/// a length of 0 as 1.
	/// </summary>
	public const int MAX_EFFECT_COUNT = 15;				//!< 敵に与えられるエフェクトの最大数

	/// <summary>
	/// Allies that turn.CanAllyAttack accepted for the current plan. This stays null until
	/// CreateAllies runs, which is what IsReceiveReadyOK checks.
	/// </summary>
	protected List<AllyController> _allies;
	/// <summary>
	/// Planned attacks in execution order. Target selection sums the damagePoints of these moves
	/// per enemy to decide which enemies are already dead on paper.
	/// </summary>
	protected List<AllyMove> _moves;

	protected List<EnemyController> _enemies;
	/// <summary>
	/// Enemy chosen by the caller. PickEnemyTargettingEnemy prefers it until it dies or the planned
	/// damage covers its HP.
	/// </summary>
	protected EnemyController _targetingEnemy;
	/// <summary>
	/// Scratch arrays sized to the living enemy count. PickAliveEnemies fills the first
	/// _pickAliveEnemyCount slots with enemies still alive after planned damage, and puts the
	/// damage already planned against each in the matching slot of the damage array.
	/// </summary>
	protected EnemyController[] _pickAliveEnemies;
	protected uint[] _pickAliveEnemiesTotalDamage;
	protected int _pickAliveEnemyCount;

	/// <summary>
	/// Move after which no enemy survives on paper. IsLastAttack flags it when moves execute, and
	/// in super chain mode later normal attacks reuse its target.
	/// </summary>
	protected AllyMove _lastAttackMove;

	/// <summary>
	/// Plans keyed by GetBattlePlanKey, which is the room turn online and the battle turn offline.
	/// The Recv methods store under the turn they are given.
	/// </summary>
	protected Dictionary<int, BattleTurnPlanInfomation>		planInfo;			//!<ターン毎の計画情報
	protected PreemptivePlanInfomation						_preemtivePlanInfo;	//先行攻撃計画情報
	private		QuestController							_questController;	
	protected EnemiesAttackPlan								_enemyPlan;
	protected IUserCurrentQuestParticipationData			_participation;		//!< 参加したクエストの情報

	/// <summary>
	/// Timeout records for turn plans and for preemptive plans. recvState holds the bits that were
	/// still missing when the wait gave up.
	/// </summary>
	private PlanRecvDataError								recvDataError;
	private PlanRecvDataError								recvPreemtiveDataError;

	/// <summary>
	/// Only stores the participation data and creates empty containers. _allies and _enemies stay
	/// null until CreateMinimumPlan or CreateBattlePlanInfomation runs.
	/// </summary>
	public BattleTurnAlliesPlan( IUserCurrentQuestParticipationData participation )
	{
		_participation = participation;
		planInfo = new Dictionary<int, BattleTurnPlanInfomation>();
		_preemtivePlanInfo = new PreemptivePlanInfomation();
		_questController = QuestController.Instance;
		recvDataError = new PlanRecvDataError();
		recvPreemtiveDataError = new PlanRecvDataError();
		_enemyPlan = new EnemiesAttackPlan();
	}

	/// <summary>
	/// 受信エラー情報のゲッタ
	/// </summary>
	public PlanRecvDataError ReceiveDataError
	{
		get { return recvDataError; }
	}
	/// <summary>
	/// 受信エラー情報のゲッタ
	/// </summary>
	public PlanRecvDataError ReceivePreemtiveDataError
	{
		get { return recvPreemtiveDataError; }
	}

	/// <summary>
	/// 受信準備完了フラグ
	/// 受け取るデータに関しての準備が完了するとtrue
	/// </summary>
	public bool IsReceiveReadyOK
	{
		get
		{
			// RecvAllyAttackPlan sizes _moves from _allies.Count, so received ally data should
			// only be applied once both lists exist.
			if( _allies == null ){ return false; }
			if( _enemies == null ){ return false; }
			return true;
		}
	}

	/// <summary>
	/// 指定時間分受信完了まで待つ
	/// エラーがあれば終了する
	/// </summary>
	public IEnumerator WaitRecvState( uint recvState )
	{
		// Polls the plan under the current key once per frame and stops as soon as any requested
		// bit is set. Elapsed time is summed from Time.deltaTime; after 15 seconds the method
		// records ERROR_TIMEOUT and the missing bits in recvDataError and ends, and callers check
		// those bits.
		float t = 0;

		while( true )
		{
			BattleTurnPlanInfomation recvPlan = GetPlanInfomation();

			if( recvPlan != null && ( recvPlan.recvState & recvState ) > 0 )
			{
				//受信完了
				break;
			}

			t += Time.deltaTime;
			if( 15.0f <= t )
			{
				this.recvDataError.errorFlg = recvDataError.errorFlg | PlanRecvDataError.ERROR_TIMEOUT;
				this.recvDataError.recvState = this.recvDataError.recvState | recvState;
				yield break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// 指定時間分受信完了まで待つ
	/// エラーがあれば終了する
	/// </summary>
	public IEnumerator WaitPreemtiveRecvState( uint recvState )
	{
		// Same polling as WaitRecvState, but against the single preemptive plan, which has no turn
		// key. A timeout is recorded in recvPreemtiveDataError instead.
		float t = 0;

		while( true )
		{
			if( ( _preemtivePlanInfo.recvState & recvState ) > 0 )
			{
				//受信完了
				break;
			}

			t += Time.deltaTime;
			if( 15.0f <= t )
			{
				this.recvPreemtiveDataError.errorFlg = recvPreemtiveDataError.errorFlg | PlanRecvDataError.ERROR_TIMEOUT;
				this.recvPreemtiveDataError.recvState = this.recvPreemtiveDataError.recvState | recvState;
				yield break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// マルチプレイの受信モードならtrue
	/// </summary>
	public bool IsMultiplayRecvMode
	{
		get
		{
			// Receive mode means an online battle where another member takes this turn, so this
			// client waits for that member's plan instead of computing one.
			if( _questController.IsMultiplayer == true && 
			    _questController.gameRoomManager.IsMyTurn == false  )
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// マルチプレイの送信モードならtrue
	/// </summary>
	public bool IsMultiplaySendMode
	{
		get
		{
			// Send mode is the reverse: this client takes the turn, plans it and sends the plan.
			if( _questController.IsMultiplayer == true && 
			    _questController.gameRoomManager.IsMyTurn == true  )
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// マスタークライアントからのマルチプレイの送信モードならtrue
	/// </summary>
	public bool IsMultiplaySendModeForMaster
	{
		get
		{
			// These master variants depend on room master status rather than on whose turn it is.
			// Preemptive enemy plans are built online only when this is true.
			if( _questController.IsMultiplayer == true && 
			    _questController.gameRoomManager.IsMaster == true  )
			{
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// マスタークライアントからのマルチプレイの受信モードならtrue
	/// </summary>
	public bool IsMultiplayRecvModeForMaster
	{
		get
		{
			if( _questController.IsMultiplayer == true && 
			    _questController.gameRoomManager.IsMaster == false  )
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// ターンエラー情報をクリア
	/// </summary>
	public void ClearRecvDataError()
	{
		// Only the turn error is reset; the preemptive error keeps its flags.
		recvDataError.errorFlg = 0;
		recvDataError.recvState = 0;
	}

	/// <summary>
	/// 計画情報用キーを取得
	/// </summary>
	private int GetBattlePlanKey()
	{
		int key;
		// Online, every client reads the turn counter from the room's shared progress data, so the
		// sender's and the receivers' plans land under the same key. Offline, the battle's own
		// turn number is used.
		if (_questController.IsMultiplayer)
		{
			RoomBattleProgressData progressData = _questController.gameRoomManager.GetBattleProgressData();
			key = progressData.nTrn;
		}
		else
		{
			key = _questController.battle.Turn.Number;
		}
		return key;
	}

	/// <summary>
	/// 指定ターンの計画情報を取得
	/// ターンは先行攻撃は別扱いなので注意して下さい
	/// </summary>
	public BattleTurnPlanInfomation GetPlanInfomation()
	{
		// Returns null when no plan has been created or received for the current key, for example
		// while a receiver is still waiting.
		int key = GetBattlePlanKey();
		if (planInfo.ContainsKey(key))
		{
			return planInfo[key];
		}
		return null;
	}

	/// <summary>
	/// 計画情報を作る
	/// </summary>
	public void CreateBattlePlanInfomation( BattleController battle, BattleTurn turn, EnemyController targetEnemy )
	{
		int turnNumber = turn.Number;
		AlliesController allies = battle.Allies;
		
		// Errors are cleared before the early return, so a receiving client starts each turn's
		// waits with no stale timeout bits.
		ClearRecvDataError();
		
		//マルチプレイ受信モードなら計画を立てない
		if ( (_questController.IsMultiplayer == true) &&
		     (_questController.gameRoomManager.IsMyTurn == false) )
		{
			return;
		}
		// The storage key comes from GetBattlePlanKey and can differ from turn.Number online,
		// while executeTurn keeps the battle's own number.
		turnNumber = GetBattlePlanKey();

		BattleTurnPlanInfomation battlePlan = new BattleTurnPlanInfomation();
		_lastAttackMove = null;
		battlePlan.recvState = BattleTurnPlanInfomation.RECV_COMPLETED;
		battlePlan.executeTurn = turn.Number;

		//回復プラン作成
		uint healCount = (uint)turn.HealCount;
		// With zero heals the heal plan stays null, and _executeHeal moves straight on to the
		// attack stage.
		if( 0 < healCount )
		{
			battlePlan.healPlan = new PlanHealInfomation();

			uint recoveryPoint = allies.RecoveryPoints;
			uint healPoint = recoveryPoint;

			// Below the required chain count the heal is scaled down; at or above it, each heal
			// over three adds 23 percent of the recovery points. With recovery 1000 and a
			// requirement of 3, two heals give ceil(1000*2/3)=667 and five heals give
			// 1000+(uint)(2*0.23*1000)=1460.
			if( !IsChainCountOverRequire( healCount, battle ) )
			{
				healPoint = CalculateValueForUnderRequireChainCount( healPoint, healCount, battle );
			}
			else
			{
				healPoint += (uint)( ( healCount - 3 ) * 0.23f * healPoint );
			}

			// The sum is taken as an int and clamped to 0..MaxHitPoints. For example, HP 4500 plus
			// a heal of 1460 with a maximum of 5000 gives afterHP 5000.
			int afterHP = (int)allies.HitPoints + (int)healPoint;
			if(afterHP >= allies.MaxHitPoints)
			{
				afterHP = (int)allies.MaxHitPoints;
			}
			else if( afterHP < 0 )
			{
				afterHP = 0;
			}
			battlePlan.healPlan.healPoint = healPoint;
			battlePlan.healPlan.healCount = healCount;
			battlePlan.healPlan.afterHP = (uint)afterHP;

			//計画上のHP固定処理
			uint bkup = allies.SetHPForPlan( battlePlan.healPlan.afterHP );
			battle.UpdateAllBuffState();
			allies.SetHPForPlan( bkup );
		}
		else
		{
			battlePlan.healPlan = null;
		}

		//天与プラン作成
		battlePlan.allyPlan = new List<PlanAllyInfomation>();	

		// The target and both unit lists must be set before CreatePlan, because AddAllyMove and
		// the enemy pickers read them.
		_targetingEnemy = targetEnemy;
		CreateAllies( turn, allies.Units );
		CreateEnemyList( turn, battle.Enemies.Units );
		CreatePlan( battlePlan, battle );

		// The enemy plan is built after the ally plan, and the filled plan is passed in.
		battlePlan.enemyPlan = _enemyPlan.CreatePlan(battle,battlePlan);

		//計画情報を保持する
		if( planInfo.ContainsKey( turnNumber ) )
		{
			planInfo[ turnNumber ] = battlePlan;
		}
		else
		{
			planInfo.Add( turnNumber, battlePlan );
		}

		battlePlan.recvState = BattleTurnPlanInfomation.RECV_COMPLETED;

		//通信対戦の場合	
		if( this.IsMultiplaySendMode )
		{
			//計画情報を送る
			_questController.gameRoomManager.SendBattleTurnPlan(battlePlan);

			//超チェイン発動後の場合
			if ( _questController.IsSuperChainMode )
			{
				//超チェインダメージ情報を送る
				_questController.gameRoomManager.SendBloodBurstTotalDamage((int)battle.SuperChainTotalDamage);
			}
		}
	}

	/// <summary>
	/// 与ダメージ見積りプラン情報構築
	/// </summary>
	public void CreateMinimumPlan( BattleController battle )
	{
		// Prepares the attacking allies and living enemies that damage estimation and
		// RecvAllyAttackPlan read, without building moves or storing a plan.
		AlliesController allies = battle.Allies;
		ClearRecvDataError();
		CreateAllies( battle.Turn, allies.Units );
		CreateEnemyList( battle.Turn, battle.Enemies.Units );
		_lastAttackMove = null;
	}

	/// <summary>
	/// 先行攻撃の計画を作る
	/// </summary>
	public void CreatePreemptivePlanInfomation( BattleController battle )
	{
		// The received bit is set at entry in every mode. Only the online master or an offline
		// client builds the enemy preemptive plan, and the master also sends it.
		_preemtivePlanInfo.recvState |= PreemptivePlanInfomation.RECV_ENEMY_ATTACK;	
		if (_questController.IsMultiplayer)
		{
			if (this.IsMultiplaySendModeForMaster)
			{
				//マルチプレイの送信モードならプランを立てる
				_preemtivePlanInfo.enemyPlan = _enemyPlan.CreatePreemptiveSkillPlan( battle );
				
				//敵攻撃プランを送る
				_questController.gameRoomManager.SendPreemtiveAttackPlan( _preemtivePlanInfo );
			}			
		}
		else
		{
			//オフラインならプランを立てる
			_preemtivePlanInfo.enemyPlan = _enemyPlan.CreatePreemptiveSkillPlan( battle );
		}
	}

	/// <summary>
	/// 敵の先行攻撃プランを受け取る
	/// </summary>
	public void RecvEnemyPreemtiveAttackPlan( int turn, PlanEnemyInfomation[] enemyInfos )
	{
		BattleController battle = _questController.battle;
		// Any previous preemptive list is replaced. Null or empty input leaves an empty list,
		// which IsEnemiesPreemtiveAttack reports as no preemptive attack.
		_preemtivePlanInfo.enemyPlan = new List<PlanEnemyInfomation>();

		if( enemyInfos != null && enemyInfos.Length > 0 )
		{
			foreach( PlanEnemyInfomation enemyInfo in enemyInfos )
			{
				_preemtivePlanInfo.enemyPlan.Add( enemyInfo );
			}
		}

		_preemtivePlanInfo.recvState |= PreemptivePlanInfomation.RECV_ENEMY_ATTACK;
	}

	/// <summary>
	/// 先行攻撃があるかどうかを返す
	/// </summary>
	/// <returns><c>true</c> if this instance is enemies preemtive attack; otherwise, <c>false</c>.</returns>
	public bool IsEnemiesPreemtiveAttack()
	{
		// True only for a non-empty preemptive enemy plan. DestroyBattlePlanInfomation resets that
		// plan to null.
		if (_preemtivePlanInfo == null) 
		{
			return false;
		}
		if (_preemtivePlanInfo.enemyPlan == null) 
		{
			return false;
		}
		if (_preemtivePlanInfo.enemyPlan.Count > 0) 
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// 先行攻撃プランを取得
	/// </summary>
	public List<PlanEnemyInfomation> GetEnemiesPreemtiveAttack()
	{
		if (_preemtivePlanInfo == null) 
		{
			return null;
		}
		if (_preemtivePlanInfo.enemyPlan == null) 
		{
			return null;
		}
		return _preemtivePlanInfo.enemyPlan;
	}

	/// <summary>
	/// 回復プラン情報の受信
	/// </summary>
	public void RecvHealPlan( int turn, PlanHealInfomation healInfo )
	{
		BattleTurnPlanInfomation battlePlan;
		// Creates the plan if the heal part arrives first; later parts are added to the same
		// object through the stored key.
		if( !planInfo.ContainsKey( turn ) )
		{
			battlePlan = new BattleTurnPlanInfomation();
		}
		else
		{
			battlePlan = planInfo[ turn ];
		}

		battlePlan.executeTurn = turn;
		battlePlan.healPlan = healInfo;

		// Bits are ORed in, so heal, ally and enemy data can arrive in any order; all three
		// together make RECV_COMPLETED.
		battlePlan.recvState |= BattleTurnPlanInfomation.RECV_HEAL;

		UpdatePlanForRecvData( turn, battlePlan );
	}

	/// <summary>
	/// 味方の攻撃プラン情報を受け取る
	/// </summary>
	public void RecvAllyAttackPlan( int turn, PlanAllyInfomation[] allyInfos )
	{
		BattleTurnPlanInfomation battlePlan;
		BattleController battle = _questController.battle;

		//計画情報の取得(なければ生成)
		if( !planInfo.ContainsKey( turn ) )
		{
			battlePlan = new BattleTurnPlanInfomation();
			battlePlan.executeTurn = turn;
		}
		else
		{
			battlePlan = planInfo[ turn ];
		}

		//天与プランのコンテナを作る
		battlePlan.allyPlan = new List<PlanAllyInfomation>();

		//実行時に利用するので初期化しておく
		this._moves = new List<AllyMove>(this._allies.Count + 1);

		//天与データが存在する場合
		if( allyInfos != null && allyInfos.Length > 0 )
		{
			foreach( PlanAllyInfomation allyinfo in allyInfos )
			{
				// Each received name is looked up in the local battle and the found units are used
				// directly, so the names must match local units.
				AllyController allyController = battle.Allies.FindUnit( allyinfo.attackAllyName );
				EnemyController enemyController = battle.Enemies.FindUnit( allyinfo.targetEnemyName );
				uint multiplier = 3;
				
				//天与プランのコンテナにダメージデータとして格納できるようにする
				if( (allyinfo.dmgBitFlag & PlanAllyInfomation.DMG_BITFLG_NORMALATTACK ) > 0 )
				{
					multiplier = battle.Turn.GetCellTypeAttackMultiplier(allyController.WeaponTypeNumber);
				}
				else
				{
					multiplier = 3;
				}
				WeaponAffinity affinity = enemyController.CompareAttackerWeaponAffinity(allyController.weaponType);
				// Affinity is read back from how the sent damage compares with its pre-affinity
				// value, the same way AddAllyMove classified it. An original of 1000 and a final
				// value of 1300 gives High.
				if( allyinfo.damageInfo.damagePointsOriginal <  allyinfo.damageInfo.damagePoints )
				{
					//属性あり(大)
					affinity = WeaponAffinity.High;
				}
				else if( allyinfo.damageInfo.damagePointsOriginal >  allyinfo.damageInfo.damagePoints )
				{
					//属性あり(小)
					affinity = WeaponAffinity.Low;
				}
				else
				{
					//属性なし
					affinity = WeaponAffinity.Equal;
				}
				if( (allyinfo.dmgBitFlag & PlanAllyInfomation.DMG_BITFLG_CRIYICAL ) > 0 )
				{
					allyinfo.damageInfo.isCritical = true;
				}
				else
				{
					allyinfo.damageInfo.isCritical = false;
				}

				//天与プランのコンテナにダメージデータを加える
				allyinfo.damageInfo.attackWeaponType = allyController.weaponType;
				allyinfo.damageInfo.attackLoops = 1;
				// The remaining display fields are recomputed locally in the same way AddAllyMove
				// sets them.
				allyinfo.damageInfo.effectCount = Mathf.Max( 1, battle.Turn.GetCellTypeLength(allyController.WeaponTypeNumber) );
				if( allyinfo.damageInfo.effectCount >= MAX_EFFECT_COUNT ){	allyinfo.damageInfo.effectCount = MAX_EFFECT_COUNT; }
				allyinfo.damageInfo.damageCount = allyController.DamageCount * allyinfo.damageInfo.attackLoops;
				allyinfo.damageInfo.attckerAffinity = affinity;
				allyinfo.damageInfo.multiplier = multiplier;
				allyinfo.damageInfo.isSkillAttack = false;
				allyinfo.damageInfo.isEnemiesEffectView = true;
				allyinfo.damageInfo.enemy = enemyController;

				// Registers the expected damage on the enemy, as the planning path does.
				enemyController.AddExpectedDamage( allyinfo.damageInfo );

				BattleController.DamageInformation[] damages = new BattleController.DamageInformation[]{ allyinfo.damageInfo };
				AllyMove moveDamage = new AllyMove( allyController, damages, _participation );
				_moves.Add( moveDamage );
				// Once no enemy survives the planned damage, this move becomes the last attack.
				// Every later move also finds no survivors and overwrites it, so the last move
				// added ends up stored.
				if ( PickAliveEnemies() <= 0 )
				{
					_lastAttackMove = moveDamage;
					Debug.Log("###############RecvAllyAttackPlan _lastAttackMove:true");
				}

				battlePlan.allyPlan.Add( allyinfo );
			}
		}

		battlePlan.recvState |= BattleTurnPlanInfomation.RECV_ALLY_ATTACK;
		UpdatePlanForRecvData( turn, battlePlan );
	}

	/// <summary>
	/// 敵の攻撃プラン情報を受け取る
	/// </summary>
	public void RecvEnemyAttackPlan( int turn, PlanEnemyInfomation[] enemyInfos )
	{
		BattleTurnPlanInfomation battlePlan;
		BattleController battle = _questController.battle;

		//計画情報の取得(なければ生成)
		if( !planInfo.ContainsKey( turn ) )
		{
			battlePlan = new BattleTurnPlanInfomation();
			battlePlan.executeTurn = turn;
		}
		else
		{
			battlePlan = planInfo[ turn ];
		}

		//天与プランのコンテナを作る
		battlePlan.enemyPlan = new List<PlanEnemyInfomation>();

		//敵データが存在する場合
		if( enemyInfos != null && enemyInfos.Length > 0 )
		{
			foreach( PlanEnemyInfomation enemyinfo in enemyInfos )
			{
				battlePlan.enemyPlan.Add( enemyinfo );
			}
		}

		battlePlan.recvState |= BattleTurnPlanInfomation.RECV_ENEMY_ATTACK;
		UpdatePlanForRecvData( turn, battlePlan );
	}

	/// <summary>
	/// Adds or replaces the entry. The plan is often the object already stored, in which case this
	/// only writes back the same reference.
	/// </summary>
	private void UpdatePlanForRecvData( int key, BattleTurnPlanInfomation plan )
	{
		//計画情報を保持する
		if( !planInfo.ContainsKey( key ) )
		{
			planInfo.Add( key, plan );
		}
		else
		{
			planInfo[ key ] = plan;
		}
	}

	/// <summary>
	/// 自目視ターンの計画情報を削除する
	/// </summary>
	public void DestroyBattlePlanInfomation( int destroyTurn )
	{
		// Removing an absent turn does nothing, but the preemptive plan is cleared whichever turn
		// is given.
		if( planInfo.ContainsKey(destroyTurn) )
		{
			planInfo.Remove(destroyTurn);
		}

		//先行攻撃の計画情報を削除する
		_preemtivePlanInfo.enemyPlan = null;
	}

	protected void CreateAllies( BattleTurn turn, AllyController[] allies )
	{
		// Rebuilt on each call. Allies that cannot attack this turn are left out, so Create plans
		// one normal attack per remaining ally.
		_allies = new List<AllyController>( allies.Length );

		foreach( AllyController ally in allies )
		{
			if( turn.CanAllyAttack( ally ) ) _allies.Add( ally );
		}
	}

	protected void CreateEnemyList( BattleTurn turn, EnemyController[] enemies )
	{
		// Only living enemies are kept, and the scratch arrays are sized to that count, which
		// PickAliveEnemies never exceeds.
		_enemies = new List<EnemyController>( enemies.Length );
		foreach( EnemyController enemy in enemies )
		{
			if( enemy.IsAlive ) _enemies.Add( enemy );
		}

		_pickAliveEnemies = new EnemyController[ _enemies.Count ];
		_pickAliveEnemiesTotalDamage = new uint[ _enemies.Count ];

		_pickAliveEnemyCount = 0;
	}

	/// <summary>
	/// Plans one normal attack per attacking ally at scale 1.0, then one extra attack per final
	/// blow ally using the skill's effectValue3 as a percentage, so 150 becomes 1.5 times.
	/// finalBlows and skills are parallel arrays, and the extra attacks are skipped when no ally
	/// can attack.
	/// </summary>
	protected void Create( BattleTurnPlanInfomation plan, BattleTurn turn, BattleController battle, AllyController[] finalBlows, IMasterCharacterLeaderSkillData[] skills )
	{
		this._moves = new List<AllyMove>( this._allies.Count + 1 );
		foreach( AllyController ally in this._allies )
		{
			this.AddAllyMove( plan, turn, battle, ally, 1.0f, true );
		}

		if( finalBlows == null ) return;
		if( this._allies.Count == 0 ) return;

		for( int index = 0; index < finalBlows.Length; ++index )
		{
			if( finalBlows[ index ] == null ) continue;
			if( skills[ index ] == null ) continue;
			this.AddAllyMove( plan, turn, battle, finalBlows[ index ], skills[ index ].effectValue3 / 100.0f, false );
		}
	}

	/// <summary>
	/// Computes one attack's damage, picks its target, and records the damage on the battle and the
	/// enemy. It then appends both a sendable PlanAllyInfomation and an AllyMove. It returns false
	/// and adds nothing when no target can be found.
	/// </summary>
	private bool AddAllyMove( BattleTurnPlanInfomation plan, BattleTurn turn, BattleController battle, AllyController ally, float damageScale, bool normalAttack )
	{
		uint baseAttackPoints = ally.AttackPoints;
		uint damagePoints = 0;
		//属性とチェイン数によって変わるダメージ値倍率を取得
		uint multiplier = 0;
		
		bool isCritical = false;
		// Critical is only rolled for normal attacks when the quest enables it. The rate is
		// divided by 100 and compared with Random.value, so a rate of 10 succeeds about one time
		// in ten.
		if( normalAttack )
		{
			multiplier = turn.GetCellTypeAttackMultiplier( ally.WeaponTypeNumber );
			
			if( QuestController.Instance.IsEnableCritical )
			{
				float criticalRate = CalculateCriticalRate( battle, ally, damagePoints, multiplier, normalAttack ) / 100f;
				isCritical = criticalRate >= UnityEngine.Random.value;
			}
		}
		else
		{
			// Final blow attacks use a fixed multiplier of 3, so with a requirement of 3 they deal
			// unscaled base damage before damageScale.
			multiplier = 3;
		}
		//超チェインの場合
		if( QuestController.Instance.IsSuperChainMode == true )
		{
			//超チェインの場合、ダメージは別式で計算されるため、
			//獲得ダメージ計算時のみブーストスキル効果を反映する
			baseAttackPoints = BuffSkill.CalculateSupreChainPartyBoostAttackPoints( ally, turn );

			uint damageBC	= (uint)( turn.BloodBurstChainCut * battle.alliesDamageSuperChainScale * baseAttackPoints );
			uint damageDC	= (uint)( turn.GetCellTypeAttackMultiplier(ally.WeaponTypeNumber) * battle.alliesDamageSuperChainScale * baseAttackPoints );
			damagePoints	= baseAttackPoints + damageBC + damageDC;
		}
		else
		{
			//チェイン数が規定値の3より小さい場合は比率分のみとする
			if( !IsChainCountOverRequire(multiplier, battle) )
			{
				damagePoints = CalculateValueForUnderRequireChainCount( baseAttackPoints, multiplier, battle );
			}
			else
			{
				//基礎HPをチェイン数分、一定割合上乗せする
				damagePoints = (uint)((multiplier - 3)*battle.alliesDamageCellScale*baseAttackPoints) + baseAttackPoints;
			}
		}


		//カットインスキルで威力を強くする場合はスケールで上乗せする
		damagePoints = (uint)(damagePoints * damageScale);

		//ダメージ値をバラつかせる
		float tmpDmpPoints = (float)damagePoints;
		// Random.Range with int arguments returns -5 to 4, so the damage moves by -5 to +4
		// percent; 1400 becomes a value from 1330 to 1456.
		tmpDmpPoints += (tmpDmpPoints * (UnityEngine.Random.Range(-5, 5) / 100.0f));
		tmpDmpPoints = UnityEngine.Mathf.Max(0, tmpDmpPoints );
		damagePoints = (uint)tmpDmpPoints;

		//攻撃対象を決める
		EnemyController enemy = this.PickEnemy( ally, damagePoints, isCritical );
		if( enemy == null )
		{
			//ラストアタック候補の場合、対象として確定
			if( _lastAttackMove != null && normalAttack && QuestController.Instance.IsSuperChainMode == true )
			{
				enemy = _lastAttackMove.Enemy;
			}

			if( enemy == null )
			{
				return false;
			}
		}

		//計画上で属性情報を求める
		WeaponAffinity affinity = enemy.CompareAttackerWeaponAffinity(ally.weaponType);
		// damagePointsAffinity is the connect power result before affinity, defense and critical,
		// and it is kept as damagePointsOriginal. The final value then goes through affinity, the
		// enemy's defense and the critical multiplier, in that order.
		uint damagePointsAffinity = this.CalculateDamagePoints( battle, ally, damagePoints, turn.BiggestChainCount, normalAttack );
		damagePoints = BattleUtils.CalculateAffinityDamagePoints( ally, damagePointsAffinity, affinity, isCritical );
		damagePoints = enemy.CalculateActualDefenseDamage( damagePoints, ally.weaponType, isCritical );

		//クリティカルの場合の処理
		if( isCritical == true )
		{
			damagePoints = this.CalculateCriticalDamagePoints( battle, ally, damagePoints );
		}

		//天与プランのコンテナにダメージデータを加える
		if( damagePointsAffinity <  damagePoints )
		{
			//属性あり(大)
			affinity = WeaponAffinity.High;
		}
		else if( damagePointsAffinity >  damagePoints )
		{
			//属性あり(小)
			affinity = WeaponAffinity.Low;
		}
		else
		{
			//属性なし
			affinity = WeaponAffinity.Equal;
		}

		//超チェインの場合はダメージ額を積み上げる
		if( QuestController.Instance.IsSuperChainMode == true )
		{
			// Feeds the super chain total that the sending client transmits after planning.
			battle.AddSuperChainTotalValue( damagePoints );
		}
		
		//ターンの総ダメージ計算
		battle.AddTurnTotalDamage( damagePoints );
		
		//クリティカルが成功していた場合、ターンのクリティカル発生アタック回数を加算する
		if( isCritical == true )
		{
			//「クリティカルが発生した天与回数」をインクリメント
			battle.AddTurnCriticalCount();
		}

		//敵HPのシミュレート
		uint pickedTotalDamage = pickEnemyTotalDamage(enemy);
		// The damage from earlier moves excludes this one, so this hit is added. HP 3000, earlier
		// damage 2000 and this hit 1500 gives -500, which is stored as 0.
		int enemyAfterHP = (int)enemy.HitPoints - (int)(pickedTotalDamage + damagePoints);
		if(enemyAfterHP <= 0)
		{
			enemyAfterHP = 0;
		}
		
		//天与プランのコンテナにダメージデータを加える
		BattleController.DamageInformation damageInformation = new BattleController.DamageInformation();
		damageInformation.attackWeaponType = ally.weaponType;
		damageInformation.damagePoints = damagePoints;
		damageInformation.damagePointsOriginal = damagePointsAffinity;
		damageInformation.attackLoops = 1;
		damageInformation.effectCount = Mathf.Max( 1, turn.GetCellTypeLength(ally.WeaponTypeNumber) );
		if( damageInformation.effectCount >= MAX_EFFECT_COUNT ){	damageInformation.effectCount = MAX_EFFECT_COUNT; }
		damageInformation.damageCount = ally.DamageCount * damageInformation.attackLoops;
		damageInformation.attckerAffinity = affinity;
		damageInformation.multiplier = multiplier;
		damageInformation.isSkillAttack = false;
		damageInformation.isEnemiesEffectView = true;
		damageInformation.isCritical = isCritical;
		damageInformation.enemy = enemy;
		damageInformation.enemyAfterHP = enemyAfterHP;
		
		enemy.AddExpectedDamage( damageInformation );
		
		//プランを保持するインスタンスを生成する
		PlanAllyInfomation planAllyInfomation = new PlanAllyInfomation();
		// These flags let receivers tell normal attacks from final blows and restore isCritical.
		int damageBitFlg = 0;
		if( normalAttack == true )
		{
			damageBitFlg |= (int)PlanAllyInfomation.DMG_BITFLG_NORMALATTACK;
		}
		if( isCritical == true )
		{
			damageBitFlg |= (int)PlanAllyInfomation.DMG_BITFLG_CRIYICAL;
		}
		
		planAllyInfomation.attackAllyName = ally.name;
		planAllyInfomation.targetEnemyName = enemy.name;
		planAllyInfomation.damageInfo = damageInformation;
		planAllyInfomation.dmgBitFlag = damageBitFlg;

		//instanceにプランを登録
		plan.allyPlan.Add( planAllyInfomation );

		//天与実行時に使うインスタンスを生成する
		BattleController.DamageInformation[] damages = new BattleController.DamageInformation[]{ damageInformation };
		AllyMove moveDamage = new AllyMove( ally, damages, _participation );
		_moves.Add( moveDamage );
		// Same last attack rule as in RecvAllyAttackPlan.
		if ( PickAliveEnemies() <= 0 )
		{
			_lastAttackMove = moveDamage;
			Debug.Log("###############AddAllyMove _lastAttackMove:true");
		}
		
		return true;
	}

	/// <summary>
	/// 実際に攻撃した際の、クリティカルの発声率を計算する
	/// </summary>
	/// <returns>The critical rate.</returns>
	/// <param name="battle">Battle.</param>
	/// <param name="ally">Ally.</param>
	/// <param name="damagePoints">Damage points.</param>
	/// <param name="chaincount">Chaincount.</param>
	/// <param name="normalAttack">If set to <c>true</c> normal attack.</param>
	private uint CalculateCriticalRate(BattleController battle, AllyController ally, uint damagePoints, uint chaincount, bool normalAttack)
	{
		//運に応じたクリティカル発生率の倍率を取得
		uint rateAry = 0;
		
		//運に応じた追加のクリティカル発生率を取得
		uint luckAdd = SG2Instance.Master.Data.commonDefinitions.luckToCriticalMultiplier;
		//基礎ダメージよりクリティカル発生率を計算する
		return rateAry + luckAdd;
	}

	/// <summary>
	/// ダメージの獲得合計値を取得する
	/// ※ここで敵HPの減算は行っていません
	/// ※チェイン補正、属性補正は現在考慮していません
	/// </summary>
	/// <returns>The damage points.</returns>
	/// <param name="ally">Ally.</param>
	/// <param name="damagePoints">Damage points.</param>
	private uint CalculateDamagePoints(BattleController battle, AllyController ally, uint damagePoints, uint chaincount, bool normalAttack)
	{
		//合計値を算出
		if (!normalAttack) { return damagePoints; }
		
		// Final blow attacks return the input unchanged. Normal attacks apply the party's buff
		// states and then the ally's own, each queried with 22, so qualifying rates compound
		// across the two calls.
		BuffController.BuffState[] stats = battle.Allies.Buff.GetBuffStates( 22, true, true );
		damagePoints = CalculateConnectPowerSkill(stats, damagePoints, chaincount);
		
		stats = ally.Buff.GetBuffStates( 22, true, true );
		damagePoints = CalculateConnectPowerSkill(stats, damagePoints, chaincount);
		
		return damagePoints;
	}

	/// <summary>
	/// 実際に攻撃した際の、クリティカルのダメージを計算して返す
	/// </summary>
	/// <returns>The critical damage points.</returns>
	/// <param name="battle">Battle.</param>
	/// <param name="ally">Ally.</param>
	/// <param name="damagePoints">Damage points.</param>
	private uint CalculateCriticalDamagePoints(BattleController battle, AllyController ally, uint damagePoints)
	{
		//クリティカルの場合はダメージを変更する
		return (uint)( damagePoints * (ally.CriticalDamageMultiplier/1000f));
	}

	/// <summary>
	/// 連携強化スキルを考慮したダメージを計算を行う
	/// </summary>
	/// <returns>The connect power skill.</returns>
	/// <param name="buff">Buff.</param>
	/// <param name="damagePoints">Damage points.</param>
	/// <param name="chaincount">Chaincount.</param>
	private uint CalculateConnectPowerSkill(BuffController.BuffState[] buff, uint damagePoints, uint chaincount)
	{
		// Null means there are no such buffs and leaves the damage unchanged.
		if (buff == null)
		{
			return damagePoints;
		}
		int totalrate = 0;
		for( int i=0; i<buff.Length; ++i )
		{
			CombineSkillData skill = buff[i].state.combineSkill;
			// A skill only counts when the chain count is at least its effectValue2.
			if( skill.effectValue2 > chaincount )
			{
				continue;
			}
			// Rates compound as percentages. 20 then 30 gives (120*130)/100-100=56, so 1000 damage
			// becomes 1000+560=1560.
			if( totalrate == 0 )
			{
				totalrate = (int)skill.effectValue3;
			}
			else
			{
				totalrate = (totalrate + 100)*(int)(100 + skill.effectValue3)/100 -100;
			}
		}
		
		uint boostVal = (uint)(damagePoints * (totalrate/100f));
		
		return damagePoints + boostVal;
	}

	///
	///	計画されたプランに応じて実行されます
	/// 正しくは計画プランを立てる方法を非同期にしたい
	///
	public void Execute( BattleController battle, TweenCallback complete )
	{
		// Starts turn playback. allies.Charge runs with the attacking allies and a chargeNum of 1,
		// or the super chain cut in super chain mode. Its completion ends the last attack
		// direction and passes the charge total to ShowSuperChainGrade.
		BattleTurn turn = battle.Turn;
		AlliesController allies = battle.Allies;

		TweenCallback each = null;

		// Starts at 1 and is incremented after each charge, so after n charges it is n+1; that is
		// why the grade receives chargeCount-1.
		int chargeCount = 1;
		each = delegate()
		{
			
			if( QuestController.Instance.IsSuperChainMode )
			{
				battle.UI.ShowChargeCounter(chargeCount, null);
			}

			++chargeCount;
		};

		// End of the ally stages. It waits for dead enemies to disappear before calling the
		// caller's complete.
		TweenCallback executed = delegate()
		{
			battle.StartCoroutine(this.WaitEnemiesDead(battle, complete));
		};

		int chargeNum = 1;
		if( QuestController.Instance.IsSuperChainMode )
		{
			chargeNum = turn.BloodBurstChainCut;
		}
		allies.Charge( this._allies, chargeNum, QuestController.Instance.IsSuperChainMode, each, delegate()
		{
			//味方攻撃の終端
			battle.EndLastAttackDirection();
			this.ShowSuperChainGrade(battle, chargeCount-1, executed);
		});
	}

	//補足：敵全体魔法マルチ時
	//敵は全体魔法でまとめてエフェクトと演出が行われるので、
	//プレゼンタ毎に各自待たせるのではなく、
	//処理は共通して持っておき、何個目かの順に演出を行った上で、
	//プレゼンタはまとめて演出させる手法に変更する。
	protected IEnumerator WaitEnemiesDead( BattleController battle, TweenCallback complete )
	{
		EnemiesController enemies = battle.Enemies;
		
		// Only when every enemy is dead does this wait, frame by frame, until each enemy's
		// GameObject is inactive. Otherwise complete is called immediately.
		if (enemies.IsAlive == false)
		{
			//敵集団の暗転演出が消えるまで監視

			//敵演出集合の暗転終了待ち
			foreach( EnemyController enemy in enemies.Units )
			{
				while( enemy.gameObject.activeSelf )
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}
		
		complete();
	}

	/// <summary>
	/// 計画と天与攻撃のインスタンスを破壊する
	/// </summary>
	public void DestroyCurrentPlan()
	{
		// The lists are cleared and nulled, so IsReceiveReadyOK is false until they are rebuilt.
		// The stored plan for the current key and the preemptive plan are removed too.
		if( this._allies != null )
		{
			this._allies.Clear();
			this._allies = null;
		}
		
		if( this._enemies != null )
		{
			this._enemies.Clear();
			this._enemies = null;
		}
		
		if( this._moves != null )
		{
			this._moves.Clear();
			this._moves = null;
		}
		
		int key = GetBattlePlanKey();
		DestroyBattlePlanInfomation(key);
	}

	/// <summary>
	/// 超チェイン発動後のチェイン数表示 
	/// </summary>
	/// <param name="battle">Battle.</param>
	/// <param name="chargeCount">Charge count.</param>
	/// <param name="complete">Complete.</param>
	protected void ShowSuperChainGrade(BattleController battle, int chargeCount, TweenCallback complete)
	{
		// In super chain mode the grade display runs first and the heal stage starts from its
		// callback, with the online cell reset started alongside. Otherwise the heal stage starts
		// directly.
		if( QuestController.Instance.IsSuperChainMode )
		{
			//超チェイン発生時のチェイン数を表示する
			battle.UI.ShowSuperChainGrade( chargeCount, delegate()
			{
				//チェイン演出終了時にSEを流す
				BattleEventNotifier.Instance.OnDisplaySuperChainTotalChain((uint)chargeCount);

				//パワースキルの表示を消去しておく
				battle.Allies.HideSimpleSkillPointsView();

				this.OnAlliesDidCharge( battle, complete );
				
				//通信対戦かつ
				if( _questController.IsMultiplayer == true )
				{
					battle.StartCoroutine( _CellResetAfterBloodBurst() );
				}
			});

		} else {

			this.OnAlliesDidCharge( battle, complete );
		}
	}
	
	/// <summary>
	/// ブラッドバースト発動後の共闘用セル情報のリセット
	/// </summary>
	/// <returns></returns>
	protected IEnumerator _CellResetAfterBloodBurst()
	{
		//通常攻撃後のセル情報を削除
		_questController.puzzle.ClearAllPuzzleCells();
		
		//お互いのクライアントに自クライアントがセル情報作成の待ち受け状態であることを送信
		_questController.gameRoomManager.SetStateBloodBurstCellResetReady();
		
		//お互いのクライアントがセル情報作成の待ち受け状態であることを確認
		yield return _questController.StartCoroutine(
			_questController.gameRoomManager.waitForAllMemberMultiplayState(
				524288,
				_questController.gameRoomManager.OnWaitStateError
				)
			);
		
		//共闘時かつマスタークライアントである場合にセル情報再作成
		if( _questController.gameRoomManager.IsMaster )
		{
			//セル情報の再作成
			_questController.puzzle.ReproduceCells();
		}
		
		// After the shared wait, only the master rebuilds the cells; other members just cleared
		// theirs.
		yield return null;	
	}

	protected void OnAlliesDidCharge( BattleController battle, TweenCallback complete )
	{
		// Each stage starts the next as a coroutine on the battle, so the stages run in sequence
		// through callbacks rather than by returning.
		battle.StartCoroutine( _executeHeal( battle, complete ) );		
	}

	private IEnumerator _executeHeal( BattleController battle, TweenCallback complete )
	{
		//マルチプレイ受信モードならWait
		if( this.IsMultiplayRecvMode == true )
		{
			// A receiver waits for the heal part. On timeout the heal is skipped, but the attack
			// stage still runs.
			yield return battle.StartCoroutine( this.WaitRecvState(BattleTurnPlanInfomation.RECV_HEAL) );

			//エラーがでていたら攻撃をスキップする
			if( (this.ReceiveDataError.recvState & BattleTurnPlanInfomation.RECV_HEAL) > 0 )
			{
				Dbg.Error("################ ERROR _executeHeal WaitRecvState :" + this.ReceiveDataError.errorFlg);
				this.OnAlliesDidHeal( battle, complete );
				yield break;
			}
		}

		//計画情報の取得
		BattleTurnPlanInfomation battlePlan = GetPlanInfomation();
		// A missing plan also skips to the attack stage rather than stopping the chain.
		if( battlePlan == null )
		{
			Dbg.Error("##########[ERROR]OnAlliesDidCharge: BattleTurnPlanInfomation is NULL");
			this.OnAlliesDidHeal( battle, complete );
			yield break;
		}

		//回復回数が1以上なら回復させる
		if( battlePlan.healPlan != null && battlePlan.healPlan.healCount > 0 )
		{
			AlliesController allies = battle.Allies;
			// Heals by the planned amount to the planned HP, then continues to the attack stage
			// from the heal's callback.
			allies.HealWithPlan( battlePlan.healPlan.healPoint, battlePlan.healPlan.afterHP, battle, delegate()
			{
				/*下記は回復製作が終了した後に実行される*/
				this.OnAlliesDidHeal( battle, complete );
			});
		}
		else
		{
			this.OnAlliesDidHeal( battle, complete );
		}
	}

	protected void CreatePlan( BattleTurnPlanInfomation plan, BattleController battle )
	{
		BattleTurn turn = battle.Turn;
		AlliesController allies = battle.Allies;

		// Final blow allies are only searched when the party has states for 23. The leader at
		// index 0 is always examined; other slots only if they are the room's sub leader online or
		// a friend helper offline. Each ally also needs a leader skill of type 23.
		BuffController.BuffState[] states = allies.Buff.GetBuffStates( 23, false, true );
		List<AllyController> finalBlowList = new List<AllyController>();
		List<IMasterCharacterLeaderSkillData> skillList = new List<IMasterCharacterLeaderSkillData>();
		if( states != null )
		{
			for( int index = 0; index < battle.Allies.Units.Length; ++index )
			{
				AllyController ally = battle.Allies.Units[ index ];
				//リーダーの場合はスキップ
				if( index > 0 )
				{
					//通信対戦かどうかで分岐
					if(_questController.IsMultiplayer)
					{
						if(index != _questController.gameRoomManager.GetSubLeaderIndex())
						{
							continue;
						}
					}
					else
					{
						//フレンドのヘルパー以外のキャラは攻撃しない
						if(!ally.IsHelper || !ally.IsFriend)
						{
							continue;
						}
					}
				}

				if( ! ally.Proxy.HasLeaderSkill ) continue;
				if( ally.Proxy.LeaderSkill.skillType != 23u ) continue;

				finalBlowList.Add( ally );
				skillList.Add( ally.Proxy.LeaderSkill );
			}
		}

		// An empty search passes nulls, so Create plans normal attacks only.
		if( finalBlowList.Count == 0 )
		{
			this.Create( plan, turn, battle, null, null );
		}
		else
		{
			this.Create( plan, turn, battle, finalBlowList.ToArray(), skillList.ToArray() );
		}
	}

	protected void OnAlliesDidHeal( BattleController battle, TweenCallback complete )
	{
		battle.StartCoroutine( _executeAllyAttack( battle, complete ) );	
	}

	private IEnumerator _executeAllyAttack( BattleController battle, TweenCallback complete )
	{
		//マルチプレイ受信モードならWait
		if( this.IsMultiplayRecvMode == true )
		{
			// On timeout the whole attack stage is skipped and complete runs at once.
			yield return battle.StartCoroutine( this.WaitRecvState(BattleTurnPlanInfomation.RECV_ALLY_ATTACK) );
			
			//エラーがでていたら攻撃をスキップする
			if( (this.ReceiveDataError.recvState & BattleTurnPlanInfomation.RECV_ALLY_ATTACK) > 0 )
			{
				Dbg.Error("################ ERROR _executeAllyAttack WaitRecvState :" + this.ReceiveDataError.errorFlg);
				complete();
				yield break;
			}
		}

		//攻撃プランが0なら何もしない
		if(this._moves.Count == 0)
		{
			complete();
			yield break;
		}

		// complete is wrapped with the move count, and that wrapper is handed to every move.
		complete = CallbackUtils.CompleteCountDelegate(complete, this._moves.Count);

		float criticalIntervalOnce = 0.35f;
		float criticalInterval = 0.0f;

		int planCount = 0;
		for( ; planCount < this._moves.Count; ++planCount )
		{
			AllyMove move = this._moves[ planCount ];
			// Start times are spaced by nextAttackInterval, and every critical so far, including
			// this one, adds 0.35 seconds. With an interval of 0.2 and moves normal, critical,
			// normal, the starts are 0, 0.55 and 0.75.
			float interval = battle.Allies.nextAttackInterval * planCount;

			if( move.Damage.isCritical == true )
			{
				criticalInterval += criticalIntervalOnce;
			}

			interval += criticalInterval;

			battle.StartCoroutine( move.ExecuteDelayed( interval, criticalIntervalOnce, battle, 0, null, IsLastAttack( move ), complete ) );
			
		}
	}

	/// <summary>
	/// 天与攻撃でラストアタック情報なら、どの敵をラストアタックで倒すかを決める
	/// 通信アタックの場合は決定済みのため、こちらの計算を行わない
	/// </summary>
	private bool IsLastAttack( AllyMove move )
	{
		// Compares references, so only the exact move stored as the last attack is flagged.
		if( _lastAttackMove != null && object.ReferenceEquals(_lastAttackMove, move) )
		{
			return true;
		}
		
		return false; 
	}

	protected EnemyController PickEnemy( AllyController ally, uint attackerDamage, bool isCritical )
	{
		// Tries in order: the caller's target, an enemy this hit would finish, an enemy the weapon
		// is strong against, the enemy with the least HP left after planned damage, and then the
		// first living one. It returns null only when every enemy is already covered.
		EnemyController enemy = null;

		if ( ( enemy = this.PickEnemyTargettingEnemy() ) != null )
		{
			return enemy;
		}

		if ( ( enemy = this.PickEnemyLastAttack( ally, attackerDamage, isCritical ) ) != null )
		{
			return enemy;
		}

		if ( ( enemy = this.PickEnemyWeak( ally ) ) != null )
		{
			return enemy;
		}

		if ( ( enemy = this.PickEnemyMinHitPoints( ally ) ) != null )
		{
			return enemy;
		}

		if ( ( enemy = this.PickEnemyIDs() ) != null )
		{
			return enemy;
		}

		return null;
	}

	//生存している敵を抽出する
	private int PickAliveEnemies()
	{
		// Rebuilds the scratch arrays on each call. It keeps the enemies whose planned damage is
		// below their HP, in _enemies order, and returns their count.
		int resultCount = 0;

		foreach( EnemyController enemy in this._enemies )
		{
			if( ! enemy.IsAlive ) continue;

			uint enemyTotalDamage = 0;
			foreach( AllyMove move in this._moves )
			{
				if ( enemy != move.Enemy ) continue;
				enemyTotalDamage += move.Damage.damagePoints;
			}

			if ( enemyTotalDamage >= enemy.HitPoints ) continue;

			this._pickAliveEnemies[ resultCount ] = enemy;
			this._pickAliveEnemiesTotalDamage[ resultCount ] = enemyTotalDamage;
			resultCount++;
		}

		this._pickAliveEnemyCount = resultCount;

		return this._pickAliveEnemyCount;
	}

	//敵の合計ダメージ値を返す
	private uint pickEnemyTotalDamage(EnemyController enemy)
	{
		// Sums the planned damage against one enemy; the move being planned is not yet in _moves.
		uint totalDamagePoints = 0;

		foreach( AllyMove move in this._moves )
		{
			if ( enemy != move.Enemy ) continue;
			totalDamagePoints += move.Damage.damagePoints;
		}

		return totalDamagePoints;
	}

	private bool IsPickedAliveEnemy( EnemyController enemy )
	{
		// Only reflects the most recent PickAliveEnemies call.
		for( int index = 0; index < this._pickAliveEnemyCount; ++index )
		{
			if( this._pickAliveEnemies[ index ] != enemy ) continue;
			return true;
		}

		return false;
	}

	private EnemyController PickEnemyTargettingEnemy()
	{
		if ( this._targetingEnemy == null )
		{
			return null;
		}

		// A dead target is dropped for good, while a target merely covered by planned damage is
		// kept but skipped.
		if( ! this._targetingEnemy.IsAlive )
		{
			this._targetingEnemy = null;
			return null;
		}

		uint totalDamagePoints = 0;
		foreach( AllyMove move in this._moves )
		{
			if ( this._targetingEnemy != move.Enemy ) continue;
			totalDamagePoints += move.Damage.damagePoints;
		}

		if ( totalDamagePoints >= this._targetingEnemy.HitPoints )
		{
			return null;
		}

		return this._targetingEnemy;
	}

	private EnemyController PickEnemyLastAttack( AllyController ally, uint attackerDamage, bool isCritical )
	{
		if ( this.PickAliveEnemies() <= 0 )
		{
			return null;
		}

		// Takes the first enemy in _enemies order whose planned damage plus this hit after
		// affinity reaches its HP. For example, HP 3000 with 2000 planned and a hit of 1000
		// qualifies.
		for( int index = 0; index < this._pickAliveEnemyCount; ++index )
		{
			WeaponAffinity affinity = this._pickAliveEnemies[ index ].CompareAttackerWeaponAffinity( ally.weaponType );
			uint affinityDamagePoints = BattleUtils.CalculateAffinityDamagePoints( ally, attackerDamage, affinity, isCritical );
			if ( (this._pickAliveEnemiesTotalDamage[ index ] + affinityDamagePoints) < this._pickAliveEnemies[ index ].HitPoints )
			{
				continue;
			}

			return this._pickAliveEnemies[ index ];
		}

		return null;
	}

	private EnemyController PickEnemyWeak( AllyController ally )
	{
		if ( this.PickAliveEnemies() <= 0 )
		{
			return null;
		}

		// The first such enemy in _enemies order is returned.
		for( int index = 0; index < this._pickAliveEnemyCount; ++index )
		{
			WeaponAffinity affinity = this._pickAliveEnemies[ index ].CompareAttackerWeaponAffinity( ally.weaponType );
			// The only affinity counted as weak here is High, matching the label for increased
			// damage.
			if ( affinity != WeaponAffinity.High )
			{
				continue;
			}

			return this._pickAliveEnemies[ index ];
		}

		return null;
	}

	private EnemyController PickEnemyMinHitPoints( AllyController ally )
	{
		if ( this.PickAliveEnemies() <= 0 )
		{
			return null;
		}

		// Remaining HP is HP minus planned damage, which is positive for every picked enemy. Ties
		// keep the earlier enemy, so remaining values of 500, 300 and 300 pick the second.
		EnemyController minEnemy = this._pickAliveEnemies[ 0 ];
		uint minPersistDamagePoints = minEnemy.HitPoints - this._pickAliveEnemiesTotalDamage[ 0 ];
		for( int index = 1; index < this._pickAliveEnemyCount; ++index )
		{
			//HPを比較する
			if ( minPersistDamagePoints <= (this._pickAliveEnemies[ index ].HitPoints - this._pickAliveEnemiesTotalDamage[ index ]) )
			{
				continue;
			}

			minEnemy = this._pickAliveEnemies[ index ];
			minPersistDamagePoints = minEnemy.HitPoints - this._pickAliveEnemiesTotalDamage[ index ];
		}

		return minEnemy;
	}

	private EnemyController PickEnemyIDs()
	{
		if ( this.PickAliveEnemies() <= 0 )
		{
			return null;
		}

		// Falls back to the first surviving enemy in _enemies order.
		return this._pickAliveEnemies[ 0 ];
	}

	/// <summary>
	/// 与えられた数字がチェイン数規定値(3)を超えているかどうかのboolを返します
	/// </summary>
	private bool IsChainCountOverRequire(uint chainCount, BattleController battle)
	{
		bool flg = false;
		// The required count comes from the puzzle controller; reaching it counts as over.
		if( chainCount >= battle.puzzleController.GetRequireChainCount() )
		{
			flg = true;
		}
		return flg;
	}

	/// <summary>
	/// チェイン数が規定値に満たない場合の、チェイン数に応じた 値を算出する
	/// </summary>
	private uint CalculateValueForUnderRequireChainCount(uint sourceValue, uint chainCount, BattleController battle)
	{
		// Scales by chainCount over the required count and rounds up, so 1000 with 1 of 3 gives
		// 334.
		return (uint)Mathf.CeilToInt(sourceValue*((float)chainCount/battle.puzzleController.GetRequireChainCount()));
	}
	
	
	
	/// <summary>
	/// 回復プランの詳細
	/// </summary>
	public class PlanHealInfomation
	{
		/// <summary>
		/// healPoint is the amount after chain scaling and afterHP is the clamped result; both are
		/// passed to HealWithPlan.
		/// </summary>
		public uint healPoint;	//チェインで回復する値
		public uint healCount;	//回復回数
		public uint afterHP;	//回復後のHP
	}

	/// <summary>
	/// 天与攻撃プランのうち、１回分の天与攻撃のプランの詳細
	/// </summary>
	public class PlanAllyInfomation
	{
		/// <summary>
		/// Bits in dmgBitFlag. Receivers restore isCritical and the choice of multiplier from them.
		/// </summary>
		public const uint DMG_BITFLG_CRIYICAL		= 0x01;
		public const uint DMG_BITFLG_NORMALATTACK	= 0x02;

		/// <summary>
		/// The receiving side matches units by these names.
		/// </summary>
		public string						attackAllyName;		//!<天与攻撃する味方の名前
		public string						targetEnemyName;	//!<攻撃する敵の名前
		public BattleController.DamageInformation	damageInfo;		//!<ダメージ情報

		public int dmgBitFlag;	//クリティカル判定などが入る
	}

	/// <summary>
	/// 敵の攻撃プランのうち、１回分の敵のプランの詳細
	/// </summary>
	public class PlanEnemyInfomation
	{
		/// <summary>
		/// Bits in infoBitFlag, read by IsCounter and IsSkill.
		/// </summary>
		public const uint INFO_BITFLG_COUNTER			= 0x01;	//反撃フラグ
		public const uint INFO_BITFLG_SKILL				= 0x02;	//スキルフラグ
		public const uint INFO_BITFLG_DAMAGE_INVALID	= 0x04;	//ダメージ無効フラグ(スキルが効かなかった時用)

		public string						attackEnemyName;	//!<攻撃する敵の名前
		public int							damagePoint;		//!<ダメージ値
		public int							damageAfterHP;		//!<ダメージ適応後のHP(マルチの場合はDefenceAllyで設定する)
		
		public int							skillIdx;			//!<攻撃に使用するスキルのインデックス　0～3
		public string						skillEffectJson;	//!<攻撃に使用するスキルエフェクトのjsonデータ

		public int	infoBitFlag;	//やられたキャラを表示する時にスキルが適応されたことを通知するフラグ
		
		// 反撃かどうか
		public bool IsCounter
		{
			get
			{
				if( ( infoBitFlag & PlanEnemyInfomation.INFO_BITFLG_COUNTER ) > 0 )
				{
					return true;
				}
				
				return false;
			}
		}
		
		// スキルかどうか
		public bool IsSkill
		{
			get
			{
				if( ( infoBitFlag & PlanEnemyInfomation.INFO_BITFLG_SKILL ) > 0 )
				{
					return true;
				}
				
				return false;
			}
		}
	}

	/// <summary>
	/// あるターンでの味方、敵の攻撃プランの詳細
	/// </summary>
	public class BattleTurnPlanInfomation
	{
		// 受信状態
		public const uint RECV_HEAL			= 0x01;
		/// <summary>
		/// Each received part sets one bit, and RECV_COMPLETED is all three; a locally created plan
		/// gets it at once.
		/// </summary>
		public const uint RECV_ALLY_ATTACK	= 0x02;
		public const uint RECV_ENEMY_ATTACK	= 0x04;
		public const uint RECV_COMPLETED	= 0x07;
		
		public int									executeTurn;	//!<ターン数
		public PlanHealInfomation					healPlan;		//!<回復プラン
		public List<PlanAllyInfomation>				allyPlan;		//!<天与攻撃プラン
		public List<PlanEnemyInfomation>			enemyPlan;		//!<敵の攻撃プラン
		public uint									recvState;		//!<受信状態
	}


	/// <summary>
	/// ターンでの敵の先行攻撃プランの詳細
	/// </summary>
	public class PreemptivePlanInfomation
	{
		// 受信状態
		public const uint RECV_ENEMY_ATTACK	= 0x01;
		/// <summary>
		/// The preemptive plan has only the enemy part, so one bit marks both that part and
		/// completion.
		/// </summary>
		public const uint RECV_COMPLETED	= 0x01;
		
		public List<PlanEnemyInfomation>			enemyPlan;		//!<敵の攻撃プラン
		public uint									recvState;		//!<受信状態
	}

	/// <summary>
	/// プラン受信エラー情報
	/// </summary>
	public class PlanRecvDataError
	{
		/// <summary>
		/// Set by the wait coroutines when 15 seconds pass without the requested bits.
		/// </summary>
		public const uint ERROR_TIMEOUT = 0x01;

		public uint				errorFlg;		//!<受信エラーフラグ
		public uint				recvState;		//!<受信していないプラン状態
	};


}
