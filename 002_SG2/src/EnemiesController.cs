/*
 * Manages the enemy team on the battle screen. It builds enemy units from battle data and asset
 * loads, wires their events, and plays their turns from precomputed battle plans. Create copies
 * the inspector arrays into lookup tables, then starts one character load and one effect-prefab
 * load per enemy. Only after every enemy has reported does it publish _units, register the effect
 * prefabs in the object pool and call Load. Attack, Counterattack, CounterattackToAllySkill and
 * PreemptiveAttack each start a coroutine that walks plan entries, finds the acting unit with
 * FindUnit, runs the planned normal attack or skill, and calls the supplied completion callback at
 * the end. Effect prefab handles live in _effectPrefabHandles from loading until UnloadAll
 * releases them, and _targetingEnemy holds the player's current target for the targeting methods.
 */
#define SYSLOG_ERROR

// バトル画面 - エネミーチーム
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;



using Holoville.HOTween;
using Holoville.HOTween.Core;
using SG2;




/// <summary>エネミー管理クラス</summary>
public class EnemiesController : TeamController<EnemyController>
{
	#region EditorTuneFields
	/// <summary>
	/// Inspector-edited arrays that Create copies into the dictionaries below. Entries that share
	/// an id or skill type overwrite one another, so the last one in the array wins.
	/// </summary>
	public HOTMotionSeqPattern[]        	enemySkillMotionPatterns;
	public EnemySkillMotionSetting[]		enemySkillMotionSetting;
	public EnemySkillEffectGroup[]			enemySkillEffectGroup;
	public EnemySkillEffectSetting[]		enemySkillEffectSetting;
	#endregion

	#region EditorFields
	/// <summary>
	/// These stay null until Create has run, which is why each Get* lookup method checks for null
	/// before reading them.
	/// </summary>
	protected Dictionary< string, HOTMotionSeqPattern >		_enemySkillMotionPatterns;
	protected Dictionary< uint,   EnemySkillMotionSetting >	_enemyMotionSettings;
	protected Dictionary< string, EnemySkillEffectGroup >	_enemySkillEffectGroups;
	protected Dictionary< uint,   EnemySkillEffectSetting >	_enemySkillEffectSettings;
	public GameObject    	            statusPrefab;				// エネミーステータスUIプレハブ
	public GameObject    	            bossStatusPrefab;			// ボスエネミーステータスUIプレハブ
	public GameObject    	            targetingPrefab;			// エネミーターゲットUIプレハブ
	public SimpleSE      	            dieSE;						// 死亡SE
	public SimpleSE      	            damageSE;					// 被弾SE
	public SimpleSE      	            healSE;						// 回復SE
	/// <summary>
	/// InitializeSkillEffectPool iterates this array directly when it registers these prefabs in
	/// the object pool, so it must be assigned by the time Create completes.
	/// </summary>
	public GameObject[]					skillBootPrefabs;			// enemy skill effect instantiator prefab (Alliesでは使っていない)

	/// <summary>
	/// PlayDamageSound creates this handle on the first hit and rewinds it on later hits, so one
	/// sound handle is reused instead of starting a new one each time.
	/// </summary>
	protected AudioSound				_damageSound;				// 被弾SEプレイ用ハンドル
	/// <summary>
	/// _OnUITargetting sets or clears this field, ResetTargeting clears it, and EnableTargeting
	/// reads it to restore the highlight on the selected enemy.
	/// </summary>
	protected EnemyController			_targetingEnemy;			// ターゲットing判定用
	/// <summary>
	/// Keyed by the raw resource id given to LoadEffects, not by the bundle path. Create replaces
	/// the dictionary and UnloadAll releases every handle in it.
	/// </summary>
	protected Dictionary<string, AssetBundleHandle>		_effectPrefabHandles;		// エフェクトのAssetBundleHandle
	/// <summary>
	/// Awake fetches this from the same GameObject. The attack-position helpers at the end of the
	/// class read the allies and MiddleCenter through it.
	/// </summary>
	private BattleController	_battle;
	/// <summary>
	/// Only UpdatePreviousAliveCount writes this snapshot, so it holds the living count as of that
	/// call, not the current count.
	/// </summary>
	protected int						_previousAliveCount;		// 前回チェック時の生きているエネミー数
	/// <summary>
	/// _Attack waits this long after starting a skill attack, before it waits for that skill to
	/// finish and moves to the next entry.
	/// </summary>
	public float						delayBetweenSkillAttacks = 1.5f;	// スキル攻撃間の待ち時間
	protected List<GameObject>			_enemySkillEffectPrefab = new List<GameObject>();	// インスタンス化プレハブ
	#endregion

    #region Events
    /// <summary>
    /// Raised by _OnUnitWillDie after the death sound starts, passing the dying enemy.
    /// </summary>
    public event EnemyController.OnWillHandler			OnUnitWillDie;
    /// <summary>
    /// Raised by _OnUITargetting with the newly selected enemy, or with null when the current
    /// selection is tapped again.
    /// </summary>
    public event EnemyController.OnWillHandler			OnUITargetting;
    #endregion

	#region staticMethods
	/// <summary>
	/// Builds the bundle path from an effect id, e.g. "fx/slash" becomes "effects/fx/slash.u3d".
	/// LoadEffects uses this value as the load URL.
	/// </summary>
	public static string GetEffectResourceId(String effect)
	{
		return string.Format("effects/{0}.u3d", effect);
	}
	#endregion

    #region MonoBehaviourMethods
	/// <summary>Awake This function is called when the script instance is being loaded.(Called before Start())</summary>
	protected override void Awake()
	{
		// The base Awake runs first so the team setup in TeamController is in place before this
		// controller caches its own references.
		base.Awake();
		// The BattleController must sit on the same GameObject. Otherwise _battle is null, and
		// every position helper below depends on it.
		_battle = this.GetComponent<BattleController>();
	}
	#endregion

    #region PublicMethods

	public void CreateEnemySkillEffect()
	{
	}

	public EnemyController TargetingEnemy
	{
		get { return _targetingEnemy; }
		set { _targetingEnemy = value; }
	}

	/// <summary>名前でエネミーを検索する</summary>
	public EnemyController FindUnit( String name )
	{
		// Matches on the Unity object name. Create passes "Enemy" plus the unit index as the name
		// argument, so plan entries refer to units by that kind of name.
		foreach( var unit in _units ) {
			if( unit.name == name ) {
				return unit;
			}
		}
		// 見つからないときは先頭を返す
		return _units[0];
	}


	/// <summary>エネミーキャラのリソースを生成し、キャラリソースのロード完了後に okCallback が呼ばれる</summary>
	public void Create(
		UserBattleEnemyData[]          		enemies,
		BattleController					battle,
		IUserCurrentQuestParticipationData	participation,
		TweenDelegate.TweenCallback 		okCallback, 
		TweenDelegate.TweenCallback 		errCallback
	) {
		// One flag shared by every per-unit callback. A failed character load or effect load sets
		// it, and the final completion then calls errCallback instead of okCallback.
		bool errors = false;
		// Detaches this controller's handlers from the previous unit set before that set is
		// replaced, so old units stop raising events into this controller.
		DisableUnitEvents();
		// Loads may finish in any order, but each callback writes only its own slot, so the array
		// ends up in plan order.
		var units = new EnemyController[enemies.Length];

		// 共通テーブルの初期化
		_effectPrefabHandles = new Dictionary<string, AssetBundleHandle>();
		// The lookup tables are rebuilt on every Create. A null inspector array simply leaves its
		// table empty.
		_enemySkillMotionPatterns = new Dictionary<string, HOTMotionSeqPattern>();

		if (enemySkillMotionPatterns != null)
		{
			foreach (var ptn in enemySkillMotionPatterns)
			{
				_enemySkillMotionPatterns[ptn.id] = ptn;
			}
		}
		_enemyMotionSettings = new Dictionary<uint, EnemySkillMotionSetting>();
		if (enemySkillMotionSetting != null)
		{
			foreach (var setting in enemySkillMotionSetting)
			{
				// Keyed by skillType cast to uint, the same key type that GetSkillMotionSetting
				// uses for lookups.
				_enemyMotionSettings[(uint)setting.skillType] = setting;
			}
		}
		_enemySkillEffectGroups = new Dictionary<string, EnemySkillEffectGroup>();
		if (enemySkillEffectGroup != null)
		{
			foreach (var setting in enemySkillEffectGroup)
			{
				_enemySkillEffectGroups[setting.effectGroupId] = setting;
			}
		}
		_enemySkillEffectSettings = new Dictionary<uint,   EnemySkillEffectSetting >();
		if (enemySkillEffectSetting != null)
		{
			foreach (var setting in enemySkillEffectSetting)
			{
				_enemySkillEffectSettings[(uint)setting.skillType] = setting;
			}
		}

		// 生成処理を調停
		var complete = CallbackUtils.CompleteCountDelegate( delegate() {
			// On error, _units is left untouched, so the previous unit set, if any, stays in
			// place.
			if (errors) {
				errCallback();
				return;
			}
			// リソースのロードが完了したらリストに登録
			_units = units;
			InitializeObjectPool(battle);
			Load(battle);
			okCallback();
		}, units.Length );


		// When no state has been saved for this participation yet, an empty list is created so the
		// loop below can append to it by index.
		if( participation.battleStateData.enemyData == null )
		{
			// エネミーの初期データ生成
			participation.battleStateData.enemyData = new List<UserQuestEnemyData>();
		}

		// エネミーキャラをロード
		for (int i = 0; i < units.Length; i++) {
			// Copies the loop variable so each asynchronous callback below captures its own index
			// rather than a shared one.
			var idx = i;
			var enemyProxy = new UserBattleEnemyProxy(enemies[idx], participation.battleStateData.masterData);

			units[ idx ] = null;

			// 状態データ
			UserQuestEnemyData enemyState = null;
			// Saved states can be fewer than enemies. Because idx rises by one and Count grows by
			// one on each Add, every Add lands exactly at index idx. For example, with 3 enemies
			// and 1 saved state, slots 1 and 2 get fresh states with full hit points and turnsLeft
			// set to turnsRequired.
			if( participation.battleStateData.enemyData.Count <= idx ) {
				// オーダーの数とエネミーデータが合わないことがあります
				enemyState = new UserQuestEnemyData();
				enemyState.isAlive           = true;
				enemyState.position          = new SerializedVector2( 1000.0f, 0.0f );
				enemyState.enemyStateData    = new UserQuestEnemyStateData();
				enemyState.enemyBuff         = new List<UserQuestBuffState>();
				enemyState.enemyStateData.hitPoints         = enemyProxy.hitPoints;
				enemyState.enemyStateData.previousHitPoints = enemyProxy.hitPoints;
				enemyState.enemyStateData.maxHitPoints      = enemyProxy.hitPoints;
				enemyState.enemyStateData.turnsLeft         = enemyProxy.turnsRequired;
				enemyState.enemySkillStates    = new UserQuestEnemySkillStateDataMap();
				enemyState.enemySkillBuffs     = new List<UserQuestSkillBuffData>();
				participation.battleStateData.enemyData.Add( enemyState );
			} else {
				// An existing state resumes the saved hit points, buffs and skill states.
				enemyState = participation.battleStateData.enemyData[ idx ];
			}

			// エネミー読み込み開始
			EnemyController.Create( enemyProxy, battle, "Enemy" + idx, enemyState, false, false, ResourceLoadOps, delegate( EnemyController enemy ) {
				// A failed load still stores null and still calls LoadEffects, which then reports
				// at once, so complete fires for every unit.
				if ( enemy == null) {
					errors = true;
				} else {
					// 死んでいる状態にしてみる
					if( enemy.IsAlive == false ) {
						// Units whose saved state is dead are loaded but kept inactive, so they do
						// not appear on the field.
						enemy.GameObjectActive( false );
					}
				}
				units[idx] = enemy;
				// A null id list makes LoadEffects call back immediately with false. The errors
				// flag set just above still marks the whole Create as failed.
				LoadEffects( enemy != null ? enemy.GetLoadEffects() : null, delegate( Boolean errors2) {
					if (errors2) {
						errors = true;
					}
					complete();
				} );
			} );
		}
	}

	/// <summary>キャラが有効な状態か</summary>
	public override bool IsAlive
	{
		// Returns false before any units exist, and true as soon as any one unit is alive.
		get {
			if (_units == null) {
				return false;
			}

			foreach (var e in _units) {
				if (e.IsAlive) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>キャラが行動できるか</summary>
	public bool IsAction
	{
		// There is no null check here, so this property may only be read after Create has
		// published _units.
		get {
			foreach (var e in _units) {
				if (e.IsAlive && e.IsActionTurn) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>生きているエネミー数を返す</summary>
	public int AliveCount
	{
		get {
			int count = 0;
			foreach (var e in _units) {
				if (e.IsAlive) {
					++count;
				}
			}
			return count;
		}
	}

	/// <summary>前回チェック時の生きているエネミー数を返す</summary>
	public int PreviousAliveCount
	{
		get {
			return _previousAliveCount;
		}
	}


	/// <summary>リソースを開放する</summary>
	public override void UnloadAll( bool destroy, bool destroyUnits ) {
		// Detaches the unit handlers before the base class unloads the units.
		DisableUnitEvents();
		base.UnloadAll( destroy, destroyUnits );

		if( _effectPrefabHandles != null ) {
			foreach( var key in _effectPrefabHandles.Keys ) {
				var handle = _effectPrefabHandles[key];
				if( handle != null ) {
					// Clears pooled instances of this prefab before releasing its bundle handle.
					ObjectPool.SafeClear( handle.Obj as GameObject, false );
					handle.Release();
				}
			}
			// After this clear, GetEffectPrefabByName returns null for every id until the effects
			// are loaded again.
			_effectPrefabHandles.Clear();
		}
	}

	/// <summary>各キャライベントを無効化</summary>
	protected void DisableUnitEvents()
	{
		if( _units == null ) {
			return;
		}

		foreach( var unit in _units ) {
			// Removing a handler that was never added has no effect in C#, so this is harmless for
			// units that LoadUnit never wired.
			unit.OnWillDie     -= _OnUnitWillDie;
			unit.OnUITargetting -= _OnUITargetting;
		}
	}

    /// <summary>ユニットの状態初期化</summary>
    protected override void InitializeState(BattleController battle)
    {
        foreach (var e in _units)
        {
            e.InitializeState(battle);
        }
    }

    #endregion

    #region ProtectedMethods

	/// <summary>
	/// For each unit, every passive-condition skill whose CanExecute passes is run with a null
	/// plan. All of them receive the same complete callback instead of this method calling it.
	/// </summary>
	public void OnWillStartBattle
    ( 
        BattleController                  battle,   
        TweenDelegate.TweenCallback complete 
    ) {
	    foreach (var e in _units)
	    {
            var skill = e.FindPassiveConditionSkill();
            if (skill != null) {
                foreach (var s in skill){ 
                    if (s.CanExecute(e, this))
                    {
                        s.Execute(null, e, battle, complete);
                    }
                }
            }
            else {continue;}
	    }
    }


	/// <summary>ユニットの初期化</summary>
	protected override void LoadUnit(int i, BattleController battle) {
		var e = _units[i];
		// The proxy's position value indexes the idle positions of the first team position group.
		// GetFieldPosition turns that entry into the unit's field coordinate.
		var pos = e.Proxy.position;
		
		e.IdlePos = battle.GetFieldPosition( teamPositionGroup[0].idlePos[pos] );

		// Boss battles use the separate boss status UI prefab.
		if (battle.IsBoss) {
			e.CreateStatusUI( battle, bossStatusPrefab );
		} else {
			e.CreateStatusUI( battle, statusPrefab );
		}
		e.CreateTargetingUI( battle, targetingPrefab );

		// These calls receive this controller, which exposes the motion and effect tables that
		// Create built.
		e.FixMotions(this);
		e.FixSkillMotion(this);
		e.FixSkillEffect(this);
		e.StayIdle();

		// コールバック登録
		e.OnWillDie += _OnUnitWillDie;
		e.OnUITargetting += _OnUITargetting;
	}


	/// <summary>UI を更新</summary>
	public override void UpdateStateUI()
	{
		if (_units == null) {
			return;
		}

		foreach (var e in _units) {
			e.UpdateStateUI();
		}
	}


	/// <summary>生きているエネミー数を更新する</summary>
	public void UpdatePreviousAliveCount()
	{
		// Callers can compare this snapshot with AliveCount later to see how many enemies died in
		// between.
		_previousAliveCount = AliveCount;
	}

	/// <summary>ターン加算操作</summary>
	public void StepTurn()
	{
		foreach (var e in _units) {
			if (e.IsAlive) {
				// Only living units advance their turn counters, so dead units keep the counter
				// they had when they died.
				e.StepTurn();
			}
		}
	}

	/// <summary>ターゲットボタンリセット</summary>
	public void ResetTargeting()
	{
		if (this._units == null) {
			return;
		}
		// Clears the selection and re-enables the target button on every unit, dead ones included,
		// while hiding every highlight.
		_targetingEnemy = null;
		foreach( var e in this._units ){
			e.TargetButton = true;
			e.TargetView   = false;
		}
	}

	/// <summary>ターゲットボタン有効化</summary>
	public void EnableTargeting()
	{
		if (this._units == null) {
			return;
		}

		QuestController questController = QuestController.Instance;

		// In multiplayer, enemies are tappable only during the local player's turn. Otherwise
		// every button and highlight is turned off.
		if (questController.IsMultiplayer) {
			if (questController.gameRoomManager.IsMyTurn) {
				foreach( var e in this._units ){
					e.TargetButton = true;
					// Only the selected enemy's highlight is turned on. The other units' highlight
					// state is left as it was.
					if( e == _targetingEnemy )
					{
						e.TargetView   = true;
					}
				}
			} else {
				foreach (var e in this._units) {
					e.TargetButton = false;
					e.TargetView   = false;
				}
			}
		}
		else {
			foreach( var e in this._units ){
				e.TargetButton = true;
				if( e == _targetingEnemy )
				{
					e.TargetView   = true;
				}
			}
		}
	}

	/// <summary>ターゲットボタン無効化</summary>
	public void DisableTargeting(bool withviewdisable)
	{
		if (this._units == null) {
			return;
		}

	    foreach (var e in this._units)
	    {
            e.TargetButton = false;
            // When false, only the buttons are disabled and the current highlight stays visible.
            if (withviewdisable == true)
            {
                e.TargetView = false;
            }
	    }
	}

	/// <summary>ダメージ予測クリア</summary>
	public void ResetDamageIndices()
	{
		if( this._units == null ) {
			return;
		}

		foreach( var e in _units ){
			e.ResetDamageIndex();
		}
	}


	/// <summary>【敵】攻撃を行う敵を取得する</summary>
	protected List<EnemyController> GetAttackingUnits()
	{
		// Returns null instead of an empty list when no living unit has its action turn. The list
		// is created lazily with capacity _units.Length.
		List<EnemyController> attackingUnits = null;

		foreach (var e in _units) {
			if (!e.IsAlive) {
				continue;
			}
			if (!e.IsActionTurn) {
				continue;
			}

			if (attackingUnits == null) {
				attackingUnits = new List<EnemyController>( _units.Length );
			}
			attackingUnits.Add(e);
		}
		return attackingUnits;
	}

	/// <summary>攻撃前に攻撃するのか調べる</summary>
	public bool CanPreemptiveAttack()
	{
		foreach (var e in _units) 
		{
			if (!e.IsAlive) {
				continue;
			}
            // Each unit contributes at most one preemptive-condition skill. The method returns
            // true on the first one whose CanExecute passes.
            var skill = e.FindPreemptiveConditionSkill();

            if (skill == null){
               continue;
            }
            
            
            if (skill.CanExecute(e, this))
            {
                return true;
            }
		}
		return false;
	}

	/// <summary>【敵】最初の攻撃を開始する</summary>
	/// <param name="complete">完了通知受信メソッド</param>
	public void PreemptiveAttack( BattleController battle, TweenDelegate.TweenCallback complete )
	{
		StartCoroutine( _PreemptiveAttack( battle, complete ) );
	}

    //すべてのプリエンプティブ攻撃を計画にもとづいて実行する
    public IEnumerator _PreemptiveAttack( BattleController battle, TweenDelegate.TweenCallback complete )
    {
        // The preemptive entries come from the battle plan and are run one at a time. Each skill's
        // completion sets done, and the loop yields every frame until then.
        var preems = battle.BattlePlan.GetEnemiesPreemtiveAttack();


        foreach (var e in preems)
        {
            var done = false;
            var emy = FindUnit(e.attackEnemyName);
            var skil = emy.GetSkill(e.skillIdx);
            if (skil == null)
            {
                Dbg.Error("############### ERROR _PreemptiveAttack skill not found. " + e.skillIdx);
                // A missing skill index is logged and skipped, and the remaining entries still
                // run.
                continue;
            }
            skil.Execute(e, emy, battle, () => { done = true; });

            while (!done) { yield return null; }

        }

        complete();
        yield break;
    }

	/// <summary>【敵】反撃情報を開始する</summary>
	/// <param name="complete">完了通知受信メソッド</param>
	public void Counterattack( BattleController battle, TweenDelegate.TweenCallback complete )
	{
		StartCoroutine( _Counterattack( battle, complete ) );
	}
	public IEnumerator _Counterattack( BattleController battle, TweenDelegate.TweenCallback complete )
	{
		// 通信待ち
		if (battle.BattlePlan.IsMultiplayRecvMode == true)
		{
			// In multiplayer receive mode, this first waits for the plan's receive state for bit
			// 4. It stops early, after calling complete, if that same bit is set in the receive
			// error.
			yield return StartCoroutine(battle.BattlePlan.WaitRecvState(4u));

			if ((battle.BattlePlan.ReceiveDataError.recvState & 4u) > 0)
			{
				Dbg.Error("################ ERROR _Counterattack WaitRecvState :" + battle.BattlePlan.ReceiveDataError.errorFlg);
				complete();
				yield break;
			}
		}


		var plan = battle.BattlePlan.GetPlanInfomation();

		if (plan == null)
		{
		   Dbg.Error("################ ERROR _Counterattack BattleTurnPlanInfomation Not Exist.");
			complete();
			yield break;
		}
        if (plan.enemyPlan == null)
        {
           Dbg.Error("################ ERROR _Counterattack enemyPlan Not Exist.");
            complete();
            yield break;
        }

		//計画情報ごとに
        foreach (var e in plan.enemyPlan)
		{
            // Only counter entries run here. Non-counter entries are left to _Attack.
            if (!e.IsCounter) {continue;}
            

            var emy = FindUnit(e.attackEnemyName);

            var skil = emy.GetSkill(e.skillIdx);

            if (skil == null)
            {
               Dbg.Error("################ ERROR _Counterattack skill Not Found. index:" + e.skillIdx); 
               continue;
            }
            //計画通りの反撃攻撃を行わせる。
            skil.Execute(e, emy, battle, null);

            yield return StartCoroutine(WaitExecuteEnemySkill(skil));
		}

		complete();
	}


	/// <summary>【敵】反撃情報を開始する -> allyのスキル対応 </summary>
	/// <param name="complete">完了通知受信メソッド</param>
	public void CounterattackToAllySkill( BattleController battle, TweenDelegate.TweenCallback complete )
	{
		StartCoroutine( _CounterattackToAllySkill( battle, complete ) );
	}
	public IEnumerator _CounterattackToAllySkill( BattleController battle, TweenDelegate.TweenCallback complete )
	{
		//味方スキルへの反撃フラグがあるかどうか
		if (battle.SkillAlliesPlan.PlanInfo.executePlan.IsEnemyCounter == false)
		{
			complete();
			yield break;
		}

		// 通信待ち
		if (battle.SkillAlliesPlan.IsMultiplayRecvMode == true)
		{
            // This works like _Counterattack but uses the ally skill plan and bit 2 for both the
            // wait and the error check.
            yield return StartCoroutine(battle.SkillAlliesPlan.WaitRecvState(2u));

            if ((battle.SkillAlliesPlan.ReceiveDataError.recvState & 2u) > 0)
			{
				Dbg.Error("################ ERROR _CounterattackToAllySkill WaitRecvState :" + battle.SkillAlliesPlan.ReceiveDataError.errorFlg);
				complete();
				yield break;
			}
		}


		var enemyPlan = battle.SkillAlliesPlan.PlanInfo.counterPlan;

		if (enemyPlan == null)
		{
			Dbg.Error("################ ERROR _CounterattackToAllySkill enemyPlan Not Exist.");
			complete();
			yield break;
		}
		foreach (var e in enemyPlan)
		{
			var emy = FindUnit(e.attackEnemyName);

			var skil = emy.GetSkill(e.skillIdx);

			if (skil == null)
			{
				Dbg.Error("################ ERROR _CounterattackToAllySkill skill Not Found. index:" + e.skillIdx);
				continue;
			}
			//計画通りの反撃攻撃を行わせる。
			skil.Execute(e, emy, battle, null);

			yield return StartCoroutine(WaitExecuteEnemySkill(skil));
		}

		complete();
	}


	/// <summary>生きている敵の予測ダメージをクリアする</summary>
	public void ClearExpactedDamage()
	{
		// Goes through the Units property instead of _units, and clears the predicted damage of
		// living enemies only.
		foreach (var e in this.Units )
		{
			if ( e.IsAlive )
			{
				e.ClearExpectedDamage();
			}
		}
	}

	/// <summary>敵のスキル実行終了待ち</summary>
    IEnumerator WaitExecuteEnemySkill(IEnemySkill skill) {
		float t = 0.0f;

		// Caps the wait so that a skill which never clears IsExecuting cannot stall the turn.
		// After 5 seconds the caller moves on even if the skill is still running. At 60 fps that
		// is about 300 frames.
		float enemySkillTimeOutSecond =  5.0f;

		UnityEngine.Debug.Log("WaitExecuteEnemySkill START");

		while (skill.IsExecuting) {
			t += UnityEngine.Time.deltaTime;
			if( t >= enemySkillTimeOutSecond ){
				break;
			}
			yield return null;
		}
		UnityEngine.Debug.Log("WaitExecuteEnemySkill Complete Time:" + t );
		yield return true;
	}


	/// <summary>【敵】計画された攻撃を行う</summary>
	/// <param name="complete">完了通知受信メソッド</param>
	public void Attack( BattleController battle, TweenDelegate.TweenCallback complete )
	{
		StartCoroutine( _Attack( battle, complete ) );
	}
	public IEnumerator _Attack( BattleController battle, TweenDelegate.TweenCallback complete )
	{
		var plan = battle.BattlePlan.GetPlanInfomation();

		// Without a plan, or without enemy entries in it, the method completes immediately.
		if( plan == null || plan.enemyPlan == null ) {
			complete();
			yield break;
		}

		float delay               = 0.0f;


		// Incremented by every attack's completion callback. The final loop waits for it to reach
		// attackList.Count.
		int attackCompleteCount = 0;

		//---------------------------------
		// 実行対象リスト作成
		//---------------------------------
		List<BattleTurnAlliesPlan.PlanEnemyInfomation> attackList = new List<BattleTurnAlliesPlan.PlanEnemyInfomation>();

		foreach (var e in plan.enemyPlan)
		{
			// Counter entries are left out here because _Counterattack runs them separately.
			if (e.IsCounter) { continue; }
			attackList.Add(e);
		}

		if (attackList.Count <= 0)
		{
			complete();
			yield break;
		}

		//---------------------------------
		// 攻撃実行
		//---------------------------------
		EnemyController unit        = null;    
        IEnemySkill     executeSkill = null;
        for (int i = 0; i < attackList.Count; i++)
		{
			unit = FindUnit(attackList[i].attackEnemyName);
            executeSkill = null;
            bool done = false;

            //攻撃実行。
            if (attackList[i].IsSkill)
			{
				Debug.Log("################ [EnemiesController _Attack]SkillAttack:" + attackList[i].skillIdx);
                executeSkill = unit.GetSkill(attackList[i].skillIdx);
                if (executeSkill != null)
				{
					// The skill starts with no extra delay. Its completion both counts toward the
					// total and sets done, which the wait below uses.
					SkillAttack(attackList[i], unit, battle, executeSkill, 0.0f,
						delegate()
						{
							attackCompleteCount++; 
							done = true;
						}
					);
					delay = delayBetweenSkillAttacks;

				}
				else
				{
					// A missing skill still counts as one completion, so the final count check below
					// can reach attackList.Count.
					Dbg.Error( "EnemiesController _Attack Not Found Skill index. :" + attackList[i].skillIdx );
					attackCompleteCount++;
				}
			}
			else
			{
				// Normal attacks only bump the counter and never set done, so the next action does
				// not wait for this attack to finish.
				NormalAttack(attackList[i], battle, unit, 0.0f,
					delegate()
					{ 
						attackCompleteCount++; 
					}
				);
				delay = delayBetweenAttacks;
			}

			//最後の攻撃を実行したら待つ
			if (i == attackList.Count - 1)
			{
				// After the last entry there is no delay step. Control goes straight to the loop
				// that waits for every completion.
				break;
			}

			//スキル攻撃の場合は、次の攻撃まで時間を空け、前の攻撃が終了したら次を実行する。
			if (executeSkill != null)
			{
				// Skill attacks run in sequence: first the fixed delay, then a wait until the
				// previous skill reports done.
				yield return new WaitForSeconds(delay);

				while( !done ) { yield return null; }
			}
			else
			{
				//スキル攻撃ではない場合 行動ごとに時間を空ける。
				yield return new WaitForSeconds(delay);
			}
		}

		//全攻撃終了待ち
		while (attackList.Count > attackCompleteCount)
		{
			yield return null;
		}

		complete();
	}

	/// <summary>
	/// 通常攻撃
	/// </summary>
	/// <param name="enemyPlan"></param>
	/// <param name="battle"></param>
	/// <param name="enemy"></param>
	/// <param name="delay"></param>
	/// <param name="complete"></param>
	protected void NormalAttack(BattleTurnAlliesPlan.PlanEnemyInfomation enemyPlan, BattleController battle, EnemyController enemy , float delay, TweenDelegate.TweenCallback complete)
	{
		AlliesController allies = battle.Allies;			// 味方チーム

		// 攻撃時に実行されるコールバック
		int callbackCount         = 2;							// 一人分は完了まで2回呼び出す
		// The caller's complete fires only after the wrapped delegate has been called twice.
		// onDamaged calls it once on each of its branches, and the same wrapped delegate is also
		// handed to AttackDelayed.
		complete                  = CallbackUtils.CompleteCountDelegate(complete, callbackCount);	// どちらのタイミングで呼ばれても共通の完了コールを実行する
		TweenDelegate.TweenCallback onDamaged = delegate()
		{
			PlayDamageSound();

			// 絶対ガードかどうか
			if ((enemyPlan.infoBitFlag & 4L) > 0)
			{
				var qCon = QuestController.Instance;

				if (qCon.IsMultiplayer == true)
				{
					// 自分のターンでないときに絶対ガードの盾を表示する
					if (!qCon.gameRoomManager.IsMyTurn)
					{
						// In multiplayer, the shield for the enemy's weapon type is shown here
						// only when it is not the local player's turn.
						battle.Allies.InflictAbsoluteDefense(enemy.Proxy.weaponType);
					}
				}
				// ダメージなしを反映
				allies.InflictDamage(0);
				complete();
				return;
			}
		
			// Damage is not computed here. Both the damage and the resulting HP come from the
			// plan, and the allies' HP is set to the planned after-HP first.
			var damage = (uint)enemyPlan.damagePoint;
		
			allies.RelaceInflictDamage((uint)enemyPlan.damageAfterHP);
			// A planned damage of 0 counts as a miss: no damage effects and no knockback, just
			// completion.
			if (damage > 0) {
				// ダメージ処理
				allies.OnDamageInflicted(battle, damage);
				allies.KnockBack(complete);
			} else {
				// ミス
				complete();
			}
		};

		// The delay is passed through to the unit. _Attack always passes 0 and spaces attacks
		// itself.
		StartCoroutine(enemy.AttackDelayed(this, delay, onDamaged, complete));
	}

	/// <summary>
	/// 被弾SE再生
	/// </summary>
	public void PlayDamageSound()
	{
		if (_damageSound == null)
		{
			// Plays the damage sound with an empty string as the second argument and keeps the
			// returned handle for reuse.
			_damageSound = SimpleSE.Play(damageSE, string.Empty);
		}

		if (_damageSound != null)
		{
			// Rewinding restarts the same sound, so rapid hits restart one playback instead of
			// stacking several.
			_damageSound.Rewind();
		}
	}

	/// <summary>
	///  スキル攻撃
	/// </summary>
	/// <param name="ePlan"></param>
	/// <param name="enemy"></param>
	/// <param name="battle"></param>
	/// <param name="skill"></param>
	/// <param name="delay"></param>
	/// <param name="complete"></param>
	protected void SkillAttack(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, IEnemySkill skill, float delay, TweenDelegate.TweenCallback complete)
	{
		StartCoroutine(_SkillAttack(ePlan, enemy, battle, skill, delay, complete));
	}
	protected IEnumerator _SkillAttack(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, IEnemySkill skill, float delay, TweenDelegate.TweenCallback complete)
	{
		yield return new WaitForSeconds(delay);
		// The caller's complete is forwarded to the skill, which decides when the attack is
		// finished.
		skill.Execute(ePlan, enemy, battle, complete);
	}

	/// <summary>【敵】通常条件で実行できるスキルを返す</summary>
	public IEnemySkill GetExecuteNormalSkill(EnemyController enemy)
	{
		var skills = enemy.FindNormalConditonSkill();
		if (skills == null)
		{
			return null;
		}
		// Returns the first normal-condition skill, in list order, whose CanExecute passes, or
		// null if none does.
		foreach (var s in skills)
		{
			if (s.CanExecute(enemy, this))
			{
				return s;
			}
		}
		return null;
	}

	/// <summary>ユニット死亡予測</summary>
	protected void _OnUnitWillDie( EnemyController enemy )
	{
		// The death sound plays even when no listener is subscribed to OnUnitWillDie.
		SimpleSE.Play( dieSE, string.Empty );
		if( OnUnitWillDie != null ) {
			OnUnitWillDie( enemy );
		}
	}

	/// <summary>ターゲット選択 or 選択キャンセル処理</summary>
	protected void _OnUITargetting( EnemyController enemy )
	{
		// 選択できるユニットはタッチを有効にする
		foreach( var e in  _units ){
			if( !e.IsAlive ) {
				e.TargetButton = false;
				e.TargetView   = false;	
			} else {
				e.TargetButton = true;
				e.TargetView   = false;
			}
		}
		// 選択対象の設定、または選択対象の解除
		if( _targetingEnemy == enemy ) {
			_targetingEnemy = null;
			if( OnUITargetting != null ){
				OnUITargetting( null );
			}
		} else {
			enemy.TargetView = true;
			_targetingEnemy  = enemy;
			if( OnUITargetting != null ){
				OnUITargetting( enemy );
			}
		}
	}

	/// <summary>クエストダイアログのアクターに該当する自チームのキャラを返す</summary>
	public EnemyController GetQuestDialogActorTarget( IMasterQuestDialogActorData actor )
	{
		// 不正なパラメーター
		if( actor == null ) {
			Dbg.Error( "EnemiesController#GetQuestDialogActorTarget: actor is null" );
			return null;
		}
		if( _units == null ) {
			Dbg.Error( "EnemiesController#GetQuestDialogActorTarget: units is null" );
			return null;
		}
		// Any actor type other than 2 yields null here.
		if( actor.type != 2u ) {
			return null;
		}
		
		// 位置を元に検索
		if( actor.usePosition ) {
			// A position past the end of the unit array yields null rather than an exception.
			if( _units.Length <= actor.position ) {
				return null;
			}
			var enemy = _units[ (int)actor.position ];
			if( enemy == null ) {
				Dbg.Error( "EnemiesController#GetQuestDialogActorTarget: enemy is null. position:" + actor.position );
				return null;
			}
			// When both position and id are used, the unit at that position must also have the
			// matching enemy id.
			if( actor.useId ) {
				if( enemy.Proxy.enemyId == actor.id ) {
					return enemy;
				} else {
					return null;
				}
			} else {
				return enemy;
			}
		} else {
			// When only the id is used, the first unit with that enemy id is returned.
			if (actor.useId) {
				foreach (var enemy in _units) {
					if (enemy.Proxy.enemyId == actor.id) {
						return enemy;
					}
				}
				return null;
			}
		}

		// 参照できるような要素がない
		return null;
	}


	/// <summary>スキルエフェクトprefab のロード</summary>
	protected void LoadEffects( string[] resouceIds, System.Action<Boolean> callback ) {
		bool errors = false;

		if (resouceIds == null || resouceIds.Length == 0) {
			callback(false);
			return;
		}

		// Removes duplicate ids and ids whose prefab is already loaded, so each bundle is
		// requested at most once per call.
		var resIdHash = new HashSet<string>();
		foreach( var resouceId in resouceIds ) {
			if( _effectPrefabHandles.ContainsKey( resouceId ) ) {
			    continue;
			}
			resIdHash.Add( resouceId );
		}

		if (resIdHash.Count == 0) {
			callback(false);
		}

		// The wrapped callback counts one completion per distinct id and then reports the shared
		// errors flag.
		TweenDelegate.TweenCallback complete = CallbackUtils.CompleteCountDelegate( delegate() {
			callback(errors);
		}, resIdHash.Count );

		foreach( var resouceId in resIdHash ) {
			var url       = GetEffectResourceId( resouceId );
			var localRes  = resouceId;

			// The asset name is the last path segment without its extension. "fx/slash_a.prefab"
			// becomes "slash_a", and ".x" stays ".x" because a period at index 0 is not treated as
			// an extension.
			string fileName = resouceId.Substring( resouceId.LastIndexOf( "/" ) + 1 );
			int periodPosition = fileName.LastIndexOf( "." );
			if( periodPosition > 0 )
			{
				fileName = fileName.Substring( 0, periodPosition );
			}

			var loadOps = AssetBundleManager.Instance.Load( url, fileName, typeof(GameObject), false, false, ( handler ) => 
			{
				if( handler == null) {
					// うまくいかなかった
					errors = true;
					complete();
					return;
				}
				// Another call for the same id can finish first, because concurrent calls all
				// passed the check above. The later handle is released so only one handle is kept
				// per id.
				if( _effectPrefabHandles.ContainsKey( localRes ) ) {
					handler.Release();
					complete();
					return;
				}
				// 成功
				_effectPrefabHandles[ localRes ] = handler;
				complete();
			} );
				// Each load operation is added to ResourceLoadOps alongside the character loads.
				ResourceLoadOps.Add( loadOps );
		}
	}

	public GameObject GetEffectPrefabByName( String resourceId )
	{
		// Returns null for an id that was never loaded, that failed to load, or that was cleared
		// by UnloadAll.
		if (_effectPrefabHandles.ContainsKey(resourceId))
		{
			var e = _effectPrefabHandles[resourceId];

			if (e != null)
			{
				return e.Obj as GameObject;
			}
		}

		return null;
	}

	/// <summary>
	///  ObjectPoolに、スキル用のParticleを登録
	/// </summary>
	protected  void InitializeObjectPool(BattleController battle)
	{
		ObjectPool pool = ObjectPool.Instance;
		// Particles created by the pool are placed under the battle UI's top layer.
		var targetLayer = battle.UI.TopLayer;
		
		var instantiator = BattleUIController.CreateParticleInstantiator(targetLayer, false);
		var recycler     = BattleUIController.CreateParticleRecycler();

		InitializeSkillEffectPool( pool, instantiator, recycler );
	}
	/// <summary>スキルエフェクトパートの読み込んだデータをObjectPoolにセット</summary>
	protected void InitializeSkillEffectPool( ObjectPool pool, ObjectPool.InstantiateHandler instantiator, ObjectPool.RecycleHandler recycler ) 
	{
		// スキル用Particle
		foreach( var e in _effectPrefabHandles.Values ) {
			// Every loaded effect prefab is registered with the same instantiator and recycler,
			// and so are the skill boot prefabs below.
			pool.Register( e.Obj as GameObject, 5, 10, instantiator, recycler );
		}

		// スキル開始Effectのインスタンス化用プレハブ
        foreach( var prefab in skillBootPrefabs )
        {
            pool.Register( prefab, 1, 5, instantiator, recycler );
        }
    }
	
	public HOTMotionSeqPattern GetSkillMotionPattern( string motionId ){
		// A null table or an empty id returns null without a dictionary lookup.
		if( _enemySkillMotionPatterns == null || String.IsNullOrEmpty( motionId ) ) {
			return null;
		}
		HOTMotionSeqPattern pattern = null;
		if( _enemySkillMotionPatterns.TryGetValue( motionId, out pattern ) == false ) {
			return null;
		}
		return pattern;
	}
	
	public EnemySkillMotionSetting GetSkillMotionSetting( uint skillType )
	{
		if( _enemyMotionSettings == null ) {
			return null;
		}
		EnemySkillMotionSetting setting = null;
		if( _enemyMotionSettings.TryGetValue( skillType, out setting ) == false ) {
			return null;
		}
		if( setting == null ){
			return null;
		}
		return setting;
	}

	public EnemySkillEffectGroup GetSkillEffectGroup( string groupId )
	{
		if( _enemySkillEffectGroups == null || String.IsNullOrEmpty( groupId ) ) {
			return null;
		}
		EnemySkillEffectGroup group = null;
		if( _enemySkillEffectGroups.TryGetValue( groupId, out group ) == false ) {
			return null;
		}
		// A group whose effectPath is null is treated as missing, so callers never get a group
		// they cannot play.
		if( group.effectPath == null ) {
			return null;
		}
		return group;
	}

	public EnemySkillEffectSetting GetSkillEffectSetting( uint skillType )
	{
		if( _enemySkillEffectSettings == null ) {
			return null;
		}
		EnemySkillEffectSetting setting = null;
		if( _enemySkillEffectSettings.TryGetValue( skillType, out setting ) == false ) {
			return null;
		}
		return setting;
	}


	/// <summary>指定されたリソースからパーティクルを生成する</summary>
	/// <param name="resourceId">パーティクル名</param>
	public void InstantiateSkillEffectParticle( string resourceId, Vector3 pos ) {
		GameObject prefab = GetEffectPrefabByName( resourceId );
		if( prefab == null ) {
			return;
		}
		var particleName = resourceId;
		// The particle name is the resource id prefixed with "enemySkill".
		ParticleController controller = BattleUIController.InstantiateParticle("enemySkill" + particleName, prefab, false, null); 
		// Keeps the controller's current z so its depth is unchanged. Only x and y come from pos,
		// and they are applied as a local position.
		pos.z = controller.transform.position.z;
		controller.transform.localPosition = pos;
		NGUIUtils.SetActiveDownwards(controller.gameObject, true);
	}

	/// <summary>
	/// 攻撃モーションを再生する位置を返す
	/// </summary>
	/// <param name="positionType"></param>
	/// <returns></returns>
	public Vector2 GetAttackMotionPlayPosition(EnemyAttackPositionType positionType)
	{
		Vector2 ret;
		switch (positionType)
		{
			case EnemyAttackPositionType.AlliesCenter:
				ret = CalculatePositionAlliesCenter();
				break;
			case EnemyAttackPositionType.AlliesFrontNear:
				ret = CalculatePositionAlliesFrontNear();
				break;
			case EnemyAttackPositionType.AlliesFrontFar:
				ret = CalculatePositionAlliesFrontFar();
				break;
			case EnemyAttackPositionType.EnemiesCenter:
				ret = CalculatePositionEnemiesCenter();
				break;
			// Any unlisted position type falls back to the front-near position.
			default:
				ret = CalculatePositionAlliesFrontNear();
				break;
		}

		return ret;
	}

	/// <summary>
	/// 味方の中心位置
	/// </summary>
	/// <returns></returns>
	public Vector2 CalculatePositionAlliesCenter()
	{
		var allies = _battle.Allies;
		AllyController ally;
		Vector2 center = Vector2.zero;
		int count = 0;

		for( int i=0;i < allies.Units.Length;i++ )
		{
			ally = allies.Units[i];
			if (ally.IsAlive)
			{
				center += ally.IdlePos;
				count++;
			}
		}
		// The average of the living allies' idle positions. For example, (100,0) and (300,40) give
		// (200,20).
		center /= count;
		return center;
	}

	/// <summary>
	/// 味方の前列の、前方寄りの位置
	/// </summary>
	/// <returns></returns>
	public Vector2 CalculatePositionAlliesFrontNear()
	{
		var allies = _battle.Allies;
		AllyController ally;
		Vector2 center = Vector2.zero;
		Vector2 frontPos = Vector2.zero;

		bool isFirst = true;

		for (int i = 0; i < allies.Units.Length; i++)
		{
			ally = allies.Units[i];
			if (ally.IsAlive)
			{
				center += ally.IdlePos;

				if (!isFirst)
				{
					// frontPos starts at the first living ally and is replaced by any later living
					// ally with a smaller x, so it ends at the smallest x.
					if (!(frontPos.x > ally.IdlePos.x))
					{
						continue;
					}
				}
				isFirst = false;
				frontPos = ally.IdlePos;
			}
		}

		// Steps 50 units toward smaller x from that front ally and takes y from the battle's
		// MiddleCenter. Front allies at x -200 and -350 give x -400.
		center.x = frontPos.x - 50.0f;
		center.y = _battle.MiddleCenter.localPosition.y;
		return center;
	}

	/// <summary>
	/// 味方の前列の、後方よりの位置
	/// </summary>
	/// <returns></returns>
	public Vector2 CalculatePositionAlliesFrontFar()
	{
		var allies = _battle.Allies;
		AllyController ally;
		Vector2 center = Vector2.zero;
		Vector2 frontPos = Vector2.zero;
		bool isFirst = true;

		for( int i=0;i < allies.Units.Length;i++ )
		{
			ally = allies.Units[i];
			if( ally.IsAlive )
			{
				center += ally.IdlePos;

				if (!isFirst)
				{
					if (!(frontPos.x > ally.IdlePos.x))
					{
						continue;
					}
				}
				isFirst = false;
				frontPos = ally.IdlePos;
			}
		}

		// Works like the front-near position but steps 150 units. A front ally at x -350 gives x
		// -500.
		center.x = frontPos.x - 150.0f;
		center.y = _battle.MiddleCenter.localPosition.y;
		return center;
	}

	/// <summary>
	/// 敵の中心位置
	/// </summary>
	/// <returns></returns>
	public Vector2 CalculatePositionEnemiesCenter()
	{
		EnemyController enemy;
		Vector2 center = Vector2.zero;
		int count = 0;

		for( int i=0;i < this.Units.Length;i++ )
		{
			enemy = Units[i];
			if( enemy.IsAlive )
			{
				center += enemy.IdlePos;
				count++;
			}
		}
		// The average of the living enemies' idle positions, computed the same way as the allies'
		// center.
		center /= count;
		return center;
	}

	#endregion
}
