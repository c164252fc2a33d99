/*
 * Base class for battle achievement conditions. Every battle event hook is an empty virtual
 * method, so a subclass overrides only the events it judges and ignores the rest. Initialize
 * stores the achievement id and the master condition record that the overrides read. When an
 * override finds its condition met, it sets isCleared on the state passed in and raises
 * OnDidClearCondition with the stored id.
 */
using UnityEngine;

public abstract class AbstractBattleAchievementCondition : IBattleAchievementCondition
{
	/// <summary>
	/// Receives the id given to Initialize, so one listener can tell which achievement was cleared.
	/// </summary>
	public delegate void OnDidClearConditionHandler(uint achievementId);
	
	/// <summary>
	/// This is a public delegate field, not an event: assigning it replaces any earlier handler,
	/// and the overrides check it for null before calling it.
	/// </summary>
	public AbstractBattleAchievementCondition.OnDidClearConditionHandler OnDidClearCondition;
	
	protected uint _achievementId;
	
	/// <summary>
	/// Master record read by the overrides, such as effectValue1 and effectValue2. It stays null
	/// until Initialize runs.
	/// </summary>
	protected SG2.MasterQuestAchievementConditionData _condition;
	
	public virtual void Initialize(uint achievementId, SG2.MasterQuestAchievementConditionData condition)
	{
		this._achievementId = achievementId;
		this._condition = condition;
	}
	
	public virtual void OnDidErasePanel(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	/// <summary>
	/// Overload that also carries the largest chain count. The controller calls both overloads for
	/// each erase, this one first.
	/// </summary>
	public virtual void OnDidErasePanel(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState, uint biggestChainCount)
	{
	}
	
	public virtual void OnDidChangePuzzle(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidStartSuperChainMode(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidEndSuperChainMode(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState, uint allWeaponTypeCount)
	{
	}
	
	public virtual void OnDidDisplaySuperChainTotalChain(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidDisplaySuperChainTotalDamage(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidExecuteAllySkill(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidAllyDamage(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidAllyHeal(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidEnemyDamage(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidDefeatEnemy(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidAlliesAttack(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidStepTurn(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
	
	public virtual void OnDidClearQuest(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
	}
}
