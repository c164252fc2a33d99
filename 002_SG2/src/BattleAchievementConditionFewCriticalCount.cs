/// <summary>
/// At quest clear, clears when the count of critical enemy hits over the battle is at most
/// effectValue1, the limit included.
/// </summary>
public class BattleAchievementConditionFewCriticalCount : AbstractBattleAchievementCondition
{
	public override void OnDidClearQuest(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
		if (battleAchievement.criticalCount <= this._condition.effectValue1) {
			conditionState.isCleared = true;
			if (this.OnDidClearCondition != null) {
				this.OnDidClearCondition(this._achievementId);
			}
		}
	}
}
