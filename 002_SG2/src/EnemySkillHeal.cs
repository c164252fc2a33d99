/*
 * Heals target enemies by a percentage of their maximum hit points in two phases. CreatePlan picks
 * targets, computes each heal and resulting hit points and serializes them as JSON; ExecuteProcess
 * later reads that JSON from the plan, applies the stored hit points, animates a heal label and
 * plays the effect. When an enemy has queued expected damage, the heal is planned from the last
 * entry's remaining HP.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using JsonFx.Json;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class EnemySkillHeal : AbstractEnemySkill
{
	public override string CreatePlan(EnemyController enemy, BattleController battle, BattleTurnAlliesPlan.PlanEnemyInfomation eInfo)
	{
		PlanData planData = new PlanData();
		string result = string.Empty;

		EnemyController[] targets = null;
		if (!TryGetEnemyTarget(enemy, battle.Enemies, ref targets))
		{
			planData.enable = false;
		}
		else
		{
			planData.enable = true;
			planData.enemy = new string[targets.Length];
			planData.heal = new int[targets.Length];
			planData.hp = new int[targets.Length];
			for (int i = 0; i < targets.Length; i++)
			{
				EnemyController target = targets[i];
				// EffectValue5 is a percent of MaxHitPoints, truncated: MaxHitPoints 1000 and
				// EffectValue5 30 give 300.
				uint healValue = (uint)((float)target.MaxHitPoints * (EffectValue5 / 100.0f));
				uint newHitPoints = 0;
				if (target.ExpectedDamages.Count <= 0)
				{
					newHitPoints = target.HitPoints + healValue;
				}
				else
				{
					newHitPoints = (uint)(target.ExpectedDamages[target.ExpectedDamages.Count - 1].enemyAfterHP + healValue); // 回復（最終的な敵の体力の余りを考慮する）
				}
				// New hit points are capped: 800 + 300 = 1100 is stored as 1000, while heal stays
				// 300 for the label.
				if (newHitPoints >= target.MaxHitPoints)
				{
					newHitPoints = target.MaxHitPoints;
				}
				planData.enemy[i] = target.name;
				planData.heal[i] = (int)healValue;
				planData.hp[i] = (int)newHitPoints;
			}
		}
		Debug.Log("CreatePlan Heal json:" + result);
		result = JsonWriter.Serialize(planData);
		return result;
	}

	/// <summary>
	/// Fails when the use limit is reached or no target needs healing, before the condition is
	/// checked.
	/// </summary>
	public override bool CanExecute(EnemyController enemy, EnemiesController enemies)
	{
		if (IsUseCountLimitOver(enemy))
		{
			return false;
		}

		// 自身もしくは味方の体力が満タンだったら発動しない
		EnemyController[] validTargets = GetEnemyTarget(enemy, enemies);
		if (validTargets == null || validTargets.Length == 0)
		{
			return false;
		}

		return _condition.CanSkillExecute(enemy, enemies);
	}

	/// <summary>
	/// Filters the base targets: dead and full-health enemies are dropped; with queued expected
	/// damage the last enemyAfterHP decides instead, and a value of 0 there also excludes the
	/// enemy.
	/// </summary>
	protected override EnemyController[] GetEnemyTarget(EnemyController selfEnemy, EnemiesController enemies)
	{
		EnemyController[] validTargets = base.GetEnemyTarget(selfEnemy, enemies);
		if (validTargets == null || validTargets.Length == 0)
		{
			return validTargets;
		}
		var list = new List<EnemyController>(validTargets.Length);
		foreach (var target in validTargets)
		{
			// 昔の呪文の敵体力を回復を実行しない条件が間違っている件の修正
			// ExpectedDamageがなかったら、計算を変更するh対応
			if (target.ExpectedDamages.Count <= 0)
			{
				if (!target.IsAlive)
				{
					// 戦闘不能
					continue;
				}
				if (target.HitPoints == target.MaxHitPoints)
				{
					// 満タン
					continue;
				}
				list.Add(target);
			}
			else
			{
				if (!target.IsAlive)
				{
					// 戦闘不能
					continue;
				}
				if (target.ExpectedDamages[target.ExpectedDamages.Count - 1].enemyAfterHP >= target.MaxHitPoints)
				{
					// 満タン
					continue;
				}
				if (target.ExpectedDamages[target.ExpectedDamages.Count - 1].enemyAfterHP == 0)
				{
					// 累積でやられた判定になっていたら対象にいれない
					continue;
				}
				list.Add(target);
			}
		}
		return list.ToArray();
	}

	protected override void ExecuteProcess(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenCallback complete)
	{
		if (ePlan == null)
		{
			complete();
			FinishExecute();
			return;
		}

		PlanData planData = JsonReader.Deserialize<PlanData>(ePlan.skillEffectJson);
		Debug.Log("CreatePlan Heal json:" + ePlan.skillEffectJson);
		if (!planData.enable)
		{
			complete();
			FinishExecute();
			return;
		}

		for (int i = 0; i < planData.enemy.Length; i++)
		{
			EnemyController target = battle.Enemies.FindUnit(planData.enemy[i]);

			// Hit points are replaced with the planned value rather than recomputed, so execution
			// matches what CreatePlan predicted.
			target.ReplaceHitPoint((uint)planData.hp[i]);
			AnimatedHitPointsLabel label = target.CreateDamageHitPoints(battle);

			// The first Initialize argument is 1 when the planned heal is positive and 0
			// otherwise; the full amount goes to Animate.
			uint planHealValue = (uint)((uint)(planData.heal[i] > 0 ? 1 : 0));
			label.Initialize(planHealValue, new Color(0.8f, 1.0f, 0.8f, 1.0f), UIWidget.Pivot.Left, 1.0f);

			label.Animate((uint)planData.heal[i], false, () =>
			{
				battle.UI.RecycleHitPoints(label, 0.0f);
				label = null;
			});

			// エフェクトタイプを回復の"9"で固定
			string effectPath = GetHealEffect(target, 9, battle.Enemies);
			// A missing effect ends the whole skill here, so later targets in the plan are not
			// healed and the heal sound does not play.
			if (string.IsNullOrEmpty(effectPath))
			{
				Dbg.Error("EnemySkillHeal#ExecuteProcess empty effect " + target.Proxy.enemyId);
				complete();
				FinishExecute();
				return;
			}
			battle.Enemies.InstantiateSkillEffectParticle(effectPath, enemy.BodyAimPos);

			// #8382
			target.UpdateStateUI();
		}
		if (battle.Enemies.healSE != null)
		{
			SimpleSE.Play(battle.Enemies.healSE, string.Empty);
		}
		complete();

		// 効果発動から少し待つ
		enemy.StartCoroutine(WaitForFinish(0.75f));
	}

	/// <summary>
	/// Takes only the first path, from the enemy's own list or else the shared setting; null when
	/// neither has any.
	/// </summary>
	protected string GetHealEffect(EnemyController target, uint skillType, EnemiesController enemies)
	{
		string[] effPath = target.GetSkillEffects(skillType);
		if (effPath == null)
		{
			effPath = EnemySkillUtils.GetEffectFromEnemiesController(skillType, enemies);
		}
		if (effPath == null || effPath.Length == 0)
		{
			return null;
		}
		return effPath[0];
	}

	public class PlanData
	{
		public bool enable;
		public string[] enemy;
		public int[] heal;
		public int[] hp;
	}
}
