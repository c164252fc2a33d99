using SG2;
using Holoville.HOTween.Core;

/// <summary>
/// Enemy skill as the enemies' plan and turn see it; AbstractEnemySkill realizes it.
/// </summary>
public interface IEnemySkill
{
	bool IsExecuting { get; }
	uint SkillType { get; }
	uint SkillId { get; }
	uint Weight { get; }
	TranslatedString Name { get; }

	bool IsPassive();
	bool IsPreemptive();
	bool IsCounterattack();
	bool CanExecute(EnemyController enemy, EnemiesController enemies);
	void Execute(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenDelegate.TweenCallback complete);
	string CreatePlan(EnemyController enemy, BattleController battle, BattleTurnAlliesPlan.PlanEnemyInfomation eInfo);
}
