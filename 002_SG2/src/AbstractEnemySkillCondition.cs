/*
 * Base class for enemy skill conditions. Initialize stores the id, loads the master condition
 * record and calls Setup, and EffectValue1 to EffectValue3 read int-cast values from that record.
 * conditionType 1 means passive and 2 means preemptive. CanSkillExecute hands off to the abstract
 * CanSkillExecuteProcess that each subclass implements.
 */
using SG2;

public abstract class AbstractEnemySkillCondition : IEnemySkillCondition
{
	protected uint _skillId;
	protected IMasterEnemySkillConditionData _enemySkillCondition;

	protected AbstractEnemySkillCondition()
	{}

	abstract protected bool CanSkillExecuteProcess(EnemyController enemy, EnemiesController enemies);

	protected int EffectValue1
	{
		get
		{
			return (int)_enemySkillCondition.effectValue1;
		}
	}

	protected int EffectValue2
	{
		get
		{
			return (int)_enemySkillCondition.effectValue2;
		}
	}

	protected int EffectValue3
	{
		get
		{
			return (int)_enemySkillCondition.effectValue3;
		}
	}

	// interface realization

#region IEnemySkillCondition
	public virtual bool IsPassive()
	{
		return _enemySkillCondition.conditionType == 1;
	}

	public virtual bool IsPreemptive()
	{
		return _enemySkillCondition.conditionType == 2;
	}

	public virtual bool IsCounterattack()
	{
		// Defaults to false; the HP and survivor-count conditions override it.
		return false;
	}

	public virtual bool CanSkillExecute(EnemyController enemy, EnemiesController enemies)
	{
		return CanSkillExecuteProcess(enemy, enemies);
	}

	public virtual void Initialize(uint skillId)
	{
		_skillId = skillId;
		_enemySkillCondition = EnemySkillUtils.GetEnemySkillCondition(skillId);
		Setup();
	}

	protected virtual void Setup()
	{}
#endregion
}
