/// <summary>
/// At quest clear, clears when the battle's summed ally damage is at most effectValue1; a total
/// equal to the limit also clears.
/// </summary>
public class BattleAchievementConditionFewAllyTotalDamages : AbstractBattleAchievementCondition
{
	public override void OnDidClearQuest(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
		if (battleAchievement.allyTotalDamage <= this._condition.effectValue1) {
			conditionState.isCleared = true;
			if (this.OnDidClearCondition != null) {
				this.OnDidClearCondition(this._achievementId);
			}
		}
	}
}
