/*
 * Passes on every Nth attack, where N is EffectValue2: with N of 3, attack counts 3, 6 and 9 pass.
 * An N of 0 or an attack count of 0 never passes.
 */
using UnityEngine;

public class EnemySkillAttackCountCondition : AbstractEnemySkillCondition
{
	public EnemySkillAttackCountCondition()
	{}

	protected override bool CanSkillExecuteProcess(EnemyController enemy, EnemiesController enemies)
	{
		if( this.EffectValue2 == 0 )
		{
			return false;
		}
		if( enemy.AttackCount == 0 )
		{
			return false;
		}

		return (enemy.AttackCount % this.EffectValue2) == 0;
	}
}
