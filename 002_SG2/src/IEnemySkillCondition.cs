/// <summary>
/// When an enemy skill fires; condition type 1 is passive and 2 preemptive.
/// </summary>
public interface IEnemySkillCondition
{
	bool IsPassive();
	bool IsPreemptive();
	bool IsCounterattack();
	bool CanSkillExecute(EnemyController enemy, EnemiesController enemies);
	void Initialize(uint skillId);
}
