using Holoville.HOTween.Core;

/// <summary>
/// Hooks a buffed enemy runs when hit, when an ally skill lands and at the end of the turn.
/// </summary>
public interface IEnemyPassiveSkillAction
{
	void OnDamage(EnemyController enemy, AllyController ally, BattleController.DamageInformation dmgInfo, BattleController battle, TweenDelegate.TweenCallback complete);
	void OnSkillSuffer(EnemyController enemy, AllyController ally, BattleController.DamageInformation dmgInfo, BattleController battle, uint playerSkillType, TweenDelegate.TweenCallback complete);
	void OnEndTurn(EnemyController enemy, BattleController battle, TweenDelegate.TweenCallback complete);
}
