/*
 * Lowers the skill gauges of target allies to a share of their current value set by EffectValue5.
 * CreatePlan works out target names and new gauge values ahead of time and stores them as JSON. At
 * execution, a coroutine waits 0.75 seconds, then either replays that stored plan or, when there
 * is no plan, picks targets and computes the values itself. Each affected ally gets a particle
 * below its aim point.
 */
using JsonFx.Json;
using System.Collections;
using UnityEngine;
using Holoville.HOTween.Core;

public class EnemySkillSkillGaugeDecriment : AbstractEnemySkill
{
	public EnemySkillSkillGaugeDecriment() { }

	public override string CreatePlan(EnemyController enemy, BattleController battle, BattleTurnAlliesPlan.PlanEnemyInfomation eInfo)
	{
		PlanData plan = new PlanData();
		string retVal = string.Empty;

		AllyController[] targetAllies = null;
		if (!TryGetAllyTarget(battle.Allies, ref targetAllies))
		{
			plan.enable = false;
			plan.ally = null;
			plan.gauge = null;
		}
		else
		{
			plan.enable = true;
			plan.ally = new string[targetAllies.Length];
			plan.gauge = new int[targetAllies.Length];
			// This is the share of the gauge kept. EffectValue5 of 30 gives (100-30)/100 = 0.7, so
			// 10 skill turns become 7 after the int cast truncates. The clamp turns values above
			// 100 into 0 and negative values into 1.
			float parsent = (100 - EffectValue5) / 100f;
			parsent = Mathf.Clamp(parsent, 0f, 1f);

			for (int i = 0; i < targetAllies.Length; i++)
			{
				AllyController ally = targetAllies[i];
				// Allies are stored by name so that execution can find them again with FindUnit.
				plan.ally[i] = ally.name;
				plan.gauge[i] = (int)(ally.SkillTurns * parsent);
			}
		}

		retVal = JsonWriter.Serialize(plan);
		return retVal;
	}

	protected override void ExecuteProcess(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle,
		TweenDelegate.TweenCallback complete)
	{
		// The work runs on the enemy's coroutine, and complete and FinishExecute are called from
		// inside _execute.
		enemy.StartCoroutine(_execute(ePlan, enemy, battle, complete));
	}

	private IEnumerator _execute(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenDelegate.TweenCallback complete)
	{
		yield return new WaitForSeconds(0.75f);
		string[] effects = enemy.GetSkillEffects(SkillType);
		// Only the first effect entry is used. If it is missing, the whole skill stops before any
		// gauge is touched.
		if ((effects == null) || (effects.Length == 0) || string.IsNullOrEmpty(effects[0]))
		{
			Dbg.Error("EnemySkillSkillGaugeDecriment#ExecuteProcess empty effects " + enemy.Proxy.enemyId);
			complete();
			FinishExecute();
			yield break;
		}

		if (ePlan == null)
		{
			AllyController[] targetAllies = null;
			if (!TryGetAllyTarget(battle.Allies, ref targetAllies))
			{
				complete();
				FinishExecute();
				yield break;
			}

			float parsent = (100 - EffectValue5) / 100f;
			parsent = Mathf.Clamp(parsent, 0f, 1f);

			foreach (AllyController targetAlly in targetAllies)
			{
				// The charged state is captured before lowering the gauge, so the UI is reset only
				// when an ally goes from charged to uncharged.
				bool prevIsSkilCharged = targetAlly.IsSkillCharged;
				targetAlly.SkillTurns = (uint)(targetAlly.SkillTurns * parsent);
				if (prevIsSkilCharged && !targetAlly.IsSkillCharged)
				{
					targetAlly.UISkill.Reset();
				}

				Vector2 pos = targetAlly.BodyAimPos;
				pos.y += -30;
				enemy.InstantiateSkillEffectParticle(effects[0], pos);
			}
		}
		else
		{
			// Replaying the plan applies the exact values computed at planning time instead of
			// recomputing from the current gauges.
			PlanData plan = JsonReader.Deserialize<PlanData>(ePlan.skillEffectJson);
			if (plan.enable == false)
			{
				complete();
				FinishExecute();
				yield break;
			}

			for (int i = 0; i < plan.ally.Length; i++)
			{
				AllyController ally = battle.Allies.FindUnit(plan.ally[i]);
				bool prevIsSkilCharged = ally.IsSkillCharged;
				ally.SkillTurns = (uint)plan.gauge[i];
				if (prevIsSkilCharged && !ally.IsSkillCharged) ally.UISkill.Reset();

				Vector2 pos = ally.BodyAimPos;
				pos.y += -30;
				enemy.InstantiateSkillEffectParticle(effects[0], pos);
			}
		}

		SoundManager.Instance.PlaySE("572", 1f, 1f, 0);
		complete();
		FinishExecute();
	}

	/// <summary>
	/// This is the JSON shape passed from CreatePlan to _execute. ally and gauge are parallel
	/// arrays read by the same index, and both are null when enable is false.
	/// </summary>
	public class PlanData
	{
		public bool enable;
		public string[] ally;
		public int[] gauge;

		public PlanData() { }
	}
}
