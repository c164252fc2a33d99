/// <summary>
/// Passes only on the turn the enemy's HP percentage first drops below EffectValue3. It fails if
/// the previous HP was already below; otherwise it uses the last expected post-damage HP or, if
/// there is none, the current HP. The percentage is truncated, so 299 of 1000 gives 29.
/// EffectValue1 of 1 marks it as a counterattack.
/// </summary>
public class EnemySkillHpLessThanCondition : AbstractEnemySkillCondition
{
	public EnemySkillHpLessThanCondition()
	{}

	public override bool IsCounterattack()
	{
		return this.EffectValue1 == 1;
	}

	protected override bool CanSkillExecuteProcess(EnemyController enemy, EnemiesController enemies)
	{
		if( IsHpLessThan(enemy.PreviousHitPoints, enemy.MaxHitPoints) )
		{
			return false;
		}

		if( enemy.ExpectedDamages.Count > 0 )
		{
			return IsHpLessThan((uint)enemy.ExpectedDamages[enemy.ExpectedDamages.Count-1].enemyAfterHP, enemy.MaxHitPoints);
		}
		else
		{
			return IsHpLessThan(enemy.HitPoints, enemy.MaxHitPoints);
		}
	}

	protected bool IsHpLessThan(uint hp, uint maxHp)
	{
		if( maxHp == 0 )
		{
			return false;
		}
		int hpPercent = (int)((float)hp / maxHp * 100.0f);
		return  hpPercent < this.EffectValue3;
	}
}
