/*
 * Judged once at quest clear: the condition clears when no recorded erase connected more panels
 * than effectValue1. effectValue2 is normalized into a weapon-type dictionary, which decides
 * whether the overall histogram or the per-weapon-type histograms built by the controller are
 * scanned.
 */
using System.Collections.Generic;

public class BattleAchievementConditionFewConnectPanelCount : AbstractBattleAchievementCondition
{
	public override void OnDidClearQuest(SG2.UserBattleAchievementData battleAchievement, SG2.UserBattleAchievementConditionStateData conditionState)
	{
		Dictionary<int, int> dictionary = null;
		// If effectValue2 cannot be normalized, the method returns and the condition stays
		// uncleared.
		bool flag = SG2.PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int)this._condition.effectValue2, out dictionary);
		if (!flag) {
			return;
		}
		bool flag2 = false;
		if (SG2.PanelAssignmentStatusUtils.IsAssignedSelf(dictionary)) {
			bool flag3 = false;
			if (battleAchievement.connectPanelCount != null && battleAchievement.connectPanelCount.Count > 0) {
				// Keys are panels per erase and values are how often that count occurred. With
				// effectValue1 at 4, the histogram {3:2, 5:1} finds key 5 and blocks the clear.
				foreach (KeyValuePair<uint, uint> current in battleAchievement.connectPanelCount) {
					if (current.Key > this._condition.effectValue1 && current.Value > 0u) {
						flag3 = true;
						break;
					}
				}
			}
			if (!flag3) {
				flag2 = true;
			}
		}
		else if (SG2.PanelAssignmentStatusUtils.IsAssignedOnePanel(dictionary) || SG2.PanelAssignmentStatusUtils.IsAssignedMultiPanel(dictionary) || SG2.PanelAssignmentStatusUtils.IsAssignedAllPanel(dictionary)) {
			bool flag4 = false;
			if (battleAchievement.connectPanelCountWeaponType != null && battleAchievement.connectPanelCountWeaponType.Count > 0) {
				// Only the weapon types in the normalized dictionary are scanned. A type absent
				// from connectPanelCountWeaponType counts as having no long connections.
				foreach (int current2 in dictionary.Keys) {
					uint key = (uint)current2;
					if (battleAchievement.connectPanelCountWeaponType.ContainsKey(key) && battleAchievement.connectPanelCountWeaponType[key] != null && battleAchievement.connectPanelCountWeaponType[key].Count > 0) {
						foreach (KeyValuePair<uint, uint> current3 in battleAchievement.connectPanelCountWeaponType[key]) {
							if (current3.Key > this._condition.effectValue1 && current3.Value > 0u) {
								flag4 = true;
								break;
							}
						}
					}
					if (flag4) {
						break;
					}
				}
			}
			if (!flag4) {
				flag2 = true;
			}
		}
		if (flag2) {
			conditionState.isCleared = true;
			if (this.OnDidClearCondition != null) {
				this.OnDidClearCondition(this._achievementId);
			}
		}
	}
}
