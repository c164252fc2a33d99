/// <summary>
/// Preemptive condition whose check always succeeds; timing comes from the preemptive flag in the
/// base class.
/// </summary>
public class EnemySkillPreemptiveCondition : AbstractEnemySkillCondition
{
	public EnemySkillPreemptiveCondition()
	{}
	
	protected override bool CanSkillExecuteProcess(EnemyController enemy, EnemiesController enemies)
	{
		return true;
	}
}
