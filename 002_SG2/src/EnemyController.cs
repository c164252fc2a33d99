/*
 * Runs one battle enemy from loading to death. Create queues an asset bundle load; its callback
 * instantiates the unit, binds the proxy, quest data and saved state, restores buffs, indexes the
 * serialized skill motion and effect tables and builds a weight-sorted skill list. FixMotions,
 * FixSkillMotion and FixSkillEffect later resolve motions and prefabs, trying this enemy's own
 * tables before the shared EnemiesController. Hit point and turn writes are bracketed by CheckSum
 * and UpdateCheckSum on the Checksumable that InitializeState creates. OnDamaged starts weapon
 * effects, and a coroutine waits for all of them, up to five seconds, before it may start Die.
 */
#define SYSLOG_WARNING

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using SG2;

/// <summary>
/// 敵コントローラー
/// </summary>
public class EnemyController : TeamUnitController {
	/// <summary>
	/// Each motion has three members. The pattern string names a pattern that FixMotions resolves,
	/// the public HOTMotionSeq is the serialized motion, and the underscore field is the one
	/// actually played. OnConstruct copies the serialized motion into the underscore field, and
	/// FixMotions later replaces it with the result of enemies.FixMotion.
	/// </summary>
	public string idleMotionPattern;
	public HOTMotionSeq idleMotion;
	protected HOTMotionSeq _idleMotion;
	public string attackMotionPattern;
	public HOTMotionSeq attackMotion;
	protected HOTMotionSeq _attackMotion;
	public string damageMotionPattern;
	public HOTMotionSeq damageMotion;
	protected HOTMotionSeq _damageMotion;
	public string weakMotionPattern;
	public HOTMotionSeq weakMotion;
	protected HOTMotionSeq _weakMotion;
	/// <summary>
	/// Selects which entry of battle.Enemies.hitPointsPos CreateDamageHitPoints uses, so that
	/// back-to-back damage numbers get different offsets. ResetDamageIndex sets it back to 0.
	/// </summary>
	protected int _damageIndex;
	public string dieMotionPattern;
	public HOTMotionSeq dieMotion;
	protected HOTMotionSeq _dieMotion;
	/// <summary>
	/// Set in Create when the restored state already has zero hit points, and set by Die. It stops
	/// Die from running twice and makes CreateStatusUI hide the status UI.
	/// </summary>
	protected bool _isDying;

	/// <summary>
	/// Serialized per-enemy tables. Create copies them into the keyed dictionaries below, skipping
	/// null entries and empty ids; a later entry with the same key overwrites an earlier one. When
	/// a key is missing, the Get* lookups fall back to the EnemiesController.
	/// </summary>
	public HOTMotionSeqPattern[] enemySkillMotionPatterns;
	public EnemySkillMotionSetting[] enemySkillMotionSettings;
	public EnemySkillEffectGroup[] enemySkillEffectGroups;
	public EnemySkillEffectSetting[] enemySkillEffectSettings;

	protected Dictionary<string, HOTMotionSeqPattern> _enemySkillMotionPatterns;
	protected Dictionary<uint, EnemySkillMotionSetting> _enemySkillMotionSettings;
	protected Dictionary<string, EnemySkillEffectGroup> _enemySkillEffectGroups;
	protected Dictionary<uint, EnemySkillEffectSetting> _enemySkillEffectSettings;

	/// <summary>
	/// Keyed by skill type and built by FixSkillMotion. _enemySkillEffects holds the trimmed effect
	/// names per skill type. _loadEffects is a flat list of every name across all skills, so it can
	/// repeat a name; FixSkillEffect and GetLoadEffects read it.
	/// </summary>
	protected Dictionary<uint, HOTMotionSeq> _enemySkillMotions;
	protected Dictionary<uint, String[]> _enemySkillEffects;
	protected List<string> _loadEffects;


	/// <summary>
	/// Spriteを使用したアニメーションデーター、管理クラス
	/// </summary>
	protected UISpriteAnimator _bodyAnimator;

	/// <summary>
	/// Incremented each time a non-idle Uni2d clip starts. StopUni2dAnimation compares the id it
	/// captured against this value, so only the timer of the latest clip switches back to idle.
	/// </summary>
	protected int _uni2dAnimationId;

	/// <summary>
	/// Uni2dのアニメーション データ、管理クラス
	/// </summary>
	protected Animation _uni2dAnimation;

	/// <summary>
	/// Weapons whose damage effects are still playing on this enemy. IsEndDamageEffect waits until
	/// every one of them reports its effect ended.
	/// </summary>
	protected List<WeaponController> _damageEffectWeapons;

	/// <summary>
	/// 敵オブジェクトのプロクシー
	/// </summary>
	protected UserBattleEnemyProxy _proxy;

	/// <summary>
	/// 敵オブジェクトのデータマップ
	/// </summary>
	protected UserQuestEnemyData _enemyData;

	/// <summary>
	/// 敵オブジェクトの状態データマップ
	/// </summary>
	protected UserQuestEnemyStateData _state;

	/// <summary>
	/// After Create this holds the same map object as enemyData.enemySkillStates, so
	/// GetUseSkillCount and AddUseSkillCount read and bump the per-skill counters stored in the
	/// quest data.
	/// </summary>
	protected UserQuestEnemySkillStateDataMap _enemySkillStates;

	/// <summary>
	/// InitializeEnemySkill sorts this list by Weight, highest first. The Find* methods scan in
	/// that order, so the first preemptive or counterattack match they return is the heaviest one.
	/// </summary>
	protected List<IEnemySkill> _enemySkills;

	/// <summary>
	/// Created in OnConstruct and filled in Create from enemyData.enemySkillBuffs. Damage
	/// reduction, invincibility, passive skill dispatch and status icons all read their data from
	/// it.
	/// </summary>
	protected SkillBuffController _enemySkillBuff;

	/// <summary>
	/// 敵スキル演出用プレハブ
	/// </summary>
	protected Dictionary<string, GameObject> _enemySkillEffectPrefabs;

	/// <summary>
	/// 敵オブジェクトのアセットバンドル
	/// </summary>
	protected AssetBundleHandle _bundleHandle;

	/// <summary>
	/// 敵オブジェクトの動的影
	/// </summary>
	protected GameObject _uiShadow;

	/// <summary>
	/// 敵オブジェクトのステータスアタッチ受け渡しtransform
	/// </summary>
	protected Transform _status;

	/// <summary>
	/// 敵オブジェクトのステータス
	/// </summary>
	protected UIEnemyStatus _uiStatus;

	/// <summary>
	/// 発動攻撃タイミングを把握している場合そのダメージ予想
	/// </summary>
	protected List<BattleController.DamageInformation> _expectedDamages;

	/// <summary>
	/// プレイヤー攻撃エフェクトのターゲット
	/// </summary>
	protected Transform _target;

	/// <summary>
	/// プレイヤー攻撃エフェクトのターゲットの当たり判定
	/// </summary>
	protected BoxCollider _targetCollider;

	/// <summary>
	/// プレイヤー攻撃操作を許可するUIコントローラー
	/// </summary>
	protected UIEnemyTargeting _uiTarget;

	/// <summary>
	/// 敵の吹き出しの位置
	/// </summary>
	protected Transform _mouth;

	/// <summary>
	/// 変更チェック用コントローラー
	/// </summary>
	protected Checksumable _checksumable;

	/// <summary>
	/// One passive action per skill type, created on first use. A null factory result is not
	/// stored, so the factory is asked again the next time.
	/// </summary>
	protected Dictionary<uint, IEnemyPassiveSkillAction> _cacheEnemyPassiveSkillAction;

	/// <summary>
	/// For example, enemyId 42 gives "enemies/42/battle.u3d".
	/// </summary>
	public static string GetResourceId(uint enemyId) {
		return String.Format("enemies/{0}/battle.u3d", enemyId);
	}

	/// <summary>
	/// The load is only added to ops, and the callback runs once the bundle arrives. Inside it, the
	/// four lookup dictionaries are built before InitializeEnemySkill because that method's effect
	/// lookups consult them first.
	/// </summary>
	public static void Create(UserBattleEnemyProxy proxy, BattleController battle, string goName, UserQuestEnemyData enemyData, bool asyncRead, bool asyncLoad, ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList ops, OnDidCreateHandler complete) {
		string resourceId = EnemyController.GetResourceId(proxy.enemyId);
		var op = AssetBundleManager.Instance.Load(resourceId, "enemy", typeof(GameObject), asyncRead, asyncLoad,
													(handle) => {
														// A failed load passes null to complete, and no
														// enemy object is created.
														if(handle == null) {
															complete(null);
															return;
														}

														var config = (GameObject)handle.Obj;
														GameObject obj = battle.UI.InstantiateUnit(config, goName);
														EnemyController enemy = obj.GetComponent<EnemyController>();
														enemy._transform.localPosition = new Vector3(1000.0f, 0.0f, 0.0f);

														enemy._bundleHandle = handle;
														enemy._proxy = proxy;
														enemy._enemyData = enemyData;
														enemy._state = enemyData.enemyStateData;
														enemy._damageEffectWeapons = new List<WeaponController>();
														// Creating the map here guarantees it is non-null,
														// so the enemy and the quest data share one
														// instance.
														if(enemyData.enemySkillStates == null) {
															enemyData.enemySkillStates = new UserQuestEnemySkillStateDataMap();
														}
														enemy._enemySkillStates = enemyData.enemySkillStates;

														// LOAD
														enemy.Load(battle);

														// A zero turn count is reset to proxy.turnsRequired.
														// The write goes through the TurnsLeft setter, which
														// brackets it with checksum calls and updates the
														// status UI if one exists.
														if(enemy._state.turnsLeft == 0) {
															enemy.TurnsLeft = enemy.Proxy.turnsRequired;
														}

														// An enemy restored with zero hit points is marked
														// as dying, so Die will not play again and
														// CreateStatusUI will keep its status hidden.
														if(!enemy.IsAlive) {
															enemy._isDying = true;
														}

														// Buffリスト初期化
														if(enemyData.enemyBuff != null) {
															for(int i = 0; i < enemyData.enemyBuff.Count; ++i) {
																enemy._buff.AddBuff(enemyData.enemyBuff[i]);
															}
														}

														if(enemyData.enemySkillBuffs != null) {
															enemyData.enemySkillBuffs.ForEach((effect) => {
																enemy._enemySkillBuff.Add(effect);
															});
														}

														// Pattern ids map to patterns. Null patterns and
														// patterns without an id are skipped.
														if(enemy.enemySkillMotionPatterns != null && enemy.enemySkillMotionPatterns.Length > 0) {
															enemy._enemySkillMotionPatterns = new Dictionary<string, HOTMotionSeqPattern>();

															foreach(HOTMotionSeqPattern pattern in enemy.enemySkillMotionPatterns) {
																if(pattern == null || string.IsNullOrEmpty(pattern.id)) {
																	continue;
																}

																enemy._enemySkillMotionPatterns[pattern.id] = pattern;
															}
														}

														// The key is the numeric skill type, so two settings
														// for the same type keep the last one.
														if(enemy.enemySkillMotionSettings != null && enemy.enemySkillMotionSettings.Length > 0) {
															enemy._enemySkillMotionSettings = new Dictionary<uint, EnemySkillMotionSetting>();

															foreach(EnemySkillMotionSetting setting in enemy.enemySkillMotionSettings) {
																if(setting == null) {
																	continue;
																}

																enemy._enemySkillMotionSettings[(uint)setting.skillType] = setting;
															}
														}

														// Group ids map to effect groups. Null groups and
														// groups without an id are skipped.
														if(enemy.enemySkillEffectGroups != null && enemy.enemySkillEffectGroups.Length > 0 ) {
															enemy._enemySkillEffectGroups = new Dictionary<string, EnemySkillEffectGroup>();

															foreach(EnemySkillEffectGroup group in enemy.enemySkillEffectGroups) {
																if(group == null || string.IsNullOrEmpty(group.effectGroupId)) {
																	continue;
																}

																enemy._enemySkillEffectGroups[group.effectGroupId] = group;
															}
														}

														if(enemy.enemySkillEffectSettings != null && enemy.enemySkillEffectSettings.Length > 0) {
															enemy._enemySkillEffectSettings = new Dictionary<uint, EnemySkillEffectSetting>();

															foreach(EnemySkillEffectSetting setting in enemy.enemySkillEffectSettings) {
																if(setting == null) {
																	continue;
																}

																enemy._enemySkillEffectSettings[(uint)setting.skillType] = setting;
															}
														}
														
														// Find Enemy Skill
														enemy.InitializeEnemySkill(battle.Enemies);

														// Complete
														complete(enemy);
													});
		// Adding to ops only queues the operation; the callback above fires later.
		ops.Add(op);
	}

	/// <summary>
	/// Test setup that replaces the state with a new one whose hit points and maximum are both
	/// uint.MaxValue.
	/// </summary>
	public void TetsCharacter_Create(){
		_state = new UserQuestEnemyStateData();
		_state.maxHitPoints = uint.MaxValue;
		_state.hitPoints = uint.MaxValue;
		_state.maxHitPoints = uint.MaxValue;
	}

	/// <summary>
	/// bodyラフィックをSpriteによるアニメーションで表現しているかどうか
	/// </summary>
	/// <value><c>true</c> if has sprite animator; otherwise, <c>false</c>.</value>
	protected bool HasBodyAnimator {
		get {
			return _bodyAnimator != null;
		}
	}

	/// <summary>
	/// 人間系の敵かどうか
	/// </summary>
	protected bool IsHuman {
		// FixSkillMotion uses this flag to swap every skill motion id for the shared human pose.
		get {
			return HasBodyAnimator;
		}
	}

	/// <summary>
	/// Uni2dによるアニメーションを持っているかどうか
	/// </summary>
	/// <value><c>true</c> if has uni2d animation; otherwise, <c>false</c>.</value>
	protected bool HasUni2dAnimation {
		get {
			return _uni2dAnimation != null;
		}
	}

	/// <summary>
	/// 敵が倒される時に、その敵のHitPointを取得して何秒間ディレイさせるか決めるデリゲート
	/// デリゲートがnullの場合はDieメソッド内で0.0秒でディレイしない。
	/// 0.0秒未満場合はDieメソッド内で0.0秒にする。
	/// </summary>
	/// <value>The die delay handler.</value>
	public DieDelayHandler dieDelayHandler { get; set; }

	public UserBattleEnemyProxy Proxy {
		get {
			return _proxy;
		}
	}

	public SkillBuffController EnemySkillBuff {
		get {
			return _enemySkillBuff;
		}
	}

	/// <summary>
	/// Returns null, not an empty array, when there are no skills or none is passive.
	/// </summary>
	public IEnemySkill[] FindPassiveConditionSkill() {
		if(_enemySkills == null || _enemySkills.Count == 0) {
			return null;
		}

		List<IEnemySkill> skills = new List<IEnemySkill>(_enemySkills.Count);
		foreach(IEnemySkill skill in _enemySkills) {
			if(skill.IsPassive()) {
				skills.Add(skill);
			}
		}

		if(skills.Count == 0) {
			return null;
		}

		return skills.ToArray();
	}

	/// <summary>
	/// Returns the first preemptive skill in weight order, or null.
	/// </summary>
	public IEnemySkill FindPreemptiveConditionSkill() {
		if(_enemySkills == null || _enemySkills.Count == 0) {
			return null;
		}

		foreach(IEnemySkill skill in _enemySkills) {
			if(skill.IsPreemptive()) {
				return skill;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the first counterattack skill in weight order, or null.
	/// </summary>
	public IEnemySkill FindCounterattackConditionSkill() {
		if(_enemySkills == null || _enemySkills.Count == 0) {
			return null;
		}

		foreach(IEnemySkill skill in _enemySkills) {
			if(skill.IsCounterattack()) {
				return skill;
			}
		}

		return null;
	}

	/// <summary>
	/// Compares idx against each skill's SkillId rather than its list position. A negative idx
	/// returns null.
	/// </summary>
	public IEnemySkill GetSkill(int idx) {
		if(idx < 0) {
			return null;
		}

		for(int i = 0; i < _enemySkills.Count; ++i) {
			if(_enemySkills[i].SkillId == idx) {
				return _enemySkills[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the SkillId of the skill whose SkillId equals the target's SkillId, cast to int, or
	/// -1 when there is no match or no skill list.
	/// </summary>
	public int GetSkillIndex(IEnemySkill targetSkill) {
		if(_enemySkills == null || _enemySkills.Count == 0) {
			return -1;
		}

		for(int i = 0; i < _enemySkills.Count; ++i) {
			if(_enemySkills[i].SkillId == targetSkill.SkillId) {
				return (int)_enemySkills[i].SkillId;
			}
		}

		return -1;
	}

	/// <summary>
	/// A normal skill is any skill that is not passive, preemptive or counterattack. Returns null
	/// when none is left.
	/// </summary>
	public IEnemySkill[] FindNormalConditonSkill() {
		if(_enemySkills == null || _enemySkills.Count == 0) {
			return null;
		}

		List<IEnemySkill> skills = new List<IEnemySkill>(_enemySkills.Count);
		foreach(IEnemySkill skill in _enemySkills) {
			if(skill.IsPassive() || skill.IsPreemptive() || skill.IsCounterattack()) {
				continue;
			}

			skills.Add(skill);
		}

		if(skills.Count == 0) {
			return null;
		}

		return skills.ToArray();
	}

	public uint TurnsLeft {
		get {
			return _state.turnsLeft;
		}
		// CheckSum runs before the write and UpdateCheckSum after it, so the stored turn count
		// changes only between these calls. A direct write to _state.turnsLeft would skip both.
		set {
			_checksumable.CheckSum();
			_state.turnsLeft = value;
			_checksumable.UpdateCheckSum();
			if(_uiStatus != null) {
				_uiStatus.TurnsLeft = value;
			}
		}
	}

	public uint HitPoints {
		get {
			return _state.hitPoints;
		}
	}

	public override uint MaxHitPoints {
		get {
			return _state.maxHitPoints;
		}
	}

	public uint AttackCount {
		get {
			return _state.attackCount;
		}
	}

	public uint PreviousHitPoints {
		get {
			return _state.previousHitPoints;
		}
	}

	/// <summary>
	/// Returns 0 when the skill id is not in proxy.skills, when the state map is missing, or when
	/// the skill has no state entry yet.
	/// </summary>
	public uint GetUseSkillCount(uint skillId) {
		MasterEnemyParamLevelSkillData skill = null;
		if(Proxy.skills == null || !Proxy.skills.TryGetValue(skillId, out skill)) {
			return 0;
		}
		if(_enemySkillStates == null) {
			return 0;
		}

		UserQuestEnemySkillStateData state = _enemySkillStates[skillId];
		if(state == null) {
			return 0;
		}

		return state.useSkillCount;
	}

	/// <summary>
	/// attackCount is not one of the values fed to the checksum, so this write is not bracketed.
	/// </summary>
	public void AddAtackCount() {
		_state.attackCount++;
	}

	/// <summary>
	/// Ignores ids that are not in proxy.skills. Creates the state entry the first time a skill is
	/// used, so the first call leaves the count at 1.
	/// </summary>
	public void AddUseSkillCount(uint skillId) {
		MasterEnemyParamLevelSkillData skill = null;
		if(Proxy.skills == null || !Proxy.skills.TryGetValue(skillId, out skill)) {
			return;
		}
		if(_enemySkillStates == null) {
			_enemySkillStates = new UserQuestEnemySkillStateDataMap();
		}

		UserQuestEnemySkillStateData state = _enemySkillStates[skillId];
		if(state == null) {
			state = new UserQuestEnemySkillStateData();
			_enemySkillStates[skillId] = state;
		}

		state.useSkillCount++;
	}

	/// <summary>
	/// 攻撃影響度
	/// </summary>
	public override uint AttackPoints {
		get {
			return _proxy.attackPoints;
		}
	}

	public uint weaponType {
		get {
			return _proxy.weaponType;
		}
	}

	/// <summary>
	/// The enemy is alive exactly when its hit points are non-zero.
	/// </summary>
	public override bool IsAlive {
		get {
			return _state.hitPoints != 0;
		}
	}

	/// <summary>
	/// AddExpectedDamage fills this list, and OnDamaged removes an entry on its final hit.
	/// completeEffectForEnemyDamage starts death only while the list is empty.
	/// </summary>
	public List<BattleController.DamageInformation> ExpectedDamages {
		get {
			return _expectedDamages;
		}
	}

	public UIEnemyStatus UIStatus {
		get {
			return _uiStatus;
		}
	}

	public UIEnemyTargeting UITarget {
		get {
			return _uiTarget;
		}
	}

	/// <summary>
	/// TargetButton and TargetView pass straight through to _uiTarget, so CreateTargetingUI must
	/// run before either is used.
	/// </summary>
	public bool TargetButton {
		get {
			return _uiTarget.Button;
		}
		set {
			_uiTarget.Button = value;
		}
	}

	public bool TargetView {
		get {
			return _uiTarget.View;
		}
		set {
			_uiTarget.View = value;
		}
	}

	public void AddExpectedDamage(BattleController.DamageInformation dmgInfo) {
		_expectedDamages.Add(dmgInfo);
	}

	public void ClearExpectedDamage() {
		_expectedDamages.Clear();
	}

	public bool IsEnableUITargetting {
		get;
		set;
	}

	public event OnWillHandler OnWillDie;	

	public event OnWillHandler OnUITargetting;

	/// <summary>
	/// The callback given to Checksumable. It feeds in state hit points, max hit points and turns
	/// left, plus the proxy's attack points and hit points; other fields are not covered.
	/// </summary>
	protected void OnChecksumable(Checksumable checker){
		checker.Check(_state.hitPoints);
		checker.Check(_state.maxHitPoints);
		checker.Check(_state.turnsLeft);
		checker.Check(_proxy.attackPoints);
		checker.Check(_proxy.hitPoints);
	}

	/// <summary>
	/// Caches the child transforms "Status", "Base/Target" and "Base/Mouth". The target collider is
	/// disabled here, and CreateTargetingUI copies its size and center onto the targeting button's
	/// own collider.
	/// </summary>
	protected override bool OnConstruct() {
		base.OnConstruct();
		_expectedDamages = new List<BattleController.DamageInformation>();

		_status = _transform.Find("Status");
		_target = _transform.Find("Base/Target");
		
		if(_target != null) {
			_targetCollider = _target.GetComponent<BoxCollider>();
		}

		if(_targetCollider != null) {
			_targetCollider.enabled = false;
		}

		_mouth = _transform.Find("Base/Mouth");

		// Until FixMotions runs, the serialized motions are played directly.
		_idleMotion = idleMotion;
		_attackMotion = attackMotion;
		_weakMotion = weakMotion;
		_damageMotion = damageMotion;
		_dieMotion = dieMotion;

		IsEnableUITargetting = true;

		// 稼働するUISpriteAnimatorのキャッシュ取得
		_bodyAnimator = this.gameObject.GetComponentInChildren<UISpriteAnimator>();
		if(HasBodyAnimator) {
			// Whenever any body sprite clip stops, idle included, CallBackBodyAnimation restarts
			// idle.
			_bodyAnimator.OnDidStop += CallBackBodyAnimation;
		}

		// Uni2dのキャッシュ取得
		_uni2dAnimation = this.gameObject.GetComponentInChildren<Animation>();

		_enemySkillBuff = new SkillBuffController();

		return true;
	}

	/// <summary>
	/// Unloads all.
	/// </summary>
	/// <param name="destroy">If set to <c>true</c> destroy.</param>
	public override void UnloadAll(bool destroy){
		if(_uiStatus != null) {
			ObjectPool.SafeRecycle(_uiStatus.gameObject);
			_uiStatus = null;
		}

		if(_uiTarget != null) {
			// Unsubscribes before recycling so the pooled targeting object no longer calls back
			// into this controller.
			_uiTarget.onTargeting -= _OnUITargetting;
			ObjectPool.SafeRecycle(_uiTarget.gameObject);
			_uiTarget = null;
		}

		if(_uiShadow != null) {
			UnityEngine.Object.Destroy(_uiShadow);
			_uiShadow = null;
		}

		if(_bundleHandle != null) {
			// The field is cleared before Release, so anything that reads _bundleHandle during the
			// release already sees null.
			AssetBundleHandle tmpHandle = _bundleHandle;
			_bundleHandle = null;
			tmpHandle.Release();
		}

		if(_checksumable != null){
			QuestController.Instance.ChecksumableManager.Remove(_checksumable);
			_checksumable = null;
		}

		_proxy = null;

		base.UnloadAll(destroy);
	}

	/// <summary>
	/// Die calls this just before playing the die motion, so the other motions are stopped first.
	/// </summary>
	protected override void KillTweens() {
		base.KillTweens();

		_idleMotion.Kill();
		_attackMotion.Kill();
		_damageMotion.Kill();
		_dieMotion.Kill();
	}
	
	/// <summary>
	/// Creates the Checksumable once and registers it with the quest controller; UpdateCheckSum
	/// then records the current values. The TurnsLeft setter, InflictDamage, ReplaceHitPoint and
	/// RecoverDamage all dereference _checksumable, so this must run before them.
	/// </summary>
	public override void InitializeState(BattleController battle) {
		if(_checksumable == null){
			_checksumable = new Checksumable(OnChecksumable, this.name);
			QuestController.Instance.ChecksumableManager.Add(_checksumable);
		}
		_checksumable.UpdateCheckSum();
	}

	protected override void CreateShadowSprite(BattleController battle) {	
		string shadowName = this.gameObject.name + "Shadow";
		_uiShadow = battle.UI.CreateUnitShadow(shadowName, "shadow", _shadow);
	}

	/// <summary>
	/// The status prefab is parented under the cached "Status" transform. It starts with the proxy
	/// weapon type and the current HP ratio and turns, and stays hidden for a dying enemy.
	/// </summary>
	public void CreateStatusUI(BattleController battle, GameObject prefab) {
		// HPや状態異常のマーカーは装飾搭を特に設けない場合、
		// 敵キャラに対して以下のパスで参照して操作する
		// WaveXXPrefab/[EnemyGameObjectName]/Status

		string statusName = this.gameObject.name + "Status";
		GameObject status = battle.UI.InstantiateStatus(prefab, statusName, _status);
		_uiStatus = status.GetComponent<UIEnemyStatus>();

		// ゲームデータ情報
		_uiStatus.weaponType = Proxy.weaponType;
		UpdateStateUI();

		_uiStatus.Reset();
		_uiStatus.SetStatusIcon(null);

		if(_isDying) {
			_uiStatus.gameObject.SetActiveDownwards(false);
		}
	}

	/// <summary>
	/// Test variant of CreateStatusUI that uses weapon type 1 and shows 999 turns instead of proxy
	/// values.
	/// </summary>
	public void TestCharacter_CreateStatusUI(BattleController battle, GameObject prefab) {
		// HPや状態異常のマーカーは装飾搭を特に設けない場合、
		// 敵キャラグラフィックオブジェクトに対して以下のパスで参照して操作する
		// Base/[EnemyGameObjectName]/Status

		string statusName = this.gameObject.name + "Status";
		GameObject status = battle.UI.InstantiateStatus(prefab, statusName, _status);
		_uiStatus = status.GetComponent<UIEnemyStatus>();
		_uiStatus.weaponType = 1;
		UpdateStateUI();

		_uiStatus.Reset();
		_uiStatus.SetStatusIcon(null);
		_uiStatus.TurnsLeft = 999;

		if(_isDying) {
			_uiStatus.gameObject.SetActiveDownwards(false);
		}
	}


	public void CreateTargetingUI(BattleController battle, GameObject prefab) {
		string targetName = this.gameObject.name + "Target";

		// With a target collider, the UI goes under _base, its button copies the target's position
		// and scale, and its collider copies the size and center. Without one, the UI goes under
		// the status transform with its default layout.
		if(_targetCollider != null) {
			GameObject targetUiObject = battle.UI.InstantiateStatus(prefab, targetName, _base);
			_uiTarget = targetUiObject.GetComponent<UIEnemyTargeting>();
			_uiTarget.buttonTarget.transform.localPosition = _target.localPosition;
			_uiTarget.buttonTarget.transform.localScale = _target.localScale;

			//座標調整
			BoxCollider uiTargetCollider = _uiTarget.buttonTarget.GetComponent<BoxCollider>();
			uiTargetCollider.size = _targetCollider.size;
			uiTargetCollider.center = _targetCollider.center;
			_uiTarget.uiTargetRoot.localPosition = _target.localPosition;
		} else {
			GameObject targetUiObject = battle.UI.InstantiateStatus(prefab, targetName, _status);
			_uiTarget = targetUiObject.GetComponent<UIEnemyTargeting>();
		}
		
		// Either way, the targeting UI starts hidden and unclickable, and taps are routed to
		// _OnUITargetting.
		_uiTarget.View = false;
		_uiTarget.Button = false;
		_uiTarget.onTargeting += _OnUITargetting;
	}


	/// <summary>
	/// Chooses the balloon anchor: the mouth transform first, then the target transform offset by
	/// half the scaled collider size, then the enemy itself. For example, target scale x 2 and
	/// collider width 100 give an x offset of 100.
	/// </summary>
	public void CreateSpeechBalloon(BattleController battle, MasterQuestDialogLineData targetLine, Action onComplete) {
		//　敵のBase最下部に口のオブジェクトが設置されている場合、
		// マスターから吹き出し元を指定する値は該当値に設定する
		// 上記が設定されていない場合は、攻撃ターゲットの左端からの距離で決める
		// それすらない場合は、敵の座標を基準に吹き出す
		Transform targetTransform = null;
		Vector3 targetPos = Vector3.zero;
		if(_mouth != null) {
			targetTransform = _mouth;
		} else if(_target != null && _targetCollider != null) {
			targetTransform = _target;
			float targetBoxColliderWidthHalf = (_target.localScale.x * _targetCollider.size.x) / 2.0f;
			float targetBoxColliderHeightHalf = (_target.localScale.y * _targetCollider.size.y) / 2.0f;
			targetPos = new Vector3(targetBoxColliderWidthHalf, targetBoxColliderHeightHalf, 0.0f);
		} else {
			// Mouth & Target非設定オブジェクトだった場合、
			targetTransform = transform;
		}

		float duration = 0;
		// Duration is in milliseconds; 1500 becomes 1.5 seconds. Values below 1 leave it at 0.
		if(targetLine.duration >= 1) {
			duration = (float)targetLine.duration / 1000.0f;
		}

		battle.UI.ShowSpeechBalloon(targetLine.actor.type, (string)targetLine.line, duration, targetTransform, targetPos, onComplete);
	}


	/// <summary>
	/// 攻撃命中時の表示更新
	/// </summary>
	public void UpdateStateUI() {
		// Both operands are cast to float before dividing; for example, 300 out of 1200 hit points
		// gives 0.25.
		float v = (float)_state.hitPoints / (float)_state.maxHitPoints;
		_uiStatus.HitPointsAmount = v;
		_uiStatus.TurnsLeft = _state.turnsLeft;

		List<EnemySkillStatusIconType> iconTypes = _enemySkillBuff.GetSkillStatusIconTypes();
		_uiStatus.SetStatusIcon(iconTypes);
	}

	public void UpdateBuffState() {
		
	}

	protected void _OnUITargetting(){
		// Forwards the tap only when a handler is subscribed and both this enemy's flag and the
		// quest-wide flag allow targeting. In multiplayer it also requires the local player's
		// turn.
		if(OnUITargetting != null && IsEnableUITargetting && QuestController.Instance.IsEnableUITargetting) {
			QuestController controller = QuestController.Instance;
			if(controller.IsMultiplayer) {
				if(controller.gameRoomManager.IsMyTurn) {
					OnUITargetting(this);
				}
			} else {
				OnUITargetting(this);
			}
		}
	}

	public void FixMotions(EnemiesController enemies) {
		Transform base_ = this._transform;

		//やられモーションの登録が無い場合は攻撃をうけたモーションに割り当てる
		if(string.IsNullOrEmpty(weakMotionPattern)) {
			weakMotionPattern = damageMotionPattern;
		}

		// Each motion is rebuilt by the shared EnemiesController and bound to this enemy's
		// transform.
		_idleMotion = enemies.FixMotion(idleMotion, idleMotionPattern, base_);
		_attackMotion = enemies.FixMotion(attackMotion, attackMotionPattern, base_);
		_damageMotion = enemies.FixMotion(damageMotion, damageMotionPattern, base_);
		_weakMotion = enemies.FixMotion(weakMotion, weakMotionPattern, base_);
		_dieMotion = enemies.FixMotion(dieMotion, dieMotionPattern, base_);
	}

	public override void StayIdle() {
		base.StayIdle();
		// Each of the two animation calls does nothing when this enemy lacks that animation system
		// or the clip.
		PlayBodyAnimation("idle", true);
		PlayUni2dAnimation("idle");
	}

	public void UpdatePreviousHitPoints() {
		_state.previousHitPoints = _state.hitPoints;
	}

	/// <summary>
	/// Resets the countdown to proxy.turnsRequired. This requires the status UI to exist.
	/// </summary>
	public void RecoveryTurn() {
		TurnsLeft = _proxy.turnsRequired;
		_uiStatus.TurnLeftAnimation();
	}
	
	/// <summary>
	/// Counts down one turn. With turnsLeft at 3 it becomes 2 and returns true; at 1 or 0 it
	/// becomes 0 and returns false, meaning the action turn has arrived.
	/// </summary>
	public bool StepTurn() {
		if(_state.turnsLeft <= 1) {
			TurnsLeft = 0;
			_uiStatus.TurnLeftAnimation();
			return false;
		}

		--TurnsLeft;
		_uiStatus.TurnLeftAnimation();
		return true;
	}

	public bool IsActionTurn {
		get {
			// turnsLeft is unsigned, so this test is true only at exactly 0.
			if(_state.turnsLeft <= 0) {
				return true;
			}
			return false;
		}
	}

	public void ResetDamageIndex() {
		_damageIndex = 0;
	}

	public void Attack(EnemiesController enemies, Holoville.HOTween.Core.TweenDelegate.TweenCallback damage, Holoville.HOTween.Core.TweenDelegate.TweenCallback complete) {
		HOTMotionSeq.OnEventHandler del = null;
		bool damaged = false;

		// Enemies with a body sprite animator run up and attack through RunToAttack. All others
		// play attack1 on the sprite and Uni2d animations and drive the attack motion here.
		if(HasBodyAnimator) {
			RunToAttack(enemies, 1.0f, damage, complete);
		}else {
			PlayBodyAnimation("attack1", true);

			PlayUni2dAnimation("attack1");

			// Calls damage exactly once, on the "damage" event or, if the motion completes without
			// one, just before complete. On completion the handler removes itself so repeated
			// attacks do not stack handlers.
			del = delegate(string parameter) {
				if(parameter == "damage") {
					if(!damaged) {
						damaged = true;
						damage();
					}
				}
				else if(parameter == "complete") {
					_attackMotion.OnDidStart -= del;
					_attackMotion.OnDidComplete -= del;
					del = null;

					if(!damaged) {
						damaged = true;
						damage();
					}

					complete();
				}
			};

			_attackMotion.OnDidStart += del;
			_attackMotion.OnDidComplete += del;
			_attackMotion.Play();
		}
	}

	public void PlayAttackSpriteAnimation() {
		PlayBodyAnimation("attack1", true);

		PlayUni2dAnimation("attack1");
	}

	/// <summary>
	/// 攻撃始動まで遅延させるメソッド、
	/// ①まずこのメソッドによって遅延介入して
	/// ②Attackメソッドを呼び出す
	/// </summary>
	/// <returns>The delayed.</returns>
	/// <param name="enemies">Enemies.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="damage">Damage.</param>
	/// <param name="complete">Complete.</param>
	public IEnumerator AttackDelayed(EnemiesController enemies, float delay, Holoville.HOTween.Core.TweenDelegate.TweenCallback damage, Holoville.HOTween.Core.TweenDelegate.TweenCallback complete) {
		// A zero or negative delay still waits until the end of the current frame before
		// attacking. The method must be run with StartCoroutine.
		if(delay <= 0.0f){
			yield return new WaitForEndOfFrame();
		}else{
			yield return new WaitForSeconds(delay);
		}
		this.Attack(enemies, damage, complete);
	}

	/// <summary>
	/// With no combined buff, the damage is unchanged. Invincibility returns 0, and a critical hit
	/// skips reduction. Otherwise the multiplier is chosen by the attacker's weapon code 1 to 4;
	/// any other code, or a multiplier of 0 or below, leaves the damage unchanged.
	/// </summary>
	public uint CalculateActualDefenseDamage(uint damagePoints, uint attackerWeapon, bool isCritical) {
		SkillBuffData skillData = _enemySkillBuff.GetCombineSkillBuff();

		if(skillData == null) {
			return damagePoints;
		}

		if(skillData.isInvincible) {
			// WEAKの影響も受けない
			return 0;
		}

		// クリティカルは補正無視
		if(isCritical) {
			return damagePoints;
		}

		// 武器タイプ毎に補正値をかける
		float correct = 0;
		switch(attackerWeapon){
			case 2:
				correct = skillData.damageReductionBit;
				break;
			case 1:
				correct = skillData.damageReductionGun;
				break;
			case 4:
				correct = skillData.damageReductionShield;
				break;
			case 3:
				correct = skillData.damageReductionSword;
				break;
		}

		if(correct <= 0) {
			return damagePoints;
		}

		// For example, 1000 damage with a multiplier of 0.3 gives 300. With a multiplier of 1.5
		// the product is 1500, which is not below 1000, so the result is 1. A product that
		// truncates to 0 also becomes 1.
		uint actualDamagePoints = (uint)((float)damagePoints * correct);

		if(actualDamagePoints >= damagePoints) {
			damagePoints = 1;
		} else {
			damagePoints = actualDamagePoints;
		}

		if(damagePoints == 0) {
			damagePoints = 1;
		}

		return damagePoints;
	}
	
	public void InflictDamage(uint hitPoints) {
		_checksumable.CheckSum();

		// Clamps at zero instead of underflowing the unsigned value: 500 hit points taking 800
		// damage become 0.
		if(hitPoints >= _state.hitPoints) {
			_state.hitPoints = 0;
		} else {
			_state.hitPoints -= hitPoints;
		}

		_checksumable.UpdateCheckSum();
	}
	
	/// <summary>
	/// Sets the value as given, without clamping to maxHitPoints.
	/// </summary>
	public void ReplaceHitPoint(uint afterHP) {
		_checksumable.CheckSum();
		
		_state.hitPoints = afterHP;

		_checksumable.UpdateCheckSum();
	}
	
	public void RecoverDamage(uint hitPoints) {
		_checksumable.CheckSum();

		// Compares against the missing hit points so the sum can neither pass max nor overflow.
		// For example, max 1000, current 900, heal 250: 250 is at least 100, so the result is
		// 1000.
		if(hitPoints >= (_state.maxHitPoints - _state.hitPoints)) {
			_state.hitPoints = _state.maxHitPoints;
		} else {
			_state.hitPoints += hitPoints;
		}

		_checksumable.UpdateCheckSum();
	}

	public AnimatedHitPointsLabel CreateDamageHitPoints(BattleController battle) {
		// HPを減らした数字を表示するUI
		// プレハブのInstantiate後、
		// ①敵のBase下にある(BODY/AIM)の座標を加算
		// ②敵ごとのデフォルト位置を加算する
		// ③同じオブジェクトに異なるダメージが重なることを防ぎ、全員のダメージが被らない
		// ダメージ表記のもともとのデフォルトポジション

		var defaultDamageMarkerPositions = battle.Enemies.hitPointsPos;
		// Cycles through the shared offsets. With 3 offsets and _damageIndex 4, entry 1 is used.
		Vector2 defaultDamageMarkerPos = defaultDamageMarkerPositions[_damageIndex % defaultDamageMarkerPositions.Length];

		Vector2 origin = _transform.localPosition;
		
		// 1.調整基準点の取得
		origin.y += (BodyAimPos.y - BodyPos.y);

		// 2.該当敵ごと固有のに調整要素の加算
		origin += defaultDamageMarkerPos;

		_damageIndex++;
		return battle.UI.InstantiateHitPoints(origin);
	}

	public void ShowWeakAndReduce(WeakAndReduce.ANIMATION_TYPE anim_type, BattleController battle) {
		Vector2[] defaultPos = battle.Enemies.hitPointsPos;
		Vector2 defaultAdjustPos = _transform.localPosition;

		// Anchors the label at the local position plus the body atlas sprite's full inner width
		// and 95 percent of its inner height.
		Vector2 spriteSize3 = new Vector2(this._bodySprite.GetAtlasSprite().inner.width * 1.0f,
											 this._bodySprite.GetAtlasSprite().inner.height * 0.95f);
		defaultAdjustPos += spriteSize3;

		battle.UI.ShowWeakAndReduce(anim_type, defaultAdjustPos);
	}

	public void OnDamaged(BattleController battle, AllyController ally, WeaponController weapon, BattleController.DamageInformation dmgInfo, Holoville.HOTween.Core.TweenDelegate.TweenCallback complete) {
		IEnumerable<uint> keyEnumerable = _enemySkillBuff.GetSkillTypes();
		
		bool isInvincible = false;
		// Invincibility is read once. It is passed to the weapon effect and also blocks the hurt
		// motions below.
		SkillBuffData skillData = _enemySkillBuff.GetCombineSkillBuff();
		if(skillData != null && skillData.isInvincible) {
			isInvincible = true;
		}
		
		if(keyEnumerable != null) {
			// Every skill type in the buff controller gets its passive reaction to the hit; types
			// without a factory action are skipped.
			foreach(uint key in keyEnumerable) {
				var skillAction = CreateEnemyPassiveSkillAction(key);
				if(skillAction == null) {
					continue;
				}
				skillAction.OnDamage(this, ally, dmgInfo, battle, null);
			}
		}
		
		// 演出管理
		if(weapon != null) {
			// 演出の終了管理/
			_damageEffectWeapons.Add(weapon);

			
			// When this weapon's effect ends, it is marked finished and the death check coroutine
			// starts. complete is reached only through this path, so with no weapon it is not
			// called here.
			Holoville.HOTween.Core.TweenDelegate.TweenCallback onCompleteDamageEffect = ()=>{
				weapon.IsEndDamageEffect = true;
				this.StartCoroutine( this.completeEffectForEnemyDamage(battle, dmgInfo, complete) );
			};
			
			// OnDamageEffectメソッドは内部Tween処理でサブエフェクトによって、
			// 複雑化しやすいためコルーチン内で、Sequence、Delayを管理する
			StartCoroutine( weapon.OnDamageEffect(battle, this, ally, dmgInfo, this.BodyAimPos, isInvincible, onCompleteDamageEffect) );
		}
		
		// 予測ダメージを減らす
		if(dmgInfo.attackCount == dmgInfo.damageCount) {
			_expectedDamages.Remove(dmgInfo);
		}
		
		UpdateStateUI();

		// BODYがダメージの演出を受けたモーション
		// やられていない状態でHP減少かつ、非無敵状態時のみやられモーション
		// Sprite
		if(_state.hitPoints > 0 && !isInvincible) {
			// A high affinity hit plays the weak motion and anything else plays the damage motion.
			// Neither plays once hit points reach zero.
			if(dmgInfo.attckerAffinity == WeaponAffinity.High) {
				_weakMotion.Play();
			} else {
				_damageMotion.Play();
			}
			
			PlayBodyAnimation("damage", true);
			
			PlayUni2dAnimation("damage");
		}

		// デフェクト演出終了を待って死亡状態に移行する
	}

	private IEnumerator completeEffectForEnemyDamage(BattleController battle, BattleController.DamageInformation dmgInfo, Holoville.HOTween.Core.TweenDelegate.TweenCallback complete) {

		// Checks once per frame until every tracked weapon effect has ended or five seconds have
		// built up, then moves on either way.
		float timeout = 0;
		// 敵が死亡した理由に入る時にデフェクト演出の討滅を確認する
		while(IsEndDamageEffect() == false) {
			timeout += Time.deltaTime;
			
			// 撃破演出管理
			// 8並列故に、宛先がバグればTimeOut扱い
			float DamageEffectTimeOut = 5.0f;
			
			if(timeout >= DamageEffectTimeOut){
				break;
			}

			yield return null;
		}

		// 死亡した場合に第三者に通知するメソッドを用意 +  残りのダメージが無い場合に敵を終了させる
		if(_state.hitPoints <= 0 && _expectedDamages.Count == 0 && _isDying == false) {

			ReleaseDamageEffectController();

			StartCoroutine(Die());
			// 死亡したエネミー名とコンボ回数、致命傷か否かの伝達、
			// 現ウェーブ残存エネミー数、現在進行コンボ回数、総コンボ回数をベースにしたインセン数。
			BattleEventNotifier.Instance.OnDefeatEnemy( dmgInfo.enemy.Proxy.enemyId, dmgInfo.isCritical, dmgInfo.isSkillAttack, battle.IsLastAttack );
		}

		// 次ダメージの着弾先がいる場合は次の死亡演出へと遷移する
		if(complete != null) {
			complete();
		}

		yield return null;
	}


	private bool IsEndDamageEffect() {
		// An empty list counts as all finished.
		bool isEndAll = true;

		for(int i = 0; i < _damageEffectWeapons.Count; i++) {
			if(!_damageEffectWeapons[i].IsEndDamageEffect) {
				isEndAll = false;
				break;
			}
		}

		return isEndAll;
	}

	private void ReleaseDamageEffectController() {
		// Starts a new empty list so finished weapons are no longer waited on.
		_damageEffectWeapons = new List<WeaponController>();
	}
	
	public void TestCharacter_InitializeDamageEffectController() {
		_damageEffectWeapons = new List<WeaponController>();
	}

	/// <summary>
	/// Runs the same passive skill dispatch as OnDamaged for a player skill, with no effects,
	/// motions or UI updates.
	/// </summary>
	public void OnSkillSuffer(BattleController battle, AllyController ally, WeaponController weapon, BattleController.DamageInformation dmgInfo, uint playerSkillType) {
		IEnumerable<uint> keyEnumerable = _enemySkillBuff.GetSkillTypes();
		
		if(keyEnumerable != null) {
			foreach(uint key in keyEnumerable) {
				var skillAction = CreateEnemyPassiveSkillAction(key);
				if(skillAction == null) {
					continue;
				}
				skillAction.OnSkillSuffer(this, ally, dmgInfo, battle, playerSkillType, null);
			}
		}
	}

	/// <summary>
	/// オブジェクトの視認可否を管理するユーティリティメソッド。
	/// 反映サイクルの設定を間違えた場合には残留してしまう。
	/// GameObject設定はデフォルトの1フレーム間反映では動作上の不具合が出るケースがあり、
	/// そのケースで2フレーム反映に反映サイクルを変更したが問題が多かったため見送る。
	/// </summary>
	/// <param name="flag">If set to <c>true</c> flag.</param>
	public void GameObjectActive(bool flag) {
		// Toggles the enemy together with its shadow, status and targeting UI, each only if it
		// exists.
		this.gameObject.SetActiveDownwards(flag);

		if(_uiShadow != null) {
			_uiShadow.SetActiveDownwards(flag);
		}
		
		if(_uiStatus != null) {
			_uiStatus.gameObject.SetActiveDownwards(flag);
		}
		
		if(_uiTarget != null) {
			_uiTarget.gameObject.SetActiveDownwards(flag);
		}
	}

	protected IEnumerator Die() {
		// Re-entry exits at once, so a second death trigger is ignored.
		if(_isDying) {
			yield break;
		}
		
		_isDying = true;
		_uiStatus.gameObject.SetActiveDownwards(false);
		_uiTarget.gameObject.SetActiveDownwards(false);

		if(dieDelayHandler != null) {
			// Only a positive delay waits; zero, a negative value or no handler continues
			// immediately.
			float delay = dieDelayHandler(this);
			if(delay > 0.0f) {
				yield return new WaitForSeconds(delay);
			}
		}
		
		if(OnWillDie != null) {
			OnWillDie(this);
		}
		
		HOTMotionSeq.OnEventHandler del = null;
		// A one-shot handler: when the die motion completes it unsubscribes and hides the enemy
		// and its shadow.
		del = delegate(string parameter) {
			if(parameter == "complete") {
				_dieMotion.OnDidStart -= del;
				_dieMotion.OnDidComplete -= del;
				del = null;
				this.gameObject.SetActiveDownwards(false);
				_uiShadow.SetActiveDownwards(false);
			}
		};
		
		_dieMotion.OnDidStart += del;
		_dieMotion.OnDidComplete += del;
		
		// KillTweens also stops any earlier run of the die motion before it is played again.
		KillTweens();
		_dieMotion.Play();
	}

	/// <summary>
	/// 敵が攻撃を受けた場合に属性を計算する
	/// </summary>
	/// <returns>属性参照結果</returns>
	/// <param name="attackerWeaponType">攻撃者の所持武器属性</param>
	public WeaponAffinity CompareAttackerWeaponAffinity(uint attackerWeaponType){
		// A weakness granted by a buff wins outright; otherwise the result comes from comparing
		// the attacker's weapon type with this enemy's.
		WeaponAffinity result = _buff.CompareWeakAffinity(attackerWeaponType);
		if(result == WeaponAffinity.High){
			return WeaponAffinity.High;
		}

		result = BattleUtils.CompareAttackerWeaponAffinity(attackerWeaponType, this.weaponType);
		return result;
	}

	public void InstantiateSkillEffectParticle(string resourceId, Vector3 pos) {
		GameObject effectPrefab = null;

		// An unknown resource id is ignored. The prefab table is filled by FixSkillEffect.
		if(!_enemySkillEffectPrefabs.TryGetValue(resourceId, out effectPrefab)){
			return;
		}

		string name = resourceId;
		ParticleController particle = BattleUIController.InstantiateParticle("enemySkill" + name, effectPrefab);

		// チーム単位でのZファイティングを防ぐ
		pos.z = particle.transform.position.z;

		particle.transform.localPosition = pos;
		particle.gameObject.SetActiveDownwards(true);
	}

	protected void InitializeEnemySkill(EnemiesController enemies) {
		SG2.IMasterEnemyParamLevelSkillDataMap skillIdMap = Proxy.skills;
		if(skillIdMap == null || skillIdMap.Count == 0) {
			return;
		}
		
		List<IEnemySkill> enemySkills = new List<IEnemySkill>(skillIdMap.Count);
		Dictionary<uint, String[]> enemySkillEffects = new Dictionary<uint, string[]>();
		List<string> loadEffects = new List<string>();

		// When an effect setting exists but its group or paths are unusable, the skill is dropped
		// entirely. When no setting exists at all, the skill is kept without effects.
		foreach(uint skillId in skillIdMap.Keys) {
			uint weight = skillIdMap[skillId].weight;
			
			IEnemySkill enemySkill = EnemySkillFactory.CreateSkill(skillId, weight);
			if(enemySkill == null) {
				Dbg.Warning("EnemyController#InitializeEnemySkill create IEnemySkill fail. " + Proxy.enemyId + " " + skillId);
				continue;
			}
			
			uint skillType = enemySkill.SkillType;

			EnemySkillEffectSetting effectSetting = GetSkillEffectSetting(skillType, enemies);
			if(effectSetting != null) {
				string effectGroupId = effectSetting.effectGroupId;
				if(string.IsNullOrEmpty(effectGroupId)) {
					Dbg.Warning("EnemyController#InitializeEnemySkill not found effectGroupId. " + Proxy.enemyId + " " + skillId + " " + skillType);
					continue;
				}
				
				EnemySkillEffectGroup effectGroup = GetSkillEffectGroup(effectGroupId, enemies);
				if(effectGroup == null || effectGroup.effectPath == null || effectGroup.effectPath.path.Length == 0) {
					Dbg.Warning("EnemyController#InitializeEnemySkill not found effectGroup. " + Proxy.enemyId + " " + skillId + " " + skillType + " " + effectGroupId);
					continue;
				}
				
				List<string> effects = new List<string>(effectGroup.effectPath.path.Length);
				
				foreach(string effect in effectGroup.effectPath.path) {
					if(effect == null) {
						Dbg.Warning("EnemyController#InitializeEnemySkill not found effectPath. " + Proxy.enemyId + " " + skillId + " " + skillType + " " + effectGroupId);
						continue;
					}
					
					// Paths are trimmed, and blank ones are skipped with a warning.
					string name = effect.Trim();
					if(string.IsNullOrEmpty(name)) {
						Dbg.Warning("EnemyController#InitializeEnemySkill not found effectPath value. " + Proxy.enemyId + " " + skillId + " " + skillType + " " + effectGroupId);
					} else {
						effects.Add(name);
						loadEffects.Add(name);
					}
				}
				
				if(effects.Count == 0) {
					Dbg.Warning("EnemyController#InitializeEnemySkill not found effectPath values. " + Proxy.enemyId + " " + skillId + " " + skillType + " " + effectGroupId);
					continue;
				}
				
				enemySkillEffects[skillType] = effects.ToArray();
			} else {
				Dbg.Warning("EnemyController#InitializeEnemySkill not found effectSetting. " + Proxy.enemyId + " " + skillId + " " + skillType);
			}
			
			enemySkills.Add(enemySkill);
		}
		
		if(enemySkills.Count == 0) {
			Dbg.Warning("EnemyController#InitializeEnemySkill fail create skill. " + Proxy.enemyId);
		} else {
			// Sorts by weight, highest first. The uint subtraction wraps, but the int cast turns
			// 10 - 30 back into -20.
			enemySkills.Sort(delegate(IEnemySkill a, IEnemySkill b) {
				return (int)(b.Weight - a.Weight);
			});
		}
		
		_enemySkills = enemySkills;
		_enemySkillEffects = enemySkillEffects;
		_loadEffects = loadEffects;
	}

	/// <summary>
	/// Resolves one motion per skill type; skill ids that share a type keep the last one. Each
	/// sequence is bound to this enemy's transform, and PlaySkillMotion reads the result.
	/// </summary>
	public void FixSkillMotion(EnemiesController enemies) {
		SG2.IMasterEnemyParamLevelSkillDataMap skillIdMap = Proxy.skills;
		if(skillIdMap == null || skillIdMap.Count == 0) {
			return;
		}
		
		Dictionary<uint, HOTMotionSeq> enemySkillMotions = new Dictionary<uint, HOTMotionSeq>();
		
		foreach(uint skillId in skillIdMap.Keys) {
			SG2.IMasterEnemySkillMetaData masterEnemySkill = EnemySkillUtils.GetEnemySkillMeta(skillId);
			if(masterEnemySkill == null) {
				continue;
			}
			
			uint skillType = masterEnemySkill.skillType;
			
			EnemySkillMotionSetting setting = GetSkillMotionSetting(skillType, enemies);
			if(setting == null) {
				Dbg.Warning("EnemyController#FixSkillMotion not found motionSetting. " + Proxy.enemyId + " " + skillId + " " + skillType);
				continue;
			}
			
			string motionId = setting.motionId;
			// Enemies with a body sprite animator always use the shared human pose, whatever the
			// setting's motion id.
			if(IsHuman) {
				//人間系のブキ攻撃モーション
				motionId = "human_skill_pose";
			}
			if(string.IsNullOrEmpty(motionId)) {
				Dbg.Warning("EnemyController#FixSkillMotion not found motionId. " + Proxy.enemyId + " " + skillId + " " + skillType + " " + motionId);
				continue;
			}
			
			HOTMotionSeqPattern motionPattern = GetSkillMotionPattern(motionId, enemies);
			if(motionPattern == null || motionPattern.motion == null) {
				Dbg.Warning("EnemyController#FixSkillMotion not found skill motion. " + Proxy.enemyId + " " + skillId + " " + skillType + " " + motionId);
				continue;
			}
			
			enemySkillMotions[skillType] = new HOTMotionSeq(motionPattern.motion, _transform);
		}
		
		_enemySkillMotions = enemySkillMotions;
	}

	/// <summary>
	/// Maps each effect name to the prefab that EnemiesController supplies. Repeated names collapse
	/// into one key.
	/// </summary>
	public void FixSkillEffect(EnemiesController enemies) {
		if(_loadEffects == null || _loadEffects.Count == 0) {
			return;
		}
		
		Dictionary<string, GameObject> skillEffectPrefabs = new Dictionary<string, GameObject>();
		
		_loadEffects.ForEach((effect) => {
			if(!string.IsNullOrEmpty(effect)) {
				skillEffectPrefabs[effect] = enemies.GetEffectPrefabByName(effect);
			}
		});
		
		_enemySkillEffectPrefabs = skillEffectPrefabs;
	}

	/// <summary>
	/// スキル固有のエフェクト取得
	/// </summary>
	/// <returns>The skill effects.</returns>
	/// <param name="skillType">Skill type.</param>
	public String[] GetSkillEffects(uint skillType) {
		// Returns null before InitializeEnemySkill has run or when the type has no effects.
		if(_enemySkillEffects == null) {
			return null;
		}

		String[] effects = null;
		_enemySkillEffects.TryGetValue(skillType, out effects);
		return effects;
	}

	public HOTMotionSeq GetSkillMotion(uint skillType) {
		if(_enemySkillMotions == null) {
			return null;
		}

		HOTMotionSeq motionSeq = null;
		_enemySkillMotions.TryGetValue(skillType, out motionSeq);
		return motionSeq;
	}

	public String[] GetLoadEffects() {
		if(_loadEffects == null) {
			return null;
		}
		
		// Returns a new array each call, so callers cannot change the list.
		return _loadEffects.ToArray();
	}

	public bool PlaySkillMotion(uint skillType, HOTMotionSeq.OnEventHandler onDidStart, HOTMotionSeq.OnEventHandler onDidComplete) {
		var motionSeq = GetSkillMotion(skillType);
		// Without a motion for the type it returns false and plays no sprite or Uni2d animation
		// either.
		if(motionSeq == null) {
			Dbg.Warning("EnemyController#PlaySkillMotion not found motion. " + Proxy.enemyId + " " + skillType);
			return false;
		}

		HOTMotionSeq.OnEventHandler wrappOnDidStart = null;
		// The wrappers let either caller callback be null. The completion wrapper unsubscribes
		// both so handlers do not build up across plays.
		wrappOnDidStart = delegate(string parameter) {
			if(onDidStart != null) {
				onDidStart(parameter);
			}
		};

		HOTMotionSeq.OnEventHandler wrappOnDidComplete = null;
		wrappOnDidComplete = delegate(string parameter) {
			motionSeq.OnDidStart -= wrappOnDidStart;
			motionSeq.OnDidComplete -= wrappOnDidComplete;

			if(onDidComplete != null) {
				onDidComplete(parameter);
			}
		};

		motionSeq.OnDidStart += wrappOnDidStart;
		motionSeq.OnDidComplete += wrappOnDidComplete;
		motionSeq.Play();
		
		PlayBodyAnimation("skill_attack", true);

		PlayUni2dAnimation("skill");
		return true;
	}

	/// <summary>
	/// スキルタイプごとのモーションIDを求めるメソッド
	/// </summary>
	/// <returns>The skill motion setting.</returns>
	/// <param name="skillType">Skill type.</param>
	protected EnemySkillMotionSetting GetSkillMotionSetting(uint skillType, EnemiesController enemies) {
		EnemySkillMotionSetting targetSetting = null;

		// This enemy's own setting is used first, then the shared one; the result is null if
		// neither has it.
		if(_enemySkillMotionSettings != null && _enemySkillMotionSettings.TryGetValue(skillType, out targetSetting)) {
		} else if(enemies != null) {
			targetSetting = enemies.GetSkillMotionSetting(skillType);
		}

		return targetSetting;
	}

	/// <summary>
	/// モーションIDごとのスキルモーションパターンを求めるメソッド
	/// </summary>
	/// <returns>The skill motion pattern.</returns>
	/// <param name="motionId">Motion identifier.</param>
	protected HOTMotionSeqPattern GetSkillMotionPattern(string motionId, EnemiesController enemies) {
		if(string.IsNullOrEmpty(motionId)) {
			return null;
		}

		HOTMotionSeqPattern targetPattern = null;

		// Empty ids return null. Otherwise the lookup uses the same own-then-shared order.
		if(_enemySkillMotionPatterns != null && _enemySkillMotionPatterns.TryGetValue(motionId, out targetPattern)) {
		} else if(enemies != null) {
			targetPattern = enemies.GetSkillMotionPattern(motionId);
		}

		return targetPattern;
	}

	/// <summary>
	/// スキル固有エフェクトを参照する次叙
	/// </summary>
	/// <returns>The skill effect setting.</returns>
	/// <param name="skillType">Skill type.</param>
	protected EnemySkillEffectSetting GetSkillEffectSetting(uint skillType, EnemiesController enemies) {
		EnemySkillEffectSetting targetSetting = null;

		if(_enemySkillEffectSettings != null && _enemySkillEffectSettings.TryGetValue(skillType, out targetSetting)) {
		} else if(enemies != null) {
			targetSetting = enemies.GetSkillEffectSetting(skillType);
		}

		return targetSetting;
	}

	/// <summary>
	/// エフェクトグループIDを参照した場合、スキル固有のエフェクトを求める次叙
	/// </summary>
	/// <returns>The skill effect group.</returns>
	/// <param name="groupId">Group identifier.</param>
	protected EnemySkillEffectGroup GetSkillEffectGroup(string groupId, EnemiesController enemies) {
		if(string.IsNullOrEmpty(groupId)) {
			return null;
		}

		EnemySkillEffectGroup targetGroup = null;

		// Same own-then-shared order for effect groups.
		if(_enemySkillEffectGroups != null && _enemySkillEffectGroups.TryGetValue(groupId, out targetGroup)) {
		} else if(enemies != null) {
			targetGroup = enemies.GetSkillEffectGroup(groupId);
		}

		return targetGroup;
	}

	protected IEnemyPassiveSkillAction CreateEnemyPassiveSkillAction(uint skillType) {
		if(_cacheEnemyPassiveSkillAction == null) {
			_cacheEnemyPassiveSkillAction = new Dictionary<uint, IEnemyPassiveSkillAction>();
		}

		IEnemyPassiveSkillAction obj = null;
		if(_cacheEnemyPassiveSkillAction.TryGetValue(skillType, out obj)) {
			return obj;
		}
		obj = EnemyPassiveSkillActionFactory.CreateSkill(skillType);
		if(obj == null) {
			return null;
		}
		_cacheEnemyPassiveSkillAction[skillType] = obj;
		return obj;
	}

	protected void PlayBodyAnimation(string name, bool isRestart) {
		// Does nothing when there is no animator or no clip with that name, so callers can request
		// any name.
		if(!HasBodyAnimator || _bodyAnimator.GetAnimationByName(name) == null) {
			return;
		}
	
		_bodyAnimator.Play(name, isRestart);
	}

	private void HandleOnDidStop(UISpriteAnimator animator) {
	}

	protected void CallBackBodyAnimation(UISpriteAnimator animator) {
		PlayBodyAnimation("idle", true);
	}

	/// <summary>
	/// Does nothing when there is no Uni2d animation or the clip is missing. A non-idle clip
	/// schedules a return to idle after its length.
	/// </summary>
	protected void PlayUni2dAnimation(string name) {
		if(!HasUni2dAnimation || _uni2dAnimation[name] == null) {
			return;
		}

		_uni2dAnimation.Stop();
		_uni2dAnimation.Play(name);

		if(name != "idle") {
			_uni2dAnimationId += 1;
			
			float time = _uni2dAnimation[name].length;
			StartCoroutine(StopUni2dAnimation(time, _uni2dAnimationId));
		}
	}

	protected IEnumerator StopUni2dAnimation(float delayTime, int id) {
		yield return new WaitForSeconds(delayTime);

		// Example: attack1 starts with id 5, and damage starts as id 6 before attack1 ends. When
		// attack1's timer fires it sees 5, not 6, and leaves damage playing.
		if(((int)id) == _uni2dAnimationId) {
			PlayUni2dAnimation("idle");
		}
	}

	public void RunToAttack(EnemiesController enemies, float timeBased, Holoville.HOTween.Core.TweenDelegate.TweenCallback damage, Holoville.HOTween.Core.TweenDelegate.TweenCallback complete) {
		// Moves linearly to the front of the allies over 0.2 seconds while playing "run". When the
		// move finishes, the attack motion and the attack1 sprite clip start.
		Vector2 pos = enemies.GetAttackMotionPlayPosition(EnemyAttackPositionType.AlliesFrontNear);

		TweenParms parms = new TweenParms();
		parms.Ease(Holoville.HOTween.EaseType.Linear);

		string animationName = "run";

		Holoville.HOTween.Core.TweenDelegate.TweenCallback complete_or_damage = delegate{
			HOTMotionSeq.OnEventHandler del = null;
			
			// 攻撃演出開始宣言
			del = delegate(string parameter) {
				// Here damage is called on every "damage" event. On "complete" the handler
				// detaches and BackToIdle moves the enemy home before complete runs.
				if(parameter == "damage") {
					damage();
				}
				else if(parameter == "complete") {
					_attackMotion.OnDidStart -= del;
					_attackMotion.OnDidComplete -= del;
					
					// セットで攻撃演出を解除して元の状態に戻す
					BackToIdle(complete);
				}
			};

			// HOTMotionの開始パターンを利用して予めデリゲートを適応しておく
			_attackMotion.OnDidStart += del;
			_attackMotion.OnDidComplete += del;
			_attackMotion.Play();
			
			//Spriteアニメーションを再生する。
			_bodyAnimator.Play("attack1", true);
		};

		MoveTo(animationName, pos, 0.2f, string.Empty, null, complete_or_damage, parms);
	}

	public void MoveTo(string startAnimation, Vector2 pos, float duration, string endAnimation = null, Holoville.HOTween.Core.TweenDelegate.TweenCallback damage = null, Holoville.HOTween.Core.TweenDelegate.TweenCallback complete = null, Holoville.HOTween.TweenParms parms = null) {
		// complete is attached to the move tween itself. The start animation plays without
		// restarting a clip that is already running.
		Sequence seq = new Sequence();
		seq.Append(CreateMoveTo(pos, duration, complete, parms));
		
		if(!string.IsNullOrEmpty(startAnimation)) {
			// BODY/BODY/あるのが前提
			PlayBodyAnimation(startAnimation, false);
		}
		
		// Kills any previous move first, so only one movement sequence runs at a time.
		HOTweenUtils.Kill(ref _moveToSeq);
		_moveToSeq = seq;
		_moveToSeq.Play();
	}

	protected void SetAfterRunToAttackEvent(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete) {
		// Without a body animator it only logs the enemy id and returns.
		if(!HasBodyAnimator) {
			Debug.Log(string.Format("[Enemy has not Animator] : id = {0}", Proxy.enemyId));
			return;
		}

		UISpriteAnimator.OnDidStopHandler onDidStopEvent = null;
		// A one-shot stop handler. It runs alongside CallBackBodyAnimation, and when complete is
		// given it walks the enemy back to idle.
		onDidStopEvent = delegate(UISpriteAnimator animator) {
			animator.OnDidStop -= onDidStopEvent;

			if(complete != null) {			
				BackToIdle(complete);
			}
		};

		_bodyAnimator.Play("attack1", true);
		_bodyAnimator.OnDidStop += onDidStopEvent;
	}

	public void BackToIdle(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete) {
		// Returns to the idle position over 0.2 seconds with an ease-out cubic curve, and complete
		// fires when the move ends.
		TweenParms parms = new TweenParms();
		parms.Ease(Holoville.HOTween.EaseType.EaseOutCubic);

		MoveTo(string.Empty, _idlePos, 0.2f, string.Empty, null, complete, parms);
	}

	/// <summary>
	/// Returns a delay in seconds before death plays; Die ignores values of zero or below.
	/// </summary>
	public delegate float DieDelayHandler(EnemyController enemy);
	public delegate void OnDidCreateHandler(EnemyController enemy);
	public delegate void OnWillHandler(EnemyController enemy);
}
