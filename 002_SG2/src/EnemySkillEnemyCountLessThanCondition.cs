/// <summary>
/// Counterattack condition that passes only on the turn the number of living enemies first drops
/// below EffectValue2. It fails if the previous alive count was already below the threshold;
/// otherwise it checks the current count. An enemy with pending expected damage counts as alive
/// only if its last expected HP is above zero.
/// </summary>
public class EnemySkillEnemyCountLessThanCondition : AbstractEnemySkillCondition
{
	public EnemySkillEnemyCountLessThanCondition()
	{}

	public override bool IsCounterattack()
	{
		return true;
	}

	protected override bool CanSkillExecuteProcess(EnemyController enemy, EnemiesController enemies)
	{
		if( IsEnemyCountLessThan(enemies.PreviousAliveCount) )
		{
			return false;
		}
		
		return IsEnemyCountLessThan(GetEnemyAliveCount(enemies));
	}

	protected bool IsEnemyCountLessThan(int enemyCount)
	{
		return enemyCount < this.EffectValue2;
	}

	private int GetEnemyAliveCount(EnemiesController enemies)
	{
		int aliveCount = 0;
		foreach( var enemy in enemies.Units )
		{
			if( enemy.ExpectedDamages.Count > 0 )
			{
				if( enemy.ExpectedDamages[enemy.ExpectedDamages.Count - 1].enemyAfterHP > 0 )
				{
					++aliveCount;
				}
			}
			else if( enemy.IsAlive )
			{
				++aliveCount;
			}
		}
		return aliveCount;
	}
}
