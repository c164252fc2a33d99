/*
 * Gives each target enemy a skill-effect reduction buff built from SkillType and EffectValue3,
 * then refreshes that enemy's state UI. With no targets it completes and finishes at once.
 * Otherwise it completes immediately and finishes after a 0.75 second wait.
 */
using UnityEngine;
using Holoville.HOTween.Core;

public class EnemySkillReductionSkillEffect : AbstractEnemySkill
{
	public EnemySkillReductionSkillEffect() { }

	protected override void ExecuteProcess(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle,
		TweenDelegate.TweenCallback complete)
	{
		EnemyController[] targetEnemies = null;
		if (!TryGetEnemyTarget(enemy, battle.Enemies, ref targetEnemies))
		{
			complete();
			FinishExecute();
			return;
		}

		foreach (EnemyController targetEnemy in targetEnemies)
		{
			uint value = (uint)EffectValue3;
			SG2.UserQuestSkillBuffData data = EnemySkillUtils.CreateReductionSkillEffectBuff(SkillType, value, -1);
			targetEnemy.EnemySkillBuff.Add(data);
			targetEnemy.UpdateStateUI();
		}

		// The sound plays only when the skill is not triggered passively.
		if (!_condition.IsPassive())
		{
			SoundManager.Instance.PlaySE("556", 1f, 1f, 0);
		}

		complete();
		enemy.StartCoroutine(WaitForFinish(0.75f));
	}
}
