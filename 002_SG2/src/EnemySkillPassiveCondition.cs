/// <summary>
/// Passive condition whose check always succeeds; passive status itself comes from conditionType in
/// the base class.
/// </summary>
public class EnemySkillPassiveCondition : AbstractEnemySkillCondition
{
	public EnemySkillPassiveCondition()
	{}

	protected override bool CanSkillExecuteProcess(EnemyController enemy, EnemiesController enemies)
	{
		return true;
	}
}
