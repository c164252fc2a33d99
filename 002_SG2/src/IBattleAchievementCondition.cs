/// <summary>
/// Battle achievement condition: the controller passes each battle event with the achievement's
/// user data; AbstractBattleAchievementCondition realizes it.
/// </summary>
public interface IBattleAchievementCondition
{
	/// <summary>
	/// Initialize is the only member that receives the achievement id and the master condition; the
	/// event methods get only the user-side records, so an implementation that needs the id or
	/// condition must keep them from here.
	/// </summary>
	void Initialize(uint achievementId, SG2.MasterQuestAchievementConditionData condition);
	void OnDidErasePanel(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	/// <summary>
	/// Overload of OnDidErasePanel that also passes biggestChainCount, with the same two user
	/// records as the plain form.
	/// </summary>
	void OnDidErasePanel(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState, uint biggestChainCount);
	void OnDidChangePuzzle(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	void OnDidStartSuperChainMode(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	/// <summary>
	/// The only super-chain callback with an extra value, allWeaponTypeCount, passed when
	/// super-chain mode ends.
	/// </summary>
	void OnDidEndSuperChainMode(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState, uint allWeaponTypeCount);
	void OnDidDisplaySuperChainTotalChain(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	void OnDidDisplaySuperChainTotalDamage(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	void OnDidExecuteAllySkill(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	void OnDidAllyDamage(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	void OnDidAllyHeal(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	void OnDidEnemyDamage(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	void OnDidDefeatEnemy(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	void OnDidAlliesAttack(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	void OnDidStepTurn(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
	void OnDidClearQuest(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState);
}
