/*
 * Fills a dungeon achievement header with the dungeon name and, when a completion reward exists,
 * its icon and reward text. Each child node is looked up by path and skipped if missing or lacking
 * the expected component, so a prefab without some parts still initializes.
 */
using I18n;
using SG2;
using UnityEngine;

public class DungeonAchievementHeader : MonoConstructable
{
	protected override bool OnConstruct()
	{
		return true;
	}

	public void Initialize(string name, MasterDungeonCompleteAchievementData dungeonCompleteAchievement)
	{
		Transform transform = base._transform.Find("Stage/Label");
		if (transform != null)
		{
			LocalizableBase component = transform.GetComponent<LocalizableBase>();
			if (component != null)
			{
				component.SetTranslated(name);
			}
		}
		// A reward counts as present only when it is non-null and its type is nonzero. This is the
		// same test the main screen uses to pick between its two header prefabs.
		if (dungeonCompleteAchievement != null && dungeonCompleteAchievement.reward != null && dungeonCompleteAchievement.reward.type != 0u)
		{
			Transform transform2 = base._transform.Find("Reward/Contents");
			if (transform2 != null)
			{
				AchievementRewardIcon component2 = transform2.GetComponent<AchievementRewardIcon>();
				if (component2 != null)
				{
					component2.Initialize(dungeonCompleteAchievement.reward);
				}
			}
			Transform transform3 = base._transform.Find("Reward/Label");
			if (transform3 != null)
			{
				AchievementRewardTextHelper component3 = transform3.GetComponent<AchievementRewardTextHelper>();
				if (component3 != null)
				{
					component3.UpdateRewardText(dungeonCompleteAchievement.reward);
				}
			}
			Transform transform4 = base._transform.Find("None");
			if (transform4 != null)
			{
				NGUIUtils.SetActiveDownwards(transform4.gameObject, false);
			}
		}
		else
		{
			// With no reward, the whole Reward branch is deactivated, including the None node
			// under it.
			Transform transform5 = base._transform.Find("Reward");
			if (transform5 != null)
			{
				NGUIUtils.SetActiveDownwards(transform5.gameObject, false);
			}
		}
	}
}
