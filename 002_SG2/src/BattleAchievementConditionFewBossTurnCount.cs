/// <summary>
/// At quest clear, clears when the number of turns counted during boss battles is at most
/// effectValue1, the limit included.
/// </summary>
public class BattleAchievementConditionFewBossTurnCount : AbstractBattleAchievementCondition
{
	public override void OnDidClearQuest(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
		if (battleAchievement.bossTurnCount <= this._condition.effectValue1) {
			conditionState.isCleared = true;
			if (this.OnDidClearCondition != null) {
				this.OnDidClearCondition(this._achievementId);
			}
		}
	}
}
