/*
 * Base class for enemy passive skill actions. Each of the three public hooks (damage taken, player
 * skill suffered, end of turn) first replaces its completion callback with the one from
 * EnemySkillUtils.CreateNullSafeCallback. It then passes every argument to the matching protected
 * virtual. The default virtual bodies are empty and never call complete, so a subclass that
 * overrides a hook must invoke complete itself.
 */
using Holoville.HOTween.Core;

public abstract class AbstractEnemyPassiveSkillAction : IEnemyPassiveSkillAction
{
	protected AbstractEnemyPassiveSkillAction()
	{}

	public void OnDamage(EnemyController enemy, AllyController ally, BattleController.DamageInformation dmgInfo, BattleController battle, TweenDelegate.TweenCallback complete)
	{
		// Overrides receive the wrapped callback, not the caller's original delegate.
		complete = EnemySkillUtils.CreateNullSafeCallback(complete);
		OnDamageProcess(enemy, ally, dmgInfo, battle, complete);
	}

	public void OnSkillSuffer(EnemyController enemy, AllyController ally, BattleController.DamageInformation dmgInfo, BattleController battle, uint playerSkillType, TweenDelegate.TweenCallback complete)
	{
		complete = EnemySkillUtils.CreateNullSafeCallback(complete);
		OnSkillSufferProcess(enemy, ally, dmgInfo, battle, playerSkillType, complete);
	}

	public void OnEndTurn(EnemyController enemy, BattleController battle, TweenDelegate.TweenCallback complete)
	{
		complete = EnemySkillUtils.CreateNullSafeCallback(complete);
		OnEndTurnProcess(enemy, battle, complete);
	}

	protected virtual void OnDamageProcess(EnemyController enemy, AllyController ally, BattleController.DamageInformation dmgInfo, BattleController battle, TweenDelegate.TweenCallback complete)
	{}

	protected virtual void OnSkillSufferProcess(EnemyController enemy, AllyController ally, BattleController.DamageInformation dmgInfo, BattleController battle, uint skillType, TweenDelegate.TweenCallback complete)
	{}

	protected virtual void OnEndTurnProcess(EnemyController enemy, BattleController battle, TweenDelegate.TweenCallback complete)
	{}
}
