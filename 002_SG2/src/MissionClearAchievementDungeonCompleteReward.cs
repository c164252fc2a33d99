/*
 * Fills a dungeon-complete reward row from a name and a reward record, using fixed child paths
 * under this object. Close in MissionClearAchievementContents reads extensionPanels so that those
 * panels fade out with the banner.
 */
using UnityEngine;
using I18n;

public class MissionClearAchievementDungeonCompleteReward : MonoBehaviourBase
{
	public UIPanel[] extensionPanels;
	
	public void Initialize(string name, SG2.MasterRewardData reward)
	{
		//QuestName部分のラベル
		Transform nameTransform = _transform.Find("Stage/Label");
		if (nameTransform != null) {
			LocalizableBase label = nameTransform.GetComponent<LocalizableBase>();
			if (label != null) {
				label.SetTranslated(name);
			}
		}
		
		// A null reward or a reward type of 0 deactivates the whole Reward subtree instead of
		// filling it; any missing child or component is skipped.
		if (reward != null && reward.type != 0) {
			//報酬アイコン
			Transform rewardTransform = _transform.Find("Reward/Contents");
			if (rewardTransform != null) {
				AchievementRewardIcon icon = rewardTransform.GetComponent<AchievementRewardIcon>();
				if (icon != null) {
					icon.Initialize(reward);
				}
			}
			
			//報酬テキスト
			Transform rewardLabelTransform = _transform.Find("Reward/Label");
			if (rewardLabelTransform != null) {
				AchievementRewardTextHelper row = rewardLabelTransform.GetComponent<AchievementRewardTextHelper>();
				if (row != null) {
					row.UpdateRewardText(reward);
				}
			}
		
		} else {
			//報酬情報を削除
			Transform item = _transform.Find("Reward");
			if (item != null) {
				NGUIUtils.SetActiveDownwards(item.gameObject, false);
			}
		}
	}
}
