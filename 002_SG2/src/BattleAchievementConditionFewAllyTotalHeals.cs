/// <summary>
/// At quest clear, clears when the summed ally healing over the battle is at most effectValue1, the
/// limit itself included.
/// </summary>
public class BattleAchievementConditionFewAllyTotalHeals : AbstractBattleAchievementCondition
{
	public override void OnDidClearQuest(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
		if (battleAchievement.allyTotalHeal <= this._condition.effectValue1) {
			conditionState.isCleared = true;
			if (this.OnDidClearCondition != null) {
				this.OnDidClearCondition(this._achievementId);
			}
		}
	}
}
