/// <summary>
/// Checked after each enemy defeat: clears once the recorded defeat count for enemy id effectValue2
/// is at least effectValue1. A null map or an absent id leaves it uncleared.
/// </summary>
public class BattleAchievementConditionDefeatSpecifiedEnemy : AbstractBattleAchievementCondition
{
	public override void OnDidDefeatEnemy(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
		if (battleAchievement.defeatEnemyIds != null && battleAchievement.defeatEnemyIds.ContainsKey(this._condition.effectValue2) && battleAchievement.defeatEnemyIds[this._condition.effectValue2] >= this._condition.effectValue1) {
			conditionState.isCleared = true;
			if (this.OnDidClearCondition != null) {
				this.OnDidClearCondition(this._achievementId);
			}
		}
	}
}
