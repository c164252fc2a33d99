/*
 * Plans and plays out one ally's skill turn in battle, for both the client whose turn it is and a
 * multiplayer peer watching it. On the acting side, CreatePlan builds the living-enemy list and
 * precomputes one DamageInformation per hit according to the skill type. It then asks
 * EnemiesAttackPlan for counterattacks and, in send mode, serialises the result through the game
 * room manager. On the receiving side, ReceivePlanCreate and ReceiveEnemyCounter rebuild the same
 * plan from socket data and set recvState bits, which WaitRecvState polls; a timeout is recorded
 * in recvDataError. Execute replays the stored plan through AllyMove with a handler chosen by
 * skill type, and OnFinish clears the shared enemy list and target before calling the caller's
 * callback.
 */
#define SYSLOG_ERROR

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using SG2;

using Holoville.HOTween.Core;

using ProtoBuf;


/// <summary>
/// Skill発動権のあるアライメンバーの攻撃Plan.
/// </summary>
public class SkillAlliesPlan
{
    /// <summary>
    /// プラン受信エラー情報
    /// </summary>
    public class PlanRecvDataError
    {
        /// <summary>
        /// Bit that WaitRecvState ORs into errorFlg when an awaited state has not arrived after 15
        /// seconds of accumulated frame time.
        /// </summary>
        public const uint ERROR_TIMEOUT = 0x1;

        /// <summary>
        /// Accumulates error bits with OR. CreatePlan and ReceivePlanCreate reset it to zero before
        /// building each new plan, so a timeout from an earlier turn does not carry over.
        /// </summary>
        public uint errorFlg;                                                   // エラーフラグ
        /// <summary>
        /// Holds the OR of every recvState mask that timed out, so a caller can tell which part of
        /// the plan was missing when errorFlg is set.
        /// </summary>
        public uint recvState;                                                  // 受信中項目（現在プランのステート）

        public PlanRecvDataError()
        {
        }
    }

    /// <summary>
    /// 攻撃プラン
    /// </summary>
    public class ExecutePlanInfomation
    {
        /// <summary>
        /// Single bit in infoBitFlag. CreatePlan sets it when the counter plan list is non-empty,
        /// and ReceivePlanCreate uses it to decide whether a separate counter message must still be
        /// awaited.
        /// </summary>
        public const uint DMG_BITFLG_ENEMY_COUNTER = 1;             //  プラン実行時、敵からの攻撃があった場合のビットフラグ

        /// <summary>
        /// Object name of the acting ally. A receiver passes it to Allies.FindUnit to find its own
        /// copy of that ally.
        /// </summary>
        public string allyName;
        public BattleController.DamageInformation[] damageInfos;    // ダメージ情報
        public string otherLogicDataJson;                           // その他skillロジック用のJson文字列
        /// <summary>
        /// Stored as int while the flag constant is uint, hence the casts where the bit is set and
        /// where it is tested.
        /// </summary>
        public int infoBitFlag;                                     // ビットフラグ

        public ExecutePlanInfomation()
        {
        }

        /// <summary>
        /// 敵反撃の有無
        /// </summary>
        public bool IsEnemyCounter
        {
            get {
                // True whenever the DMG_BITFLG_ENEMY_COUNTER bit is set; any other bits in
                // infoBitFlag are ignored.
                return (infoBitFlag & DMG_BITFLG_ENEMY_COUNTER) > 0 ? true : false;
            }
        }
    }

    /// <summary>
    /// プラン情報
    /// </summary>
    public class PlanInfomation
    {
        // recvState
        public const uint RECV_SKILL = 0x01;
        public const uint RECV_COUNTER = 0x02;
        /// <summary>
        /// Equals 3, both parts received. WaitRecvState tests its mask with a bitwise AND, so
        /// waiting on this combined mask ends as soon as either bit is present, not only when both
        /// are.
        /// </summary>
        public const uint RECV_COMPLETED = (RECV_SKILL | RECV_COUNTER);

        public ExecutePlanInfomation executePlan;           // このアライメンバーの攻撃プラン
        public List<BattleTurnAlliesPlan.PlanEnemyInfomation> counterPlan;          // 敵反撃プラン

        /// <summary>
        /// Built up with OR. ReceivePlanCreate sets RECV_SKILL, and RECV_COUNTER is set either
        /// there when no counter is flagged or later by ReceiveEnemyCounter. A plan made by
        /// CreatePlan leaves this at zero.
        /// </summary>
        public uint recvState;       // 現在受信中の部位

        public PlanInfomation()
        {
        }
    }

    /// <summary>
    /// Rebuilt by CreateEnemyList on every CreatePlan, CreatePlanMinimum and Execute, and cleared
    /// by OnFinish. The damage builders and the type 17 handler read it, so it must be filled
    /// before they run.
    /// </summary>
    protected List<EnemyController> _enemies;                   // 生存している敵達
    /// <summary>
    /// Preferred first target in CreateAttackOrder. Set by each plan and execute entry point and
    /// reset to null in OnFinish.
    /// </summary>
    protected EnemyController _targetingEnemy;                  // 対象敵
    /// <summary>
    /// Created anew in every CreatePlan, only to produce the counter plan for this skill.
    /// </summary>
    protected EnemiesAttackPlan enemyPlan;                      // 対象ミストールの敵側のプランクラス
    /// <summary>
    /// Supplies the master skill table used by GetCharacterSkillData, and is handed to AllyMove in
    /// Execute.
    /// </summary>
    protected SG2.IUserCurrentQuestParticipationData _participation;    // 進行情報

    /// <summary>
    /// Created once in the constructor and reset field by field afterwards. A reference obtained
    /// from ReceiveDataError therefore keeps showing the current error state.
    /// </summary>
    PlanRecvDataError recvDataError;        // recv時エラー情報
    /// <summary>
    /// Null until CreatePlan or ReceivePlanCreate runs. Each of them replaces it with a new object,
    /// so a reference taken from PlanInfo earlier points at the previous plan.
    /// </summary>
    PlanInfomation planInfo;                // 攻撃プラン情報

    /// <summary>
    /// Cached singleton that gives access to multiplayer turn state, the room manager, the menu bar
    /// and the current battle.
    /// </summary>
    QuestController _questController;        // questController

    public SkillAlliesPlan(SG2.IUserCurrentQuestParticipationData participation)
    {
        // No plan exists yet: PlanInfo stays null until a plan is built or received.
        _participation = participation;

        // questController
        _questController = QuestController.Instance;

        // recv error info
        recvDataError = new PlanRecvDataError();
    }

    /// <summary>
    /// 受信時エラー情報
    /// </summary>
    public PlanRecvDataError ReceiveDataError
    {
        get { return recvDataError; }
    }

    /// <summary>
    /// プラン情報
    /// </summary>
    public PlanInfomation PlanInfo
    {
        // May be null before the first CreatePlan or ReceivePlanCreate.
        get { return planInfo; }
    }

    // ステート受信完了待ち
    public IEnumerator WaitRecvState(uint recvState)
    {
        // Accumulates Time.deltaTime, so the limit is measured in scaled game time; a time scale
        // of zero stops the countdown.
        float timeWait = 0f;

        while (true)
        {
            // recvステート受信完了
            if ((null != planInfo) && (planInfo.recvState & recvState) > 0)
            {
                break;
            }

            // timeout
            timeWait += Time.deltaTime;
            // After 15 seconds the timeout bit and the awaited mask are recorded and the coroutine
            // ends. Success and timeout end the same way for the caller, which must inspect
            // ReceiveDataError to tell them apart.
            if (15f <= timeWait)
            {
                recvDataError.errorFlg |= PlanRecvDataError.ERROR_TIMEOUT;
                recvDataError.recvState |= recvState;
                yield break;
            }

            // Yields one frame between checks, so the receive handlers can run on the main thread
            // in between.
            yield return null;
        }

        yield break;
    }

    protected void CreateEnemyList(EnemyController[] enemies)
    {
        // Replaces any previous list, and skips dead units so that every entry is alive at the
        // moment the list is built.
        _enemies = new List<EnemyController>(enemies.Length);
        foreach (var enemy in enemies) {
            if (enemy.IsAlive)
                _enemies.Add(enemy);
        }
    }

    /// <summary>
    /// ミスティル攻撃アニメ終了
    /// </summary>
    /// <param name="battle"></param>
    /// <param name="complete"></param>
    /// <returns></returns>
    protected IEnumerator OnFinish(BattleController battle, TweenDelegate.TweenCallback complete)
    {
        var enemies = battle.Enemies;
        // Waits only when the whole enemy group is dead. Each unit is then polled once per end of
        // frame until its GameObject deactivates; otherwise the method proceeds at once.
        if (!enemies.IsAlive) {
            // 倒された敵ははけるまで待つ
            foreach (EnemyController enemy in enemies.Units) {
                while (enemy.gameObject.activeSelf) {
                    yield return new UnityEngine.WaitForEndOfFrame();
                }
            }
        }
        // Because the list is cleared here, any handler that reads _enemies must have run before
        // this completion step.
        _enemies.Clear();
        _targetingEnemy = null;

        // The callback is optional; a null one is skipped.
        if (complete != null)
            complete();
    }

    public bool IsMultiplayRecvMode
    {
        // True only in multiplayer when it is not this client's turn. In single player both this
        // and IsMultiplaySendMode are false.
        get {
            // マルチプレイで、他プレイヤーのターンならRecvモード
            if (_questController.IsMultiplayer && !_questController.gameRoomManager.IsMyTurn)
                return true;

            return false;
        }
    }
    public bool IsMultiplaySendMode
    {
        // True only in multiplayer on this client's own turn; CreatePlan sends its plan only in
        // this case.
        get {
            // マルチプレイで、自分のターンならSendモード
            if (_questController.IsMultiplayer && _questController.gameRoomManager.IsMyTurn)
                return true;

            return false;
        }
    }
    public void CreatePlanMinimum(BattleController battle, EnemyController targetEnemy)
    {
        // Sets only the target and the enemy list, leaving planInfo and recvDataError untouched.
        _targetingEnemy = targetEnemy;

        CreateEnemyList(battle.Enemies.Units);
        if (_enemies.Count <= 0) {
            Dbg.Error("bug/ all enemies is dead");
            return;
        }

    }

    /// <summary>
    /// 戦闘をシミュレーションしプランを作成する
    /// </summary>
    /// <param name="battle"></param>
    /// <param name="targetEnemy">プレイヤーのターゲット.</param>
    public void CreatePlan(BattleController battle, AllyController ally, EnemyController targetEnemy)
    {
        // A new plan object is built on every call and the error state is cleared, so results from
        // an earlier turn do not leak into this one.
        planInfo = new PlanInfomation();
        planInfo.executePlan = new ExecutePlanInfomation();
        planInfo.counterPlan = new List<BattleTurnAlliesPlan.PlanEnemyInfomation>();
        recvDataError.recvState = 0;
        recvDataError.errorFlg = 0;

        _targetingEnemy = targetEnemy;

        CreateEnemyList(battle.Enemies.Units);
        if (_enemies.Count <= 0) {
            Dbg.Error("bug/ all enemies is dead");
            return;
        }

        // create execute info.
        var skillData = ally.Proxy.Skill;
        // Picks the builder by master skillType. Types 1 and 2 spread hits across enemies, 3 and 4
        // hit every enemy, 5 cuts a share of each enemy's HP and 6 carries a turn count. The
        // remaining listed types yield one zero-damage entry that carries the skill id into
        // Execute. A type not listed leaves damageInfos null.
        switch (skillData.skillType) {
            case 1:
                planInfo.executePlan.damageInfos = CreateSkillInformationMonoAttack(ally, skillData);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 2:
                planInfo.executePlan.damageInfos = CreateSkillInformationMonoAttack(ally, skillData);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 3:
                planInfo.executePlan.damageInfos = CreateSkillInformationAllAttack(ally, skillData);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 4:
                planInfo.executePlan.damageInfos = CreateSkillInformationAllAttackFix(ally, skillData);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 5:
                planInfo.executePlan.damageInfos = CreateSkillInformationEnemiesCutHitPoints(ally, skillData);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 6:
                planInfo.executePlan.damageInfos = CreateSkillInformationEnemiesTurn(ally, skillData);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 7:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                break;
            case 8:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 9:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 10:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 11:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                break;
            case 12:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 13:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 14:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 15:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 16:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 25:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 17:
                // Type 17 is the only single-entry case that passes true, which turns on the
                // enemy-side effect view for that entry.
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, true);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
            case 27:
                planInfo.executePlan.damageInfos = CreateSkillInformationOne(ally, skillData, false);
                planInfo.executePlan.otherLogicDataJson = string.Empty;
                break;
        }

        // create enemy counter
        enemyPlan = new EnemiesAttackPlan();
        // Runs after the builders, which have already called AddExpectedDamage on every enemy they
        // targeted.
        planInfo.counterPlan = enemyPlan.CreateCounterAllySkillPlan(battle);

        // create bit flag.
        planInfo.executePlan.infoBitFlag = 0;
        // An empty counter list leaves the flag at zero, which lets a receiver mark the counter
        // part done without waiting for a second message.
        if (0 < planInfo.counterPlan.Count)
        {
            planInfo.executePlan.infoBitFlag |= (int)ExecutePlanInfomation.DMG_BITFLG_ENEMY_COUNTER;
        }
        planInfo.executePlan.allyName = ally.name;

        // create send.
        if (IsMultiplaySendMode) {
            // Sent only on this client's turn, and the control countdown on the menu bar is reset
            // right after the send.
            SendPlan();

            _questController.menuBar.MultiplayIconManager.ResetContollCountDown();
        }

    }

    /// <summary>
    /// プラン送信
    /// </summary>
    void SendPlan()
    {
        // create send data.
        var socketData = new SocketSkillData();
        // One SkillDamageJsonData is created per damage entry. Enemies are identified by object
        // name, and damage values are cast from uint to int for transport.
        socketData.count = planInfo.executePlan.damageInfos.Length;
        socketData.allyName = planInfo.executePlan.allyName;
        socketData.infoBitFlg = planInfo.executePlan.infoBitFlag;
        socketData.jsonData = new SkillDamageJsonData[socketData.count];
        for (int jj = 0; jj < socketData.count; jj++) {
            socketData.jsonData[jj] = new SkillDamageJsonData();
            socketData.jsonData[jj].name = planInfo.executePlan.damageInfos[jj].enemy.name;
            socketData.jsonData[jj].odp = (int)planInfo.executePlan.damageInfos[jj].damagePointsOriginal;
            socketData.jsonData[jj].dp = (int)planInfo.executePlan.damageInfos[jj].damagePoints;
            socketData.jsonData[jj].eev = planInfo.executePlan.damageInfos[jj].isEnemiesEffectView;
            socketData.jsonData[jj].ahp = planInfo.executePlan.damageInfos[jj].enemyAfterHP;
        }

        // send
        _questController.gameRoomManager.SendExecuteSkill(socketData, planInfo.counterPlan);
    }

    /// <summary>
    /// プラン受信(AttackPlan)
    /// </summary>
    /// <param name="socketData"></param>
    public void ReceivePlanCreate(SocketSkillData socketData)
    {
        // A non-positive count returns without touching planInfo or recvState, so a coroutine
        // waiting on RECV_SKILL keeps waiting until it times out.
        if (socketData.count <= 0)
        {
            return;
        }

        // Every check runs before planInfo is replaced. A rejected message therefore leaves the
        // previous plan and its recvState in place.
        if (null == socketData.jsonData || socketData.jsonData.Length < socketData.count)
        {
            Dbg.Error("######## ReceivePlanCreate ERROR :jsonData length mismatch");
            return;
        }

        if (null == _questController.battle.Allies.FindUnit(socketData.allyName))
        {
            Dbg.Error("######## ReceivePlanCreate ERROR :ally not found");
            return;
        }

        for (int ii = 0; ii < socketData.count; ii++)
        {
            // Every named enemy must resolve on this client before anything is written. A single
            // unknown name rejects the whole message.
            if (null == socketData.jsonData[ii] || null == _questController.battle.Enemies.FindUnit(socketData.jsonData[ii].name))
            {
                Dbg.Error("######## ReceivePlanCreate ERROR :enemy not found");
                return;
            }
        }

        // planInfo init
        planInfo = new PlanInfomation();
        planInfo.executePlan = new ExecutePlanInfomation();
        planInfo.counterPlan = new List<BattleTurnAlliesPlan.PlanEnemyInfomation>();
        recvDataError.recvState = 0;
        recvDataError.errorFlg = 0;

        planInfo.executePlan.allyName = socketData.allyName;
        planInfo.executePlan.infoBitFlag = socketData.infoBitFlg;
        planInfo.executePlan.otherLogicDataJson = socketData.otherLogicJson;
        // Sized from count rather than from jsonData.Length; the earlier check ensures there are
        // at least that many entries.
        planInfo.executePlan.damageInfos = new BattleController.DamageInformation[socketData.count];

        // Cannot be null here, because the same lookup was checked above.
        var ally = _questController.battle.Allies.FindUnit(planInfo.executePlan.allyName);

        for (int ii = 0; ii < planInfo.executePlan.damageInfos.Length; ii++)
        {
            BattleController.DamageInformation damageInfo = new BattleController.DamageInformation();
            SkillDamageJsonData jsonData = socketData.jsonData[ii];
            var enemy = _questController.battle.Enemies.FindUnit(jsonData.name);

            // create damage information
            damageInfo.damagePoints = (uint)jsonData.dp;
            damageInfo.damagePointsOriginal = (uint)jsonData.odp;
            damageInfo.enemyAfterHP = (int)jsonData.ahp;
            damageInfo.isEnemiesEffectView = jsonData.eev;
            damageInfo.attackWeaponType = ally.weaponType;
            damageInfo.enemy = enemy;
            // Damage count, skill id and weapon type come from this client's own copy of the ally,
            // not from the message.
            damageInfo.damageCount = ally.SkillDamageCount;
            damageInfo.skillId = ally.Proxy.characterSkillId;
            damageInfo.multiplier = 1;
            damageInfo.isSkillAttack = true;
            damageInfo.isCritical = false;
            var attckerAffinity = enemy.CompareAttackerWeaponAffinity(ally.weaponType);
            //正しくないけどことでDPが違えば耐性に関係なく何かが起きたのでそれっぽい感じにとうろくする
            if (damageInfo.damagePointsOriginal < damageInfo.damagePoints)
            {
                attckerAffinity = SG2.WeaponAffinity.High;
            }
            else if (damageInfo.damagePointsOriginal > damageInfo.damagePoints)
            {
                attckerAffinity = SG2.WeaponAffinity.Low;
            }
            else
            {
                attckerAffinity = SG2.WeaponAffinity.Equal;
            }
            // Affinity is derived from the transmitted numbers alone. For example, odp 100 with dp
            // 150 gives High, 100 with 60 gives Low, and equal values give Equal.
            damageInfo.attckerAffinity = attckerAffinity;

            // Registers the expected damage on this client's enemy, matching what the sender's
            // builders did on the acting client.
            enemy.AddExpectedDamage(damageInfo);

            // 計算結果
            planInfo.executePlan.damageInfos[ii] = damageInfo;
        }
        // Marks the skill part received, which ends a WaitRecvState on RECV_SKILL.
        planInfo.recvState |= PlanInfomation.RECV_SKILL;

        // 反撃がなければ反撃受信完了
        if (false == planInfo.executePlan.IsEnemyCounter)
        {
            // Without the counter flag no counter message is expected, so both bits are set here
            // and recvState becomes 3.
            planInfo.recvState |= PlanInfomation.RECV_COUNTER;
        }
    }

    /// <summary>
    /// プラン受信(enemy counter)
    /// </summary>
    /// <param name="enemyInfos"></param>
    public void ReceiveEnemyCounter(BattleTurnAlliesPlan.PlanEnemyInfomation[] enemyInfos)
    {
        BattleController battle = _questController.battle;

        // Needs a plan created or received earlier; the counter data is dropped otherwise.
        if (null == planInfo)
        {
            Dbg.Error("######## ReceiveEnemyCounter ERROR :planInfo is NULL");
            return;
        }

        // 反撃プランリストがnullなら終了
        if (null == planInfo.counterPlan)
        {
            Dbg.Error("######## ReceiveEnemyCounter ERROR :planInfo.counterPlan is NULL");
            return;
        }

        // クリア
        planInfo.counterPlan.Clear();

        // 反撃プランが存在するかどうか
        if ((null != enemyInfos) && 0 < enemyInfos.Length)
        {
            foreach (var info in enemyInfos)
            {
                // The received list replaces, rather than appends to, whatever counterPlan held.
                planInfo.counterPlan.Add(info);
            }
        }
        // Marked done even when enemyInfos is null or empty, in which case the counter list ends
        // up empty.
        planInfo.recvState |= PlanInfomation.RECV_COUNTER;
    }

    /// <summary>
    /// プランを実行する
    /// </summary>
    /// <param name="battle"></param>
    /// <param name="targetEnemy">プレイヤーのターゲット.</param>
    public void Execute(BattleController battle, AllyController ally, EnemyController targetEnemy, TweenDelegate.TweenCallback complete)
    {
        // Rebuilds the enemy list at execution time, so the handlers below see the enemies that
        // are alive now, not those from planning.
        _targetingEnemy = targetEnemy;

        CreateEnemyList(battle.Enemies.Units);
        if (_enemies.Count <= 0) {
            Dbg.Error("bug/ all enemies is dead");
            return;
        }

        // skill_complete starts OnFinish as a coroutine on the battle object. The damaged wrapper
        // calls it and then nulls it, so however many times AllyMove reports a damage animation
        // end, OnFinish runs at most once.
        TweenDelegate.TweenCallback skill_complete = () => { battle.StartCoroutine(OnFinish(battle, complete)); };
        // ダメージアニメ終了
        TweenDelegate.TweenCallback damaged = () => {
            if (skill_complete != null) {
                skill_complete();
                skill_complete = null;
            }
        };

        // create logic functions
        var skillData = ally.Proxy.Skill;
        // Replays damageInfos from planInfo, so CreatePlan or ReceivePlanCreate must have run
        // first for this turn.
        AllyMove move = new AllyMove(ally, planInfo.executePlan.damageInfos, _participation);
        // Types 1 to 4 go through ExecuteAttackSkill, with type 2 also getting a party-heal
        // handler. The others use ExecuteLogisticsSkill with the handler matching their type.
        switch (skillData.skillType) {
            case 1:
                move.ExecuteAttackSkill(battle, null, damaged);
                break;
            case 2:
                move.ExecuteAttackSkill(battle, SkillLogisticsPartyHealWithAttack(ally), damaged);
                break;
            case 3:
                move.ExecuteAttackSkill(battle, null, damaged);
                break;
            case 4:
                move.ExecuteAttackSkill(battle, null, damaged);
                break;
            case 5:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsEnemiesCutHitPoints(ally), damaged);
                break;
            case 6:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsEnemiesTurn(ally), damaged);
                break;
            case 7:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsPartyHeal(ally), damaged);
                break;
            case 8:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsPartyHealWithSkillCharge(ally), damaged);
                break;
            case 9:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsPuzzleCellsChange(ally), damaged);
                break;
            case 10:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsBoostAttackPoints(ally), damaged);
                break;
            case 11:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsBoostPartyHitPoints(ally), damaged);
                break;
            case 12:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsReductionDamage(ally), damaged);
                break;
            case 13:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsAbsoluteDefense(ally), damaged);
                break;
            case 14:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsContinuousHealHitPoints(ally), damaged);
                break;
            case 15:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsPuzzleCellsHealLimit(ally), damaged);
                break;
            case 16:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsFeverTimeIncrease(ally), damaged);
                break;
            case 25:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsSuperChainBoostAttackPoints(ally), damaged);
                break;
            case 17:
                move.ExecuteLogisticsSkill(battle, SkillLogisticsAttackWeakAffinity(ally), damaged);
                break;
            case 27:
                move.ExecuteLogisticsSkill(battle, SkillHealByRecoveryPoint(ally), damaged);
                break;
        }

        // スキル発動イベント通知
        BattleEventNotifier.Instance.OnExecuteAllySkill();
    }

    /// <summary>
    /// 生存している敵から攻撃順を計算する
    /// </summary>
    /// <param name="ally"></param>
    /// <returns></returns>
    protected List<EnemyController> CreateAttackOrder(AllyController ally)
    {
        // Order is the target first when it is alive, then enemies of High affinity in list order,
        // then all the rest. The target exclusion and the Contains check keep each enemy in the
        // list once.
        List<EnemyController> orderedEnemies = new List<EnemyController>(4);

        // ターゲットの敵がいればそれを優先して対象になる
        if (_targetingEnemy != null && _targetingEnemy.IsAlive)
        {
            orderedEnemies.Add(_targetingEnemy);
        }

        // 弱点優先で追加
        for (int ii = 0; ii < _enemies.Count; ii++) {
            var enemy = _enemies[ii];
            if (!enemy.IsAlive || enemy == _targetingEnemy) {
                continue;
            }

            WeaponAffinity affinity = enemy.CompareAttackerWeaponAffinity(ally.weaponType);
            if (affinity == WeaponAffinity.High) {
                orderedEnemies.Add(enemy);
            }
        }

        // その他を弱点の次に追加追加
        for (int ii = 0; ii < _enemies.Count; ii++) {
            var enemy = _enemies[ii];
            if (!enemy.IsAlive || enemy == _targetingEnemy) {
                continue;
            }

            if (!orderedEnemies.Contains(enemy)) {
                orderedEnemies.Add(enemy);
            }
        }

        return orderedEnemies;
    }

    /// <summary>
    /// スキルタイプ : 1 複数攻撃
    /// </summary>
    /// <param name="ally"></param>
    /// <param name="skill"></param>
    /// <returns></returns>
    BattleController.DamageInformation[] CreateSkillInformationMonoAttack(AllyController ally, IMasterCharacterSkillData skill)
    {
        // Read as the hit count. A value of zero or less logs and returns null instead of an
        // array.
        int numberOfAttacks = skill.effectValue2;       // 攻撃回数
        if (numberOfAttacks <= 0) {
            Dbg.Error("bug/skill effectValue2 is zero: " + skill.characterSkillId);
            return null;
        }

        int attackingEnemyIndex = 0;

        // 攻撃対象の敵（未格納、状態、弱点含め）
        var orderedEnemies = CreateAttackOrder(ally);

        var infos = new System.Collections.Generic.List<BattleController.DamageInformation>(numberOfAttacks);
        uint totalDamageCausedForSingleEnemy = 0;
        for (int ii = 0; ii < numberOfAttacks; ii++) {

            // Base damage per hit is AttackPoints scaled by effectValue3 as a percentage. For
            // example, 200 attack and 150 give 300, truncated by the uint cast.
            uint damagePoints = (uint)(ally.AttackPoints * (skill.effectValue3 / 100.0f));
            uint damagePointsOriginal = damagePoints;

            // レアリティによる補正とレベルによる補正
            EnemyController enemy = orderedEnemies[attackingEnemyIndex];

            var attckerAffinity = enemy.CompareAttackerWeaponAffinity(ally.weaponType);
            // Affinity is applied first and defence second. The result is then compared with the
            // base value to label the hit.
            damagePoints = BattleUtils.CalculateAffinityDamagePoints(ally, damagePoints, attckerAffinity, false);
            damagePoints = enemy.CalculateActualDefenseDamage(damagePoints, ally.weaponType, false);

            //正しくないけどことでDPが違えば耐性に関係なく何かが起きたのでそれっぽい感じにとうろくする
            if (damagePointsOriginal < damagePoints)
            {
                attckerAffinity = SG2.WeaponAffinity.High;
            }
            else if (damagePointsOriginal > damagePoints)
            {
                attckerAffinity = SG2.WeaponAffinity.Low;
            }
            else
            {
                attckerAffinity = SG2.WeaponAffinity.Equal;
            }
            // This total applies to the current enemy only and is reset to zero when the index
            // moves to the next one.
            totalDamageCausedForSingleEnemy += damagePoints;

            // ダメージ情報
            BattleController.DamageInformation damageInfo = new BattleController.DamageInformation();
            damageInfo.attackWeaponType = ally.weaponType;
            damageInfo.enemy = enemy;
            damageInfo.damagePoints = damagePoints;
            damageInfo.damagePointsOriginal = damagePointsOriginal;
            damageInfo.damageCount = ally.SkillDamageCount;
            damageInfo.multiplier = 1;
            damageInfo.attckerAffinity = attckerAffinity;
            damageInfo.skillId = ally.Proxy.characterSkillId;
            damageInfo.isSkillAttack = true;
            damageInfo.isEnemiesEffectView = true;
            damageInfo.isCritical = false;
            // Remaining HP after every hit so far on this enemy, floored at zero.
            damageInfo.enemyAfterHP = (int)(enemy.HitPoints - totalDamageCausedForSingleEnemy);
            if (damageInfo.enemyAfterHP <= 0) {
                damageInfo.enemyAfterHP = 0;
            }

            infos.Add(damageInfo);
            enemy.AddExpectedDamage(damageInfo);

            // 敵のHPが削り終わったら、他の敵をおいかける
            if (totalDamageCausedForSingleEnemy >= enemy.HitPoints) {
                totalDamageCausedForSingleEnemy = 0;
                // With three hits of 60 on a 100 HP lead enemy: hit one leaves 40, hit two brings
                // the total to 120 and moves on, and hit three lands on the next enemy. With only
                // one enemy, the loop stops after two entries.
                attackingEnemyIndex++;

                // 攻撃する敵がいなくなったらもう攻撃しない
                if (attackingEnemyIndex >= orderedEnemies.Count ) {
                    break;
                }
            }
        }
        return infos.ToArray();
    }

    /// <summary>
    /// スキルタイプ : 3 全体攻撃
    /// </summary>
    /// <param name="ally"></param>
    /// <param name="skill"></param>
    /// <returns></returns>
    BattleController.DamageInformation[] CreateSkillInformationAllAttack(AllyController ally, IMasterCharacterSkillData skill)
    {
        // One entry per listed enemy. Each starts from the same base and is then adjusted for that
        // enemy's affinity and defence.
        BattleController.DamageInformation[] infos = new BattleController.DamageInformation[_enemies.Count];

        for (int ii = 0; ii < _enemies.Count; ii++) {
            EnemyController enemy = _enemies[ii];

            uint damagePoints = (uint)(ally.AttackPoints * (skill.effectValue3 / 100.0f));
            uint damagePointsOriginal = damagePoints;
            var attckerAffinity = enemy.CompareAttackerWeaponAffinity(ally.weaponType);
            damagePoints = BattleUtils.CalculateAffinityDamagePoints(ally, damagePoints, attckerAffinity, false);
            damagePoints = enemy.CalculateActualDefenseDamage(damagePoints, ally.weaponType, false);

            //正しくないけどことでDPが違えば耐性に関係なく何かが起きたのでそれっぽい感じにとうろくする
            if (damagePointsOriginal < damagePoints)
            {
                attckerAffinity = SG2.WeaponAffinity.High;
            }
            else if (damagePointsOriginal > damagePoints)
            {
                attckerAffinity = SG2.WeaponAffinity.Low;
            }
            else
            {
                attckerAffinity = SG2.WeaponAffinity.Equal;
            }

            // ダメージ情報
            BattleController.DamageInformation damageInfo = new BattleController.DamageInformation();
            damageInfo.attackWeaponType = ally.weaponType;
            damageInfo.enemy = enemy;
            damageInfo.damagePoints = damagePoints;
            damageInfo.damagePointsOriginal = damagePointsOriginal;
            damageInfo.damageCount = ally.SkillDamageCount;
            damageInfo.multiplier = 1;
            damageInfo.continuous = 1;
            damageInfo.attckerAffinity = attckerAffinity;
            damageInfo.skillId = ally.Proxy.characterSkillId;
            damageInfo.isSkillAttack = true;
            damageInfo.isEnemiesEffectView = true;
            damageInfo.isCritical = false;
            // Unlike type 1, only this single hit counts toward the remaining HP.
            damageInfo.enemyAfterHP = (int)(enemy.HitPoints - damagePoints);
            if (damageInfo.enemyAfterHP <= 0) {
                damageInfo.enemyAfterHP = 0;
            }

            enemy.AddExpectedDamage(damageInfo);

            infos[ii] = damageInfo;
        }

        return infos;
    }

    /// <summary>
    /// スキルタイプ : 4 全体固定ダメージ
    /// </summary>
    /// <param name="ally"></param>
    /// <param name="skill"></param>
    /// <returns></returns>
    BattleController.DamageInformation[] CreateSkillInformationAllAttackFix(AllyController ally, IMasterCharacterSkillData skill)
    {
        BattleController.DamageInformation[] infos = new BattleController.DamageInformation[_enemies.Count];

        for (int ii = 0; ii < _enemies.Count; ii++) {
            EnemyController enemy = _enemies[ii];

            // The base is the flat effectValue1. Affinity still scales it, but
            // CalculateActualDefenseDamage is not applied.
            uint damagePoints = (uint)skill.effectValue1;
            uint damagePointsOriginal = damagePoints;
            var attckerAffinity = enemy.CompareAttackerWeaponAffinity(ally.weaponType);
            damagePoints = BattleUtils.CalculateAffinityDamagePoints(ally, damagePoints, attckerAffinity, false);
            SkillBuffData buffData = enemy.EnemySkillBuff.GetCombineSkillBuff();
            // Fixed damage skips enemy defence, and only an invincible buff overrides it, which
            // forces zero damage and Low.
            if (null != buffData && buffData.isInvincible) {
                damagePoints = 0;
                attckerAffinity = WeaponAffinity.Low;
            }

            // ダメージ情報
            BattleController.DamageInformation damageInfo = new BattleController.DamageInformation();
            damageInfo.attackWeaponType = ally.weaponType;
            damageInfo.enemy = enemy;
            damageInfo.damagePoints = damagePoints;
            damageInfo.damagePointsOriginal = damagePointsOriginal;
            damageInfo.damageCount = ally.SkillDamageCount;
            damageInfo.multiplier = 1;
            damageInfo.continuous = 1;
            damageInfo.attckerAffinity = attckerAffinity;
            damageInfo.skillId = ally.Proxy.characterSkillId;
            damageInfo.isSkillAttack = true;
            damageInfo.isEnemiesEffectView = true;
            damageInfo.isCritical = false;
            damageInfo.enemyAfterHP = (int)(enemy.HitPoints - damagePoints);
            if (damageInfo.enemyAfterHP <= 0) {
                damageInfo.enemyAfterHP = 0;
            }

            enemy.AddExpectedDamage(damageInfo);

            infos[ii] = damageInfo;
        }

        return infos;
    }

    // スキルタイプ : 5 敵一部の攻撃
    BattleController.DamageInformation[] CreateSkillInformationEnemiesCutHitPoints(AllyController ally, IMasterCharacterSkillData skill)
    {
        BattleController.DamageInformation[] infos = new BattleController.DamageInformation[_enemies.Count];

        for (int ii = 0; ii < _enemies.Count; ii++) {
            EnemyController enemy = _enemies[ii];

            // 情報初期化
            BattleController.DamageInformation damageInfo = new BattleController.DamageInformation();
            damageInfo.attackWeaponType = ally.weaponType;
            damageInfo.enemy = enemy;
            // Takes a fraction of current HP, reading effectValue3 as a percentage clamped to
            // 0..1. For example, 1000 HP and 30 give 300, while 150 clamps to the full 1000.
            float permyriadAfterSkill = Mathf.Clamp01(skill.effectValue3 / 100.0f);
            uint damagePoints = (uint)((double)enemy.HitPoints * (double)permyriadAfterSkill);
            damageInfo.damagePoints = (uint)damagePoints;
            damageInfo.damagePointsOriginal = (uint)damagePoints;
            // Affinity is always Equal here, or Low under an invincible buff. That buff also
            // zeroes damagePoints, while damagePointsOriginal keeps the computed value.
            damageInfo.attckerAffinity = SG2.WeaponAffinity.Equal;
            SkillBuffData buffData = enemy.EnemySkillBuff.GetCombineSkillBuff();
            if (null != buffData && buffData.isInvincible) {
                damageInfo.damagePoints = 0;
                damageInfo.attckerAffinity = WeaponAffinity.Low;
            }
            // Fixed at one damage count, unlike the other builders, which take the ally's
            // SkillDamageCount.
            damageInfo.damageCount = 1;
            damageInfo.multiplier = 1;
            damageInfo.continuous = 1;
            damageInfo.skillId = ally.Proxy.characterSkillId;
            damageInfo.isSkillAttack = true;
            damageInfo.isEnemiesEffectView = true;
            damageInfo.isCritical = false;
            damageInfo.enemyAfterHP = (int)(enemy.HitPoints - damageInfo.damagePoints);
            if (damageInfo.enemyAfterHP <= 0) {
                damageInfo.enemyAfterHP = 0;
            }

            enemy.AddExpectedDamage(damageInfo);

            infos[ii] = damageInfo;
        }

        return infos;
    }

    //  スキルタイプ : 5 : 敵一部削り
    AllyMove.ActionHandler SkillLogisticsEnemiesCutHitPoints(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            // Zero damage does nothing, so an invincible enemy gets no particle, no HP loss and no
            // damage event.
            if (
                    damageInfo.damagePoints > 0 )
            {
                ally.InstantiateSkillEffectParticle (damageInfo.enemy.transform.position);
                damageInfo.enemy.InflictDamage (damageInfo.damagePoints);
                BattleEventNotifier.Instance.OnEnemyDamage(damageInfo.damagePoints, damageInfo.isCritical, damageInfo.enemy.CompareAttackerWeaponAffinity(damageInfo.attackWeaponType), battle.IsBoss);
            }
        };

        return func;
    }

    // スキルタイプ : 6 敵ターン
    BattleController.DamageInformation[] CreateSkillInformationEnemiesTurn(AllyController ally, IMasterCharacterSkillData skill)
    {
        BattleController.DamageInformation[] infos = new BattleController.DamageInformation[_enemies.Count];

        // In this entry, damagePoints carries the turn count from effectValue2 rather than damage.
        // The enemy's HP is left as it is.
        var turn = (uint)skill.effectValue2;
        for (int ii = 0; ii < _enemies.Count; ii++) {
            EnemyController enemy = _enemies[ii];

            BattleController.DamageInformation damageInfo = new BattleController.DamageInformation();
            damageInfo.attackWeaponType = ally.weaponType;
            damageInfo.enemy = enemy;
            damageInfo.damagePoints += turn;
            damageInfo.damageCount = ally.SkillDamageCount;
            damageInfo.skillId = ally.Proxy.characterSkillId;
            damageInfo.isSkillAttack = true;
            damageInfo.isEnemiesEffectView = true;
            damageInfo.isCritical = false;
            damageInfo.enemyAfterHP = (int)enemy.HitPoints;

            enemy.AddExpectedDamage(damageInfo);

            infos[ii] = damageInfo;
        }

        return infos;
    }

    //  スキルタイプ : 6 : 敵ターン
    AllyMove.ActionHandler SkillLogisticsEnemiesTurn(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            damageInfo.enemy.OnSkillSuffer (battle, ally, weapon, damageInfo, 6u);
            SkillBuffData buffData = damageInfo.enemy.EnemySkillBuff.GetCombineSkillBuff();
            if (false == EnemySkillUtils.HasSkillEffectResistance (buffData, 6u)) {

                // Applied only when the enemy has no resistance to effect 6. OnSkillSuffer is
                // called and the particle is shown either way.
                damageInfo.enemy.TurnsLeft += damageInfo.damagePoints;
                UserQuestSkillBuffData skillBuffData = EnemySkillUtils.CreateTurnLeftUpEffectBuff (6u, 6u, (int)damageInfo.enemy.TurnsLeft);
                damageInfo.enemy.EnemySkillBuff.Add (skillBuffData);
            }
            ally.InstantiateSkillEffectParticle (damageInfo.enemy.transform.position);
        };

        return func;
    }

    /// <summary>
    /// 単体スキル用ダメージ計算情報
    /// </summary>
    /// <param name="ally"></param>
    /// <param name="skill"></param>
    /// <returns></returns>
    BattleController.DamageInformation[] CreateSkillInformationOne(AllyController ally, IMasterCharacterSkillData skill, bool enemyEffect)
    {
        // スキル用
        BattleController.DamageInformation[] infos = new BattleController.DamageInformation[1];

        // Always the first living enemy. These types act on the party or the board, so the entry
        // mainly carries the skill id and the effect-view flag into Execute.
        EnemyController enemy = _enemies[0];

        // ダメージ情報
        BattleController.DamageInformation damageInfo = new BattleController.DamageInformation();
        damageInfo.attackWeaponType = ally.weaponType;
        damageInfo.enemy = enemy;
        damageInfo.attckerAffinity = SG2.WeaponAffinity.Equal;
        damageInfo.damageCount = 1;
        damageInfo.multiplier = 1;
        damageInfo.continuous = 1;
        damageInfo.skillId = ally.Proxy.characterSkillId;
        damageInfo.isSkillAttack = true;
        damageInfo.isEnemiesEffectView = enemyEffect;      // スキル自体に攻撃が含まれている場合はfalse
        damageInfo.isCritical = false;
        // Remaining HP equals current HP, since these entries deal no damage.
        damageInfo.enemyAfterHP = (int)enemy.HitPoints;

        enemy.AddExpectedDamage(damageInfo);

        infos[0] = damageInfo;

        return infos;
    }

    // スキルタイプ : 7  : パーティー回復（単体スキル）
    AllyMove.ActionHandler SkillLogisticsPartyHeal(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = GetCharacterSkillData (damageInfo.skillId);
            // 味方全体回復
            uint healValue = (uint)(battle.Allies.MaxHitPoints * (characterSkillData.effectValue3 / 100.0f));
            battle.Allies.Heal (healValue,battle);
        };

        return func;
    }

    // スキルタイプ : 2  : パーティー回復 (攻撃とセットの回復スキル）
    AllyMove.ActionHandler SkillLogisticsPartyHealWithAttack(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = GetCharacterSkillData (damageInfo.skillId);
            // 味方全体回復
            uint healValue = (uint)(battle.Allies.MaxHitPoints * (characterSkillData.effectValue1 / 100.0f));
            battle.Allies.Heal (healValue,battle);
        };

        return func;
    }

    // スキルタイプ : 8  : パーティー回復 (SCゲージチャージ)
    AllyMove.ActionHandler SkillLogisticsPartyHealWithSkillCharge(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = GetCharacterSkillData (damageInfo.skillId);
            // 味方全体回復
            uint healValue = (uint)(battle.Allies.MaxHitPoints * (characterSkillData.effectValue3 / 100.0f));
            battle.Allies.Heal (healValue, battle);

            // スキル充填
            if (UnityEngine.Random.Range(0,100) < characterSkillData.effectValue1) {
                var allies = battle.Allies.Units;
                for (int ii = 0; ii < allies.Length; ii++) {
                    // 使用者以外でSCされていなければチャージする
                    var tmpAlly = allies[ii];

                    if (tmpAlly == ally) {
                        continue;
                    }

                    if (tmpAlly.IsSkillCharged == false) {
                        // Adds effectValue2 percent of that ally's required turns, truncated. For
                        // example, 10 turns and 50 add 5.
                        uint turnsRequired = (uint)(tmpAlly.Proxy.skillTurnsRequired * (characterSkillData.effectValue2 / 100.0f));
                        tmpAlly.SkillTurns += turnsRequired;
                    }
                }
            }
        };

        return func;
    }

    // スキルタイプ : 27  : 穴攻撃　回復スキル
    AllyMove.ActionHandler SkillHealByRecoveryPoint(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = GetCharacterSkillData (damageInfo.skillId);
            // 味方全体回復
            uint healValue = (uint)(ally.RecoveryPoints * (characterSkillData.effectValue3 / 100.0f));
            battle.Allies.Heal (healValue, battle);
        };

        return func;
    }

    // 定数回復スキル
    AllyMove.ActionHandler SkillHealFix(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = GetCharacterSkillData (damageInfo.skillId);
            // 味方全体回復
            uint healValue = (uint)characterSkillData.effectValue1;
            battle.Allies.Heal (healValue, battle);
        };

        return func;
    }

    // スキルタイプ : 9  : 指定の色のセル変更スキル
    AllyMove.ActionHandler SkillLogisticsPuzzleCellsChange(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            ally.InstantiateSkillEffectParticle (ally.transform.position);
            var characterSkillData = GetCharacterSkillData (damageInfo.skillId);

            int val = characterSkillData.effectValue1;// 5[bit]-4[bit]-3[bit]-2[bit]-1[bit].
            // The last decimal digit is the value to change cells to, and the digits above it are
            // the values to replace. So 125 turns cells of value 2 and 1 into 5, 7 turns every
            // cell into 7, and a last digit of 0 is rejected.
            int valueBefore = (int)(val / 10);
            int valueAfter = val % 10;

            if (valueAfter == 0)
            {
                Debug.LogError("effectValue1 error skillId:"+damageInfo.skillId);
                return;
            }

            UIPuzzleCell[] puzzleCells = QuestController.Instance.puzzle.PuzzleCells;

            bool isChange = false;

            if (valueBefore == 0) {
                // 指定値無しで全セルを変化させる
                for (int ii = 0; ii < puzzleCells.Length; ii++) {
                    puzzleCells[ii].CellTypeChange (valueAfter);
                    isChange = true;
                }
            } else {
                bool isSE = false;
                // 5~0のbit位置でともに指定値に一致すれば置き換え
                var cells = new System.Collections.Generic.List<UIPuzzleCell>(puzzleCells.Length);
                cells.AddRange (puzzleCells);

                while (valueBefore > 0) {
                    int tmp = valueBefore % 10;
                    // Iterates backwards so that RemoveAt does not skip entries. Removing a
                    // converted cell keeps a later digit from matching it again.
                    for (int jj = cells.Count - 1; jj >= 0; jj--) {
                        if (cells[jj].Cell.Value == tmp) {
                            cells[jj].CellTypeChange(valueAfter);
                            isChange = true;
                            cells.RemoveAt(jj);
                            isSE = true;
                        }
                    }

                    valueBefore /= 10;
                }
                // The panel-change sound plays only in the selective branch, and only when some
                // cell matched.
                if (isSE) {
                    battle.panelChangeSE.Play(string.Empty);
                }
            }

            if (isChange) {
                // 変更したら通知する
                var quest = QuestController.Instance;
                // In multiplayer the cover is lifted only on this client's turn; in single player
                // it is always lifted.
                if (quest.IsMultiplayer) {
                    if (quest.gameRoomManager.IsMyTurn) {
                        quest.puzzle.CoverActive (false, 0.2f);
                    }
                } else {
                    quest.puzzle.CoverActive (false, 0.2f);
                }
                // クエストイベント
                List<uint> cellValues = new List<uint>();
                // Reports the values of every cell after the change, not only the changed ones.
                foreach (var cell in QuestController.Instance.puzzle.PuzzleCells) {
                    cellValues.Add((uint)cell.Cell.Value);
                }
                BattleEventNotifier.Instance.OnChangePuzzle (cellValues);
            }
        };

        return func;
    }

    AllyMove.ActionHandler SkillLogisticsFeverTimeRecovery(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            // Shows only the particle on the caster; no game state is changed.
            ally.InstantiateSkillEffectParticle(ally.transform.position);
        };

        return func;
    }

    // 全キャラのスキルポイント+N
    AllyMove.ActionHandler SkillLogisticsSkillPointsCharge(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = this.GetCharacterSkillData(damageInfo.skillId);

            var allies = battle.Allies.Units;
            int cnt = 0;
            for (int ii = 0; ii < allies.Length; ii++) {
                // 使用者以外でSCされていなければチャージする
                var tmpAlly = allies[ii];

                if (tmpAlly == ally) {
                    continue;
                }

                if (tmpAlly.IsSkillCharged == false) {
                    var tmpSkill = tmpAlly.Proxy.Skill;
                    // Adds the target's turnsRequired multiplied by effectValue1 to each other
                    // ally that is not yet charged, with a particle on each.
                    uint turnsRequired = tmpSkill.turnsRequired * (uint)characterSkillData.effectValue1;
                    tmpAlly.SkillTurns += turnsRequired;

                    cnt++;

                    ally.InstantiateSkillEffectParticle(tmpAlly.transform.position);
                }
            }
            // The heal sound plays once if at least one ally was charged.
            if (0 < cnt) {
                SimpleSE.Play(battle.Allies.healSE, string.Empty);
            }
        };

        return func;
    }

    // スキルタイプ : 10 : 全キャラの指定属性攻撃+N
    AllyMove.ActionHandler SkillLogisticsBoostAttackPoints(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = this.GetCharacterSkillData (damageInfo.skillId);
            var allies = battle.Allies.Units;
            // effectValue1 weaponType, effectValue2 attackIncrease rate.
            int weaponTypes = characterSkillData.effectValue1;
            // FindAlly splits the value into digits, so 12 buffs the allies whose type numbers are
            // 2 or 1.
            var foundAllies = FindAlly (allies, weaponTypes);

            // No match ends the handler early, with no particle and no sound.
            if (null == foundAllies || foundAllies.Count == 0)
                return;

            foundAllies.ForEach (unit => {
                unit.Buff.AddBuff (characterSkillData, characterSkillData.effectValue2, -1);

                ally.InstantiateSkillEffectParticle (unit.transform.position);
            });

            // 味方回復音と同じ
            SimpleSE.Play (battle.Allies.healSE,string.Empty);
        };

        return func;
    }

    System.Collections.Generic.List<AllyController> FindAlly(AllyController[] allies, int weaponTypes)
    {
        if (null == allies || allies.Length == 0)
            return null;

        var foundAllies = new System.Collections.Generic.List<AllyController> (allies.Length);
        // Zero is replaced by 1234, so the loop matches type numbers 4, 3, 2 and 1 in that order.
        if (weaponTypes == 0) {
            weaponTypes = 1234;
        }

        while (weaponTypes > 0) {
            // Digits are read from the lowest upward, and matching allies are appended in that
            // digit order.
            int tmpVal = (int)(weaponTypes % 10);

            foreach (var tmpAlly in allies) {
                if(tmpAlly.WeaponTypeNumber != tmpVal)
                    continue;

                foundAllies.Add (tmpAlly);
            }

            weaponTypes /= 10;
        }

        return foundAllies;
    }

    // スキルタイプ : 11 : 指定属性キャラのHPMax+N
    AllyMove.ActionHandler SkillLogisticsBoostPartyHitPoints(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = GetCharacterSkillData (damageInfo.skillId);

            var allies = battle.Allies.Units;
            int cnt = 0;
            for (int ii = 0; ii < allies.Length; ii++) {
                // effectValue1 weaponType, effectValue2 attackIncrease rate.
                if (characterSkillData.effectValue1 != 1234 && characterSkillData.effectValue1 != 0) {
                    if (allies [ii].WeaponTypeNumber != characterSkillData.effectValue1)
                        continue;
                }

                allies[ii].Buff.AddBuff(characterSkillData, characterSkillData.effectValue2, -1);

                ally.InstantiateSkillEffectParticle(allies[ii].transform.position);
                cnt++;
            }
            if (0 < cnt) {
                // 味方回復音と同じ
                SimpleSE.Play(battle.Allies.healSE, string.Empty);
            }
        };

        return func;
    }

    // スキルタイプ : 12 : 味方全員受けるダメージを減少
    AllyMove.ActionHandler SkillLogisticsReductionDamage(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = this.GetCharacterSkillData(damageInfo.skillId);

            var allies = battle.Allies.Units;
            int cnt = 0;

            // The buff goes on the whole party, with effectValue2 in the third argument and -1 in
            // the second, the reverse of the per-ally buffs.
            battle.Allies.Buff.AddBuff (characterSkillData, -1, characterSkillData.effectValue2);

            for (int ii = 0; ii < allies.Length; ii++) {
                ally.InstantiateSkillEffectParticle(allies[ii].transform.position);
                cnt++;
            }
            // cnt always ends equal to the unit count, so the sound plays whenever the party has
            // at least one unit.
            if(0 < cnt) {
                // 味方回復音と同じ
                SimpleSE.Play(battle.Allies.healSE,string.Empty);
            }
        };

        return func;
    }

    // スキルタイプ : 13 : 味方全員受ける絶対ダメージを減少
    AllyMove.ActionHandler SkillLogisticsAbsoluteDefense(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = this.GetCharacterSkillData(damageInfo.skillId);

            var allies = battle.Allies.Units;
            int cnt = 0;

            // Uses the same party buff call as type 12; only the master data passed in differs.
            battle.Allies.Buff.AddBuff (characterSkillData, -1, characterSkillData.effectValue2);

            for (int ii = 0; ii < allies.Length; ii++) {
                ally.InstantiateSkillEffectParticle(allies[ii].transform.position);
                cnt++;
            }
            if(0 < cnt) {
                // 味方回復音と同じ
                SimpleSE.Play(battle.Allies.healSE,string.Empty);
            }
        };

        return func;
    }

    // スキルタイプ : 14 : 味方全員を継続回復
    AllyMove.ActionHandler SkillLogisticsContinuousHealHitPoints(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = this.GetCharacterSkillData(damageInfo.skillId);

            var allies = battle.Allies.Units;

            // The party buff takes effectValue2 in the second argument; no sound is played for
            // this type.
            battle.Allies.Buff.AddBuff (characterSkillData, characterSkillData.effectValue2, -1);

            for (int ii = 0; ii < allies.Length; ii++) {
                ally.InstantiateSkillEffectParticle(allies[ii].transform.position);
            }
        };

        return func;
    }

    // スキルタイプ : 16 : FEVER1段階目獲得
    AllyMove.ActionHandler SkillLogisticsFeverTimeIncrease(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            ally.InstantiateSkillEffectParticle(ally.transform.position);

            var characterSkillData = this.GetCharacterSkillData(damageInfo.skillId);

            battle.Allies.Buff.AddBuff (characterSkillData, characterSkillData.effectValue2, -1);

            // ゲージを1段階目までマックスにする
            QuestController questController = QuestController.Instance;
            SuperChainController sc = questController.superChain;
            // After the buff is added, the super chain gauge is filled at once.
            sc.FullCharge ();
        };

        return func;
    }

    // スキルタイプ : 15 スキル効果を全て集計して、属性ごとのセル出現確率を変化させる
    AllyMove.ActionHandler SkillLogisticsPuzzleCellsHealLimit(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            ally.InstantiateSkillEffectParticle(ally.transform.position);

            var characterSkillData = this.GetCharacterSkillData(damageInfo.skillId);

            battle.Allies.Buff.AddBuff (characterSkillData, characterSkillData.effectValue2, -1);

            // Collects every buff state of this skill type, so earlier casts combine with the
            // current one.
            var states = battle.Allies.Buff.GetBuffStates (characterSkillData.skillType,
                    true, false);
            if (null != states) {
                var effectValues = new Dictionary<int, int>();

                foreach (var tmpState in states) {
                    tmpState.ForEachEffectValue ((ef1, ef2, ef3) => {
                        while(ef1 > 0) {
                            int weaponType = ef1 % 10;
                            if (false == effectValues.ContainsKey (weaponType)) {
                                effectValues.Add (weaponType, 0);
                            }
                            // Effects for the same weapon type compound as percentages, with
                            // integer division. Starting from 0, an ef3 of 20 gives 20, and a
                            // second 20 gives (120*120)/100-100 = 44.
                            effectValues [weaponType] = (effectValues [weaponType] + 100) * (ef3 + 100) / 100 - 100;

                            ef1 /= 10;
                        }
                    });
                }

                foreach (var effectValue in effectValues) {
                    // Handed on as a fraction, so 44 becomes 0.44.
                    float increaseProbability = effectValue.Value / 100.0f;
                    QuestController.Instance.puzzle.ChangeProbability ((WeaponType)effectValue.Key, increaseProbability);
                }
            }
        };

        return func;
    }

    // スキルタイプ : 25 指定属性の味方攻撃力を上げる
    AllyMove.ActionHandler SkillLogisticsSuperChainBoostAttackPoints(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = this.GetCharacterSkillData (damageInfo.skillId);

            var allies = battle.Allies.Units;
            // effectValue1 weaponType, effectValue2 attackIncrease rate.
            int weaponTypes = characterSkillData.effectValue1;
            // Same selection and buff as type 10, using effectValue1 for the types and
            // effectValue2 for the rate.
            var foundAllies = FindAlly (allies, weaponTypes);

            if (null == foundAllies || foundAllies.Count == 0)
                return;

            foundAllies.ForEach (unit => {
                unit.Buff.AddBuff (characterSkillData, characterSkillData.effectValue2, -1);

                ally.InstantiateSkillEffectParticle (unit.transform.position);
            });

            // 味方回復音と同じ
            SimpleSE.Play (battle.Allies.healSE, string.Empty);
        };

        return func;
    }

    // スキルタイプ : 17 :  敵に属性耐性を弱にする
    AllyMove.ActionHandler SkillLogisticsAttackWeakAffinity(AllyController ally)
    {
        AllyMove.ActionHandler func = (battle, weapon, damageInfo) => {
            var characterSkillData = this.GetCharacterSkillData(damageInfo.skillId);

            // Reads the shared _enemies list that Execute built. Each enemy gets the particle and
            // OnSkillSuffer, and the buff only when it has no resistance to effect 17.
            for (int ii = 0; ii < _enemies.Count; ii++) {
                ally.InstantiateSkillEffectParticle (_enemies[ii].transform.position);

                _enemies[ii].OnSkillSuffer(battle, ally, weapon, damageInfo, 17u);
                SkillBuffData buffData = _enemies[ii].EnemySkillBuff.GetCombineSkillBuff();
                if (false == EnemySkillUtils.HasSkillEffectResistance (buffData, 17u)) {

                    _enemies [ii].Buff.AddBuff (characterSkillData, characterSkillData.effectValue2, -1);
                }
            }
        };

        return func;
    }

    // 敵の中心座標を作る
    public static UnityEngine.Vector2 CalculatePositionEnemiesCenter(EnemiesController enemies)
    {
        Vector2 enemiesCenter = Vector2.zero;

        int enemyCount = 0;
        for (int ii = 0; ii < enemies.Units.Length; ii++) {
            var enemy = enemies.Units[ii];
            if (enemy.IsAlive) {
                enemiesCenter += enemy.IdlePos;
                enemyCount++;
            }
        }

        // Zero living enemies return Vector2.zero instead of dividing by zero.
        if (enemyCount <= 0) {
            return Vector2.zero;
        }

        enemiesCenter /= enemyCount;

        return enemiesCenter;
    }

    // 一番前の敵の座標を作る
    public static UnityEngine.Vector2 CalculatePositionEnemiesFront(EnemiesController enemies)
    {
        Vector2 enemiesCenter = Vector2.zero;
        Vector2 frontPos = Vector2.zero;
        bool first = true;

        int enemyCount = 0;
        for (int ii = 0; ii < enemies.Units.Length; ii++) {
            var enemy = enemies.Units[ii];
            if (enemy.IsAlive) {
                enemiesCenter += enemy.IdlePos;
                // Front means the greatest x. Living enemies at (1,0) and (3,2) give (3,1): the
                // average y with the front x.
                if (first || frontPos.x < enemy.IdlePos.x) {
                    first = false;
                    frontPos = enemy.IdlePos;
                }
                enemyCount++;
            }
        }

        if (enemyCount <= 0) {
            return Vector2.zero;
        }

        enemiesCenter /= enemyCount;
        enemiesCenter.x = frontPos.x;

        return enemiesCenter;
    }

    // 味方の座標を作る
    public static UnityEngine.Vector2 CalculatePositionAlliesCenter(AlliesController allies)
    {
        Vector2 enemiesCenter = Vector2.zero;

        int enemyCount = 0;
        for (int ii = 0; ii < allies.Units.Length; ii++) {
            var enemy = allies.Units[ii];
            if (enemy.IsAlive) {
                enemiesCenter += enemy.IdlePos;
                enemyCount++;
            }
        }

        // Averages the IdlePos of living allies, returning Vector2.zero when none are alive.
        if (enemyCount <= 0) {
            return Vector2.zero;
        }

        enemiesCenter /= enemyCount;

        return enemiesCenter;
    }

    // 化面左の座標を作る
    public static UnityEngine.Vector2 CalculatePositionScreenLeft(Vector3 screenLeftPos, EnemiesController enemies)
    {
        Vector2 frontPos = CalculatePositionEnemiesFront (enemies);
        // Keeps the y from the front-enemy result and swaps in the given screen x.
        frontPos.x = screenLeftPos.x;

        return frontPos;
    }

    protected SG2.MasterCharacterSkillData GetCharacterSkillData(uint skillId)
    {
        // Looks up the master skill by id in the participation's battle state. The handlers call
        // it with damageInfo.skillId, which receivers fill from their own ally.
        return _participation.battleStateData.masterData.characterSkills[skillId];
    }

}
