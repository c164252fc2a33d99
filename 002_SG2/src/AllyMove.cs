/*
 * Drives one ally's battle action over a list of damage entries: a normal attack, an attack skill
 * or a support skill. A normal attack starts in the ExecuteDelayed coroutine, runs the ally to its
 * target, plays the attack and returns to idle through a chain of callbacks. Skills first move the
 * ally to a boot position taken from its settings, then hit targets one after another or all
 * together. Each hit goes through a handler built per damage entry, which splits the damage across
 * hits, updates the enemy's HP and drives the floating damage label. The fields _battle,
 * _rootAction, _rootComplete and _currentMonoTargetIndex are set when an action starts and are
 * read by every later callback of that action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;


public class AllyMove
{
    protected AllyController _ally;
    /// <summary>
    /// Index into _damageInfo of the entry being attacked: -1 between actions, 0 at the start of a
    /// skill, and stepped up by OnSkillRepeatAttackComplete for one-by-one skills.
    /// </summary>
    protected int _currentMonoTargetIndex;
    private GameObject _airTarget;

    protected SG2.IUserCurrentQuestParticipationData _participation;

    public AllyMove (
        AllyController ally,
        BattleController.DamageInformation[] damageInfos,
        SG2.IUserCurrentQuestParticipationData participation
        )
    {
        _ally = ally;
        _damageInfo = damageInfos;
        _currentMonoTargetIndex = -1;

        _participation = participation;
    }

    public AllyController Ally {
        get { return _ally; }
    }


    public EnemyController Enemy {
        // Enemy and Damage always read the first entry, so the array must not be empty. The
        // critical check and the last-attack direction go through them even when a later entry is
        // the one being attacked.
        get { return _damageInfo[0].enemy; }
    }

    public BattleController.DamageInformation Damage {
        get { return _damageInfo[0]; }
    }

    public delegate void ActionHandler (
        BattleController battle,
        WeaponController weapon,
        BattleController.DamageInformation damageInfo);

    /// <summary>
    /// Damage entries given at construction; the hit handlers change their attackCount and
    /// totalDamage as hits land.
    /// </summary>
    protected BattleController.DamageInformation[] _damageInfo;
    /// <summary>
    /// Set at the start of every action: the caller's per-entry action, its completion callback and
    /// the battle. Handlers and completion callbacks read them later.
    /// </summary>
    protected ActionHandler _rootAction;
    protected TweenCallback _rootComplete;
    protected BattleController _battle;

    /// <summary>
    /// Coroutine that waits out the delay, then waits for the ally's current attack motion to end,
    /// then starts a normal attack on entry targetIndex. For a critical the wait is split so the
    /// critical boot comes criticalIntervalOnce before the attack: with delay 1.0 and interval 0.3
    /// it waits 0.7, boots, then waits 0.3 more.
    /// </summary>
    public System.Collections.IEnumerator ExecuteDelayed (float delay, float criticalIntervalOnce, BattleController battle, int targetIndex, ActionHandler damage, bool lastAttack, TweenCallback complete)
    {
        if ( Damage.isCritical )
        {
            yield return new WaitForSeconds( delay - criticalIntervalOnce );
            
            _ally.CriticalBoot(  battle.Allies );
            // Outside super chain mode the banner background stays up only for the interval
            // between the critical boot and the attack.
            if ( QuestController.Instance.IsSuperChainMode == false ) QuestController.Instance.SuperchainBannerBackgroundShow();
            
            yield return new WaitForSeconds( criticalIntervalOnce );
            if ( QuestController.Instance.IsSuperChainMode == false ) QuestController.Instance.SuperchainBannerBackgroundClose();
        }
        else
        if ( delay <= 0f ) yield return new WaitForEndOfFrame();
        else               yield return new WaitForSeconds(delay);
        
        while ( _ally.IsAttackMotioning ) yield return null;

        // The last-attack direction always uses the first entry's enemy, whatever targetIndex is.
        if ( lastAttack )      battle.StartLastAttackDirection( Enemy );
        // The flag blocks the next queued attack in its wait loop until the wrapped completion
        // below clears it.
        _ally.IsAttackMotioning = true;
        
        _battle = battle;
        _rootAction = damage;
        // The caller's complete is wrapped so the motion flag is released before it runs.
        _rootComplete = () => {
            _ally.IsAttackMotioning = false;
            complete();
        };
        _currentMonoTargetIndex = targetIndex;
        Execute();
    }

    /// <summary>
    /// Builds the per-hit handler for one damage entry. The ally calls it once per hit, and it
    /// expects exactly damageCount calls. The hits share the captured label and
    /// originalTotalDamage, so each handler serves one attack only. start runs on the first hit and
    /// damage runs after the last.
    /// </summary>
    protected AllyController.DamageHandler CreateDamageHandler (
        BattleController.DamageInformation dmgInfo, ActionHandler damage, TweenCallback start = null)
    {
        AnimatedHitPointsLabel label = null;
        // Any affinity other than Equal gets the scaling finish on the label, with a scale and
        // offset chosen from that affinity.
        bool hasAffinity = dmgInfo.attckerAffinity != SG2.WeaponAffinity.Equal;
        float showScale = _battle.UI.GetDamagePointsShowScale(dmgInfo.attckerAffinity);
        float showTranslateY = _battle.UI.GetDamagePointsShowTranslate(dmgInfo.attckerAffinity);
        Color color = _battle.Allies.GetDamagePointsColorForUnit(_ally);

        uint originalTotalDamage = 0;

        // Final label callback: it returns the label to the UI pool and drops the reference.
        TweenCallback complete = () => {
            _battle.UI.RecycleHitPoints(label);
            label = null;
        };

        AllyController.DamageHandler handler = (WeaponController weapon) => {
            // Calls past damageCount are logged and ignored, so HP and the label are not touched
            // again. A damageCount of zero always stops here.
            if ( dmgInfo.attackCount >= dmgInfo.damageCount )
            {
                Dbg.Error( "Unexpected call to damage delegate" );
                return;
            }
            
            if ( dmgInfo.attackCount == 0 && start != null ) start();
            dmgInfo.attackCount++;
            
            // Integer share per hit. The multiply and divide by 1000 cancel in ulong math, giving
            // floor(damagePoints / damageCount).
            uint damageSplit = (uint) (dmgInfo.damagePoints * 1000uL / (ulong) dmgInfo.damageCount / 1000uL);
            uint tempDamage;

            dmgInfo.totalDamage += damageSplit;
            // On the last hit the remainder is added so the hits sum to damagePoints: 100 over 3
            // hits gives 33, 33, then 33 + 1 = 34.
            if ( dmgInfo.attackCount == dmgInfo.damageCount )
            {
                if ( dmgInfo.totalDamage < dmgInfo.damagePoints )
                {
                     tempDamage = dmgInfo.damagePoints - dmgInfo.totalDamage;
                     damageSplit += tempDamage;
                     dmgInfo.totalDamage += tempDamage;
                }
            }
            
            Debug.Log("############# dmgInfo.damageCount:" +dmgInfo.damageCount);
            // A non-negative enemyAfterHP sets the enemy's HP straight to that value on every hit;
            // otherwise each hit subtracts its share.
            if (dmgInfo.enemyAfterHP >= 0)
            {
                dmgInfo.enemy.ReplaceHitPoint((uint)dmgInfo.enemyAfterHP);
            }
            else
            {
                dmgInfo.enemy.InflictDamage(damageSplit);
            }

            // The battle event fires once per entry, on its first hit, with the full damagePoints
            // rather than the share.
            if (dmgInfo.attackCount == 1)
            {
                BattleEventNotifier.Instance.OnEnemyDamage(
                    dmgInfo.damagePoints,
                    dmgInfo.isCritical,
                    dmgInfo.enemy.CompareAttackerWeaponAffinity(dmgInfo.attackWeaponType),
                    _battle.IsBoss
                    );
            }

            // The same split is run on damagePointsOriginal. The label counts up to this running
            // total hit by hit, while the final scaling animations show the entry's totalDamage.
            uint originalTemporaryDamage = (uint) (dmgInfo.damagePointsOriginal * 1000uL / (ulong) (long) dmgInfo.damageCount / 1000uL);
            originalTotalDamage += originalTemporaryDamage;
            if ( dmgInfo.attackCount == dmgInfo.damageCount )
            {
                if ( originalTotalDamage < dmgInfo.damagePointsOriginal )
                {
                     tempDamage = dmgInfo.damagePointsOriginal - originalTotalDamage;
                     originalTemporaryDamage += tempDamage;
                     originalTotalDamage += tempDamage;
                }
            }
            
            // The label is created on the first hit and reused for later hits until the finish
            // callback recycles it.
            if ( label == null )
            {
                label = dmgInfo.enemy.CreateDamageHitPoints(_battle);
                label.Initialize(
                    originalTotalDamage > 0 ? 1u : 0u,
                    color, UIWidget.Pivot.Left, 1);
            }

            dmgInfo.enemy.OnDamaged(_battle, _ally, weapon, dmgInfo, _rootComplete);
            // Between hits the label only counts up; the finishing effect and the caller's action
            // come on the last hit.
            if (dmgInfo.attackCount < dmgInfo.damageCount)
            {
                label.Animate(originalTotalDamage, Damage.isCritical, null);
            }
            else
            {
                // The critical branch is chosen by the first entry's flag through Damage, not by
                // dmgInfo's.
                if (Damage.isCritical)
                {
                    label.Animate(originalTotalDamage, Damage.isCritical,
                        delegate
                        {
                            //NOTE:引数1 表示するHP 引数2 ダメージエフェクト用Call back
                            label.CriticalScalingAnimate(dmgInfo.totalDamage , complete);
                        
                            _ally.CriticalHit(_battle.Allies, label.transform.position);
                        }
                    );
                    if (hasAffinity)
                    {
                        // The weak marker shows only when the attacker's weapon compares High
                        // against this enemy; other non-Equal results get the scaling alone.
                        SG2.WeaponAffinity affinity = BattleUtils.CompareAttackerWeaponAffinity(dmgInfo.attackWeaponType, dmgInfo.enemy.weaponType);
                        if (affinity == SG2.WeaponAffinity.High)
                        {
                            dmgInfo.enemy.ShowWeakAndReduce(WeakAndReduce.ANIMATION_TYPE.WEAK, _battle);
                        }
                    }
                }
                else if (hasAffinity)
                {
                    label.Animate(originalTotalDamage, Damage.isCritical,
                        delegate
                        {
                            label.ScalingAnimate(dmgInfo.totalDamage, showScale, showTranslateY, complete);
                        }
                    );
                    SG2.WeaponAffinity affinity = BattleUtils.CompareAttackerWeaponAffinity(dmgInfo.attackWeaponType, dmgInfo.enemy.weaponType);
                    if (affinity == SG2.WeaponAffinity.High)
                    {
                        dmgInfo.enemy.ShowWeakAndReduce(WeakAndReduce.ANIMATION_TYPE.WEAK, _battle);
                    }
                }
                else
                {
                    //NOTE:引数1 表示するHP 引数2 ダメージエフェクト用Call back
                    label.Animate(originalTotalDamage, Damage.isCritical, complete);
                }

                // The caller's action runs once per entry, after the last hit's label animation
                // has been started.
                if (damage != null)
                {
                    damage(_battle, weapon, dmgInfo);
                }
            }
        };
        return handler;
    }


    /// <summary>
    /// Normal attack chain: run to the current target, attack it for attackLoops with a handler for
    /// its entry, then go back to idle and pass on _rootComplete.
    /// </summary>
    protected void Execute ()
    {
        _ally.RunToAttack(
            _damageInfo[_currentMonoTargetIndex].enemy,
            _battle.Allies.attackRunTime,
            OnRunAttackComplete);
    }

    protected void OnRunAttackComplete ()
    {
        _ally.Attack(
            _damageInfo[_currentMonoTargetIndex].enemy,
            _damageInfo[_currentMonoTargetIndex].attackLoops,
            CreateDamageHandler(_damageInfo[_currentMonoTargetIndex], _rootAction),
            OnAttackComplete
            );
    }

    protected void OnAttackComplete ()
    {
        _ally.BackToIdle (false, _rootComplete, true);
        // Resetting the index marks that the ally has no current target.
        _currentMonoTargetIndex = -1;
    }

    #region スキル攻撃

    /// <summary>
    /// Moves the ally to where the skill starts, by skillBootPosition, and calls runcomplete on
    /// arrival. AllyIdle calls it at once without moving, and an unknown value logs an error and
    /// falls back to the enemies' center.
    /// </summary>
    private void SkillBootRun (BattleController battle,EnemiesController enemies, AlliesController allies, TweenCallback runcomplete) 
    {
        switch (_ally.skillBootPosition) 
        {
        case AllyController.SkillPosition.EnemiesCenter:
            _ally.EnemiesCenterRun (enemies, runcomplete);
            break;
        case AllyController.SkillPosition.EnemiesFront:
            _ally.EnemiesFrontRun (enemies, runcomplete);
            break;
        case AllyController.SkillPosition.EnemyFront:
            // EnemyFront reads the current entry, so the index must already be set; both skill
            // entry points set it to 0 first.
            _ally.RunToAttack (_damageInfo [_currentMonoTargetIndex].enemy, 0, runcomplete);
            break;
        case AllyController.SkillPosition.PartyCenter:
            _ally.AlliesCenterRun (allies, runcomplete);
            break;
        case AllyController.SkillPosition.AllyIdle:
            runcomplete ();
            break;
        case AllyController.SkillPosition.DisplayLeft:
            Vector2 leftTargetPosition = SkillAlliesPlan.CalculatePositionScreenLeft(battle.UI.ScreenLeftPosition, enemies);
            _ally.AtPositionRun (leftTargetPosition, runcomplete);
            break;
        default:
            Debug.LogError ("bug/ AllyController.SkillBootPosition");
            _ally.EnemiesCenterRun (enemies, runcomplete);
            break;
        }
    }

    /// <summary>
    /// Works out the point the skill aims at from skillTargetPosition. An unknown value logs an
    /// error and returns Vector2.zero.
    /// </summary>
    private Vector2 SkillTargetPosition (BattleController battle,EnemiesController enemies, AlliesController allies) 
    {
        Vector2 position = Vector2.zero;
        switch (_ally.skillTargetPosition) 
        {
        case AllyController.SkillPosition.EnemiesCenter:
            position = SkillAlliesPlan.CalculatePositionEnemiesCenter (enemies);
            break;
        case AllyController.SkillPosition.EnemiesFront:
            position = SkillAlliesPlan.CalculatePositionEnemiesFront (enemies);
            break;
        case AllyController.SkillPosition.EnemyFront:
            position = _damageInfo [_currentMonoTargetIndex].enemy.IdlePos;
            break;
        case AllyController.SkillPosition.PartyCenter:
            position = SkillAlliesPlan.CalculatePositionAlliesCenter (allies);
            break;
        case AllyController.SkillPosition.AllyIdle:
            position = _ally.IdlePos;
            break;
        case AllyController.SkillPosition.DisplayLeft:
            position = SkillAlliesPlan.CalculatePositionScreenLeft(battle.UI.ScreenLeftPosition, enemies);
            break;
        default:
            Debug.LogError ("bug/ AllyController.SkillBootPosition");
            break;
        }
        return position;
    }

    /// <summary>
    /// Shared completion for all-target skills: it returns to idle with the flags reversed from the
    /// normal attack's, clears the target index and destroys _airTarget if one exists.
    /// </summary>
    protected void OnSkillActionComplete ()
    {
        _ally.BackToIdle (true, _rootComplete, false);
        _currentMonoTargetIndex = -1;
        if (_airTarget != null) 
        {
            UnityEngine.Object.Destroy( _airTarget);
            _airTarget = null;
        }
    }

    /// <summary>
    /// Executes the attack skill.
    /// </summary>
    /// <param name="battle">Battle.</param>
    /// <param name="action">Action.</param>
    /// <param name="complete">Complete.</param>
    public void ExecuteAttackSkill(BattleController battle, ActionHandler action, TweenCallback complete) 
    {
        // State is stored before the ally moves, because the boot-run callback and every handler
        // read it.
        _battle = battle;
        _rootAction = action;
        _rootComplete = complete;
        _currentMonoTargetIndex = 0;

        // The target position is fixed now, before moving, and is later passed to all-target
        // skills.
        _targetPosition = SkillTargetPosition( battle, battle.Enemies, battle.Allies );
        SkillBootRun ( battle, battle.Enemies, battle.Allies, OnRunToAttackSkillBoot);
    }

    /// <summary>
    /// Runs once the ally reaches its boot position and picks the attack by skillType. Types 1 and
    /// 2 hit the entries one after another, 3 and 4 hit all entries at once, and 4 uses the
    /// shield-clearing handler. Any other type starts no attack.
    /// </summary>
    protected void OnRunToAttackSkillBoot() 
    {
        _currentMonoTargetIndex = 0;

        BattleController.DamageInformation dmgInfo = _damageInfo[_currentMonoTargetIndex];
        // skillType comes from master data keyed by the first entry's skillId.
        SG2.MasterCharacterSkillData skillParam = GetCharacterSkillData( dmgInfo.skillId );
        if ( skillParam.skillType == 1 || skillParam.skillType == 2 )
        {
            // The last-attack direction starts when this strike would leave no enemy alive, judged
            // for this entry alone.
            if ( IsSkillLastAttack( _battle.Enemies, dmgInfo ) ) _battle.StartLastAttackDirection( Enemy );

            // The fourth argument tells the ally whether this is the final target; with a single
            // entry it is already true.
            _ally.SkillAttack (
                dmgInfo.enemy,
                dmgInfo.enemy.BodyAimPos,
                CreateSkillDamageHandler( dmgInfo, _rootAction ),
                _currentMonoTargetIndex == _damageInfo.Length - 1 ? true : false,
                null,
                OnSkillRepeatAttackComplete);
        }
        else
        if ( skillParam.skillType == 3 )
        {
            // One handler per entry, all built up front because every target is struck in the same
            // motion.
            AllyController.DamageHandler[] damages = new AllyController.DamageHandler[_damageInfo.Length];
            for (int i = 0; i < damages.Length; i++) damages[i] = CreateSkillDamageHandler( _damageInfo[i], _rootAction );

            // For all-target skills the check sums each entry's damage per enemy.
            if ( IsSkillLastAttack( _battle.Enemies, _damageInfo ) ) _battle.StartLastAttackDirection( Enemy );
            
            _ally.SkillAllAttack (
                dmgInfo.enemy, 
                _targetPosition,
                _damageInfo, 
                damages,
                true,
                OnSkillActionComplete);
        }
        else
        if ( skillParam.skillType == 4 )
        {
            AllyController.DamageHandler[] damages = new AllyController.DamageHandler[_damageInfo.Length];
            bool clearDamageReduction = ( skillParam.effectValue3 == 1 );   //1=シールドブレイクあり
            for (int i = 0; i < damages.Length; i++) damages[i] = CreateAttackAllFixSkillDamageHandler( clearDamageReduction, _damageInfo[i], _rootAction );

            if ( IsSkillLastAttack( _battle.Enemies, _damageInfo ) ) _battle.StartLastAttackDirection( Enemy );

            _ally.SkillAllAttack (
                dmgInfo.enemy, 
                _targetPosition,
                _damageInfo, 
                damages,
                true,
                OnSkillActionComplete);
        }
    }

    /// <summary>
    /// Chains one-by-one skill hits: each completion moves on to the next entry until all are done,
    /// then returns to idle. With three entries, targets 0, 1 and 2 are hit, and the third
    /// completion raises the index to 3, which ends the chain.
    /// </summary>
    protected void OnSkillRepeatAttackComplete()
    {
        _currentMonoTargetIndex ++;

        if ( _currentMonoTargetIndex >= _damageInfo.Length )
        {
            _ally.BackToIdle( true, _rootComplete, false );
            _currentMonoTargetIndex = -1;
        }
        else
        {
            BattleController.DamageInformation dmgInfo = _damageInfo[_currentMonoTargetIndex];
            if ( IsSkillLastAttack( _battle.Enemies, dmgInfo ) ) _battle.StartLastAttackDirection( Enemy );
            _ally.SkillAttack (
                dmgInfo.enemy,
                dmgInfo.enemy.BodyAimPos,
                CreateSkillDamageHandler( dmgInfo, _rootAction ),
                _currentMonoTargetIndex == _damageInfo.Length - 1 ? true : false,
                null,
                OnSkillRepeatAttackComplete );
        }
    }

    /// <summary>
    /// Normal damage handler whose first hit also spawns the skill's particle on the target.
    /// </summary>
    protected AllyController.DamageHandler CreateSkillDamageHandler (
        BattleController.DamageInformation dmgInfo, ActionHandler action )
    {
        return CreateDamageHandler( dmgInfo, action, () => {
            _ally.InstantiateSkillEffectParticle( dmgInfo.enemy.BodyAimPos );
        } );
    }

    /// <summary>
    /// Damage handler for skillType 4. When clearDamageReduction is set, the first hit also clears
    /// the enemy's damage reduction for the ally's weapon type.
    /// </summary>
    protected AllyController.DamageHandler CreateAttackAllFixSkillDamageHandler (
        bool clearDamageReduction, BattleController.DamageInformation dmgInfo, ActionHandler action )
    {
        TweenCallback e = null;
        if ( clearDamageReduction ) {
                e = () => {
                    EnemyController enemy = dmgInfo.enemy;
                    _ally.InstantiateSkillEffectParticle(enemy.BodyAimPos);
                    
                    SkillBuffController skillBuff = enemy.EnemySkillBuff;
                    int weaponType = (int)_ally.weaponType;
                    // The shield-break effect plays only if something was actually cleared. It
                    // comes 0.6 s later from an empty sequence whose completion places it 60 units
                    // right of the body aim point, sized to the enemy, plays a sound and refreshes
                    // the enemy's state UI.
                    bool clear = skillBuff.ClearDamageReduction(weaponType);
                    if (clear)
                    {
                        Sequence sequence = new Sequence(new SequenceParms().OnComplete(() => {
                            Vector2 target = enemy.BodyAimPos;
                            target.x += 60;
                            int SizeType = EnemySkillUtils.GetEnemySizeType(enemy);
                            _ally.InstantiateShieldBreakEffect(target, SizeType);
                            SoundManager.Instance.PlaySE("106");
                            enemy.UpdateStateUI();
                        }));
                        sequence.AppendInterval(0.6f);
                        sequence.Play();
                    }
                };
        } else {
            e = () => {
                _ally.InstantiateSkillEffectParticle(dmgInfo.enemy.BodyAimPos);
            };
        }
        return CreateDamageHandler( dmgInfo, action, e );
    }

    #endregion

    #region 支援スキル

    /// <summary>
    /// Executes the logistics skill.
    /// </summary>
    /// <param name="battle">Battle.</param>
    /// <param name="logistics">Logistics.</param>
    /// <param name="complete">Complete.</param>
    public void ExecuteLogisticsSkill(BattleController battle, ActionHandler logistics, TweenCallback complete) 
    {
        _battle = battle;
        _rootAction = logistics;
        _rootComplete = complete;
        _currentMonoTargetIndex = 0;

        _targetPosition = SkillTargetPosition( battle, battle.Enemies, battle.Allies );
        SkillBootRun ( battle, battle.Enemies, battle.Allies, OnRunToLogisticsSkillBoot);
    }

    /// <summary>
    /// Support skills strike every entry in one motion. They pass false where attack skills pass
    /// true, and their handlers change no HP.
    /// </summary>
    protected void OnRunToLogisticsSkillBoot() 
    {
        _currentMonoTargetIndex = 0;

        BattleController.DamageInformation dmgInfo = _damageInfo[_currentMonoTargetIndex];

        AllyController.DamageHandler[] handlers = new AllyController.DamageHandler[_damageInfo.Length];
        for (int i = 0; i < handlers.Length; i++)
        {
            handlers[i] = CreateLogisticsSkillHandler( _battle, _damageInfo[i], _rootAction );
        }
        _ally.SkillAllAttack (
            dmgInfo.enemy, 
            _targetPosition,
            _damageInfo, 
            handlers,
            false,
            OnSkillActionComplete);
    }

    /// <summary>
    /// Support hit handler: it spawns the effect on the first hit if the entry asks for it and
    /// counts hits. It runs action once, when the count equals damageCount. There is no damage
    /// split and no label, and calls past damageCount neither log an error nor repeat the action.
    /// </summary>
    protected AllyController.DamageHandler CreateLogisticsSkillHandler (
        BattleController battle, BattleController.DamageInformation damageInfo,
        ActionHandler action
        )
    {
        AllyController.DamageHandler handler = (weapon) => {
            if ( damageInfo.attackCount == 0 && damageInfo.isEnemiesEffectView)
            {
                _ally.InstantiateSkillEffectParticle(damageInfo.enemy.BodyAimPos);
            }
            damageInfo.attackCount ++;
            if ( damageInfo.attackCount == damageInfo.damageCount && action != null )
            {
                action( battle, weapon, damageInfo );
            }
        };
        return handler;
    }

    #endregion
    
    /// <summary>
    /// Returns true when no living enemy would remain after this entry's damage; the target counts
    /// as dead if its HP is at most damagePoints. Example: a target at 50 HP taking 60, with all
    /// other enemies dead, gives true. Null input returns false, and an empty unit list returns
    /// true.
    /// </summary>
    private bool IsSkillLastAttack (EnemiesController enemies, BattleController.DamageInformation damageInformation)
    {
        if ( enemies != null && damageInformation != null )
        {
            bool alive = false;
            foreach ( EnemyController e in enemies.Units )
            {
                if ( e.IsAlive == false ) continue;
                if ( e == damageInformation.enemy && e.HitPoints <= damageInformation.damagePoints ) continue;
                alive = true;
                break;
            }
            return ! alive;
        }
        return false;
    }

    /// <summary>
    /// Same test for several entries: each enemy's HP is reduced by every entry aimed at it,
    /// clamped at zero so the uint cannot wrap. Example: 100 HP hit for 40 then 70 goes 100, 60, 0,
    /// so that enemy counts as killed.
    /// </summary>
    private bool IsSkillLastAttack (EnemiesController enemies, BattleController.DamageInformation[] damageInformations)
    {
        if ( enemies != null && damageInformations != null )
        {
            bool alive = false;
            foreach ( EnemyController e in enemies.Units )
            {
                if ( e.IsAlive == false ) continue;

                uint remain = e.HitPoints;
                foreach ( BattleController.DamageInformation di in damageInformations )
                {
                    if ( e != di.enemy ) continue;
                    if ( remain > di.damagePoints ) remain -= di.damagePoints;
                    else { remain = 0; break; }
                }
                if ( remain == 0 ) continue;
                
                alive = true;
                break;
            }
            return ! alive;
        }
        return false;
    }

    /// <summary>
    /// Looks up a skill's master data through the participation data given at construction.
    /// </summary>
    protected SG2.MasterCharacterSkillData GetCharacterSkillData( uint skillId )
    {
        return _participation.battleStateData.masterData.characterSkills[ skillId ];
    }

    /// <summary>
    /// Set when a skill starts and read when an all-target skill fires.
    /// </summary>
    protected Vector2 _targetPosition;
}
