/*
 * Maps the type of a master condition record to a new condition object and initializes it with the
 * achievement id and that record. Type values 1 to 44 each select one subclass; 0 and any other
 * value yield null, which the caller treats as nothing to track. Because Initialize runs here, a
 * returned object is ready for the controller's hook calls.
 */
using SG2;
using UnityEngine;

public class BattleAchievementConditionFactory
{
	/// <summary>
	/// Returns a fresh instance on every call, so two achievements with the same condition type
	/// never share an object or its delegate. Example: type 41 gives a
	/// BattleAchievementConditionDefeatSpecifiedEnemy whose id and record are set before it is
	/// returned.
	/// </summary>
	public static AbstractBattleAchievementCondition CreateBattleAchievementCondition(uint achievementId, SG2.MasterQuestAchievementConditionData condition)
	{
		AbstractBattleAchievementCondition abstractBattleAchievementCondition = null;
		switch (condition.type) {
		// Type 0 leaves the variable null and falls through to the null check below instead of
		// returning at once. The result is the same null.
		case 0:
			break;
		case 1:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyEraseCount();
			break;
		case 2:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyErasePanelCount();
			break;
		case 3:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyConnectPanelCount();
			break;
		case 4:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewEraseCount();
			break;
		case 5:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewErasePanelCount();
			break;
		// Type 6 is judged only when the quest is cleared, by scanning the connect-panel
		// histograms.
		case 6:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewConnectPanelCount();
			break;
		case 7:
			abstractBattleAchievementCondition = new BattleAchievementConditionSpecifiedConnectPanelCount();
			break;
		case 8:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyFieldPanelCount();
			break;
		case 9:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewUsesSuperChain();
			break;
		case 10:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyErasePanelCountOnSuperChain();
			break;
		case 11:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyChainsOnSuperChain();
			break;
		case 12:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyDamagesOnSuperChain();
			break;
		case 13:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyHealsOnSuperChain();
			break;
		case 14:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewUsesAllySkill();
			break;
		case 15:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyAllyDamages();
			break;
		case 16:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyAllyTotalDamages();
			break;
		// Type 17, like types 20, 30 and 36, is checked only on quest clear. It passes when one
		// running total is at most effectValue1, so a total equal to the limit still clears.
		case 17:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewAllyTotalDamages();
			break;
		case 18:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyAllyHeals();
			break;
		case 19:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyAllyTotalHeals();
			break;
		case 20:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewAllyTotalHeals();
			break;
		case 21:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyEnemyDamages();
			break;
		case 22:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyEnemyTotalDamages();
			break;
		case 23:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyBossEnemyDamages();
			break;
		case 24:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyBossEnemyTotalDamages();
			break;
		case 25:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyEnemyDefeatCriticalCount();
			break;
		case 26:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyEnemyDefeatSkillAttackCount();
			break;
		case 27:
			abstractBattleAchievementCondition = new BattleAchievementConditionLastAttackCritical();
			break;
		case 28:
			abstractBattleAchievementCondition = new BattleAchievementConditionLastAttackSkillAttack();
			break;
		case 29:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyCriticalCount();
			break;
		case 30:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewCriticalCount();
			break;
		case 31:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyWeaponAffinityCount();
			break;
		case 32:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewWeaponAffinityCount();
			break;
		case 33:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyTurnTotalDamages();
			break;
		case 34:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyTurnContinuousCriticalCount();
			break;
		case 35:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewTurnCount();
			break;
		case 36:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewBossTurnCount();
			break;
		case 37:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewPartyMemberCount();
			break;
		case 38:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyPartyMemberWeaponTypeCount();
			break;
		case 39:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyPartyMemberRarityLevelCount();
			break;
		case 40:
			abstractBattleAchievementCondition = new BattleAchievementConditionUseSpecifiedAlly();
			break;
		case 41:
			// Type 41 is checked on each enemy defeat rather than at quest clear, so it can clear
			// in the middle of a battle.
			abstractBattleAchievementCondition = new BattleAchievementConditionDefeatSpecifiedEnemy();
			break;
		case 42:
			abstractBattleAchievementCondition = new BattleAchievementConditionManyRemainingHitPoints();
			break;
		case 43:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewRemainingHitPoints();
			break;
		case 44:
			abstractBattleAchievementCondition = new BattleAchievementConditionFewRealtimeCount();
			break;
		// Unknown types return here directly and skip Initialize. A new condition type needs both
		// a class and a case here, or it is silently left untracked.
		default:
			return null;
		}
		// Only type 0 reaches this with null, because every other case assigns a new object.
		if (abstractBattleAchievementCondition == null) {
			return null;
		}
		// Initialize must come before any hook call, because the overrides read _achievementId and
		// _condition.
		abstractBattleAchievementCondition.Initialize(achievementId, condition);
		return abstractBattleAchievementCondition;
	}
}
