/*
 * Builds the enemies' actions for a battle turn as a list of PlanEnemyInfomation entries.
 * CreatePlan adds counterattack skills first, then one entry for each enemy that acts this turn: a
 * normal skill, an absolute-defense marker, or a normal attack whose damage lowers a predicted
 * ally HP. CreatePreemptiveSkillPlan and CreateCounterAllySkillPlan build lists of skill entries
 * only. The public methods set the shared fields _enemies and _allPlan, and GetAttackEnemies and
 * IsEnemyAliveAfterExecutePlan read them, so those fields must be set before either runs.
 */
using System.Collections.Generic;
using static BattleTurnAlliesPlan;
using SG2;
using UnityEngine;

//
// 敵の攻撃計画
//
public class EnemiesAttackPlan
{
    //
    // 攻撃計画を作成する
    //
    public List<PlanEnemyInfomation> CreatePlan(BattleController battle, BattleTurnPlanInfomation allPlan)
    {
        // Stored so that IsEnemyAliveAfterExecutePlan and GetAttackEnemies can read the allies'
        // plan.
        _allPlan = allPlan;

        _enemies = battle.Enemies;

        // 戻り値
        List<PlanEnemyInfomation> ret = new List<PlanEnemyInfomation>();

        // シズナの残HPの計算 予測回復HPがあるかどうか
        var allyHp = (int)battle.Allies.HitPoints;
        // The predicted HP starts from the current HP, or from the post-heal HP when a heal is
        // planned, and each normal attack below subtracts from it in turn.
        if (allPlan.healPlan != null && allPlan.healPlan.healCount > 0u)
        {
            // 回復後のHP
            allyHp = (int)allPlan.healPlan.afterHP;
        }

        //----------------------------------------------
        // スキル反撃を差込む
        // ゲーム攻略スキル（通常スキル）を差込む
        // 上記の処理が終わったら、残りを通常攻撃を差込む
        //---------------------------------------------

        //----------------------------------------------
        // スキル反撃
        //---------------------------------------------
        foreach (EnemyController enemy in _enemies.Units)
        {
            // 生存しているかどうか
            if (!enemy.IsAlive)
            {
                continue;
            }

            // スキル反撃の実行条件
            // 反撃を行うと敵が死んでしまう場合は実行しない
            if (!IsEnemyAliveAfterExecutePlan(enemy))
            {
                // Enemies that the allies' plan will kill make no counterattack.
                continue;
            }

            // スキル反撃
            IEnemySkill skill = enemy.FindCounterattackConditionSkill();
            if (skill == null || !skill.CanExecute(enemy, _enemies))
            {
                continue;
            }

            // 攻撃したことにする
            var eap = new PlanEnemyInfomation();
            // Bit 1 marks a counterattack, bit 2 a skill and bit 4 absolute defense.
            eap.infoBitFlag |= 1; // 反撃
            eap.attackEnemyName = enemy.name;
            eap.skillIdx = (int)skill.SkillId;
            // The skill receives eap as well as returning the effect JSON, so it may fill in more
            // of the entry.
            eap.skillEffectJson = skill.CreatePlan(enemy, battle, eap);


            ret.Add(eap);

            Debug.Log("################ [EnemiesAttackPlan]Counterattack:" + skill.SkillType);
        }


        //----------------------------------------------
        // スキル攻撃
        // 攻撃情報を作る
        //----------------------------------------------

        // 味方を攻撃する奴を集める
        List<EnemyController> attackEnemies = GetAttackEnemies();

        // 通常スキルを適用する
        IEnemySkill executeSkill = null;
        // GetAttackEnemies does not exclude enemies that counterattacked above, so such an enemy
        // can get a second entry here.
        foreach (var enemy in attackEnemies)
        {
            var eap = new PlanEnemyInfomation();

            eap.attackEnemyName = enemy.name;
            // Entries that are not skills keep this empty effect JSON.
            eap.skillEffectJson = string.Empty;

            // 攻撃回数をカウント
            // NOTE: 「通常スキル」も「通常攻撃」も攻撃していることに変わりはないので必要
            enemy.AddAtackCount();

            // 通常スキルを実行できるかどうか
            executeSkill = _enemies.GetExecuteNormalSkill(enemy);
            // A normal skill takes priority, then absolute defense, then a normal attack; only a
            // normal attack lowers allyHp.
            if (executeSkill != null)
            {
                eap.infoBitFlag |= 2; // スキル
                eap.skillIdx = (int)executeSkill.SkillId;
                eap.skillEffectJson = executeSkill.CreatePlan(enemy, battle, eap);

                Debug.Log("################ [EnemiesAttackPlan]SkillAttack:" + eap.skillIdx);
            }
            else if (battle.Allies.InflictAbsoluteDefense(enemy.Proxy.weaponType))
            {
                // 絶対防御フラグの設定
                eap.infoBitFlag |= 4; // 絶対防御
            }
            else
            {
                //
                // 通常攻撃
                //

                // -5%～5%の揺らぎをつける
                float damage = enemy.AttackPoints;
                // Random.Range with int arguments excludes the upper bound, so the change is -5%
                // to +4%; for example, 100 attack points give 95 with a roll of -5 and 104 with a
                // roll of 4.
                damage += damage * UnityEngine.Random.Range(-5, 5) / 100f;
                damage = Mathf.Max(0f, damage);
                // The cast truncates, so 95.7 becomes 95.
                int dmg = (int)damage;

                // 防御を考慮した実際のダメージ
                dmg = (int)battle.Allies.CalculateActualDefenseDamage((uint)dmg, enemy.weaponType);

                allyHp -= dmg;
                // HP is clamped at 0, so later attacks record an after-HP of 0 rather than a
                // negative value.
                if (allyHp <= 0)
                {
                    allyHp = 0;
                }

                eap.damagePoint = dmg;
                // Because allyHp carries over between enemies, this value includes every earlier
                // normal attack in the list.
                eap.damageAfterHP = allyHp;
            }

            // デバッグログ
            string attackLog = string.Format("[EnemiesAttackPlan]CreateTurnAttack:{0} [damage]{1} [afterHP]{2} isSkill:{3}",
                                              eap.attackEnemyName, eap.damagePoint, eap.damageAfterHP, eap.IsSkill);
            Debug.Log(attackLog);

            ret.Add(eap);
        }

        return ret;
    }

    //
    // 先制スキル攻撃の計画を作る
    //
    public List<PlanEnemyInfomation> CreatePreemptiveSkillPlan(BattleController battle)
    {
        // Only _enemies is set here; _allPlan keeps whatever an earlier CreatePlan call stored,
        // and this method does not read it.
        _enemies = battle.Enemies;

        // 戻り値
        List<PlanEnemyInfomation> ret = new List<PlanEnemyInfomation>();

        //----------------------------------------------
        // 先制スキル
        //---------------------------------------------
        foreach (var enemy in _enemies.Units)
        {
            // 生存しているかどうか
            if (!enemy.IsAlive)
            {
                continue;
            }

            // 先制スキル
            IEnemySkill skill = enemy.FindPreemptiveConditionSkill();
            if (skill == null || !skill.CanExecute(enemy, _enemies))
            {
                continue;
            }

            var eap = new PlanEnemyInfomation();
            eap.attackEnemyName = enemy.name;
            eap.skillIdx = (int)skill.SkillId;
            // Preemptive skills are flagged as skills (bit 2), not as counterattacks.
            eap.infoBitFlag |= 2; // スキル
            eap.skillEffectJson = skill.CreatePlan(enemy, battle, eap);

            Debug.Log("################ [EnemiesAttackPlan]CreatePreemptiveSkillPlan:" + "SkillId=" + eap.skillIdx +
                      " json:" + eap.skillEffectJson);

            ret.Add(eap);
        }

        return ret;
    }
    //
    // 味方スキル反撃の攻撃を作る
    //
    public List<PlanEnemyInfomation> CreateCounterAllySkillPlan(BattleController battle)
    {
        // No allies' plan is passed in, so the survival check here uses each enemy's
        // ExpectedDamages instead.
        _enemies = battle.Enemies;

        // 戻り値
        List<PlanEnemyInfomation> ret = new List<PlanEnemyInfomation>();

        //----------------------------------------------
        // スキル反撃 
        //---------------------------------------------
        foreach (var enemy in _enemies.Units)
        {
            // 生存しているかどうか
            if (!enemy.IsAlive)
            {
                continue;
            }

            // スキル反撃の実行条件
            // 反撃を行うと敵が死んでしまう場合は実行しない
            if (!IsEnemyAliveAfterExecuteSkillPlan(enemy))
            {
                continue;
            }

            // スキル反撃
            IEnemySkill skill = enemy.FindCounterattackConditionSkill();
            if (skill == null || !skill.CanExecute(enemy, _enemies))
            {
                continue;
            }

            // 攻撃したことにする
            var eap = new PlanEnemyInfomation();
            eap.infoBitFlag |= 1; // 反撃
            eap.attackEnemyName = enemy.name;
            eap.skillIdx = (int)skill.SkillId;
            eap.skillEffectJson = skill.CreatePlan(enemy, battle, eap);

            ret.Add(eap);
        }

        return ret;
    }

    //
    // イスト・シズナが全ての計画を実行した後に、敵は生き残っているかどうか
    //
    private bool IsEnemyAliveAfterExecutePlan(EnemyController enemy)
    {
        // Returns false at the first plan entry that targets this enemy and leaves it at 0 HP or
        // less; entries that leave it alive do not count, so hits leaving 30 and then 0 give
        // false.
        foreach (PlanAllyInfomation ally in _allPlan.allyPlan)
        {
            // 対象の敵を殺す場合はfalseを返す
            var e = ally.damageInfo.enemy;
            if (e.Equals(enemy) && ally.damageInfo.enemyAfterHP <= 0)
            {
                return false;
            }
        }

        return true;
    }

    //
    // イスト・シズナがスキルを実行した後に、敵は生き残っているかどうか
    //
    private bool IsEnemyAliveAfterExecuteSkillPlan(EnemyController enemy)
    {
        // With no predicted damage, the enemy counts as alive.
        if (enemy.ExpectedDamages.Count <= 0)
        {
            return true;
        }

        // Only the last expected damage is checked; earlier entries are ignored.
        BattleController.DamageInformation lastDamage = enemy.ExpectedDamages[enemy.ExpectedDamages.Count - 1];
        // -1 is not a valid result, so it counts as alive even though it is below zero.
        if (lastDamage.enemyAfterHP == -1) // 判定が無効の数値
        {
            return true;
        }

        if (lastDamage.enemyAfterHP <= 0)
        {
            return false;
        }

        return true;
    }

    // 味方を攻撃する奴を集める
    protected List<EnemyController> GetAttackEnemies()
    {
        // Keeps enemies that are alive, survive the allies' plan and are in their action turn, in
        // the order of _enemies.Units.
        List<EnemyController> attackEnemies = new List<EnemyController>();
        foreach (EnemyController enemy in _enemies.Units)
        {
            // 生存しているかどうか
            if (!enemy.IsAlive)
            {
                continue;
            }

            // 味方が行った作戦によって死ぬかどうか
            if (!IsEnemyAliveAfterExecutePlan(enemy))
            {
                continue;
            }

            // 行動可能ターンの敵か
            if (!enemy.IsActionTurn)
            {
                continue; // 行動ターンでない敵は行動しないので処理を飛ばす
            }

            attackEnemies.Add(enemy);
        }

        return attackEnemies;
    }

    /// <summary>
    /// Set by CreatePlan only.
    /// </summary>
    BattleTurnPlanInfomation _allPlan;
    /// <summary>
    /// Set by each public method from battle.Enemies.
    /// </summary>
    EnemiesController _enemies;
}
