/*
 * Tracks the allied party's shared hit points, recovery, damage reduction and buffs for a battle,
 * and drives every ally unit's load, effects, poses and UI from one place. Create loads each
 * AllyController and its effect asset bundles asynchronously, and only after every unit reports
 * back does it build the object pools, call Load and fire okCallback. InitializeState then binds
 * _state to the quest's saved battle state, registers a checksum, applies leader skills and buffs,
 * and restores or fills HP. Each later write to a checksummed field sits between
 * _checksumable.CheckSum() and UpdateCheckSum(), and damage, heal and zero-HP recovery all work on
 * the party-wide pool, not on single units.
 */
#define SYSLOG_ERROR
#define SYSLOG_WARNING

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Puzzle;
using SG2;
/// <summary>
/// バトル味方勢力コントローラ
/// 
/// このクラスが、直接ライフポイント（HitPoints）を管理しています。
/// 個々のユニットのHitPointsは、このクラスから引いていく形になります。
/// </summary>
public class AlliesController : TeamController<AllyController>
{
	/// <summary>
	/// Party-wide state shared with the quest's battle state data; every field read in
	/// OnChecksumable lives here, so writes to those fields go through the CheckSum/UpdateCheckSum
	/// pair.
	/// </summary>
	protected SG2.UserQuestAlliesStateData _state;
	/// <summary>
	/// Counts damage pop-ups since the last ResetDamageIndices; OnDamageInflicted takes it modulo
	/// hitPointsPos.Length to cycle the number's screen offset.
	/// </summary>
	protected int _damageIndex;
	protected SG2.IUserCurrentQuestParticipationData _participation;
	/// <summary>
	/// Created in InitializeState, or in TestCharacter_InitializeUnits; UpdateBuffState and every
	/// HP write use it, so neither can run before one of those.
	/// </summary>
	protected SG2.Checksumable _checksumable;
	public float chargeTimeBase = 1.0f;
	public float chargeTimeBaseSuperChain = 1.0f;
	public float minHitPointsRedAlert = 0.4f;
	public float minAlphaRedAlert = 0.2f;
	public float runToIdleSoftness = 10.0f;
	public float winPoseOffset = 140.0f;
	public float attackRunTime = 0.2f;
	public float nextAttackInterval = 0.4f;
	public GameObject statusPrefab;
	public GameObject skillNamePrefab;		//スキル（キャラクタ）名描画（NGUIを 使用した）
	public Color[] damagePointColors;
	public GameObject[] chargePrefabs;
	public AnimationCurve chargeCountTimer;
	public AnimationCurve chargeCountTimerSuperChain;
	public AllyTrailController.Config[] trailLineConfigs;
	public AlliesHealPrefabLOD[] healPrefab;
	public ChangingFilledSprite hpGauge;					//HPゲージに設定されているバー画像
	public UIAlliesRedAlert hitPointsRedAlert;
	public UILabel hpLabel;
	public UILabel maxHPLabel;
	/// <summary>
	/// Indexed by weapon type index 0..3 (sword, gun, bit, shield) in the same way as chargePrefabs
	/// and trailLineConfigs.
	/// </summary>
	public GameObject[] skillChargePrefabs;	// スキルのチャージ演出, size==4
	public GameObject[] skillBootPrefabs;	// スキル発動演出, size==4
	public GameObject criticalBootPrefab;	// スキル発動演出CriticalGetキャラ用
	public GameObject criticalHitPrefab;	// スキル発動演出CriticalHitキャラ用

	public Vector3 skillEffectPosOffset;		// キャラクターに対するスキルエフェクトの位置のオフセット
	public GameObject[] shieldBreakEffectPrefabs;	// スキル発動演出(シールド破壊)
	public SimpleSE runSE;
	public SimpleSE chargeSE;
	public SimpleSE healSE;
	/// <summary>
	/// One shared charge sound, started on the first ChargeOnce and rewound on later rounds instead
	/// of played again; stopped in OnDestroy.
	/// </summary>
	protected AudioSound _chargeSound;
	/// <summary>
	/// Loaded effect asset bundles keyed by resource id; filled by LoadEffects, turned into pools
	/// by InitializeUnitEffectPool, released in _UnloadAll.
	/// </summary>
	protected Dictionary<string, AssetBundleHandle> _unitEffectPrefabHandles;

	protected Dictionary<string, GameObject> _testChar_unitEffectPrefab;

	public uint HitPoints {
		get { return _state.hitPoints; }
	}
	
	public uint MaxHitPoints {
		get { return _state.maxHitPoints; }
	}
	
	public uint RecoveryPoints {
		get { return _state.recoveryPoints; }
	}

	/// <summary>
	/// Despite the name, InflictDamage and RelaceInflictDamage also write this after each hit that
	/// leaves the party alive, so it holds the last surviving HP that ZeroHitPointsRecovery
	/// compares against.
	/// </summary>
	public uint TurnAtStartHitPoints {
		get { return _state.turnAtStartHitPoints;}
		set {
			_checksumable.CheckSum();
			_state.turnAtStartHitPoints = value;
			_checksumable.UpdateCheckSum();
		}
	}
	
	public override bool IsAlive {
		get { return _state.hitPoints != 0; }
	}
	
	/// <summary>
	/// Feeds the nine checksummed fields to the checker in a fixed order; a field added to _state
	/// that must be guarded needs a line here as well.
	/// </summary>
	protected void OnChecksumable(Checksumable checker)
	{
		checker.Check(_state.hitPoints);
		checker.Check(_state.maxHitPoints);
		checker.Check(_state.recoveryPoints);
		checker.Check(_state.turnAtStartHitPoints);
		checker.Check(_state.countZeroHitPointRecovery);
		checker.Check(_state.damageReductionSword);
		checker.Check(_state.damageReductionGun);
		checker.Check(_state.damageReductionBit);
		checker.Check(_state.damageReductionShield);	
	}

	/// <summary>
	/// Falls back to the first unit when no name matches, so callers never get null while _units is
	/// non-empty.
	/// </summary>
	public AllyController FindUnit(string name)
	{
		foreach (var unit in _units) {
			if(unit.name == name) {
				return unit;
			}
		}
		return _units[0];
	}
	
	/// <summary>
	/// Completion is counted once per unit: each ally calls complete either on a failed create or
	/// after its Effects bundles finish, so okCallback or errCallback fires once when all
	/// _units.Length callbacks arrive. LetterEffects and SkillLetterEffects report only through
	/// effectsLoadError and do not count toward that total.
	/// </summary>
	public void Create(UserPartyProxy partyProxy, UserCharacterProxy helperProxy, BattleController battle, IUserCurrentQuestParticipationData participation, TweenDelegate.TweenCallback okCallback, TweenDelegate.TweenCallback errCallback)
	{
		//味方のロードでエラーが発生したかどうかのフラグ
		bool errors = false;
		//味方のキャラクタ情報取得
		var list = partyProxy.CurrentPartyAllValid;
		//味方のキャラクタ数を設定
		var partySize = list.Count;
		// The helper takes an extra slot beyond the party list.
		if(helperProxy != null) {
			partySize++;
		}
		_participation = participation;
		
		//味方キャラクタデータ格納のための配列初期化
		_units = new AllyController[partySize];
		
		//パーティキャラクタのエフェクトをロードする用の辞書
		_unitEffectPrefabHandles = new Dictionary<string, AssetBundleHandle>();
		
		//味方キャラクタデータの取得完了時に呼び出されるコールバック作成
		TweenDelegate.TweenCallback complete = CallbackUtils.CompleteCountDelegate(() => {
			//味方キャラクタ読み込みに失敗していないか？
			if (errors) {
				// Any single unit or effect failure sets errors, and the whole load then reports
				// through errCallback instead of building pools.
				errCallback();
				return;
			}
			//Effectの生成をおこなう
			InitializeObjectPool(battle);
			
			//味方キャラクタデータ生成開始
			Load(battle);
			//バトルシーンを次へ進める
			okCallback();
		}, _units.Length);
		
		//エフェクトのロードでエラーが発生した時にコールバックを呼ぶ
		TweenDelegate.TweenCallback effectsLoadError = () => {
			//味方キャラクタ読み込みに失敗していないか？
			if (errors) {
				errCallback();
				return;
			}
		};

		// 味方キャラクターの生成
		for (int i = 0; i < _units.Length; ++i) {
			// Copied per iteration so each async callback writes to its own slot.
			int index = i;
			bool isHelper = false;
			bool isFriend = false;
			UserCharacterProxy p;
			int n = 0;
			//Helper表示はindex==1固定
			//index == 1がhelper設定
			if (helperProxy != null && index > 1) {
				// With a helper, slots after 1 read one position back in the party list. Example
				// with three party members plus helper: slot 0 is list[0], slot 1 the helper, slot
				// 2 list[1], slot 3 list[2].
				n = 1;
			}
			if(helperProxy != null && index == 1) {
				p = helperProxy;
				isHelper = true;
				if(participation.response.isFriendHelper){
					isFriend = true;

				}
			} else {
				p = list[index - n];
			}
			// The slot stays null until the ally finishes loading, so code reading _units before
			// the complete callback can see null entries.
			_units[index] = null;
			AllyController.Create(p, battle, "Ally" + index, index, participation, false, false, ResourceLoadOps, delegate(AllyController ally) {
				//キャラクタ取得エラー
				if (ally == null) {
					//読み込みエラー設定
					errors = true;
					//味方キャラクタデータの取得完了時に呼び出されるメソッドを呼ぶ
					complete();
					return;
				}
				//フレンドヘルパ表示フラグ設定
				ally.IsFriend = isFriend;
				//味方キャラクタの表示フラグ設定
				ally.IsHelper = isHelper;
				//味方キャラクタ情報登録
				_units[index] = ally;
				//エフェクトのロード
				LoadEffects(ally.Effects, delegate(bool errors2) {
					if (errors2) {
						//ロードエラー
						errors = true;
					}
					//味方キャラクタデータの取得完了時に呼び出されるメソッドを呼ぶ
					complete();
				});
				
				// Shared by both letter-effect loads; it records errors but does not advance the
				// per-unit completion count.
				Action<bool> prm = delegate(bool errors2) {
					if (errors2) {
						//ロードエラー
						errors = true;
					}
					//エフェクトのロードでエラーが発生した時にコールバックを呼ぶ
					effectsLoadError();
				};
				
				LoadEffects(ally.LetterEffects, prm);
				LoadEffects(ally.SkillLetterEffects, prm);
			});
		}
	}
	
	/// <summary>
	/// Test path that skips Create and InitializeState: HP max is set to uint.MaxValue and a fresh
	/// checksum and buff controller are used.
	/// </summary>
	public void TestCharacter_InitializeUnits(AllyController[] ally)
	{
		_units	= ally;
		_checksumable = new Checksumable();
		_state = new UserQuestAlliesStateData();
		_state.maxHitPoints = uint.MaxValue;
		_buff = new BuffController();
	}
	
	/// <summary>
	/// Loads only resource ids not already held in _unitEffectPrefabHandles, counting the loads so
	/// callback runs after the last one with the accumulated error flag. With nothing to load, the
	/// callback is invoked at once with false.
	/// </summary>
	protected void LoadEffects(string[] resouceIds, Action<bool> callback)
	{
		//ロードに失敗しているかどうか？
		bool errors = false;
		// A set so an id repeated in resouceIds is requested once.
		HashSet<string> ids = new HashSet<string>();
		foreach (var resId in resouceIds) {
			//既にアセットバンドル登録済みかどうか？
			if (_unitEffectPrefabHandles.ContainsKey(resId))
				continue;
			ids.Add(resId);
		}
		
		if (ids.Count == 0) {
			callback(false);
		}
		//ロードが完了したらコールバックを呼ぶ
		var complete = CallbackUtils.CompleteCountDelegate(() => {
			callback(errors);
		}, ids.Count);
		
		foreach (var resId in ids) {
			//アセットバンドルのロードするリソースIDを紬
			string asset_bundle_id = AllyController.GetEffectResourceId(resId);		
			string res_id = resId;
			
			// The asset name is the last path segment with any extension removed; for example
			// "fx/hit_01.prefab" becomes "hit_01". A dot at position 0 is left in place.
			string assetName = resId.Substring(resId.LastIndexOf("/")+1);
			int dotIndex = assetName.LastIndexOf(".");
			if(dotIndex > 0){
				//末尾のdotを削除
				//dotありの場合、アセットバンドル名がnullで返ってくる問題への暫定対応
				assetName = assetName.Substring(0, dotIndex);
			}

		
			//戦闘用のオブジェクトのロードを開始
			var loadOp = AssetBundleManager.Instance.Load(
				asset_bundle_id, assetName, typeof(GameObject), false, false,
				delegate(AssetBundleHandle handler) {
				// A null handle counts as a failure but still advances the completion count, so
				// the callback is not held back.
				if (handler == null) {
					//読み込みエラー
					errors = true;
				
					//ロード完了コールバック
					complete();
					return;
				}
				//既にアセットバンドル登録済みかどうか？
				if (_unitEffectPrefabHandles.ContainsKey(res_id)) {
					// Several LoadEffects calls can be in flight for the same id, since they run
					// for each ally and for each effect list; the first to finish keeps its handle
					// and later duplicates are released.
					handler.Release();
					complete();
					return;
				}
				//アセットバンドルを登録する
				_unitEffectPrefabHandles[res_id] = handler;
				
				//ロード完了コールバック
				complete();
			});
			//ロードオブジェクトを管理配列に入れておく
			ResourceLoadOps.Add(loadOp);
		}
	}
	
	//テストキャラクター用にエフェクトを読み込む処理
	public void TestCharacter_LoadEffects(string[] effect)
	{
		// Test path: loads prefabs directly by path under the effects folder with ".prefab"
		// appended, skipping ids already in the dictionary; no asset bundles are involved.
		GameObject tmpPref;
		string tmpPrefPath = "Assets/Game/Data/effects/";
		string[] testCharTmpPath = effect;
		if (_testChar_unitEffectPrefab == null) {
			_testChar_unitEffectPrefab = new Dictionary<string, GameObject>();
		}
		for (int i = 0; i < testCharTmpPath.Length; ++i) {
			if (!_testChar_unitEffectPrefab.ContainsKey(testCharTmpPath[i])) {
				tmpPref = Resources.LoadAssetAtPath<GameObject>(tmpPrefPath + testCharTmpPath[i] + ".prefab");
				_testChar_unitEffectPrefab.Add(testCharTmpPath[i], tmpPref);
			}
		}
	}
	
	/// <summary>
	/// Each pool built from a prefab is cleared before that prefab's bundle is released, then the
	/// dictionary is emptied so a later load starts fresh. destroyUnits is not used here.
	/// </summary>
	protected override void _UnloadAll(bool destroyUnits)
	{
		if (_unitEffectPrefabHandles != null) {
			foreach (var id in _unitEffectPrefabHandles.Keys) {
				var handler = _unitEffectPrefabHandles[id];
				if (handler != null) {
					ObjectPool.SafeClear(handler.Obj as GameObject);
					handler.Release();
				}
			}
			_unitEffectPrefabHandles.Clear();
		}
	}
	
	override protected void OnDestroy()
	{
		base.OnDestroy();
		
		// Stops the shared charge sound so it does not outlive the controller.
		if (_chargeSound != null) {
			_chargeSound.Stop();
			_chargeSound = null;
		}
	}

	/// <summary>
	/// Weapon type numbers are 1-based; the index is clamped to the colour array, so 0 maps to the
	/// first colour and any number past the end to the last. Without colours, white is returned.
	/// </summary>
	public Color GetDamagePointsColorForWeaponTypeNumber(int number)
	{
		if (damagePointColors == null || damagePointColors.Length <= 0) {
			return Color.white;
		}
		
		int index = number - 1; // 1 origin to 0 origin
		index = Mathf.Clamp(index, 0, damagePointColors.Length - 1);
		
		return damagePointColors[index];
	}

	public Color GetDamagePointsColorForUnit(AllyController unit)
	{
		return GetDamagePointsColorForWeaponTypeNumber(unit.Proxy.WeaponTypeNumber);
	}

	public int GetWeaponTypeUnitCount(uint weaponType)
	{
		int count = 0;
		foreach (var unit in _units) {
			if (unit.Proxy.WeaponTypeNumber == weaponType) {
				count++;
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Maps weapon type 1..4 to 0..3 for the per-type prefab arrays; a weapon type of 0 yields -1,
	/// which InitializeSharedUnitEffectPool and LoadUnit treat as invalid.
	/// </summary>
	protected int GetUnitTypeIndex(AllyController unit)
	{
		//武器タイプ
		//剣=1,	銃=2, ビット=3, 盾=4
		//のため、武器タイプに合わせてElement0から参照させるために1を引いておく
		return unit.Proxy.WeaponTypeNumber-1;
	}
	
	//エフェクトのオブジェクトプール生成
	protected void InitializeObjectPool(BattleController battle)
	{
		// All pools share one instantiator that parents new particles under the battle UI top
		// layer.
		var pool = ObjectPool.Instance;
		var parent = battle.UI.TopLayer;
		var instantiator = BattleUIController.CreateParticleInstantiator(parent, false);
		var recycler = BattleUIController.CreateParticleRecycler();
		
		//回復プレハブ配列分ループ
		for(int index = 0; index < healPrefab.Length ; index++){
			//回復Prefab
			pool.Register(healPrefab[index].healPrefab, 1, 2, instantiator, recycler);
		}

		InitializeSharedUnitEffectPool(pool, instantiator, recycler);
		InitializeUnitEffectPool(pool, instantiator, recycler);
		InitializeSkillEffectPool(pool, instantiator, recycler);

		// シールド破壊スキル持ちがいない時はオブジェクトプールを生成しない
		bool hasShieldBreakSkill = false;
		// Shield-break effects are pooled only when at least one unit's master skill qualifies.
		foreach(var ally in _units)
		{
			if (HasShieldBreakSkill(ally))
			{
				hasShieldBreakSkill = true;
				break;
			}
		}
		if (hasShieldBreakSkill)
		{
			InitializeShieldBreakEffectPool(pool, instantiator, recycler);
		}
	}
	
	/// <summary>
	/// Counts units per weapon type so each type's charge and trail prefabs get pools sized to the
	/// party. Charge pools pre-build one per unit of that type and allow twice that. Trail pools
	/// pre-build the largest TrailLineCount of any unit of that type and allow the type's total;
	/// for example, two gun units with 3 and 5 lines give a pool of 5 up to 8.
	/// </summary>
	protected void InitializeSharedUnitEffectPool(
		ObjectPool pool, ObjectPool.InstantiateHandler instantiator, ObjectPool.RecycleHandler recycler)
	{
		//武器タイプ
		//  剣=0, 銃=1, ビット=2,  盾=3,最大=4
		var maxTypes = 4;
		var chargeIdleCounts= new int[maxTypes];
		var trailLineTotals = new int[maxTypes];
		var trailLineMaxes = new int[maxTypes];

		//武器種の全要素の数を格納（全要素数を初期化）
		for (int i = 0; i < chargeIdleCounts.Length; ++i) {
			chargeIdleCounts[i] = 0;
			trailLineTotals[i] = 0;
			trailLineMaxes[i] = 0;
		}
		//編成されているユニットのエフェクトのオブジェクトプールを作るために
		//タイプ・人数を取得
		foreach (var unit in _units) {
			var unitTypeIndex = this.GetUnitTypeIndex(unit);
			if (unitTypeIndex < 0) {
				Dbg.Error("AlliesController:InitializeSharedUnitEffectPool > error. invalid type : " + unitTypeIndex);
				// An invalid type stops counting for the remaining units, so their types get no
				// pools from this pass.
				break;
			}
			//編成チーム数をカウント
			chargeIdleCounts[unitTypeIndex]++;
			//プレイヤーの武器種別ごとにラインを最大まで作成した場合のカウント
			var totalLines = unit.TrailLineCount;
			trailLineTotals[unitTypeIndex] += totalLines;
			trailLineMaxes[unitTypeIndex] = Mathf.Max(totalLines, trailLineMaxes[unitTypeIndex]);
		}
		
		//プレイヤーの編成を取得した結果をもとに
		//常時エフェクトと、指先が動いた時に線を描くエフェクトをオブジェクトプールに保存
		for (int i = 0; i < chargeIdleCounts.Length; ++i) {
			int count = chargeIdleCounts[i];
			// Types with no units in the party get no pool at all.
			if (chargeIdleCounts[i] > 0) {
				pool.Register(chargePrefabs[i], count, count*2, instantiator, recycler);
			}
			
			count = trailLineTotals[i];
			if (trailLineTotals[i] > 0) {
				pool.Register(trailLineConfigs[i].prefab, trailLineMaxes[i], count, instantiator, recycler);
			}
		}
	}
	
	protected void InitializeUnitEffectPool(
		ObjectPool pool, ObjectPool.InstantiateHandler instantiator, ObjectPool.RecycleHandler recycler)
	{
		// Each loaded effect prefab gets a pool that starts empty and grows up to eight instances.
		foreach (var handler in this._unitEffectPrefabHandles.Values) {
			pool.Register(handler.Obj as GameObject, 0, 8, instantiator, recycler);
		}
	}
	
	/// <summary>
	/// Returns null when the id was never loaded or its handle is null.
	/// </summary>
	public GameObject GetUnitEffectPrefabByName(string resourceId)
	{
		if (this._unitEffectPrefabHandles.ContainsKey(resourceId)) {
			var handler = this._unitEffectPrefabHandles[resourceId];
			if (handler != null) {
				return handler.Obj as GameObject;
			}
		}
		return null;
	}
	
	public GameObject TestCharacter_GetUnitEffectPrefabByName(string resourceId)
	{
		if (this._testChar_unitEffectPrefab.ContainsKey(resourceId)) {
			var handle = this._testChar_unitEffectPrefab[resourceId];
			if (handle != null) {
				return handle;
			}
		}
		return null;
	}
	
	public void TestCharacter_InitializeUnitEffect()
	{
		var pool = ObjectPool.Instance;
		// The test path finds the particle parent by a fixed child path under this object instead
		// of through a BattleController.
		Transform battle = this.transform.FindChild("BottomRight/Stage/TopLayer");
		var parent = battle;
		var instantiator = BattleUIController.CreateParticleInstantiator(parent, false);
		var recycler = BattleUIController.CreateParticleRecycler();
		
		foreach (var handler in this._testChar_unitEffectPrefab.Values) {
			pool.Register(handler, 0, 8, instantiator, recycler);
		}
	}
	
	/// <summary>
	/// Skill boot, skill charge and the two critical effects are each allowed one live instance per
	/// unit, with one pre-built.
	/// </summary>
	protected void InitializeSkillEffectPool(
		ObjectPool pool, ObjectPool.InstantiateHandler instantiator, ObjectPool.RecycleHandler recycler)
	{
		foreach (var prefab in skillBootPrefabs) {
			//強制演出エフェクトはAllyControllerの生成数分必要になる
			pool.Register(prefab, 1, _units.Length, instantiator, recycler);
		}
		
		foreach (var prefab in skillChargePrefabs) {
			//強制演出エフェクトはAllyControllerの生成数分必要になる
			pool.Register(prefab, 1, _units.Length, instantiator, recycler);
		}
	
		//強制演出エフェクトはAllyControllerの生成数分必要になる
		pool.Register(criticalBootPrefab, 1, _units.Length, instantiator, recycler);
		pool.Register(criticalHitPrefab, 1, _units.Length, instantiator, recycler);
	}
	
	override protected void InitializeState(BattleController battle)
	{
		//バトル開始時の味方状態を取得
		UserCurrentQuestBattleStateData stateData = battle.CurrentQuestParticipation.battleStateData;
		
		// _state is the quest's own ally state object, so writes through this controller change
		// the stored battle state.
		UserQuestAlliesData alliesData = stateData.alliesData;
		_state = alliesData.alliesStateData;
		//hpデータが存在するかどうか？
		bool hadBackup = false;
		//HP保存用
		uint hitPoints = 0;
		//maxHitPointsをセットしてあればデータは存在。
		//全てのAllyControllerで共通。AllyControllerが保持していない。
		if (_state.maxHitPoints > 0) {
			hadBackup = true;
			//バックアップのHPをゲット
			hitPoints = _state.hitPoints;
		}
		// Created before any UpdateBuffState call below, because that call brackets its writes
		// with this checksum.
		_checksumable = new Checksumable(OnChecksumable, "AlliesController");
		var qController = QuestController.Instance;
		qController.ChecksumableManager.Add(_checksumable);
		
		//リーダースキル有効、かつ、マスターデータから取得したリーダースキルテーブルが存在するか
		if (qController.IsEnableLeaderSkill && stateData.masterData.characterLeaderSkills != null) {
			//リーダースキルを持つキャラクターが編成されているか
			bool hasLeaderSkill = false;
			//味方キャラクターのバトル中ID文ループ(AllyController生成分ループ)
			for (int i = 0; i < _units.Length; ++i) {
				
				AllyController unit = _units[i];
				
				// In single play only slot 0 and the helper contribute leader skills; in
				// multiplayer only slot 0 and the room's sub-leader index.
				if(!qController.IsMultiplayer){
					if(i >0 && !unit.IsHelper){
						continue;
					}
				}else{
					if(i > 0 && i != qController.gameRoomManager.GetSubLeaderIndex()){
						continue;
					}				
				}
				
				//キャラクターに紐付くリーダースキルのIDを取得
				uint skillId = unit.Proxy.characterLeaderSkillId;
				//クエストマスタデータから、リーダースキル一覧を取得
				//取得したキャラクターマスタのリーダースキルIDをマスタリーダースキル情報から検索 
				MasterCharacterLeaderSkillData masterData = stateData.masterData.characterLeaderSkills[skillId];
				//リーダースキル情報が取得できているかどうか？
				if (masterData != null) {
					UnityEngine.Debug.Log("############### AttachLeaderSkill ######### " + masterData.skillType + " index:" + i);
					//リーダースキルのスキルを使い、バフテーブルにバフステートを登録
					BuffSkill.AttachLeaderSkill(battle, masterData, i);
					//リーダースキル登録済みフラグ設定
					hasLeaderSkill = true;
				}
			}
			//リーダースキル登録済みフラグが建っているか
			if (hasLeaderSkill) {
				//味方キャラクターのバトル中ID文ループ(AllyController生成分ループ)
				for (int i = 0; i < _units.Length; ++i) {
					//リーダースキルをAllyControllerごとに適応する
					_units[i].UpdateBuffState();
				}
			}
		}
		//現在所持しているバフ件数分ループ
		if (alliesData.alliesBuff != null) {
			// Buffs saved in the battle state are re-added before the party recalculation.
			for (int i = 0; i < alliesData.alliesBuff.Count; ++i) {
				//バフ登録
				_buff.AddBuff(alliesData.alliesBuff[i]);
			}
		}
		//バフデータ更新
		//ブースト系バフ(リーダースキル・スキムG)を自キャラに適応
		UpdateBuffState();

		//既にHPデータが存在しているかどうか？
		if (hadBackup == false) {
			//AllyCharacterのHPを全回復
			_state.hitPoints = _state.maxHitPoints;
		} else {
			//保存されていた個体ごとのHPを設定
			_state.hitPoints = hitPoints;
		}

		// Sealed after all the writes above so the stored checksum matches the final state.
		_checksumable.UpdateCheckSum();
	}
	
	//味方キャラクタChild項目とコンポーネントを取得し
	//エフェクト生成の情報を作成
	override protected void LoadUnit(int i, BattleController battle)
	{
		//キャラクターID
		Dbg.Warning ("LoadUnit index:" + i + " characterId:" + _units[i].Proxy.characterId);
		//味方キャラクタコンポーネント取得
		AllyController unit = _units[i];
		//味方キャラクタ個人個人の座標のベース部分を作成
		unit.IdlePos = battle.GetFieldPositionForBattle(teamPositionGroup[_units.Length-1].idlePos[i], -1);
		//味方キャラクタ個人個人のステータス情報をベースに作る
		unit.CreateStatusUI(battle, statusPrefab);
		
		//キャラクター個人ごとの武器情報を作る
		unit.InitializeWeapons(this);
		//キャラクター個人ごとのモーション情報を作成
		unit.FixMotions(this);
		//味方キャラクター個人の武器種ごとの変数を作る
		//剣=1,	銃=2, ビット=3, 盾=4
		int unitTypeIndex = GetUnitTypeIndex(unit);
		//正常なタイプ割り当てになっているか
		if (unitTypeIndex >= 0) {
			//味方キャラクターの線描画情報を作る
			//武器ごとに色が決まっているので、武器ごとのデータリストを作る
			unit.InitializeTrail(trailLineConfigs[unitTypeIndex]);
			//味方キャラクターの武器ゲージの部分を作る
			unit.InitializeUI(battle, this);
			//味方キャラクターを待機状態にする
			unit.StayIdle();
		}
		else {
			// An invalid weapon type aborts the battle by loading the entrance scene.
			Dbg.Error ("AlliesController:LoadUnit > error! unitTypeIndex = " + unitTypeIndex);
			Application.LoadLevel("Entrance");
		}
	}
	
	//HPゲージとテキストを現在の情報で更新
	public override void UpdateStateUI()
	{
		// Red alert strength rises as HP falls below minHitPointsRedAlert. Example with threshold
		// 0.4 and minimum alpha 0.2: ratio 0.4 gives 0.2, ratio 0.2 gives 0.7 and ratio 0 gives
		// 1.2.
		var ratio = (float)_state.hitPoints / this.MaxHitPoints;
		hpGauge.TimeBaseAmount = ratio;
		hpLabel.text = this.HitPoints.ToString();
		maxHPLabel.text = "/" + this.MaxHitPoints;
		if (ratio <= this.minHitPointsRedAlert) {
			hitPointsRedAlert.Enable(1.0f + this.minAlphaRedAlert - (ratio / this.minHitPointsRedAlert));
		}
		else {
			hitPointsRedAlert.Disable();
		}
	}
	
	/// <summary>
	/// ユニットのバフ情報を更新して、キャラクタのHPを調整
	/// </summary>
	public void UpdateBuffState()
	{
		// Party HP and recovery are the sums of the units' values after buffs, so per-unit buff
		// updates have to finish before these totals mean anything.
		uint amount_hitPoints = 0;
		uint amount_recoveryPoints = 0;

		// バフ情報再計算
		// このメソッドではAlliesController側の情報しか計算しないので、個別の更新はAllyControllerで行う
		var adjustedBufState = _buff.UpdateBuffState();
		_checksumable.CheckSum();

		// 各ユニットのMaxHPとRecoveryを計算
		for (int i = 0; i < _units.Length; ++i) {
			amount_hitPoints += _units[i].MaxHitPoints;
			amount_recoveryPoints += _units[i].RecoveryPoints;
		}
		
		//味方パーティ全体のの回復量をセット
		_state.recoveryPoints = amount_recoveryPoints;
		//味方パーティ全体のの最大HPをセット
		_state.maxHitPoints = amount_hitPoints;
		// A lowered max, for example when a max-HP buff expires, pulls current HP down with it.
		if (_state.hitPoints > _state.maxHitPoints)
			_state.hitPoints = _state.maxHitPoints;

		_state.damageReductionSword = adjustedBufState.damageReductionSword;
		_state.damageReductionGun = adjustedBufState.damageReductionGun;
		_state.damageReductionBit = adjustedBufState.damageReductionBit;
		_state.damageReductionShield = adjustedBufState.damageReductionShield;
		
		_checksumable.UpdateCheckSum();
	}
	
	/// <summary>
	/// ターンの終了時のダメージ計算（継続ダメージ・バフターン減少）
	/// </summary>
	/// <param name='battle'>
	/// バトルコントローラ
	/// </param>
	public void BuffNext(BattleController battle)
	{
		//ターンプレイヤーのバフ情報更新
		_buff.TurnNext(battle, null);
		
		//カウント系バフのカウント更新
		_buff.DecreaseCount(SkillType.PartyReductionDamage, battle);
		_buff.DecreaseCount(SkillType.PartyAbsoluteDefense, battle);
	}
	
	public void RunTo(Vector2 pos, float duration, TweenDelegate.TweenCallback complete = null)
	{
		// Wrapped so complete runs once after every unit's run finishes instead of once per unit.
		complete = CompleteAllDelegate(complete);
		foreach (var unit in _units) {
			unit.RunTo(pos, duration, complete);
		}
	}
	
	public void RunToIdle(float duration, TweenDelegate.TweenCallback complete = null)
	{
		// The run sound plays for the whole group move and is stopped in the shared completion,
		// which also nulls complete so it runs only once.
		AudioSound runSound = SimpleSE.Play(runSE, string.Empty);
		var completeDelegate = CompleteAllDelegate(delegate() {
			if(runSound != null) {
				runSound.Stop();
				runSound = null;
			}
			if (complete != null) {
				complete();
				complete = null;
			}
		});
		foreach (var unit in _units) {
			unit.RunToIdle(duration, this.runToIdleSoftness, completeDelegate);
		}
	}
	
	/// <summary>
	/// Only units of the given weapon type that are not already in attack pose are reset to idle
	/// and posed.
	/// </summary>
	public void AttackPose(int weaponTypeNumber)
	{
		foreach (var unit in this.Units) {
			if (!unit.IsAttackPose && unit.WeaponTypeNumber == weaponTypeNumber) {
				unit.StayIdle();
				unit.AttackPose();
			}
		}
	}

	/// <summary>
	/// Units with the given weapon type switch to the detailed skill-point view and all others to
	/// the simple view.
	/// </summary>
	public void ShowDetailedSkillPointsView(int weaponTypeNumber)
	{
		foreach (var unit in this.Units) {
			if(unit.WeaponTypeNumber == weaponTypeNumber){
				unit.SetSkillPointsViewMode(UIAllyStatus.SkillPointsViewModeType.Detailed);	
			}else{
				unit.SetSkillPointsViewMode(UIAllyStatus.SkillPointsViewModeType.Simple);
			}
		}
	}

	public void UpdateDetailedSkillPointsExtension(Chain chain)
	{
		// The current chain length is passed to every unit as its skill-point extension;
		// ResetDetailedSkillPointsExtension sets it back to 0.
		uint extension = (uint)chain.Length;
		foreach (var unit in this.Units) {
			unit.SetSkillPointsExtension(extension);
		}
	}

	/// <summary>
	/// Collects the matching ability from each unit that has it, so the list can be empty or hold
	/// one entry per unit.
	/// </summary>
	public List<QuestAbility> GetAbilities(string ability_id) 
	{
		List<QuestAbility> list = new List<QuestAbility>();
		foreach(var unit in this.Units){
			if(!unit.HasAbility(ability_id)){
				continue;
			}
			list.Add( unit.GetAbility(ability_id) );
		}
		return list;
	}

	public void ResetDetailedSkillPointsExtension()
	{
		foreach (var unit in this.Units) {
			unit.SetSkillPointsExtension(0);
		}
	}

	public void ShowSimpleSkillPointsView()
	{
		foreach (var unit in this.Units) {
			unit.SetSkillPointsViewMode(UIAllyStatus.SkillPointsViewModeType.Simple);
		}
	}

	public void HideSimpleSkillPointsView()
	{
		foreach (var unit in this.Units) {
			unit.SetSkillPointsViewMode(UIAllyStatus.SkillPointsViewModeType.None);
		}
	}
	
	public void IdlePose()
	{
		// A defeated party keeps its current poses.
		if (!this.IsAlive) {
			return;
		}
		
		foreach (var unit in this.Units) {
			unit.IdlePose();
		}
	}
	
	/// <summary>
	/// Round duration is the base time scaled by the count curve, each with its own pair for
	/// super-chain; for example base 1.0 and a curve value of 0.5 at count 2 give 0.5 seconds.
	/// </summary>
	protected float GetChargeCountMaxTime(int count, bool superChain)
	{
		float time = 1;
		if (superChain) {
			time = chargeTimeBaseSuperChain * chargeCountTimerSuperChain.Evaluate(count);
		}
		else {
			time = chargeTimeBase * chargeCountTimer.Evaluate(count);
		}
		Debug.Log ("count:" + count + " time:" + time);
		return time;
	}

	/// <summary>
	/// Runs count charge rounds in sequence: before is called ahead of each round, and the curve is
	/// read at rounds 0 through count-1. With count 3, ChargeOnce runs for n = 0, 1, 2 and complete
	/// fires after the third. No allies or a zero count complete at once without calling before.
	/// </summary>
	public void Charge(List<AllyController> allies, int count, bool superChain, TweenDelegate.TweenCallback before, TweenDelegate.TweenCallback complete)
	{
		if (allies.Count == 0 || count == 0) {
			complete();
			return;
		}
		
		int n = 0;
		TweenDelegate.TweenCallback roundComplete = null;
		roundComplete = delegate {
			if (++n >= count) {
				complete();
			}
			else {
				before();
				ChargeOnce(allies, GetChargeCountMaxTime(n, superChain), roundComplete);
			}
		};
		before();
		ChargeOnce(allies, GetChargeCountMaxTime(n, superChain), roundComplete);
	}
	
	/// <summary>
	/// One round charges every given ally in parallel with its weapon type's charge prefab; the
	/// completion is counted so complete fires after the last unit finishes.
	/// </summary>
	protected void ChargeOnce(List<AllyController> allies, float maxTime, TweenDelegate.TweenCallback complete)
	{
		if (_chargeSound == null) {
			_chargeSound = SimpleSE.Play(chargeSE, string.Empty);
		}
		if (_chargeSound != null) {
			_chargeSound.Rewind();
		}
		_checksumable.CheckSum();
		
		complete = CallbackUtils.CompleteCountDelegate(complete, allies.Count);
		
		foreach (var unit in allies) {
			var prefab = chargePrefabs[GetUnitTypeIndex(unit)];
			unit.Charge(prefab, maxTime, complete);
		}
	}
	
	/// <summary>
	/// Places units in a row centred on the field middle, spaced by winPoseOffset. With spacing 140
	/// and three units, offset is 140, so unit 0 shifts x by -140, unit 1 stays and unit 2 shifts
	/// by +140. Only unit 0 receives onComplete.
	/// </summary>
	public void WinPose(BattleController battle, TweenDelegate.TweenCallback onComplete)
	{
		//バトル中の味方の立ち位置情報作成
		BattleController.Position pos = new BattleController.Position();
		//バトルフィールド中央
		pos.relative = new Vector2(0.5f, 0.5f);
		//ピクセルの補正情報設定
		pos.pixel = new Vector2(0, 0);
		
		//味方キャラクターの立ち位置オフセット量
		float spacing = winPoseOffset;
		//味方の数のやつ
		float offset = (_units.Length - 1) * (spacing * 0.5f);
		//味方の数ループ
		for (int i = 0; i < _units.Length; ++i) {
			//立ち位置取得
			//味方を等間隔で並べる場合はココから座標を取ってく
			Vector2 spos = battle.GetFieldPosition(pos);
			//味方キャラクターの立ち位置を少しづつずらす
			spos.x -= spacing * (_units.Length - (i + 1)) - offset;
			//味方キャラクターを待機状態の後戦闘勝利後のモーションを入力させる
			_units[i].WinPose(spos, (i == 0) ? onComplete : null);
		}
	}
	
	/// <summary>
	/// Returns whether an absolute-defense buff against this weapon applied, as reported by the
	/// buff controller.
	/// </summary>
	public bool InflictAbsoluteDefense(uint attackerWeapon)
	{
		//一定ターン、指定された武器から受けるダメージを無効化する
		if (this._buff.MarkAbsoluteDefense(attackerWeapon)) {
			return true;
		}
		return false;
	}

	//リーダースキルによる軽減で値を減少するため再計算
	public uint CalculateActualDefenseDamage(uint damagePoints, uint attackerWeapon)
	{
		float damageReduction = 0;
		if(attackerWeapon == (uint)WeaponType.Sword)
		{
			damageReduction = _state.damageReductionSword;
		}
		else if(attackerWeapon == (uint)WeaponType.Gun)
		{
			damageReduction = _state.damageReductionGun;
		}
		else if(attackerWeapon == (uint)WeaponType.Bit)
		{
			damageReduction = _state.damageReductionBit;
		}
		else if(attackerWeapon == (uint)WeaponType.Shield)
		{
			damageReduction = _state.damageReductionShield;
		}
		
		if(damageReduction <= 0)
		{
			return damagePoints;
		}
		
		var tmp = (uint)((float)damagePoints * damageReduction);
		
		if(tmp >= damagePoints)
		{
			damagePoints = 1;
		}
		else
		{
			damagePoints = tmp;
		}
		
		return damagePoints;
	}
	
	/// <summary>
	/// Damage at or above current HP clamps to 0 instead of wrapping the unsigned value.
	/// </summary>
	public void InflictDamage(uint hitPoints)
	{
		_checksumable.CheckSum();
		if (hitPoints >= _state.hitPoints) {
			_state.hitPoints = 0;
		}
		else {
			_state.hitPoints -= hitPoints;
		}
		_checksumable.UpdateCheckSum();
		
		// Marks the count-based party damage reduction as used on this hit.
		_buff.MarkCountBuff(SkillType.PartyReductionDamage);
		// TurnAtStartHitPoints is left at the last surviving value on a lethal hit, which
		// ZeroHitPointsRecovery relies on.
		if( this.IsAlive ) {
			this.TurnAtStartHitPoints = _state.hitPoints;
		}
	}
	
	/// <summary>
	/// Sets HP straight to a precomputed result instead of subtracting, with the same buff marking
	/// and surviving-HP record as InflictDamage.
	/// </summary>
	public void RelaceInflictDamage(uint afterHP)
	{
		_checksumable.CheckSum();
		_state.hitPoints = afterHP;
		_checksumable.UpdateCheckSum();
		
		_buff.MarkCountBuff(SkillType.PartyReductionDamage);
		if( this.IsAlive ) {
			this.TurnAtStartHitPoints = _state.hitPoints;
		}
	}
	
	public void OnDamageInflicted(BattleController battle, uint hitPoints)
	{
		// Successive damage numbers cycle through the hitPointsPos offsets so they do not stack on
		// one spot.
		var pos = this._pos + hitPointsPos[_damageIndex % hitPointsPos.Length];
		battle.UI.ShowHitPoints(hitPoints, pos, Color.red, UIWidget.Pivot.BottomRight, 1.0f);
		_damageIndex++;
		//見方Allキャラの情報更新
		UpdateStateUI();
		
		BattleEventNotifier.Instance.OnAllyDamage(hitPoints);
	}
	
	public void KnockBack(TweenDelegate.TweenCallback complete)
	{
		complete = CallbackUtils.CompleteCountDelegate(complete, _units.Length);
		foreach (var unit in _units) {
			unit.KnockBack(complete);
		}
	}
	
	public void Die(TweenDelegate.TweenCallback complete)
	{
		complete = CallbackUtils.CompleteCountDelegate(complete, _units.Length);
		foreach (var unit in _units) {
			unit.Die(complete);
		}
	}
	
	public void Recover(TweenDelegate.TweenCallback complete)
	{
		complete = CallbackUtils.CompleteCountDelegate(complete, _units.Length);
		foreach (var unit in _units) {
			unit.Recover(complete);
		}
	}
	
	//回復量がオーバーしてないかチェック
	public void RecoverDamage(uint hitPoints)
	{
		_checksumable.CheckSum();
		hitPoints += _state.hitPoints;
		if (hitPoints >= _state.hitPoints && hitPoints < this.MaxHitPoints) {
			_state.hitPoints = hitPoints;
		}
		else {
			_state.hitPoints = this.MaxHitPoints;
		}
		_checksumable.UpdateCheckSum();
	}

	public void OnDamageRecovered(BattleController battle, uint hitPoints)
	{
		var pos = this._pos;
		battle.UI.ShowHitPoints(hitPoints, pos, new Color(0, 1.0f, 0.55f), UIWidget.Pivot.BottomRight, 1.5f);
		
		UpdateStateUI();
		
		BattleEventNotifier.Instance.OnAllyHeal(hitPoints, QuestController.Instance.IsSuperChainMode);
	}
	
	/// <summary>
	/// Applies the heal, shows the number, then plays a heal effect chosen by how large the heal is
	/// relative to max HP; complete runs through WaitHealComplete.
	/// </summary>
	public void Heal(uint hitPoints, BattleController battle, TweenDelegate.TweenCallback complete = null)
	{
		//回復量最大値チェック
		RecoverDamage(hitPoints);
		//HP減少の色とか反映
		OnDamageRecovered(battle, hitPoints);
		//回復量の割合求める
		float recoverydoree = Mathf.Clamp01((float)hitPoints / (float)_state.maxHitPoints);
		//回復量プレハブ取得用一時データ
		AlliesHealPrefabLOD healPrefabLOD = healPrefab[0];
		//回復量テーブルの最大値
		float maxHealProbability = 10.0f;
		//取得した回復量の割合テーブル配列要素分ループ
		for (int i = 0; i < healPrefab.Length; i++) {
			//回復量の割合が回復量テーブルの回復量の割合以下
			if (recoverydoree <= healPrefab[i].healProbability &&
				//これまでに選んだ回復量の割合より小さい場合
				maxHealProbability > healPrefab[i].healProbability) {
				//該当する回復プレハブを格納
				healPrefabLOD = healPrefab[i];
				//選んだ回復量の割合を更新
				maxHealProbability = healPrefab[i].healProbability;
			}
		}
		
		//プレハブ設定
		//回復プレハブのClone取得
		//LODしている過程で、キャラクタ編成数_healPrefabLor.Length種類作ったPrefabを出力するのみ
		//healを前につけておくことで名称変更不可だが衝突回避だが回復演出生成元の明示にもなる
		ParticleController particle = BattleUIController.InstantiateParticle("heal" +  healPrefabLOD.healPrefab.name, healPrefabLOD.healPrefab);
		//再生時間のちょっと手前であと処理を流す用の値
		float wait = particle.PlayDurationAvg * 0.8f;
		GameObject particleObject = particle.gameObject;
		//回復エフェクト出現位置を調整
		Transform transform = particleObject.transform;
		Vector3 position = healPrefabLOD.healPosOffset;
		position.x += _pos.x;
		position.y += _pos.y;
		transform.localPosition = position;
		NGUIUtils.SetActiveDownwards(particleObject, true);
		SimpleSE.Play(healSE, string.Empty);
		StartCoroutine(WaitHealComplete(complete, wait));
	}

	//ゲームのスロット機能用HP減った時用回復演出
	public uint SetHPForPlan(uint virtualHP)
	{
		var hpOrg = _state.hitPoints;

		_checksumable.CheckSum();
		_state.hitPoints = virtualHP;
		_checksumable.UpdateCheckSum();
		
		return hpOrg;
	}
	//ゲームのスロット機能用HP減った時用回復演出
	public void HealWithPlan(uint hitPoints, uint afterHP, BattleController battle, TweenDelegate.TweenCallback complete = null)
	{
		_checksumable.CheckSum();
		_state.hitPoints = afterHP;
		_checksumable.UpdateCheckSum();
		OnDamageRecovered(battle, hitPoints);
		//回復量の割合求める
		float recoverydoree = Mathf.Clamp01((float)hitPoints / (float)_state.maxHitPoints);
		//回復量プレハブ取得用一時データ
		AlliesHealPrefabLOD healPrefabLOD = healPrefab[0];
		//回復量テーブルの最大値
		float maxHealProbability = 10.0f;
		//取得した回復量の割合テーブル配列要素分ループ
		for (int i = 0; i < healPrefab.Length; i++) {
			//回復量の割合が回復量テーブルの回復量の割合以下
			if (recoverydoree <= healPrefab[i].healProbability &&
				//これまでに選んだ回復量の割合より小さい場合
				maxHealProbability > healPrefab[i].healProbability) {
				//該当する回復プレハブを格納
				healPrefabLOD = healPrefab[i];
				//選んだ回復量の割合を更新
				maxHealProbability = healPrefab[i].healProbability;
			}
		}
		
		//プレハブ設定
		//回復プレハブのClone取得
		//LODしている過程で、キャラクタ編成数_healPrefabLor.Length種類作ったPrefabを出力するのみ
		//healを前につけておくことで名称変更不可だが衝突回避だが回復演出生成元の明示にもなる
		ParticleController particle = BattleUIController.InstantiateParticle("heal" +  healPrefabLOD.healPrefab.name, healPrefabLOD.healPrefab);
		//再生時間のちょっと手前であと処理を流す用の値
		float wait = particle.PlayDurationAvg * 0.8f;
		GameObject particleObject = particle.gameObject;
		//回復エフェクト出現位置を調整
		Transform transform = particleObject.transform;
		Vector3 position = healPrefabLOD.healPosOffset;
		position.x += _pos.x;
		position.y += _pos.y;
		transform.localPosition = position;
		NGUIUtils.SetActiveDownwards(particleObject, true);
		SimpleSE.Play(healSE, string.Empty);
		StartCoroutine(WaitHealComplete(complete, wait));
	}
	
	/// <summary>
	/// Runs on this MonoBehaviour, so the callback is not invoked if the object is disabled or
	/// destroyed before the wait ends.
	/// </summary>
	IEnumerator WaitHealComplete(TweenDelegate.TweenCallback complete, float wait)
	{
		yield return new WaitForSeconds(wait);
		if (complete != null) {
			complete();
		}
	}
	
	public void EnableUISkillBoot()
	{
		// Does nothing if the units were never created.
		if (_units == null) {
			return;
		}
		for (int i = 0; i < _units.Length; ++i) {
			_units[i].EnableUISkillBoot();
		}
	}
	
	public void DisableUISkillBoot()
	{
		if (_units == null) {
			return;
		}
		for (int i = 0; i < _units.Length; ++i) {
			_units[i].DisableUISkillBoot();
		}
	}
	
	/// <summary>
	/// HPが0の時にHPを回復するスキル効果処理(エピックとかいろいろ)
	/// </summary>
	/// <returns>The point recovery.</returns>
	/// <param name="battle">Battle.</param>
	/// <param name="complete">Complete.</param>
	public bool ZeroHitPointsRecovery(BattleController battle, TweenDelegate.TweenCallback complete)
	{
		//少なくとも1つ以上のスキル効果によるHP0回復が有効であるか
		BuffController.BuffState[] states = this.Buff.GetBuffStates((uint)SkillType.ZeroHitPointsHoldOut, true, true);
		if (states == null) {
			return false;
		}
		
		//スキル効果条件が通った場合に回復するキャラの数
		int totalValidUnits = 0;
		//最後に生き残っていたキャラのHP割合
		uint hpRate = _state.turnAtStartHitPoints * 100 / _state.maxHitPoints;
		
		for (int i = 0; i < states.Length; ++i) {
			CombineSkillData combineSkillData = states[i].state.combineSkill;
			//スキル効果の回数回復済みではないか
			if (_state.countZeroHitPointRecovery < combineSkillData.effectValue2) {
				//スキル効果の条件を通っているか
				if (combineSkillData.effectValue3 <= 0) {
					//効果HP条件がないためNG
					continue;
				}
				else if (combineSkillData.effectValue3 >= 100) {
					//効果HP条件が100%(意味がない)ならHPが0にならなかったキャラのみ
					totalValidUnits++;
				}
				else if (hpRate >= combineSkillData.effectValue3) {
					//HP0のキャラを除いたパーティ内でのHPが効果HP条件以上
					totalValidUnits++;
				}
			}
		}
		
		//スキル効果による回復対象のキャラがいなければ回復を行わない
		if (totalValidUnits == 0) {
			return false;
		}
		
		//回復対象のキャラがいるので、回復回数を進める
		_checksumable.CheckSum();
		// The count is advanced once per successful recovery however many buffs qualified.
		_state.countZeroHitPointRecovery++;
		_checksumable.UpdateCheckSum();
		
		//パーティ全体を回復
		this.Heal(1, battle, complete);
		return true;
	}
	
	/// <summary>
	/// Re-enables zero-HP recovery by clearing the used count.
	/// </summary>
	public void ResetZeroHitPointRecovery()
	{
		_checksumable.CheckSum();
		_state.countZeroHitPointRecovery = 0;
		_checksumable.UpdateCheckSum();
	}
	
	public void ResetDamageIndices()
	{
		_damageIndex = 0;
	}

	public AllyController GetQuestDialogActorTarget(IMasterQuestDialogActorData actor)
	{
		// Only actors of type 1 that select by id, by position or by both resolve to an ally.
		if (actor == null || actor.type != 1 || 
			(!actor.useId && !actor.usePosition) 
		) {
			return null;
		}
		
		// With both set, the unit at the position must also have the given character id; an
		// out-of-range position gives null.
		if (actor.usePosition) {
			if (actor.position >= _units.Length) {
				return null;
			}
			var ally = _units[actor.position];
			if (actor.useId) {
				if (ally.Proxy.characterId == actor.id) {
					return ally;
				}
				return null;
			}
			return ally;
		}
		else if (actor.useId) {
			foreach (var ally in _units) {
				if (ally.Proxy.characterId == actor.id) {
					return ally;
				}
			}
			return null;
		}
		return null;
	}

	protected void InitializeShieldBreakEffectPool(
			ObjectPool pool, ObjectPool.InstantiateHandler instantiator, ObjectPool.RecycleHandler recycler)
	{
		foreach (var prefab in shieldBreakEffectPrefabs) {
			//強制演出エフェクトはAllyControllerの生成数分必要になる
			pool.Register(prefab, 3, 10, instantiator, recycler);
		}		
	}
	
	/// <summary>
	/// シールド破壊クリティカル演出を再生するかを判断する
	/// </summary>
	private bool HasShieldBreakSkill(AllyController ally)
	{
		// A unit qualifies when its master skill is a critical hit whose effectValue3 equals the
		// shield damage multiplier value.
		var skill = _participation.battleStateData.masterData.characterSkills[ally.Proxy.characterSkillId];
		return skill.skillType == (uint)SkillType.CriticalHit && skill.effectValue3 == (long?)SkillType.DamageMagnification_Shield;
	}
	
	/// <summary>
	/// 指定位置にシールド破壊クリティカル演出エフェクトを表示する
	/// </summary>
	public void InstantiateShieldBreakEffect(Vector3 pos, int sizeType)
	{
		if (shieldBreakEffectPrefabs == null || shieldBreakEffectPrefabs.Length == 0) {
			Dbg.Warning("InstantiateShieldBreakEffect:shieldBreakEffectPrefab is null or empty.");
			return;
		}
		// sizeType indexes shieldBreakEffectPrefabs; values outside the array are ignored with a
		// warning.
		if (sizeType < 0 || shieldBreakEffectPrefabs.Length <= sizeType) {
			Dbg.Warning("InstantiateShieldBreakEffect: sizeType out of range.");
			return;
		}
		
		var particle = BattleUIController.InstantiateParticle("shieldBreak", shieldBreakEffectPrefabs[sizeType]);
		// The particle keeps its own z depth and only takes x and y from pos.
		pos.z = particle.transform.position.z;
		particle.transform.localPosition = pos;
		NGUIUtils.SetActiveDownwards(particle.gameObject, true);
	}
	
	/// <summary>
	/// 会心演出の位置を決めるのに、稼働中のアリーズの平均座標を取得する
	/// </summary>
	public Vector3 GetAlliesAvaragePosition()
	{
		// World-space mean of all unit positions, summed and then divided by the unit count.
		Vector3 avgPosition = new Vector3(0,0,0);
		foreach (AllyController ally in _units) 
		{
			avgPosition += ally.transform.position; 
		}
		avgPosition/= _units.Length;
		return avgPosition;
	}
	
	/// <summary>
	/// 各キャラの強制演出を非表示にする
	/// ターゲット決まっていない状態でLS表示が表示されたままになるのを防ぐ
	/// </summary>
	public void CloseSkillFirePopup()
	{
		// Closes every unit's skill fire popup.
		foreach(var ally in _units)
		{
			ally.UISkill.CloseSkillFirePopup();
		}
	}
	
	/// <summary>
	/// 強制演出中であるかどうかを返す
	/// </summary>
	public bool IsOpenSkilFirePopup{
		get{
			// True as soon as any unit's skill UI is open.
			foreach(var ally in _units)
			{
				if(ally.UISkill.IsOpen)
					return true;
			}
			return false;
		}
	}
}
