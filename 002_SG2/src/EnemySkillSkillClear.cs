/*
 * Resolves ally targets through TryGetAllyTarget. Whether or not targets are found, it only calls
 * complete and then FinishExecute.
 */
using UnityEngine;
using Holoville.HOTween.Core;

public class EnemySkillSkillClear : AbstractEnemySkill
{
	public EnemySkillSkillClear() { }

	protected override void ExecuteProcess(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle,
		TweenDelegate.TweenCallback complete)
	{
		AllyController[] targetAllies = null;
		if (!TryGetAllyTarget(battle.Allies, ref targetAllies))
		{
			complete();
			FinishExecute();
			return;
		}

		complete();
		FinishExecute();
	}
}
