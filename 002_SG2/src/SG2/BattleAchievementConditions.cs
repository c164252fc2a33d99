/*
 * Each class is one battle achievement condition. It overrides a single event hook of
 * AbstractBattleAchievementCondition, reads counters from the UserBattleAchievementData it is
 * given, and compares them with the inherited _condition values, where effectValue1 is mostly the
 * threshold and effectValue2 a selector such as weapon types, a rarity cap or an ally id. "Few"
 * conditions pass when a counter is at or below the threshold and "Many" conditions when it is at
 * or above it. A passing check sets isCleared on the condition state, then calls
 * OnDidClearCondition with _achievementId if a listener is attached. No handler reads isCleared
 * first or sets it back to false, so a condition that keeps passing reports again on every later
 * call of its hook.
 */
using System;
using System.Collections.Generic;

namespace SG2 {
	/// <summary>
	/// Checked at quest clear. It passes when erasing stayed within effectValue1: a self assignment
	/// checks the overall eraseCount, and any other assignment requires that no listed weapon type
	/// exceed the limit.
	/// </summary>
	public class BattleAchievementConditionFewEraseCount : AbstractBattleAchievementCondition{
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			Dictionary<int, int> weaponTypeAssignMap = null;
			// effectValue2 is turned into a map whose keys are the weapon types to check. If that
			// fails, the method returns with the state untouched and no callback.
			if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int)_condition.effectValue2, out weaponTypeAssignMap)) {
				return;
			}

			bool isCleared = false;
			// A self assignment looks only at the overall eraseCount. A map that is neither self
			// nor one of the three panel assignments leaves isCleared false.
			if (PanelAssignmentStatusUtils.IsAssignedSelf(weaponTypeAssignMap)) {
				if (battleAchievement.eraseCount <= _condition.effectValue1) {
					isCleared = true;
				}
			} else if (
				PanelAssignmentStatusUtils.IsAssignedOnePanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedMultiPanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedAllPanel(weaponTypeAssignMap)
			) {
				bool isWeaponTypeAssigned = false;
				// One weapon type over the limit is enough to fail. A null dictionary or a type
				// with no entry counts as within the limit. Example: effectValue1 = 3, keys {0,
				// 1}, counts {0: 2, 1: 5}; type 1 has 5 > 3, so it fails. With counts {0: 2}
				// alone, it passes.
				foreach (int weaponType in weaponTypeAssignMap.Keys) {
					// The assignment map is keyed by int, but the per-weapon-type counters are
					// looked up with uint keys.
					uint weaponTypeKey = (uint)weaponType;
					if (
						battleAchievement.eraseCountWeaponType != null &&
						battleAchievement.eraseCountWeaponType.ContainsKey(weaponTypeKey) &&
						battleAchievement.eraseCountWeaponType[weaponTypeKey] > _condition.effectValue1
					) {
						// Despite its name, isWeaponTypeAssigned here marks that a listed type
						// broke the limit. The break stops at the first such type.
						isWeaponTypeAssigned = true;
						break;
					}
				}
				if (!isWeaponTypeAssigned) {
					isCleared = true;
				}
			}

			// The state is marked cleared before the listener runs, so the state already shows the
			// condition as cleared when the callback is made.
			if (isCleared) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Uses the same rule as the erase-count check, but on erasePanelCount and
	/// erasePanelCountWeaponType. A null dictionary or missing type entry still counts as within
	/// the limit.
	/// </summary>
	public class BattleAchievementConditionFewErasePanelCount : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			Dictionary<int, int> weaponTypeAssignMap = null;
			if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int)_condition.effectValue2, out weaponTypeAssignMap)) {
				return;
			}

			bool isCleared = false;
			if (PanelAssignmentStatusUtils.IsAssignedSelf(weaponTypeAssignMap)) {
				if (battleAchievement.erasePanelCount <= _condition.effectValue1) {
					isCleared = true;
				}
			} else if (
				PanelAssignmentStatusUtils.IsAssignedOnePanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedMultiPanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedAllPanel(weaponTypeAssignMap)
			) {
				bool isWeaponTypeAssigned = false;
				foreach (int weaponType in weaponTypeAssignMap.Keys) {
					uint weaponTypeKey = (uint)weaponType;
					// A type fails only when it has a recorded panel count strictly greater than
					// effectValue1. A count equal to the limit still passes.
					if (
						battleAchievement.erasePanelCountWeaponType != null &&
						battleAchievement.erasePanelCountWeaponType.ContainsKey(weaponTypeKey) &&
						battleAchievement.erasePanelCountWeaponType[weaponTypeKey] > _condition.effectValue1
					) {
						isWeaponTypeAssigned = true;
						break;
					}
				}
				if (!isWeaponTypeAssigned) {
					isCleared = true;
				}
			}

			if (isCleared) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked at quest clear. The bound is inclusive: effectValue1 = 3 passes with 3 party members
	/// and fails with 4.
	/// </summary>
	public class BattleAchievementConditionFewPartyMemberCount : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.partyMemberCount <= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Passes at quest clear when realtimeCount is at most effectValue1, with equality counting as
	/// a pass.
	/// </summary>
	public class BattleAchievementConditionFewRealtimeCount : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.realtimeCount <= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Passes at quest clear when relativeRemainingHitPoint does not exceed effectValue1. The
	/// comparison is inclusive.
	/// </summary>
	public class BattleAchievementConditionFewRemainingHitPoints : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.relativeRemainingHitPoint <= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Passes at quest clear when turnCount is at or below effectValue1.
	/// </summary>
	public class BattleAchievementConditionFewTurnCount : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.turnCount <= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Passes at quest clear when allySkillCount is at or below effectValue1. A threshold of 0
	/// requires the count to be zero.
	/// </summary>
	public class BattleAchievementConditionFewUsesAllySkill : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.allySkillCount <= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Passes at quest clear when superChainCount is at or below effectValue1. A threshold of 0
	/// requires no recorded super chains.
	/// </summary>
	public class BattleAchievementConditionFewUsesSuperChain : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.superChainCount <= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked at quest clear against one counter of weaponAffinityCount, chosen by effectValue2.
	/// </summary>
	public class BattleAchievementConditionFewWeaponAffinityCount : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			uint weaponType = 0;
			// effectValue2 values 1, 2 and 3 select counter keys 0, 1 and 2. Any other value
			// leaves weaponType at 0, the same key that 1 selects.
			switch (_condition.effectValue2) {
				case 1:
					weaponType = 0;
					break;
				case 2:
					weaponType = 1;
					break;
				case 3:
					weaponType = 2;
					break;
			}

			// A null dictionary or a missing key passes as if nothing were counted. Only a
			// recorded value above effectValue1 fails.
			if (
				battleAchievement.weaponAffinityCount == null ||
				!battleAchievement.weaponAffinityCount.ContainsKey(weaponType) ||
				battleAchievement.weaponAffinityCount[weaponType] <= _condition.effectValue1
			) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each enemy defeat. It passes when lastAttackCritical is set at that moment and
	/// uses no threshold.
	/// </summary>
	public class BattleAchievementConditionLastAttackCritical : AbstractBattleAchievementCondition {
		public override void OnDidDefeatEnemy(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.lastAttackCritical) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each enemy defeat. It passes when lastAttackSkillAttack is set at that moment and
	/// uses no threshold.
	/// </summary>
	public class BattleAchievementConditionLastAttackSkillAttack : AbstractBattleAchievementCondition {
		public override void OnDidDefeatEnemy(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.lastAttackSkillAttack) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each ally damage event. It passes once allyDamage reaches effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyAllyDamages : AbstractBattleAchievementCondition {
		public override void OnDidAllyDamage(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.allyDamage >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each ally heal event. It passes once allyHeal reaches effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyAllyHeals : AbstractBattleAchievementCondition {
		public override void OnDidAllyHeal(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.allyHeal >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each ally damage event, but against allyTotalDamage rather than allyDamage.
	/// </summary>
	public class BattleAchievementConditionManyAllyTotalDamages : AbstractBattleAchievementCondition {
		public override void OnDidAllyDamage(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.allyTotalDamage >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each ally heal event, but against allyTotalHeal rather than allyHeal.
	/// </summary>
	public class BattleAchievementConditionManyAllyTotalHeals : AbstractBattleAchievementCondition {
		public override void OnDidAllyHeal(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.allyTotalHeal >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each enemy damage event. It passes once bossEnemyDamage reaches effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyBossEnemyDamages : AbstractBattleAchievementCondition {
		public override void OnDidEnemyDamage(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.bossEnemyDamage >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each enemy damage event, against bossEnemyTotalDamage.
	/// </summary>
	public class BattleAchievementConditionManyBossEnemyTotalDamages : AbstractBattleAchievementCondition {
		public override void OnDidEnemyDamage(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.bossEnemyTotalDamage >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked when the super chain total chain is displayed. It passes when chainOnSuperChain is
	/// at least effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyChainsOnSuperChain : AbstractBattleAchievementCondition {
		public override void OnDidDisplaySuperChainTotalChain(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.chainOnSuperChain >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each panel erase. The caller passes biggestChainCount as an extra argument, and
	/// the self case uses it directly.
	/// </summary>
	public class BattleAchievementConditionManyConnectPanelCount : AbstractBattleAchievementCondition {
		public override void OnDidErasePanel(
			UserBattleAchievementData battleAchievement,
			UserBattleAchievementConditionStateData conditionState,
			uint biggestChainCount
		) {
			Dictionary<int, int> weaponTypeAssignMap = null;
			if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int)_condition.effectValue2, out weaponTypeAssignMap)) {
				return;
			}

			bool isCleared = false;
			if (PanelAssignmentStatusUtils.IsAssignedSelf(weaponTypeAssignMap)) {
				// A self assignment compares the biggestChainCount argument, not any field of the
				// achievement data.
				if (biggestChainCount >= _condition.effectValue1) {
					isCleared = true;
				}
			} else if (
				PanelAssignmentStatusUtils.IsAssignedOnePanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedMultiPanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedAllPanel(weaponTypeAssignMap)
			) {
				// A null or empty connectPanelCountWeaponType leaves the condition uncleared for
				// every non-self assignment.
				if (
					battleAchievement.connectPanelCountWeaponType != null &&
					battleAchievement.connectPanelCountWeaponType.Count > 0
				) {
					uint clearedWeaponTypeCount = 0;
					// Every listed weapon type must qualify. A type qualifies when its inner
					// dictionary has any key of at least effectValue1 with a positive value.
					// Example: effectValue1 = 5, keys {0, 1}, type 0 {3: 2, 6: 1}, type 1 {4: 3}.
					// Only type 0 qualifies, and 1 != 2, so it fails.
					foreach (int weaponType in weaponTypeAssignMap.Keys) {
						uint weaponTypeKey = (uint)weaponType;
						if (
							battleAchievement.connectPanelCountWeaponType.ContainsKey(weaponTypeKey) &&
							battleAchievement.connectPanelCountWeaponType[weaponTypeKey] != null &&
							battleAchievement.connectPanelCountWeaponType[weaponTypeKey].Count > 0
						) {
							foreach (var keyVal in battleAchievement.connectPanelCountWeaponType[weaponTypeKey]) {
								if (keyVal.Key >= _condition.effectValue1 && keyVal.Value > 0) {
									++clearedWeaponTypeCount;
									// The break makes each weapon type add at most one, which
									// keeps the equality test below meaningful.
									break;
								}
							}
						}
					}

					// The count must equal the map size, so a type with no inner dictionary or no
					// qualifying key fails the whole condition.
					if (clearedWeaponTypeCount == weaponTypeAssignMap.Count) {
						isCleared = true;
					}
				}
			}

			if (isCleared) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each enemy damage event. It passes once criticalCount reaches effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyCriticalCount : AbstractBattleAchievementCondition {
		public override void OnDidEnemyDamage(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.criticalCount >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked when the super chain total damage is displayed. It passes when damageOnSuperChain is
	/// at least effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyDamagesOnSuperChain : AbstractBattleAchievementCondition {
		public override void OnDidDisplaySuperChainTotalDamage(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.damageOnSuperChain >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each enemy damage event. It passes once enemyDamage reaches effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyEnemyDamages : AbstractBattleAchievementCondition {
		public override void OnDidEnemyDamage(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.enemyDamage >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each enemy defeat. It passes once enemyDefeatCriticalCount reaches effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyEnemyDefeatCriticalCount : AbstractBattleAchievementCondition {
		public override void OnDidDefeatEnemy(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.enemyDefeatCriticalCount >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each enemy defeat. It passes once enemyDefeatSkillAttackCount reaches
	/// effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyEnemyDefeatSkillAttackCount : AbstractBattleAchievementCondition {
		public override void OnDidDefeatEnemy(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.enemyDefeatSkillAttackCount >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each enemy damage event, against enemyTotalDamage.
	/// </summary>
	public class BattleAchievementConditionManyEnemyTotalDamages : AbstractBattleAchievementCondition {
		public override void OnDidEnemyDamage(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.enemyTotalDamage >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each panel erase and is the reverse of the few-erase rule. A self assignment
	/// needs eraseCount to reach effectValue1; other assignments need every listed weapon type to
	/// reach it.
	/// </summary>
	public class BattleAchievementConditionManyEraseCount : AbstractBattleAchievementCondition {
		public override void OnDidErasePanel(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			Dictionary<int, int> weaponTypeAssignMap = null;
			if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int)_condition.effectValue2, out weaponTypeAssignMap)) {
				return;
			}

			bool isCleared = false;
			if (PanelAssignmentStatusUtils.IsAssignedSelf(weaponTypeAssignMap)) {
				if (battleAchievement.eraseCount >= _condition.effectValue1) {
					isCleared = true;
				}
			} else if (
				PanelAssignmentStatusUtils.IsAssignedOnePanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedMultiPanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedAllPanel(weaponTypeAssignMap)
			) {
				bool isWeaponTypeAssigned = false;
				foreach (int weaponType in weaponTypeAssignMap.Keys) {
					uint weaponTypeKey = (uint)weaponType;
					// Here a null dictionary or a missing type fails, because no count was
					// recorded. Example: effectValue1 = 10, keys {0, 2}, counts {0: 12, 2: 9};
					// type 2 is below 10, so the condition stays uncleared.
					if (
						battleAchievement.eraseCountWeaponType == null ||
						!battleAchievement.eraseCountWeaponType.ContainsKey(weaponTypeKey) ||
						battleAchievement.eraseCountWeaponType[weaponTypeKey] < _condition.effectValue1
					) {
						isWeaponTypeAssigned = true;
						break;
					}
				}
				if (!isWeaponTypeAssigned) {
					isCleared = true;
				}
			}

			if (isCleared) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each panel erase, using erasePanelCount for a self assignment and
	/// erasePanelCountWeaponType otherwise. Every listed type must reach effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyErasePanelCount : AbstractBattleAchievementCondition {
		public override void OnDidErasePanel(
			UserBattleAchievementData battleAchievement,
			UserBattleAchievementConditionStateData conditionState
		) {
			Dictionary<int, int> weaponTypeAssignMap = null;
			if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int)_condition.effectValue2, out weaponTypeAssignMap)) {
				return;
			}

			bool isCleared = false;
			if (PanelAssignmentStatusUtils.IsAssignedSelf(weaponTypeAssignMap)) {
				if (battleAchievement.erasePanelCount >= _condition.effectValue1) {
					isCleared = true;
				}
			} else if (
				PanelAssignmentStatusUtils.IsAssignedOnePanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedMultiPanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedAllPanel(weaponTypeAssignMap)
			) {
				bool isWeaponTypeAssigned = false;
				foreach (int weaponType in weaponTypeAssignMap.Keys) {
					uint weaponTypeKey = (uint)weaponType;
					// A missing dictionary or type entry counts as a failure, just as a count
					// below the threshold does.
					if (battleAchievement.erasePanelCountWeaponType == null ||
						!battleAchievement.erasePanelCountWeaponType.ContainsKey(weaponTypeKey) ||
						battleAchievement.erasePanelCountWeaponType[weaponTypeKey] < _condition.effectValue1
					) {
						isWeaponTypeAssigned = true;
						break;
					}
				}
				if (!isWeaponTypeAssigned) {
					isCleared = true;
				}
			}

			if (isCleared) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked when super chain mode ends. The self case uses the allWeaponTypeCount argument from
	/// the caller, and other assignments use erasePanelCountWeaponTypeOnSuperChain.
	/// </summary>
	public class BattleAchievementConditionManyErasePanelCountOnSuperChain : AbstractBattleAchievementCondition {
		public override void OnDidEndSuperChainMode(
			UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState,
            uint allWeaponTypeCount
		) {
			Dictionary<int, int> weaponTypeAssignMap = null;
			if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int)_condition.effectValue2, out weaponTypeAssignMap)) {
				return;
			}

			bool isCleared = false;
			if (PanelAssignmentStatusUtils.IsAssignedSelf(weaponTypeAssignMap)) {
				// allWeaponTypeCount is a parameter, so the self check depends on what the caller
				// passes, not on the achievement data.
				if (allWeaponTypeCount >= _condition.effectValue1) {
					isCleared = true;
				}
			} else if (
				PanelAssignmentStatusUtils.IsAssignedOnePanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedMultiPanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedAllPanel(weaponTypeAssignMap)
			) {
				bool isWeaponTypeAssigned = false;
				foreach (int weaponType in weaponTypeAssignMap.Keys) {
					uint weaponTypeKey = (uint)weaponType;
					// Every listed weapon type needs a recorded super chain count of at least
					// effectValue1. A null dictionary or missing type fails.
					if (
						battleAchievement.erasePanelCountWeaponTypeOnSuperChain == null ||
						!battleAchievement.erasePanelCountWeaponTypeOnSuperChain.ContainsKey(weaponTypeKey) ||
						battleAchievement.erasePanelCountWeaponTypeOnSuperChain[weaponTypeKey] < _condition.effectValue1
					) {
						isWeaponTypeAssigned = true;
						break;
					}
				}
				if (!isWeaponTypeAssigned) {
					isCleared = true;
				}
			}

			if (isCleared) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

 	/// <summary>
 	/// Checked on each puzzle change. Only one-panel and multi-panel assignments are evaluated, so
 	/// self and all-panel assignments never clear this condition.
 	/// </summary>
 	public class BattleAchievementConditionManyFieldPanelCount : AbstractBattleAchievementCondition {
		public override void OnDidChangePuzzle(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			Dictionary<int, int> weaponTypeAssignMap = null;
			if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int)_condition.effectValue2, out weaponTypeAssignMap)) {
				return;
			}

			bool isCleared = false;
			if (
				PanelAssignmentStatusUtils.IsAssignedOnePanel(weaponTypeAssignMap) ||
				PanelAssignmentStatusUtils.IsAssignedMultiPanel(weaponTypeAssignMap)
			) {
				bool isWeaponTypeAssigned = false;
				foreach (int weaponType in weaponTypeAssignMap.Keys) {
					uint weaponTypeKey = (uint)weaponType;
					// Each listed type needs a fieldPanelCountWeaponType entry of at least
					// effectValue1. A missing entry or null dictionary fails.
					if (
						battleAchievement.fieldPanelCountWeaponType == null ||
						!battleAchievement.fieldPanelCountWeaponType.ContainsKey(weaponTypeKey) ||
						battleAchievement.fieldPanelCountWeaponType[weaponTypeKey] < _condition.effectValue1
					) {
						isWeaponTypeAssigned = true;
						break;
					}
				}
				if (!isWeaponTypeAssigned) {
					isCleared = true;
				}
			}

			if (isCleared) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each ally heal event. It passes once healOnSuperChain reaches effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyHealsOnSuperChain : AbstractBattleAchievementCondition {
		public override void OnDidAllyHeal(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.healOnSuperChain >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked at quest clear. It counts party members whose rarity key is at most effectValue2 and
	/// compares that total with effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyPartyMemberRarityLevelCount : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			bool isCleared = false;
			// Null or empty rarity data leaves the condition uncleared.
			if (
				battleAchievement.partyMemberRarityLevelCount != null &&
				battleAchievement.partyMemberRarityLevelCount.Count > 0
			) {
                uint allLevelCount = 0;
				foreach (var keyVal in battleAchievement.partyMemberRarityLevelCount) {
					// Keys above effectValue2 are skipped, so only entries at or below the cap are
					// added to allLevelCount.
					if (keyVal.Key > _condition.effectValue2) {
						continue;
					}
					allLevelCount += keyVal.Value;
				}

				// effectValue1 = 0 means every party member must qualify; a positive value is a
				// minimum. Example: effectValue2 = 3, counts {2: 1, 3: 2, 5: 1} give allLevelCount
				// = 3. With 4 members and effectValue1 = 0 it fails; with effectValue1 = 3 it
				// passes.
				if (
					(_condition.effectValue1 == 0 && allLevelCount == battleAchievement.partyMemberCount) ||
					(_condition.effectValue1 > 0 && allLevelCount >= _condition.effectValue1)
				) {
					isCleared = true;
				}
			}

			if (isCleared) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked at quest clear. It passes when a single listed weapon type is held by enough party
	/// members. Counts from different types are not added together.
	/// </summary>
	public class BattleAchievementConditionManyPartyMemberWeaponTypeCount : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			Dictionary<int, int> weaponTypeAssignMap = null;
			if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int)_condition.effectValue2, out weaponTypeAssignMap)) {
				return;
			}

			bool isCleared = false;
			// Null or empty partyMemberWeaponTypeCount leaves the condition uncleared.
			if (
				battleAchievement.partyMemberWeaponTypeCount != null &&
				battleAchievement.partyMemberWeaponTypeCount.Count > 0
			) {
				foreach (var keyVal in battleAchievement.partyMemberWeaponTypeCount) {
					// The counter keys are cast to int to look them up in the int-keyed assignment
					// map. Unlisted types are ignored.
					if (!weaponTypeAssignMap.ContainsKey((int)keyVal.Key)) {
						continue;
					}
					// effectValue1 = 0 requires the whole party to share this type; a positive
					// value is a minimum head count. Example: partyMemberCount 5, type 1 held by
					// 3, effectValue1 = 3 passes; with effectValue1 = 0 it does not.
					if (
                        (_condition.effectValue1 == 0 && keyVal.Value != battleAchievement.partyMemberCount) ||
                        (_condition.effectValue1 > 0 && keyVal.Value < _condition.effectValue1)
                    ) {
						continue;
					}
					isCleared = true;
					break;
				}
			}

			if (isCleared) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Passes at quest clear when relativeRemainingHitPoint is at least effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyRemainingHitPoints : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.relativeRemainingHitPoint >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked after each allies' attack. It passes once turnContinuousCriticalCount reaches
	/// effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyTurnContinuousCriticalCount : AbstractBattleAchievementCondition {
		public override void OnDidAlliesAttack(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.turnContinuousCriticalCount >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked after each allies' attack. It passes once turnTotalDamage reaches effectValue1.
	/// </summary>
	public class BattleAchievementConditionManyTurnTotalDamages : AbstractBattleAchievementCondition {
		public override void OnDidAlliesAttack(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			if (battleAchievement.turnTotalDamage >= _condition.effectValue1) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked on each enemy damage event against the weaponAffinityCount counter chosen by
	/// effectValue2.
	/// </summary>
	public class BattleAchievementConditionManyWeaponAffinityCount : AbstractBattleAchievementCondition {
		public override void OnDidEnemyDamage(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			uint weaponType = 0;
			// Uses the same mapping as the few-affinity condition: 1, 2 and 3 select keys 0, 1 and
			// 2, and other values fall back to key 0.
			switch (_condition.effectValue2) {
				case 1:
					weaponType = 0;
					break;
				case 2:
					weaponType = 1;
					break;
				case 3:
					weaponType = 2;
					break;
			}

			// Unlike the few-affinity check, a null dictionary or missing key fails here. Only a
			// recorded value of at least effectValue1 passes.
			if (
				battleAchievement.weaponAffinityCount != null &&
				battleAchievement.weaponAffinityCount.ContainsKey(weaponType) &&
				battleAchievement.weaponAffinityCount[weaponType] >= _condition.effectValue1
			) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked at quest clear. It passes unless some connect count other than effectValue1
	/// occurred, so effectValue1 is a key to match here, not a threshold.
	/// </summary>
	public class BattleAchievementConditionSpecifiedConnectPanelCount : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			bool isAssigned = false;
			// Null or empty connectPanelCount passes, because nothing disallowed was recorded.
			if (
				battleAchievement.connectPanelCount != null &&
				battleAchievement.connectPanelCount.Count > 0
			) {
				foreach (var keyVal in battleAchievement.connectPanelCount) {
					// A key equal to effectValue1 is allowed, and keys with a zero value are
					// ignored. Example: effectValue1 = 4 and counts {4: 3, 5: 0} pass, but {4: 3,
					// 5: 1} fails.
					if (keyVal.Key != _condition.effectValue1 && keyVal.Value > 0) {
						isAssigned = true;
						break;
					}
				}
			}

			if (!isAssigned) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}

	/// <summary>
	/// Checked at quest clear. It passes when the party member whose key equals effectValue2 has a
	/// count of at least effectValue1.
	/// </summary>
	public class BattleAchievementConditionUseSpecifiedAlly : AbstractBattleAchievementCondition {
		public override void OnDidClearQuest(
            UserBattleAchievementData battleAchievement,
            UserBattleAchievementConditionStateData conditionState
        ) {
			bool isUsed = false;
			// Null or empty partyMemberIdCount leaves the condition uncleared.
			if (
				battleAchievement.partyMemberIdCount != null &&
				battleAchievement.partyMemberIdCount.Count > 0
			) {
				foreach (var keyVal in battleAchievement.partyMemberIdCount) {
					// Entries for other ids, or for the matching id with a count below
					// effectValue1, are skipped. Example: effectValue2 = 7 and effectValue1 = 2
					// pass with {7: 2} and fail with {7: 1}.
					if (keyVal.Key != _condition.effectValue2 || keyVal.Value < _condition.effectValue1) {
						continue;
					}
					isUsed = true;
					break;
				}
			}

			if (isUsed) {
				conditionState.isCleared = true;
				if (OnDidClearCondition != null) {
					OnDidClearCondition(_achievementId);
				}
			}
		}
	}
}
