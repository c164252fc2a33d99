/*
 * Runs one quest's sequence of battles: field geometry, moving between battles, turn start, ally
 * and skill plans, enemy counterattacks, win/lose, defeat rewards, and saving state. Initialize
 * must run before Next, because it sets _participation, _state and _turn and measures the field
 * from anchor transforms. A normal turn runs StartTurn, then ExecuteTurn, then
 * OnAlliesDidExecutePlanInit and OnAlliesDidExecutePlan, which leads to a counterattack and the
 * OnDidAlliesAttack event. After that, AttackAllies and OnAlliesAttacked lead either to recovery
 * or to LoseBattle, and EndTurn closes the turn. _state is the participation's progress data
 * itself, so the coin, pod and battle counters written here land directly in that quest state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SG2;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class BattleController : MonoConstructable
{
	/// <summary>
	/// A point in the battle field: relative is a 0..1 fraction of field width and height, pixel is
	/// added on top. GetPositionOffset resolves it.
	/// </summary>
	[Serializable]
	public class Position
	{
		public Vector2 relative;
		public Vector2 pixel;
	}

	public class DamageInformation
	{
		public EnemyController enemy;	// enemyへのコントローラ
		public uint attackWeaponType;	// 攻撃を仕掛けた味方の武器種別
		public uint damagePoints;		// 単発ダメージ
		public uint damagePointsOriginal;	// 多段ダメージ(Allies Sword)の単発元ダメージ
		public uint totalDamage;		// トータルダメージ
		public int damageCount;			// ダメージ数値表示回数
		public int attackLoops = 1;		// 攻撃回数（ループ数）
		public int attackCount;			// 総攻撃回数(comboを除く)
		public uint multiplier;			// 属性倍率のカウンター＆チェインのカウンター
		public bool isSkillAttack;		// skill攻撃かどうか
		public bool isEnemiesEffectView;	// 敵エフェクト表示を行うかどうか
		public uint skillId;			// skillId
		public int effectCount = -1;	// EnemyEffectsの表示回数
		public int continuous;			// 連続効果
		public WeaponAffinity attckerAffinity;		// 攻撃した奴の属性
		public WeaponAffinity attckerAffinityWeaponOnly;		// 攻撃した奴の武器種別
		public bool isCritical;			// クリティカル攻撃であるかどうか 2014.09.07
		public int enemyAfterHP = -1;	// 敵のHP
	}
	
	/// <summary>
	/// The lead-in stretch before the first battle and the gap between battles. Both feed
	/// TotalFieldWidth and GetFieldPositionForBattle.
	/// </summary>
	public int fieldWidthBefore = 2048;
	public float runDurationBefore = 5f;
	
	public int fieldWidthBetween = 1024;
	public float runDurationBetween = 2.5f;

	public float alliesDamageCellScale = 0.34f;
	public float alliesDamageSuperChainScale = 0.08f;
	
	/// <summary>
	/// HP ratio below which ResetCellsProbability switches to the lowHitPointsProbability* puzzle
	/// cell weights that follow.
	/// </summary>
	public float lowHitPointsBund = 0.2f;
	public float lowHitPointsProbabilitySword = 0.212f;
	public float lowHitPointsProbabilityBit = 0.212f;
	public float lowHitPointsProbabilityGun = 0.212f;
	public float lowHitPointsProbabilityShield = 0.212f;
	public float lowHitPointsProbabilityHeal = 0.15f;
	public float lowHitPointsProbabilityRainbow = 0.1f;
	
	/// <summary>
	/// Set as Time.timeScale while the final-battle slow motion runs, and reported by
	/// BattleTimeScale in the meantime.
	/// </summary>
	public float lastAttackDirectionTimeScale = 0.2f;
	
	public float bloodEffectInterval = 0.07f;

	public SimpleSE battleEndSE;
	public SimpleSE podSE;
	public SimpleSE skillFireSE;
	public SimpleSE panelChangeSE;

	public Vector2 damageEffectRange;
	public PuzzleController puzzleController;

	[SerializeField] Vector3 _characterEffectOffset = new Vector3(0, 10f, 0);
	
	protected List<Pod> _pods;
	protected StageCamera _stageCam;
	protected IUserCurrentQuestParticipationData _participation;
	protected EnemiesController _enemies;
	protected AlliesController _allies;
	protected BattleUIController _ui;
	protected BattleTurn _turn;
	protected UserQuestProgressData _state;
	protected UIAnchorEx _topLeft;
	protected UIAnchorEx _bottomRight;		// フィールド範囲
	protected UIAnchorEx _middleCenter;
	protected UIAnchorEx _screenTopLeft;
	protected UIAnchorEx _screenBottomRight;//画面系
	protected Rect _rect;
	protected Rect _screenRect;
	protected int _width;
	protected int _height;
	protected int _screenWidth;
	protected int _screenHeight;
	protected bool _isLastAttack;
	protected bool _isBoss;
	protected bool _isHuntEvent;
	protected Transform _trfMiddleCenter;
	protected Transform _trfScrTopLeft;
	protected Transform _trfScrBottomRight;
	/// <summary>
	/// Set in Initialize when resuming with totalTurn &gt; 0, so the first StartTurn does not
	/// advance the turn counter a second time. StartTurn clears it every time.
	/// </summary>
	protected bool _isSkipBattleTurnNext;

	public BattleTurnAlliesPlan BattlePlan {
		get { return _battlePlan; }
	}
	private BattleTurnAlliesPlan _battlePlan;

	/// <summary>
	/// Accumulators for the current plan. OnAlliesDidExecutePlanInit reports them and then zeroes
	/// them.
	/// </summary>
	protected uint _superChainTotalValue;
	protected uint _turnTotalDamage;
	protected uint _turnCriticalCount;

	public event OnWillStartBattleHandler OnWillStartBattle;
	public event OnDidStartBattleTurnHandler OnDidStartBattleTurn;
	public event OnDidAlliesAttackHandler OnDidAlliesAttack;
	public event OnDidEnemiesAttackHandler OnDidEnemiesAttack;
	public event OnDidWinBattleHandler OnDidWinBattle;
	public event OnDidLoseBattleHandler OnDidLoseBattle;
	public event OnDidEndBattleTurnHandler OnDidEndBattleTurn;
	public event OnDidDefeatEnemyHandler OnDidDefeatEnemy;

	public bool IsLastAttack {
		get { return _isLastAttack; }
	}

	public AlliesController Allies {
		get { return _allies; }
	}
	public EnemiesController Enemies {
		get { return _enemies; }
	}
	public BattleUIController UI {
		get { return _ui; }
	}
	public BattleTurn Turn {
		get { return _turn; }
	}
	public IUserCurrentQuestParticipationData CurrentQuestParticipation {
		get { return _participation; }
	}

	public bool IsEnableSkillCharge { get; set; }

	public Rect FieldRect {
		get { return _rect; }
	}
	public int FieldWidth {
		get { return _width; }
	}
	public int FieldHeight {
		get { return _height; }
	}
	/// <summary>
	/// Lead-in, every battle, and a gap between each pair. Example: width 640 and 3 battles gives
	/// 2048 + 1920 + 2048 = 6016.
	/// </summary>
	public int TotalFieldWidth {
		get {
			int w = fieldWidthBefore;
			w += _width * _participation.response.battles.Length;
			w += fieldWidthBetween * (_participation.response.battles.Length - 1);
			return w;
		}
	}

	public int ScreenWidth {
		get { return _screenWidth; }
	}
	public int ScreenHeight {
		get { return _screenHeight; }
	}
	/// <summary>
	/// 1-based index of the current battle. Next reads battles[battleCount - 1].
	/// </summary>
	public int Count {
		get { return _state.battleCount; }
	}
	public int TotalCount {
		get { return _participation.response.battles.Length; }
	}

	public float BattleTimeScale {
		get { return (_isLastAttack) ? lastAttackDirectionTimeScale : 1f; }
	}

	public bool IsBoss {
		get { return _isBoss; }
	}

	public bool IsHuntEvent {
		get {
			return _isHuntEvent;
		}
	}

	public Transform MiddleCenter {
		get { return _trfMiddleCenter; }
	}

	public Transform TrfScrTopLeft {
		get { return _trfScrTopLeft; }
	}

	public Transform TrfScrBottomRight {
		get { return _trfScrBottomRight; }
	}

	public Vector3 CharacterEffectOffset {
		get { return _characterEffectOffset; }
	}

	/// <summary>
	/// Caches sibling components and the named anchor children. A missing child makes Find return
	/// null, and the following GetComponent then throws. The enemy death handler subscribed here is
	/// removed again in UnloadAll.
	/// </summary>
	protected override bool OnConstruct()
	{
		_ui = GetComponent<BattleUIController>();

		_pods = new List<Pod>();
		_allies = GetComponent<AlliesController>();
		_enemies = GetComponent<EnemiesController>();
		_enemies.OnUnitWillDie += _OnEnemyWillDie;
		
		Transform trf;
		trf = _transform.Find("TopLeft");
		_topLeft = trf.GetComponent<UIAnchorEx>();
		trf = _transform.Find("BottomRight");
		_bottomRight = trf.GetComponent<UIAnchorEx>();

		_trfMiddleCenter = _transform.Find("MiddleCenter");
		_middleCenter = _trfMiddleCenter.GetComponent<UIAnchorEx>();
		_trfScrTopLeft = _transform.Find("ScreenTopLeft");
		_screenTopLeft = _trfScrTopLeft.GetComponent<UIAnchorEx>();
		_trfScrBottomRight = _transform.Find("ScreenBottomRight");
		_screenBottomRight = _trfScrBottomRight.GetComponent<UIAnchorEx>();
		
		return true;
	}
	
	/// <summary>
	/// Releases allies, enemies and UI and nulls them, so a second call (for example from OnDestroy
	/// after an explicit call) skips what is already gone.
	/// </summary>
	public void UnloadAll()
	{
		if (_allies != null) {
			_allies.UnloadAll(true, true);
			_allies = null;
		}
		if (_enemies != null) {
			_enemies.OnUnitWillDie -= _OnEnemyWillDie;
			_enemies.UnloadAll(true, true);
			_enemies = null;
		}
		if (_ui != null) {
			_ui.UnloadAll(true);
			_ui = null;
		}
		_stageCam = null;
		_participation = null;
		_turn = null;
		_isBoss = false;
	}
	
	protected void OnDestroy()
	{
		UnloadAll();
	}
	
	/// <summary>
	/// Mathf.Lerp clamps the fraction to 0..1, so positions outside the field need pixel. Example:
	/// relative (0.5, 0.25), pixel (10, 0), field 640x480 gives (330, 120).
	/// </summary>
	public Vector2 GetPositionOffset(Position pos)
	{
		Vector2 v = Vector2.zero;
		v.x = Mathf.Round(Mathf.Lerp(0, _width, pos.relative.x) + pos.pixel.x);
		v.y = Mathf.Round(Mathf.Lerp(0, _height, pos.relative.y) + pos.pixel.y);
		return v;
	}

	public Vector2 GetFieldPosition(Position pos)
	{
		return GetFieldPositionForBattle(pos, _state.battleCount);
	}
	/// <summary>
	/// Shifts the offset left by everything that comes before battle number. Example with width 640
	/// and relative.x 1: battle 1 gives 640 - (2048 + 640) = -2048, and battle 2 gives 640 - (2048
	/// + 1280 + 1024) = -3712. Zero or negative numbers subtract width * (number + 1) instead.
	/// </summary>
	public Vector2 GetFieldPositionForBattle(Position pos, int number)
	{
		Vector2 v = GetPositionOffset(pos);
		if (number <= 0) {
			v.x -= _width * (number + 1);
		} else {
			int os = fieldWidthBefore;
			os += _width * number;
			if (number > 1) {
				os += fieldWidthBetween * (number - 1);
			}
			v.x -= os;
		}
		return v;
	}

	public void Initialize(UserPartyProxy partyProxy, IUserCurrentQuestParticipationData participation, StageCamera stageCam, TweenCallback okCallback, TweenCallback errCallback)
	{
		// Construct must come first, since the anchors and components used below are only cached
		// by OnConstruct.
		Construct();

		_ui.Initialize();

		_stageCam = stageCam;
		// ターン設定初期設定
		int num = participation.battleStateData.progressData.totalTurn;
		int relativeNum = participation.battleStateData.progressData.turn;
		// A non-zero saved totalTurn means a resumed quest whose turn is already counted.
		_isSkipBattleTurnNext = (num > 0);
		_turn = new BattleTurn(num, relativeNum);

		_state = participation.battleStateData.progressData;
		
		// Forces the anchors to lay out now, so the local positions read below reflect the current
		// screen.
		_topLeft.ForceRecursiveUpdate();
		_bottomRight.ForceRecursiveUpdate();
		_middleCenter.ForceRecursiveUpdate();
		_screenTopLeft.ForceRecursiveUpdate();
		_screenBottomRight.ForceRecursiveUpdate();
		
		Vector3 tl = _topLeft.transform.localPosition;
		Vector3 br = _bottomRight.transform.localPosition;
		// MinMaxRect takes the minimums first, so y spans from the bottom-right y up to the
		// top-left y. Sizes are rounded up to whole units.
		_rect = Rect.MinMaxRect(tl.x, br.y, br.x, tl.y);
		_width = Mathf.CeilToInt(_rect.width);
		_height = Mathf.CeilToInt(_rect.height);

		Vector3 stl = _screenTopLeft.transform.localPosition;
		Vector3 sbr = _screenBottomRight.transform.localPosition;
		_screenRect = Rect.MinMaxRect(stl.x, sbr.y, sbr.x, stl.y);
		_screenWidth = Mathf.CeilToInt(_screenRect.width);
		_screenHeight = Mathf.CeilToInt(_screenRect.height);
		
		_participation = participation;

		uint dungeonId = _participation.request.dungeonId;
		IMasterDungeonData dungeonData = _participation.battleStateData.masterData.dungeons[dungeonId];
		// Hunt points are only granted in _OnEnemyWillDie when this is true.
		_isHuntEvent = (dungeonData.type == (uint)MasterDungeonProxy.DungeonType.Hunt);

		UserCharacterProxy helperProxy = null;

		// The helper leader only joins the party when the participation has one.
		if (participation.helper != null) {
			helperProxy = new UserCharacterProxy(participation.helper.leader, participation.battleStateData.masterData);
		}
		
		_allies.Create(partyProxy, helperProxy, this, participation, okCallback, errCallback);

		// Runs last because the plan is built from _participation, which is assigned above.
		CreateBattlePlan();
	}

	public void Next(TweenCallback okCallback, TweenCallback errCallback, bool isBoss)
	{
		_isBoss = isBoss;

		// Only a running quest advances the battle count and turn and discards saved enemy data.
		// Otherwise the saved battle is re-created as it stands, so battleCount must already be at
		// least 1.
		if (_participation.battleStateData.progressData.progressState == UserCurrentQuestBattleStateData.State.RUNNING) {
			_state.battleCount++;
			_turn.NextBattle();

			if (_participation.battleStateData.enemyData != null) {
				_participation.battleStateData.enemyData.Clear();
			}
		}
		
		_enemies.Create(_participation.response.battles[_state.battleCount-1].enemies, this, _participation, delegate() {

			// Restores pods saved by _OnEnemyWillDie, so a resumed battle shows its earlier drops
			// again.
			if (_participation.battleStateData.podData != null) {
				for (int i = 0; i < _participation.battleStateData.podData.Count; i++) {
					UserQuestPodData pd = _participation.battleStateData.podData[i];
					Vector2 pos = new Vector2(pd.position.x, pd.position.y);
					Pod pod = _ui.InstantiatePod(pos, pd.rarityLevel);
					_pods.Add(pod);
				}
			}
				
			// プレイヤーチーム走り出して
			_allies.PrepareBattle(this);

			// The first battle runs across the long lead-in. Later battles use the shorter
			// between-run and a smaller camera delay factor.
			float dur = runDurationBefore;
			float itd = 0.75f;
			if (_state.battleCount > 1) {
				dur = runDurationBetween;
				itd = 0.25f;
			}
			
			// OnDidRunToIdle fires when the run ends and starts the battle.
			_allies.RunToIdle(dur, OnDidRunToIdle);
			// カメラの追従
			FollowAllies(dur, itd);

			StartCoroutine(_createPreemptivePlan()); 

			if (okCallback != null) {
				okCallback();
			}
		}, errCallback);
	}

	// Battle開始用の概算ダメージ計算
	IEnumerator _createPreemptivePlan()
	{
		// Waits for the puzzle to become valid before planning. In multiplayer only the side in
		// master send mode builds the preemptive plan; single play always builds it.
		QuestController qc = QuestController.Instance;
		// お互いに呼び出し可能性があるのでやむを得ず
		yield return StartCoroutine(qc.puzzle.WaitPuzzleValid());

		if (QuestController.Instance.IsMultiplayer) {
			if (BattlePlan.IsMultiplaySendModeForMaster) {
				BattlePlan.CreatePreemptivePlanInfomation(this);
			}
		} else {
			BattlePlan.CreatePreemptivePlanInfomation(this);
		}
	}

	public void WinDirection(TweenCallback onComplete)
	{
		// 味方勝利ポーズ
		_allies.WinPose(this, onComplete);
	}

	/// <summary>
	/// Raises OnWillStartBattle before the enemies' own start-of-battle handling.
	/// </summary>
	protected void OnDidRunToIdle()
	{
		// バトル開始
		if (OnWillStartBattle!=null) {
			OnWillStartBattle();
		}
		
		Enemies.OnWillStartBattle(this, null);
	}

	/// <summary>
	/// Moves the camera to the right edge (relative.x 1) of the current battle's field, easing in.
	/// </summary>
	protected void FollowAllies(float duration, float delay)
	{
		Position posTo = new Position();
		posTo.relative = Vector2.right;
		posTo.pixel = Vector2.zero;

		TweenParms parmsDolly = new TweenParms();
		parmsDolly.Ease(EaseType.EaseInSine);
		if (delay > 0) {
			// Turns the delay factor into seconds. Example: duration 5, factor 0.75, width 640:
			// 2048 / 480 = 4.27, so the delay is 1.17 s and the move takes 3.83 s. The
			// between-battle case (2.5, 0.25) also divides by fieldWidthBefore and gives 0.195 s.
			// A factor of 0 leaves the delay at 0.
			delay = duration / (fieldWidthBefore / (_width * delay));
		}
		parmsDolly.Delay(delay);

		TweenParms parmsMove = new TweenParms();
		parmsMove.Ease(EaseType.EaseInSine);
		parmsMove.Delay(delay);

		// The move time is the duration minus the delay, so the camera arrives when the run of the
		// given duration ends.
		_stageCam.MoveTo(GetFieldPosition(posTo), duration - delay, parmsDolly, parmsMove);
	}

	/// <summary>
	/// スキルチャージターンをチャージする
	/// </summary>
	/// <param name="count">チャージ値</param>
	public void ChargeSkillTurns(uint count = 1)
	{
		// count is unsigned, so this only catches 0. Allies with skill charge disabled are
		// skipped.
		if (count <= 0) {
			return;
		}
		AllyController[] allyUnits = Allies.Units;
		foreach (var ally in allyUnits) {
			if (ally.IsEnableSkillCharge) {
				ally.SkillTurns += count;
			}
		}
	}

	/// <summary>
	/// スキルチャージターンを指定の武器種別でチャージ
	/// </summary>
	/// <param name="weaponType">武器種別</param>
	/// <param name="count">チャージ値</param>
	public void ChargeSkillTurnsWeaponType(uint weaponType, uint count = 1)
	{
		if (count <= 0) {
			return;
		}
		AllyController[] allyUnits = Allies.Units;
		foreach (var ally in allyUnits) {
			if (ally.IsEnableSkillCharge && ally.Proxy.weaponType == weaponType) {
				ally.SkillTurns += count;
			}
		}
	}

	/// <summary>
	/// スキルチャージターンをchainのセル数だけチャージ
	/// </summary>
	/// <param name="chain">Chain list</param>
	public void ChargeSkillTurnsWeaponType(Puzzle.Chain chain)
	{
		AllyController[] allyUnits = Allies.Units;
		foreach (var ally in allyUnits) {
			// chainのcellsの数だけループ
			for (int i = 0; i < chain.CellList.Count; i++) {
				if (ally.IsEnableSkillCharge) {
					ally.SkillTurns++;
				}
			}

		}
	}

	/// <summary>
	/// スキルチャージターンを一律で溜めていく強制順番型対応のチャージ
	/// </summary>
	/// <param name="gameRoomManager">Game room manager</param>
	/// <param name="turnQueue">Turn queue</param>
	public void ChargeSkillTurnsForMultiplayBloodBurst( GameRoomManager gameRoomManager, BattleTurn turnQueue)
	{
		AllyController[] allyUnits = Allies.Units;
		int allyCount = gameRoomManager.BloodBurstPlayerCount;
		if (allyCount <= 0) {
			return;
		}
		int totalPuzzleTurn = turnQueue.GetTotalConsumePuzzles();
		if (totalPuzzleTurn <= 0) {
			return;
		}
		int turn = totalPuzzleTurn / allyCount;
		if (turn <= 0) {
			return;
		}
		if ((totalPuzzleTurn % allyCount) > 0) {
			turn ++;
		}
		for (int i = 0; i < allyUnits.Length; i++) {
			if (allyUnits[i].IsEnableSkillCharge) {
				allyUnits[i].SkillTurns += (uint)(turn);
			}
		}
	}
	
	public void StartTurn(bool buffTurnSkillProcess = true)
	{
		// 初めてのスタートターンならば、このタイミングでUnixtimeを記録しておく2015.06.19
		if (_participation != null 
		    && _participation.battleStateData != null 
		    && _participation.battleStateData.progressData != null) {
			// Stamps the start time only once, the first time it is unset. UpdateProgressTime
			// measures from this stamp.
			if (_participation.battleStateData.progressData.previousRealtimeSinceStartup <= 0f) {
				_participation.battleStateData.progressData.previousRealtimeSinceStartup = Time.realtimeSinceStartup;
			}		
		}

		if (!_isSkipBattleTurnNext) {
			_turn.Next();
		}
		_isSkipBattleTurnNext = false;

		// Snapshot before buff processing, so later comparisons are made against the state at turn
		// start.
		UpdateEnemiesPreviousHitPoints();
		UpdateEnemiesPreviousAliveCount();

		TweenCallback allyToEnemy = null;
		// Final step of the chain: refresh the allies, record HP at turn start, then notify
		// listeners.
		TweenCallback startTurnExit = delegate() {
			
			//味方のステータスを全て更新する(バフとスキル)
			_allies.UpdateStateUI();

			// ターン開始時のＨＰを設定する
			_allies.TurnAtStartHitPoints = _allies.HitPoints;

			if (OnDidStartBattleTurn!=null) {
				OnDidStartBattleTurn();
			}
		};
		allyToEnemy = delegate() {
			// n starts at -1, so the first call only begins the first enemy. Each later call
			// finishes unit n (TurnNext, state and UI), then starts unit n + 1 with itself as the
			// continuation.
			int n = -1;
			TweenCallback enemyTurnBuffNext = null;
			enemyTurnBuffNext = delegate() {
				
				if (n >= 0) {
					EnemyController e = _enemies.Units[n];
					if (buffTurnSkillProcess) {
						e.Buff.TurnNext(this, null);
						e.EnemySkillBuff.TurnNext();
					}
					e.UpdateBuffState();
					e.UpdateStateUI();
				}
				n++;
				// After the last enemy the chain moves on to startTurnExit.
				if (n >= _enemies.Units.Length) {
					//味方のステータスを全て更新する
					startTurnExit();
					return;
				}
				EnemyController ee = _enemies.Units[n];
				if (buffTurnSkillProcess) {
					ee.Buff.WillStartBattleTurn(this, null, enemyTurnBuffNext);
				} else {
					enemyTurnBuffNext();
				}
			};
			enemyTurnBuffNext();
		};
		TweenCallback turnStart = null;
		turnStart = delegate() {
			int n = -1;
			TweenCallback allyTurnBuffNext = null;
			// Same sentinel chain as the enemies, over allies. After the last ally, the party-wide
			// BuffNext runs and control passes to allyToEnemy.
			allyTurnBuffNext = delegate() {
				
				if (n >= 0) {
					AllyController a = _allies.Units[n];
					if (buffTurnSkillProcess) {
						a.Buff.TurnNext(this, a);
					}
					a.UpdateBuffState();
					a.UpdateStateUI();
				}
				n++;
				if (n >= _allies.Units.Length) {
					if (buffTurnSkillProcess) {
						_allies.BuffNext(this);
					}
					_allies.UpdateBuffState();
					allyToEnemy();
					return;
				}
				AllyController ee = _allies.Units[n];
				if (buffTurnSkillProcess) {
					ee.Buff.WillStartBattleTurn(this, ee, allyTurnBuffNext);
				} else {
					allyTurnBuffNext();
				}
			};
			allyTurnBuffNext();
		};
		// Order: cell probabilities, party buff start, each ally, each enemy, then the exit step.
		// Each stage waits for the previous one's callback.
		if (buffTurnSkillProcess) {
			// パズルの確率を－＞　ターン時点とターン終了時点で見るので不要 2014.12.02 → やっぱり必要
			ResetCellsProbability();
			_allies.Buff.WillStartBattleTurn(this, null, turnStart);
		} else {
			turnStart();
		}
	}

	public bool CanEnemiesPreemptiveAttarck()
	{
		return _enemies.CanPreemptiveAttack();
	}

	public void EnemiesPreemptiveAttack(TweenCallback complete)
	{
		// Same snapshot as at turn start, so damage from the preemptive attack is measured from
		// here.
		UpdateEnemiesPreviousHitPoints();
		UpdateEnemiesPreviousAliveCount();
		_enemies.PreemptiveAttack(this, complete);
	}

	/// <summary>
	/// Refreshes every unit, then the party-wide state last.
	/// </summary>
	public void UpdateAllBuffState()
	{
		AllyController[] allyUnits = _allies.Units;
		foreach (AllyController ally in allyUnits) {
			ally.UpdateBuffState();
			ally.UpdateStateUI();
		}
		foreach (EnemyController enemy in _enemies.Units) {
			enemy.UpdateBuffState();
			enemy.UpdateStateUI();
		}
		_allies.UpdateBuffState();
		_allies.UpdateStateUI();
	}
	
	// パズルの確率を －＞　残りＨＰ判定オーバーワーク化
	public void ResetCellsProbability()
	{
		PuzzleController pc = QuestController.Instance.puzzle;
		// Example: 150 / 1000 = 0.15 is below 0.2, so the low-HP weights apply. Otherwise the
		// puzzle's default weights are restored.
		float rate = (float)_allies.HitPoints / (float)_allies.MaxHitPoints;
		if (rate < lowHitPointsBund) {
			pc.ResetProbability(
								lowHitPointsProbabilitySword,
								lowHitPointsProbabilityBit,
								lowHitPointsProbabilityGun,
								lowHitPointsProbabilityShield,
								lowHitPointsProbabilityHeal,
								lowHitPointsProbabilityRainbow);
		} else {
			pc.ResetProbability();
		}
	}

	/// <summary>
	/// True if any enemy is on its action turn. It is false with no enemies.
	/// </summary>
	public bool IsEnemiesActions {
		get {
			bool isActions = false;
			foreach (EnemyController enemy in _enemies.Units) {
				isActions = enemy.IsActionTurn;
				if (isActions) {
					break;
				}
			}
			return isActions;
		}
	}

	/// <summary>
	/// Steps every unit without checking IsAlive, then reports whether any is ready to act.
	/// </summary>
	public bool EnemiesStepTurn()
	{
		foreach (EnemyController enemy in _enemies.Units) {
			enemy.StepTurn();
		}
		return IsEnemiesActions;
	}

	public bool StartLastAttackDirection(EnemyController enemy)
	{
		// Only the final battle of the quest gets the slow motion and camera dolly. The return
		// value tells the caller whether it started.
		if (Count >= TotalCount) {
			_isLastAttack = true;
			Time.timeScale = lastAttackDirectionTimeScale;
			_stageCam.DollyToWorldPos(enemy.transform.position.x, 0, 1f, null);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Restores normal time and brings the camera back over 0.3 s with no delay. It does nothing
	/// when no slow motion is running.
	/// </summary>
	public void EndLastAttackDirection()
	{
		if (_isLastAttack) {
			_isLastAttack = false;
			Time.timeScale = 1;
			FollowAllies(0.3f, 0);
		}
	}

	public Vector2 GetScreenSize()
	{
		return new Vector2(_screenWidth, _screenHeight);
	}

	public void CreateBattlePlan()
	{
		_battlePlan = null;
		_battlePlan = new BattleTurnAlliesPlan(_participation);
	}

	// plan開始
	public void ExecuteTurn()
	{
		_enemies.ResetDamageIndices();
		_battlePlan.Execute(this, OnAlliesDidExecutePlanInit);
	}

	public void HealAndContinue(TweenCallback complete)
	{
		_allies.ResetZeroHitPointRecovery();
		// Heals to full, then closes the turn before calling complete.
		_allies.Heal(_allies.MaxHitPoints, this, delegate() {
			EndTurn();
			if (complete != null) {
				complete();
			}
		});
	}

	public uint SuperChainTotalDamage {
		get { return _superChainTotalValue; }
	}

	public void AddSuperChainTotalValue(uint damage)
	{
		_superChainTotalValue += damage;
	}

	public void ResetSuperChainTotalValue()
	{
		_superChainTotalValue = 0;
	}

	protected void ResetTurnTotalDamage()
	{
		_turnTotalDamage = 0;
	}
	
	public void AddTurnTotalDamage(uint damage)
	{
		this._turnTotalDamage += damage;
	}
	
	protected void ResetTurnCriticalCount()
	{
		_turnCriticalCount = 0;
	}

	// クリティカル数を増やす
	public void AddTurnCriticalCount()
	{
		_turnCriticalCount ++;
	}

	protected void OnAlliesDidExecutePlanInit()
	{
		// With a super-chain total, reporting and the next step wait for the total label's
		// callback. The total is cleared right after the label is started, since its value has
		// already been passed.
		if (QuestController.Instance.IsSuperChainMode && _superChainTotalValue > 0) {
			UI.ShowSuperChainTotalLabel(_superChainTotalValue, delegate() {
				BattleEventNotifier.Instance.OnAlliesAttack(_turnTotalDamage, _turnCriticalCount);
				ResetTurnTotalDamage();
				// クリティカルを始末
				ResetTurnCriticalCount();
				OnAlliesDidExecutePlan();
			});
			BattleEventNotifier.Instance.OnDisplaySuperChainTotalDamage(_superChainTotalValue);
			ResetSuperChainTotalValue();
		} else {
			BattleEventNotifier.Instance.OnAlliesAttack(_turnTotalDamage, _turnCriticalCount);
			ResetTurnTotalDamage();
			// クリティカルを始末
			ResetTurnCriticalCount();
			OnAlliesDidExecutePlan();
		}
	}

	// plan終了後
	protected void OnAlliesDidExecutePlan()
	{
		EndLastAttackDirection();
		// 先制攻撃の影響で敵を倒していたら勝利で終了させる
		if (!_enemies.IsAlive) {
			WinBattle();
		} else {
			
			float dur = runDurationBefore;
			float itd = 0.75f;
			if (_state.battleCount > 1) {
				dur = runDurationBetween;
				itd = 0.25f;
			}

			FollowAllies(dur, itd);

			// 敵の生存ターンが残り２ターンだったら行動を起こす
			EemiesCounterattackToAlliesNormalAttack(delegate() {
				OnDidAlliesAttack();
			});
		}
	}

	protected void EemiesCounterattackToAlliesNormalAttack(TweenCallback callback)
	{
		// Refreshes the alive-count snapshot after the counterattack, which may change it, before
		// continuing.
		_enemies.Counterattack(this, delegate() {
			_enemies.UpdatePreviousAliveCount();
			OnEemiesCounterattackedToAlliesNormalAttack(callback);
		});
	}

	protected void OnEemiesCounterattackedToAlliesNormalAttack(TweenCallback callback)
	{
		if (callback != null) {
			callback();
		}
	}

	public void AttackAllies()
	{
		// Resets ally-side damage indices before enemies attack. OnAlliesAttacked decides between
		// continuing and losing.
		_allies.ResetDamageIndices();
		_enemies.Attack(this, OnAlliesAttacked);
	}

	protected void OnAlliesAttacked()
	{
		if (!(_allies.IsAlive)) {
			// ZeroHitPointsRecovery reports whether a recovery action happens. If one does, the
			// battle continues through its callback exactly like the alive branch.
			bool isRecoveryAction = _allies.ZeroHitPointsRecovery(this, delegate() {
					// next
					OnDidEnemiesAttack();
					RecoveryEnemiesTurn();
			});
			if (!isRecoveryAction) {
				LoseBattle();
			}
		} else {
			OnDidEnemiesAttack();
			RecoveryEnemiesTurn();
		}
	}

	// ターン終了
	public void EndTurn()
	{
		// Drops the executed plan, reports the elapsed quest time, then takes the next turn's HP
		// and alive-count snapshots.
		BattlePlan.DestroyCurrentPlan();

		if (OnDidEndBattleTurn != null)
		{
			OnDidEndBattleTurn();
		}
		
		float elapsedSeconds = UpdateProgressTime();
		BattleEventNotifier.Instance.OnStepTurn(_isBoss, elapsedSeconds);
		UpdateEnemiesPreviousHitPoints();
		UpdateEnemiesPreviousAliveCount();
	}

	// 計測タイムを更新する
	protected float UpdateProgressTime()
	{
		float elapsedSeconds = 0f;
		if (_participation != null 
		    && _participation.battleStateData != null 
		    && _participation.battleStateData.progressData != null) {
			
			float nowTime = Time.realtimeSinceStartup;
			// The stamp is reset to now when unset or when the clock is below it, giving 0
			// elapsed. Otherwise the stamp is not moved, so the result is cumulative. Example:
			// stamp 100, now 160 gives 60.
			if ((nowTime < _participation.battleStateData.progressData.previousRealtimeSinceStartup) 
			    || (_participation.battleStateData.progressData.previousRealtimeSinceStartup <= 0f)) {
				_participation.battleStateData.progressData.previousRealtimeSinceStartup = nowTime;
			}
			elapsedSeconds = nowTime - _participation.battleStateData.progressData.previousRealtimeSinceStartup;
		}
		
		return elapsedSeconds;
	}

	protected void UpdateEnemiesPreviousHitPoints()
	{
		// Dead enemies keep their last snapshot.
		foreach (EnemyController enemyController in _enemies.Units) {
			if (enemyController.IsAlive) {
				enemyController.UpdatePreviousHitPoints();
			}
		}
	}

	protected void UpdateEnemiesPreviousAliveCount()
	{
		_enemies.UpdatePreviousAliveCount();
	}

	public void RecoveryEnemiesTurn()
	{
		// Only living enemies that have just acted get their turn counter recovered.
		foreach (EnemyController enemyController in _enemies.Units) {
			if (enemyController.IsAlive && enemyController.IsActionTurn) {
				enemyController.RecoveryTurn();
			}
		}
	}

	/// <summary>
	/// Runs from the enemies' will-die event and grants the rewards: a coin effect, hunt points,
	/// and a pod for a character drop. All of them are added into _state totals.
	/// </summary>
	protected void _OnEnemyWillDie(EnemyController enemy)
	{
		Pod pod = null;
		uint coins = enemy.Proxy.coins;
		uint huntPoint = enemy.Proxy.huntPoint;
		uint characterId = 0;
		float z = enemy.transform.localPosition.z;
		Vector2 localEnemyPos = enemy.IdlePos;
		Vector3 gPos;
		
		UserBattleCharacterGrantData characterGrant = enemy.Proxy.characterGrant;

		// Battle analyitcs
		DefeatEnemyAnalytics(enemy);
		
		if (coins > 0) {
			// create coin pos. localPos + 50
			gPos = new Vector3(localEnemyPos.x, localEnemyPos.y + 50f, z-0.05f);
			
			_ui.InstantiateCoinsGrant(gPos);
		}

		// Hunt points fly to the menu bar label. The menu bar count only rises when that
		// animation's callback fires.
		if (IsHuntEvent && huntPoint > 0) {
			// ハントポイント処理
			Vector2 fromPos = enemy.BodyAimPos;
			fromPos.y += 40.0f;
			_ui.ShowHuntPoints(huntPoint, fromPos, QuestController.Instance.menuBar.HuntsLabel.transform.position,
			                   delegate() {
				// 実データ側へポイントを加算する
				QuestController.Instance.menuBar.Hunts += (int)huntPoint;
			});
		}

		// A character drop spawns a pod at the enemy's idle position. It is also recorded in
		// podData, so Next can re-create it on resume.
		if (characterGrant != null) {

			characterId = characterGrant.characterId;
			
			// play
			SimpleSE.Play(podSE);
			
			MasterCharacterData masterCharacter = _participation.battleStateData.masterData.characters[characterId];
			
			Vector3 pos = new Vector3(localEnemyPos.x, localEnemyPos.y, z);
			
			pod = _ui.InstantiatePod(pos, masterCharacter.rarityLevel);
			pod.Bound();
			_pods.Add(pod);
			
			gPos = new Vector3(localEnemyPos.x, localEnemyPos.y + 50f, z);
			
			_ui.InstantiateCharacterGrant(gPos);
			
			UserQuestPodData pd = new UserQuestPodData();
			pd.position = new SerializedVector2(pos.x, pos.y);
			pd.rarityLevel = masterCharacter.rarityLevel;
			if (_participation.battleStateData.podData == null) {
				_participation.battleStateData.podData = new List<UserQuestPodData>();
			}
			_participation.battleStateData.podData.Add(pd);
			
			// Battle analyitcs
			DropCharacterAnalytics(characterGrant, pd.rarityLevel);
		}
		
		Dbg.Warning (string.Format("BattleController:_OnEnemyWillDie enemyId={0} conis={1} grant characterId={2} huntPoint={3}", enemy.Proxy.enemyId, coins, characterId, huntPoint));

		if (OnDidDefeatEnemy != null)
		{
			OnDidDefeatEnemy(enemy, coins, pod);
		}
		
		_state.coin += coins;
		_state.huntPoint += huntPoint;
		
		// The pod counter only rises for a character drop.
		if (pod != null) {
			_state.pod++;
		}
		
		Dbg.Warning(string.Format("BattleController:_OnEnemyWillDie total coins={0} total pods={1} total huntPoint={2}", _state.coin, _state.pod, _state.huntPoint));
	}

	public SkillAlliesPlan SkillAlliesPlan {
		get { return _skillAlliesPlan; }
	}

	SkillAlliesPlan _skillAlliesPlan;
	/// <summary>
	/// In multiplayer, only send mode builds the full plan. The other side builds a minimal plan,
	/// which ReceiveSkillPlan fills from socket data.
	/// </summary>
	public void CreateSkillPlan(AllyController ally)
	{
		QuestController qc = QuestController.Instance;

		_skillAlliesPlan = new SkillAlliesPlan(_participation);
		if (qc.IsMultiplayer) {
			if (_skillAlliesPlan.IsMultiplaySendMode) {
				_skillAlliesPlan.CreatePlan(this, ally, _enemies.TargetingEnemy);
			} else {
				_skillAlliesPlan.CreatePlanMinimum(this, _enemies.TargetingEnemy);
			}
		} else {
			_skillAlliesPlan.CreatePlan(this, ally, _enemies.TargetingEnemy);
		}
	}

	public void ReceiveSkillPlan(SocketSkillData socketData)
	{
		_skillAlliesPlan = new SkillAlliesPlan(_participation);
		_skillAlliesPlan.CreatePlanMinimum(this, _enemies.TargetingEnemy);
		_skillAlliesPlan.ReceivePlanCreate(socketData);
	}

	public void ExecuteSkill(AllyController ally, OnDidExecuteSkillHandler complete)
	{
		// Runs after the skill plan. If the skill clears all enemies, complete is called and the
		// battle is won without a counterattack. Otherwise the enemies counterattack first, and
		// then ally death is checked.
		TweenCallback execCallback = delegate() {

			EndLastAttackDirection();
			
			bool enemiesAlive = _enemies.IsAlive;
			
			if (!enemiesAlive) {
				// Skillで終了した場合はCounterアタックの予定を飛ばす
				if (complete != null) {
					complete(ally, enemiesAlive);
				}
				WinBattle();
			} else {

				// 敵の生存ターンが残り２ターンだったら行動を起こす
				EemiesCounterattackToAlliesSkill(delegate() {
					
					// ここで自分が死んだかどうかを判定する
					if (complete != null) {
						complete(ally, enemiesAlive);
					}

					if (!_allies.IsAlive) {
						// Recovery here has no continuation callback. Only the no-recovery case
						// ends the battle.
						bool isRecoveryAction = _allies.ZeroHitPointsRecovery(this, null);
						if (!isRecoveryAction) {
							LoseBattle();
						}
					}
				});
			}
		};

		_skillAlliesPlan.Execute(this, ally, _enemies.TargetingEnemy, execCallback);
	}

	protected void EemiesCounterattackToAlliesSkill(TweenCallback callback)
	{
		_enemies.CounterattackToAllySkill(this, delegate() {
			_enemies.UpdatePreviousAliveCount();
			OnEemiesCounterattackedToAlliesSkill(callback);
		});
	}
	
	protected void OnEemiesCounterattackedToAlliesSkill(TweenCallback callback)
	{
		if (callback != null) {
			callback();
		}
	}
	
	protected void WinBattle()
	{
		// Enemies are unloaded before listeners hear of the win.
		_enemies.UnloadAll(false, true);
		
		if (OnDidWinBattle != null)
		{
			OnDidWinBattle();
		}
	}

	public delegate void OnDidExecuteSkillHandler(AllyController ally, bool enemiesAlive);
	public void LoseBattle()
	{
		// The end sound only plays when someone listens to the loss.
		if (OnDidLoseBattle != null)
		{
			OnDidLoseBattle();
			SimpleSE.Play(battleEndSE);
		}
	}

	public void StorePods()
	{
		QuestController qc = QuestController.Instance;
		float duration = _ui.podStoreDuration;
		
		foreach (Pod pod in _pods) {
			// Unsubscribing first keeps OnDidEnd from being attached twice to the same pod.
			pod.OnDidEnd -= OnDidEnd;
			pod.OnDidEnd += OnDidEnd;
			pod.RollingPeriod = _ui.podRollingPeriod;

			pod.HideAndDestroy(qc.topPanel, qc.menuBar.CharactersIcon, duration);
		}
		// The list and saved pod data are cleared at once. Each pod is recycled by OnDidEnd when
		// its animation ends.
		_pods.Clear();
		
		if (_participation.battleStateData.podData != null) {
			_participation.battleStateData.podData.Clear();
		}
	}
	
	protected void OnDidEnd(Pod pod)
	{
		// Deactivates the whole hierarchy before handing the object back to the pool.
		NGUIUtils.SetActiveDownwards(pod.gameObject, false);
		ObjectPool.SafeRecycle(pod.gameObject);
	}
	
	/// <summary>
	/// 現在のバトルデータを個別更新
	/// </summary>
	/// <param name="battleStateData">Battle state data.</param>
	public void UpdateUserCurrentBattleQuestData(UserCurrentQuestBattleStateData battleStateData)
	{
		// The turn counters go into the passed data, but the skill-charge flag goes into
		// _participation's own progress data.
		battleStateData.progressData.totalTurn = _turn.Number;
		battleStateData.progressData.turn = _turn.RelativeNumber;
		_participation.battleStateData.progressData.isEnableSkillCharge = this.IsEnableSkillCharge;

		_allies.Buff.UpdateUserCurrentBattleQuestData(battleStateData, ref battleStateData.alliesData.alliesBuff);
		_enemies.Buff.UpdateUserCurrentBattleQuestData(battleStateData, ref battleStateData.enemiesData.enemiesBuff);
		
		AllyController[] allyUnits = _allies.Units;
		// allyData and enemyData are indexed in unit order, so each must have at least as many
		// entries as there are units.
		for (int i = 0; i < allyUnits.Length; i++) {
			battleStateData.allyData[i].position.x = allyUnits[i].IdlePos.x;
			battleStateData.allyData[i].position.y = allyUnits[i].IdlePos.y;
			allyUnits[i].Buff.UpdateUserCurrentBattleQuestData(battleStateData, ref battleStateData.allyData[i].allyBuff);
		}
		EnemyController[] enemyUnits = _enemies.Units;
		if (enemyUnits != null) {
			for (int i = 0; i < enemyUnits.Length; i++) {
				battleStateData.enemyData[i].position.x = enemyUnits[i].IdlePos.x;
				battleStateData.enemyData[i].position.y = enemyUnits[i].IdlePos.y;
				battleStateData.enemyData[i].isAlive = enemyUnits[i].IsAlive;

				enemyUnits[i].Buff.UpdateUserCurrentBattleQuestData(battleStateData, ref battleStateData.enemyData[i].enemyBuff);
				enemyUnits[i].EnemySkillBuff.UpdateUserCurrentBattleQuestData(ref battleStateData.enemyData[i].enemySkillBuffs);
			}
		}
	}
	
	protected void DefeatEnemyAnalytics(EnemyController enemy)
	{
		// Event name is the quest controller's prefix plus ".defeat_enemy", with the user segments
		// and the enemy id.
		Dictionary<string, string> dicSegmentation = new Dictionary<string, string>(3);
		SG2Instance.AddUserSegmentation(dicSegmentation);
		dicSegmentation["enemy_id"] = enemy.Proxy.enemyId.ToString();

		string prefix = QuestController.Instance.AddAnalyticsSegmentation(dicSegmentation, false);
		CountlyManager.Emit(
			prefix + ".defeat_enemy",
			1, 
			dicSegmentation);
	}

	protected void DropCharacterAnalytics(UserBattleCharacterGrantData grant, uint rarityLevel)
	{
		Dictionary<string, string> dicSegmentation = new Dictionary<string, string>(8);
		SG2Instance.AddUserSegmentation(dicSegmentation);
		// The character is sent as "characterId,level", along with its rarity.
		string str = grant.characterId + "," + grant.level;
		dicSegmentation["char"] = str;
		dicSegmentation["rarity"] = rarityLevel.ToString();
		
		string prefix = QuestController.Instance.AddAnalyticsSegmentation(dicSegmentation, false);
		CountlyManager.Emit(
			prefix + ".drop_character",
			1, 
			dicSegmentation);
	}

	public delegate void OnDidAlliesAttackHandler();
	public delegate void OnDidDefeatEnemyHandler(EnemyController enemy, uint coins, Pod pod);
	public delegate void OnDidEndBattleTurnHandler();
	public delegate void OnDidEnemiesAttackHandler();
	public delegate void OnDidLoadEnemiesBundlesSuccessHandler();
	public delegate void OnDidLoseBattleHandler();
	public delegate void OnDidStartBattleTurnHandler();
	public delegate void OnDidWinBattleHandler();
	public delegate void OnWillStartBattleHandler();
}
