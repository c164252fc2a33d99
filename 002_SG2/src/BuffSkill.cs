/*
 * Maps numeric skill types to buff behaviour. CombineHandler picks how two CombineSkillData of the
 * same type merge into one. SetSkillHandler and SetLeaderSkillHandler attach per-buff callbacks:
 * onBuffStateUpdate folds a buff's values into a BuffAdjustState passed by ref, and
 * onWillStartBattleTurn runs turn-start work and then calls a completion callback.
 * AttachLeaderSkill places a leader skill either on the party buff or on units whose weapon type
 * matches. Most percentage effects stack multiplicatively with (a + 100) * (b + 100) / 100 - 100
 * in integer math. For example, 20 and 30 give 120 * 130 / 100 - 100 = 56, and 15 and 15 give
 * 13225 / 100 - 100 = 32, with the fraction dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Core;
using SG2;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

/// <summary>
/// スキル効果を実装する
/// </summary>
public static class BuffSkill
{
	/// <summary>
	/// スキル効果毎のマージ処理ハンドラを取得します
	/// </summary>
	/// <param name="type">スキル効果種類</param>
	/// <returns>マージ処理ハンドラ</returns>
	public static BuffController.CombineHandler CombineHandler(uint type)
	{
        // Returns null both for the types listed without a merge handler and for unknown types;
        // only unknown types also log an error.
        switch (type)
        {
            case 10:
                return BoostAttackPointsCombineHandler;
            case 11:
                return BoostPartyHitPointsCombineHandler;
            case 12:
                return null;
            case 13:
                return AbsoluteDefenseCombineHandler;
            case 14:
                return ContinuousHealHitPointsCombineHandler;
            case 15: // セルチェンジ
                return PuzzleCellsHealLimitCombineHandler;
            case 16: // スーパーチェインタイム
                return SuperChainTimeIncreaseHandler;
            case 25:
                return null;
            case 17: /* 兵種別アタック重視の弱点補正なくする/共用はしない */
	            return AttackWeakAffinityCombineHandler;
            case 19: // HPが一定以上で、アタック
                return NotLessHitPointsAttackScaleHandler;
            case 20: //回復力がHPが一定以下で回復力アップ
                return NotGreaterHitPointsRecoveryScaleHandler;
            case 21: // HPが一定以下でアタックアップ
                return NotGreaterHitPointsAttackScaleHandler;
            case 22:
                return ConnectorAttackScaleHandler;
            case 23:
                return null;
            case 24:
                return null;
            case 18:
                return null;
            case 26:
                return null;
            default:
                Dbg.Error("invalid combinehandler skillType:" + type);
                break;
        }

        return null;
	}

	/// <summary>
	/// バフのスキルごとのイベント設定
	/// </summary>
	/// <param name="buff">バフ情報</param>
	public static void SetSkillHandler(BuffController.BuffState buff)
	{
		// EffectValue1_2_3に入っている値→ effectValue1[千]_2[百]_3[下二桁] を定義している

		buff.onBuffStateUpdate = null;
		// Both callbacks are cleared first, so a type that sets neither or only one does not keep
		// a handler assigned earlier.
		buff.onWillStartBattleTurn = null;

		// Types not listed, including 18 to 24 and 26, fall to the default case, which logs an
		// error and leaves both callbacks null.
		switch (buff.state.skillType)
		{
			case 10:
				buff.onBuffStateUpdate = BoostAttackPointsOnBuffStateUpdate;
				break;
			case 11:
				buff.onBuffStateUpdate = BoostPartyHitPointsOnBuffStateUpdate;
				break;
			case 12: // 被ダメージ軽減
				buff.onBuffStateUpdate = ReductionDamageOnBuffStateUpdate;
				break;
			case 13: // 敵を倒すまで一回だけ被ダメージ無効
				buff.onBuffStateUpdate = AbsoluteDefenseOnBuffStateUpdate;
				break;
			case 14: // 連続回復
				buff.onWillStartBattleTurn = ContinuousHealHitPointsOnWillStartBattleTurn;
				break;
			case 15: // セルチェンジ
				buff.onWillStartBattleTurn = PuzzleCellsHealLimitOnWillStartBattleTurn;
				break;
			case 16: // スーパーチェインタイム
				// onWillStartBattleTurn は使わない
				break;
			case 25:
				// なにも設定しない
				break;
			case 17: /* 兵種別アタック重視の弱点補正なくする/共用はしない */
				// なにも設定しない
				break;
			default:
				Dbg.Error("invalid skillType:" + buff.state.skillType + " /id: " + buff.state.combineSkill.characterSkillId);
				break;
		}
	}

    #region マージ処理とイベント処理の実装

    /// <summary>
    /// PPアップ
    /// </summary>
    /// <param name="one"></param>
    /// <param name="two"></param>
    /// <returns></returns>
	static SG2.CombineSkillData BoostAttackPointsCombineHandler(SG2.CombineSkillData one, SG2.CombineSkillData two)
	{
		// Compounds the two percentages rather than adding them, so 20% and 20% become 44%, not
		// 40%. effectValue1 and effectValue2 are kept from one.
		one.effectValue3 = (one.effectValue3 + 100) * (two.effectValue3 + 100) / 100 - 100;

		return one;
	}

    /// <summary>
    /// 毎ターンでのラアタック上昇倍率処理
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="adjustState"></param>
	static void BoostAttackPointsOnBuffStateUpdate(BuffController.BuffState buff, ref BuffController.BuffAdjustState adjustState)
	{
		int attackPointsIncrease = adjustState.attackPointsIncrease;

		// Compounds every ef3 that ForEachEffectValue yields onto the increase already accumulated
		// in adjustState by earlier buffs, so the order of buffs does not change the result beyond
		// integer truncation.
		buff.ForEachEffectValue((ef1, ef2, ef3) =>
		{
			attackPointsIncrease = (attackPointsIncrease + 100) * (ef3 + 100) / 100 - 100;
		});

		adjustState.attackPointsIncrease = attackPointsIncrease;
    }

    /// <summary>
    /// パーティレア力アップ
    /// </summary>
    /// <param name="one"></param>
    /// <param name="two"></param>
    /// <returns></returns>
	static SG2.CombineSkillData BoostPartyHitPointsCombineHandler(SG2.CombineSkillData one, SG2.CombineSkillData two)
	{
		one.effectValue3 = (one.effectValue3 + 100) * (two.effectValue3 + 100) / 100 - 100;
		return one;
	}

    /// <summary>
    /// 毎ターンでのレアアップ倍率処理
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="adjustState"></param>
	static void BoostPartyHitPointsOnBuffStateUpdate(BuffController.BuffState buff, ref BuffController.BuffAdjustState adjustState)
	{
		// Same compounding as the attack boost, applied to hitPointsIncrease.
		int hitPointsIncrease = adjustState.hitPointsIncrease;

		buff.ForEachEffectValue((ef1, ef2, ef3) =>
		{
			hitPointsIncrease = (hitPointsIncrease + 100) * (ef3 + 100) / 100 - 100;
		});

		adjustState.hitPointsIncrease = hitPointsIncrease;
    }

    /// <summary>
    /// 被ダメージ軽減
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="adjustState"></param>
    static void ReductionDamageOnBuffStateUpdate(BuffController.BuffState buff, ref BuffController.BuffAdjustState adjustState)
	{
        // Each decimal digit of effectValue1 is read as one WeaponType, lowest digit first. For
        // example, 13 applies the reduction to type 3 and then to type 1.
        int wType = buff.state.combineSkill.effectValue1;

        // mag is a damage multiplier, not a reduction percentage. With ef3 values of 20 and 50 it
        // becomes 0.8, then 0.8 * 0.5 = 0.4. It stays 0 if ForEachEffectValue yields nothing.
        float mag = 0f;
        buff.ForEachEffectValue((ef1, ef2, ef3) =>
        {
            if (mag == 0)
                mag = (100 - ef3)/100.0f;
            else
                mag *= (100 - ef3)/100.0f;
        });

        // The loop ends once every digit has been consumed; a zero or negative effectValue1
        // applies nothing. Digits that match none of the four cases are skipped.
        while (wType > 0)
        {
            var checkWeaponType = (WeaponType)(wType % 10);
            wType /= 10;
            switch (checkWeaponType)
            {
                case WeaponType.Sword:
                    // A value at or below 0 counts as not yet set, so the first buff stores mag
                    // and later buffs multiply into it.
                    if (adjustState.damageReductionSword <= 0)
                        adjustState.damageReductionSword = mag;
                    else
                        adjustState.damageReductionSword *= mag;
                    break;
                case WeaponType.Gun:
                    if (adjustState.damageReductionGun <= 0)
                        adjustState.damageReductionGun = mag;
                    else
                        adjustState.damageReductionGun *= mag;
                    break;
                case WeaponType.Bit:
                    if (adjustState.damageReductionBit <= 0)
                        adjustState.damageReductionBit = mag;
                    else
                        adjustState.damageReductionBit *= mag;
                    break;
                case WeaponType.Shield:
                    if (adjustState.damageReductionShield <= 0)
                        adjustState.damageReductionShield = mag;
                    else
                        adjustState.damageReductionShield *= mag;
                    break;
            }
        }     
	}

    /// <summary>
    /// 絶対防御
    /// </summary>
    /// <param name="one"></param>
    /// <param name="two"></param>
    /// <returns></returns>
	static SG2.CombineSkillData AbsoluteDefenseCombineHandler(SG2.CombineSkillData one, SG2.CombineSkillData two)
	{
		// Merging keeps the first entry unchanged and drops two's values; extra copies add uses
		// through validCount in the update handler instead.
		return one;
	}

    /// <summary>
    /// 絶対防御、マップ画面でダメージを受けない処理
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="adjustState"></param>
	static void AbsoluteDefenseOnBuffStateUpdate(BuffController.BuffState buff, ref BuffController.BuffAdjustState adjustState)
	{
		// state.intValueになにかを記録しておく事ができる
		if (adjustState.absoluteDefenseCount == 0)
		{
			// effectValue1 is stored on this buff only while absoluteDefenseCount is still 0,
			// meaning no earlier buff in this adjustState has added uses.
			buff.state.intValue = buff.state.combineSkill.effectValue1;
		}

		// 複数の絶対防御効果がある場合は再生回数が増える
		adjustState.absoluteDefenseCount += buff.state.validCount;
    }

    /// <summary>
    /// 連続回復
    /// </summary>
    /// <param name="one"></param>
    /// <param name="two"></param>
    /// <returns></returns>
	static SG2.CombineSkillData ContinuousHealHitPointsCombineHandler(SG2.CombineSkillData one, SG2.CombineSkillData two)
	{
		// Compounds the heal percentage in the same multiplicative way as the attack boost.
		one.effectValue3 = (one.effectValue3 + 100) * (two.effectValue3 + 100) / 100 - 100;

		return one;
    }

    /// <summary>
    /// 連続回復
    /// </summary>
    /// <param name="battle"></param>
    /// <param name="ally"></param>
    /// <param name="buff"></param>
    /// <param name="complete"></param>
	static void ContinuousHealHitPointsOnWillStartBattleTurn(BattleController battle, AllyController ally, BuffController.BuffState buff, TweenCallback complete)
	{
		// すでにこのパーティには回復スキルが発動していなければ回復する
		if (battle.Allies.Buff.ContainCount(14u, false, true) <= 0)
		{
			// healval starts at 0, so a single ef3 of 25 yields 100 * 125 / 100 - 100 = 25, and
			// two of 25 yield 56.
			int healval = 0;

			buff.ForEachEffectValue((ef1, ef2, ef3) =>
			{
				healval = (healval + 100) * (ef3 + 100) / 100 - 100;
			});

            // The heal is a share of party maximum HP, truncated by the uint cast. For example,
            // MaxHitPoints 5000 and healval 25 heal 1250.
            uint healHitPoints = (uint)(battle.Allies.MaxHitPoints * (healval / 100.0f));
			battle.Allies.Heal(healHitPoints, battle );
		}

		// complete runs whether or not a heal happened, so the turn-start sequence always
		// continues.
		if (complete != null)
		{
			complete();
		}
	}

    /// <summary>
    /// リーダースキルでの連続回復
    /// </summary>
    /// <param name="battle"></param>
    /// <param name="ally"></param>
    /// <param name="buff"></param>
    /// <param name="complete"></param>
    static void LeaderContinuousHealHitPointsOnWillStartBattleTurn(BattleController battle, AllyController ally, BuffController.BuffState buff, TweenCallback complete)
    {
        // リーダー/フレンド内に連続回復リーダースキルが入っているのか確認する

        var skillList = battle.Allies.Buff.GetBuffStates(14u, true, false);

        // Starts from this buff's own values, then compounds those of every state returned for
        // type 14. A null result skips that part.
        int healval = 0;
        buff.ForEachEffectValue((ef1, ef2, ef3) =>
        {
            healval = (healval + 100) * (ef3 + 100) / 100 - 100;
        });

        if (skillList != null)
        {
            for (int j = 0; j < skillList.Length; j++)
            {
                skillList[j].ForEachEffectValue((ef1, ef2, ef3) =>
                {
                    healval = (healval + 100) * (ef3 + 100) / 100 - 100;
                });
            }
        }

        // Heals without the ContainCount check that the non-leader version uses.
        uint healHitPoints = (uint)(battle.Allies.MaxHitPoints * (healval / 100.0f));
        battle.Allies.Heal(healHitPoints, battle);

        if (complete != null)
        {
            complete();
        }
    }

    /// <summary>
    /// セルチェンジ
    /// </summary>
    /// <param name="one"></param>
    /// <param name="two"></param>
    /// <returns></returns>
    static SG2.CombineSkillData PuzzleCellsHealLimitCombineHandler(SG2.CombineSkillData one, SG2.CombineSkillData two)
	{
		// Merging keeps the larger effectValue3 instead of compounding. For example, 30 and 50
		// merge to 50.
		if (one.effectValue3 < two.effectValue3)
		{
			one.effectValue3 = two.effectValue3;
		}

		return one;
    }

    /// <summary>
    /// セルチェンジ
    /// </summary>
    /// <param name="battle"></param>
    /// <param name="ally"></param>
    /// <param name="buff"></param>
    /// <param name="complete"></param>
    static void PuzzleCellsHealLimitOnWillStartBattleTurn(BattleController battle, AllyController ally, BuffController.BuffState buff, TweenCallback complete)
	{
        // When at most one turn remains, the overrides are dropped and cell probabilities return
        // to their reset state.
        if (buff.state.turnLeft <= 1)
		{
			battle.ResetCellsProbability();
		}
		else
		{
			// Maps a weapon type digit to its compounded percentage, built up across all effect
			// values of this buff.
			var effectValues = new Dictionary<int, int>();

            // 重複して発動した場合の再計算
            buff.ForEachEffectValue((ef1, ef2, ef3) =>
            {
                var kind = ef1;

                // Each decimal digit of ef1 names a cell type. For example, ef1 = 12 with ef3 = 20
                // sets types 2 and 1 to 20 each, and a second effect of 20 on type 1 raises it to
                // 44.
                while (kind > 0)
                {
                    var check = kind % 10;
                    if (!effectValues.ContainsKey(check))
                    {
                        effectValues.Add(check, 0);
                    }
                    
                    effectValues[check] = (effectValues[check] + 100) * (ef3 + 100) / 100 - 100;
                
                   kind /= 10;
                }
            });
                

            // Each entry is passed as a fraction, so 44 becomes 0.44. The entries target different
            // keys, so their order does not matter.
            foreach (var v in effectValues)
            {
                var prob = v.Value / 100.0f;
                QuestController.Instance.puzzle.ChangeProbability((WeaponType)v.Key, prob);
            }
		}

		if (complete != null)
		{
			complete();
		}
	}

 	/// <summary>
	/// SUPERCHAIN_TEN 巻き戻し時間10秒の処理
	/// </summary>
	/// <param name="one"></param>
	/// <param name="two"></param>
	/// <returns></returns>
	static SG2.CombineSkillData SuperChainTimeIncreaseHandler(SG2.CombineSkillData one, SG2.CombineSkillData two)
	{
		// Extension times are summed, so 5 and 5 merge to 10.
		one.effectValue2 += two.effectValue2;
		
		return one;
	}

	/// <summary>
	/// NOT_LESS_HIT_POINTS_ATTACK_SCALE_PP
	/// </summary>
	/// <param name="one"></param>
	/// <param name="two"></param>
	/// <returns></returns>
	static SG2.CombineSkillData NotLessHitPointsAttackScaleHandler (SG2.CombineSkillData one, SG2.CombineSkillData two)
	{
		// Compounds the attack percentage; the HP threshold in effectValue2 is kept from one.
		one.effectValue3 = (one.effectValue3 + 100) * (two.effectValue3 + 100) / 100 - 100;
		
		return one;
	}

	/// <summary>
	/// NOT_GREATER_HIT_POINTS_RECOVERY_SCALE
	/// </summary>
	/// <param name="one"></param>
	/// <param name="two"></param>
	/// <returns></returns>
	static SG2.CombineSkillData NotGreaterHitPointsRecoveryScaleHandler (SG2.CombineSkillData one, SG2.CombineSkillData two)
	{
		// Compounds the recovery percentage; effectValue2 is kept from one.
		one.effectValue3 = (one.effectValue3 + 100) * (two.effectValue3 + 100) / 100 - 100;
		
		return one;
	}
	
	/// <summary>
	/// NOT_GREATER_HIT_POINTS_ATTACK_SCALE_PP
	/// </summary>
	/// <param name="one"></param>
	/// <param name="two"></param>
	/// <returns></returns>
	static SG2.CombineSkillData NotGreaterHitPointsAttackScaleHandler (SG2.CombineSkillData one, SG2.CombineSkillData two)
	{
		// Compounds the attack percentage; effectValue2 is kept from one.
		one.effectValue3 = (one.effectValue3 + 100) * (two.effectValue3 + 100) / 100 - 100;
		
		return one;
	}

    /// <summary>
    /// CONNECTOR_ATTACK_POINTS_INCREASE
    /// </summary>
    /// <param name="one"></param>
    /// <param name="two"></param>
    /// <returns></returns>
	static SG2.CombineSkillData ConnectorAttackScaleHandler (SG2.CombineSkillData one, SG2.CombineSkillData two)
	{
		// Compounds the percentage in effectValue3.
		one.effectValue3 = (one.effectValue3 + 100) * (two.effectValue3 + 100) / 100 - 100;
		
		return one;
    }

    /// <summary>
    /// 兵種別アタック重視の弱点補正なくする/共用はしない
    /// ATTACK_POINTS_AFFINITY_WEAK
    /// </summary>
    /// <param name="one"></param>
    /// <param name="two"></param>
    /// <returns></returns>
    static SG2.CombineSkillData AttackWeakAffinityCombineHandler(SG2.CombineSkillData one, SG2.CombineSkillData two)
    {
        // Entries from the same characterSkillId merge by keeping one. Entries from different
        // skills get null, and no values are combined.
        if (one.characterSkillId == two.characterSkillId)
        {
            return one;
        }

        return null;
    }
    #endregion

    #region リーダースキルの実装
    /// <summary>
    /// リーダースキルの追加
    /// </summary>
    /// <param name="battle"></param>
    /// <param name="leaderSkill"></param>
    public static void AttachLeaderSkill(BattleController battle, MasterCharacterLeaderSkillData leaderSkill, int unitIndex)
    {
        // Unknown types log an error and attach nothing.
        switch (leaderSkill.skillType)
        {
            case 10:
            case 11:
            case 18:
            case 19:
            case 20:
            case 21:
            case 25:
            case 26:
                // These types apply only to units whose weapon type is listed in effectValue1.
                AddAlliesWithWeaponType(battle, leaderSkill, unitIndex);
                break;

            case 12:
            case 14:
            case 16:
            case 22:
            case 23:
            case 24: // 全員に発動
                // These types go on the party-wide buff, regardless of weapon type.
                battle.Allies.Buff.AddLaederBuff(leaderSkill);
                break;
            default:
                Dbg.Error("invalid skillType:" + leaderSkill.skillType + " /id: " + leaderSkill.leaderSkillId);
                break;
        }
    }

    /// <summary>
    /// 指定した武器種のみの効果として追加する
    /// </summary>
    /// <param name="battle"></param>
    /// <param name="leaderSkill"></param>
    /// <returns>効果を追加した数</returns>
    static int AddAlliesWithWeaponType(BattleController battle, MasterCharacterLeaderSkillData leaderSkill, int unitIndex)
    {
        var allies = battle.Allies.Units;
        int added = 0;
        // An effectValue1 of 0 means no weapon filter. The skill then goes only to the unit at
        // unitIndex, and 0 is returned even though one buff was added.
        if (leaderSkill.effectValue1 == 0)
        {
            allies[unitIndex].Buff.AddLaederBuff(leaderSkill);
            return 0;
        }
        
        // unitIndex is ignored on this path; every unit is tested against the digit list.
        for (int i = 0, ni = allies.Length; i < ni; ++i)
        {
            int check = leaderSkill.effectValue1;
            int weaponTypeNum = allies[i].WeaponTypeNumber;
            while (check > 0)
            {
                // Matches a unit if any decimal digit equals its WeaponTypeNumber. For example,
                // effectValue1 = 21 matches types 1 and 2.
                if (weaponTypeNum == (check % 10))
                {
                    allies[i].Buff.AddLaederBuff(leaderSkill);
                    ++added;
                    // break stops a unit from receiving the skill twice when its digit repeats.
                    break;
                }
                check /= 10;
            }
        } 

        return added;
    }
    #endregion

    #region リーダースキル処理とイベント
    /// <summary>
    /// リーダースキルのスキルごとのイベント設定
    /// </summary>
    /// <param name="buff">バフ情報</param>
    public static void SetLeaderSkillHandler(BuffController.BuffState buff)
    {
        // EffectValue1_2_3に入っている値→ effectValue1[千]_2[百]_3[下二桁] を定義している

        buff.onBuffStateUpdate = null;
        // Cleared here as well because the leader-specific cases return without reaching
        // SetSkillHandler.
        buff.onWillStartBattleTurn = null;

        switch (buff.state.skillType)
        {
            case 16: // スーパーチェインタイム
                // Unlike SetSkillHandler, the leader version of type 16 does install an update
                // callback.
                buff.onBuffStateUpdate = SuperChainTimeIncreaseOnBuffStateUpdate;
                break;
            case 18:
                buff.onBuffStateUpdate = BoostPartyRecoveryPointsOnBuffStateUpdate;
                break;
            case 19: // HPが一定以上で、アタック
                buff.onBuffStateUpdate = NotLessHitPointsAttackScaleOnBuffStateUpdate;
                break;
            case 20: //回復力がHPが一定以下で回復力アップ
                buff.onBuffStateUpdate = NotGreaterHitPointsRecoverykScaleOnBuffStateUpdate;
                break;
            case 21: // HPが一定以下でアタックアップ
                buff.onBuffStateUpdate = NotGreaterHitPointsAttackScaleOnBuffStateUpdate;
                break;
            case 22:
                // ConnectorAttackPointsScaleが起動時に計算される
                break;
            case 23:
                // ターン開始時になにもしない
                break;
            case 24:
                // ターン開始時になにもしない
                break;
            case 14:
                buff.onWillStartBattleTurn = LeaderContinuousHealHitPointsOnWillStartBattleTurn;
                break;
            case 25:
               // ターン開始時になにもしない
               break;
            case 26:
               // ターン開始時になにもしない
               break;
            default:
                // Types not handled here, such as 10 to 13, 15 and 17, get the ordinary skill
                // handlers.
                SetSkillHandler(buff);
                break;
        }
    }

    /// <summary>
    /// 毎ターンでのレアアップ倍率処理
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="adjustState"> </param>
    static void BoostPartyRecoveryPointsOnBuffStateUpdate(BuffController.BuffState buff, ref BuffController.BuffAdjustState adjustState)
    {
        // Uses the merged effectValue3 directly rather than ForEachEffectValue, so each buff
        // compounds once.
        adjustState.recoveryPointsIncrease = (adjustState.recoveryPointsIncrease + 100) * (buff.state.combineSkill.effectValue3 + 100) / 100 - 100;
    }

    /// <summary>
    /// HPが一定以上で、アタック
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="adjustState"></param>
    static void NotLessHitPointsAttackScaleOnBuffStateUpdate(BuffController.BuffState buff, ref BuffController.BuffAdjustState adjustState)
    {
        AlliesController allies = QuestController.Instance.battle.Allies;

        // Current HP as a 0 to 1 share of maximum. For example, 800 / 1000 = 0.8.
        float hitPointsRemainingRate = UnityEngine.Mathf.Clamp01( allies.HitPoints / (float)allies.MaxHitPoints );
        float effectHitPointsRate = buff.state.combineSkill.effectValue2 / 100.0f;

        // At or above maximum HP the rate is forced to exactly 1.0, so a threshold of 100% is met
        // whenever HP is full.
        if( allies.HitPoints >= allies.MaxHitPoints )
        {
            // build version #4.36 不具合修正：ＨＰＭＡＸのみの効果が発動しない不具合修正
            // 特殊ロジック：HPが満タンならば効果率を1.0にする
            // (例えばキャラ毎効果が100なのに対して、リーダー効果が１なら、キャラ効果に倍率をかけてしまうため100％にならず防いでしまう)
            hitPointsRemainingRate = 1.0f;
        }

        // Thresholds of 100 or more are capped to 1.0. Otherwise a value like 150 would give 1.5,
        // which the clamped HP rate could never reach.
        if (buff.state.combineSkill.effectValue2 >= 100) // two は100を超えた場合、100 以上で100%にしてください
        {
            effectHitPointsRate = 1.0f;
        }

        // The comparison is inclusive, so 800 / 1000 HP with effectValue2 = 80 triggers the boost.
        if(  hitPointsRemainingRate >= effectHitPointsRate )
        {
            adjustState.attackPointsIncrease = (adjustState.attackPointsIncrease + 100) * (buff.state.combineSkill.effectValue3 + 100) / 100 - 100;
        }
    }

    /// <summary>
    /// HPが一定以下で、回復力アップ
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="adjustState"></param>
    static void NotGreaterHitPointsRecoverykScaleOnBuffStateUpdate(BuffController.BuffState buff, ref BuffController.BuffAdjustState adjustState)
    {
        AlliesController allies = QuestController.Instance.battle.Allies;

        float hitPointsRemainingRate = UnityEngine.Mathf.Clamp01( allies.HitPoints / (float)allies.MaxHitPoints );
        float effectHitPointsRate = buff.state.combineSkill.effectValue2 / 100.0f;

        // Triggers at or below the threshold. For example, 300 / 1000 HP with effectValue2 = 30
        // qualifies, and any effectValue2 of 100 or more always qualifies.
        if( hitPointsRemainingRate <= effectHitPointsRate )
        {
            adjustState.recoveryPointsIncrease = (adjustState.recoveryPointsIncrease + 100) * (buff.state.combineSkill.effectValue3 + 100) / 100 - 100;
        }
    }

    /// <summary>
    /// HPが一定以下で、アタックアップ
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="adjustState"></param>
    static void NotGreaterHitPointsAttackScaleOnBuffStateUpdate(BuffController.BuffState buff, ref BuffController.BuffAdjustState adjustState)
    {
        AlliesController allies = QuestController.Instance.battle.Allies;

        float hitPointsRemainingRate = UnityEngine.Mathf.Clamp01(allies.HitPoints / (float)allies.MaxHitPoints);
        float effectHitPointsRate = buff.state.combineSkill.effectValue2 / 100.0f;

        // Same inclusive low-HP test as the recovery version, but compounding attack instead.
        if (hitPointsRemainingRate <= effectHitPointsRate)
        {
            adjustState.attackPointsIncrease = (adjustState.attackPointsIncrease + 100) * (buff.state.combineSkill.effectValue3 + 100) / 100 - 100;
        }
    }

    /// <summary>
    /// スーパーチェインタイム巻き戻し時間
    /// </summary>
    /// <param name="buff"></param>
    /// <param name="adjustState"></param>
    static void SuperChainTimeIncreaseOnBuffStateUpdate(BuffController.BuffState buff, ref BuffController.BuffAdjustState adjustState)
	{
		// plusを巻き戻しタイムから引く
		QuestController.Instance.superChain.BaseMaxCountDownTimeExtension = buff.state.combineSkill.effectValue2;
    }

    /// <summary>
    /// アーム足しときの攻撃力計算
    /// </summary>
    /// <param name="ally"></param>
    /// <param name="turn"> </param>
    /// <returns></returns>
    public static uint CalculateSupreChainPartyBoostAttackPoints(AllyController ally, BattleTurn turn)
    {
        // Type 25 boosts apply unconditionally. Type 26 boosts apply only when this turn's removed
        // cells meet their conditions.
        var superChainPartyBoostAttackPoints = ally.Buff.GetBuffStates(25u, true, true);
        var RemovePartyBoostAttackPoints = ally.Buff.GetBuffStates(26u, true, true);

        if ((superChainPartyBoostAttackPoints == null || superChainPartyBoostAttackPoints.Length == 0) && (RemovePartyBoostAttackPoints == null || RemovePartyBoostAttackPoints.Length == 0))
        {
            // With neither type present, the ally's AttackPoints is returned unchanged and no buff
            // update runs.
            return ally.AttackPoints;
        }

        // Recomputes the adjust state so the super chain boosts compound on top of the ally's
        // other attack buffs.
        var buff = ally.Buff.UpdateBuffState();
        int attackPointsIncrease = buff.attackPointsIncrease;

        // スーパーチェイン中
        if (superChainPartyBoostAttackPoints != null && superChainPartyBoostAttackPoints.Length > 0)
        {
            foreach (var item in superChainPartyBoostAttackPoints)
            {
                item.ForEachEffectValue((ef1, ef2, ef3) =>
                {
                    attackPointsIncrease = (attackPointsIncrease + 100) * (ef3 + 100) / 100 - 100;
                });
            }
        }

        // スーパーチェインスキルチェック
        if (RemovePartyBoostAttackPoints != null && RemovePartyBoostAttackPoints.Length > 0)
        {
            // Removed-cell counts for cell types 1 to 4 this turn, passed to the condition check
            // in that order.
            int orangeRemoveCount = turn.GetCellTypeLength(1);
            int purpleRemoveCount = turn.GetCellTypeLength(2);
            int blueRemoveCount = turn.GetCellTypeLength(3);
            int greenRemoveCount = turn.GetCellTypeLength(4);

            foreach (var item in RemovePartyBoostAttackPoints)
            {
                item.ForEachEffectValue((ef1, ef2, ef3) =>
                {
                    // ef2 packs two conditions. For example, 204 means at least 2 cell types with
                    // 4 or more removed each.
                    var panelTypeCountCond = ef2 / 100;
                    var removePanelCountCond = ef2 % 100;
                    if (UseSuperChainRemovePanelBoostAttackPointsSkill(panelTypeCountCond, removePanelCountCond, orangeRemoveCount, purpleRemoveCount, blueRemoveCount, greenRemoveCount))
                    {
                        attackPointsIncrease = (attackPointsIncrease + 100) * (ef3 + 100) / 100 - 100;
                    }
                });
            }
        }

        // The final boost is applied to Proxy.attackPoints and truncated by the uint cast. For
        // example, 1000 at a 56% increase gives 560, for a result of 1560.
        uint addvalue = (uint)(ally.Proxy.attackPoints * (attackPointsIncrease / 100.0f));
        return ally.Proxy.attackPoints + addvalue;
    }

    /// <summary>
    /// スーパーチェインスキル（プラスアタック上昇）発動チェック
    /// </summary>
    /// <param name="panelTypeCountCond"></param>
    /// <param name="removePanelCountCond"></param>
    /// <param name="orangeRemoveCount"></param>
    /// <param name="purpleRemoveCount"></param>
    /// <param name="blueRemoveCount"></param>
    /// <param name="greenRemoveCount"></param>
    /// <returns></returns>
    public static bool UseSuperChainRemovePanelBoostAttackPointsSkill(int panelTypeCountCond, int removePanelCountCond, int orangeRemoveCount, int purpleRemoveCount, int blueRemoveCount, int greenRemoveCount)
    {
        // 条件を満たせているか確認
        int[] removeCounts = new int[] { orangeRemoveCount, purpleRemoveCount, blueRemoveCount, greenRemoveCount };
        // Counts how many of the four cell types reached the per-type removal count.
        int okTypeCount = 0;

        // [0]~[3] 条件を満たす分の色の数を数える
        // こういう事がやりたかった書き。（要件の定義には「二種以上の個数が4個」ともあるので
        for (int i = 0; i < removeCounts.Length; ++i)
        {
            // Inclusive, so a removal count equal to the requirement qualifies.
            if (removePanelCountCond <= removeCounts[i])
            {
                // With requirement (2, 4) and counts 5, 4, 1, 0, two types qualify and the skill
                // fires. A required type count of 0 always passes.
                okTypeCount++;
            }
        }

        // 条件を満たすための色の数以下比較する
        return (panelTypeCountCond <= okTypeCount);
    }
    #endregion
}
