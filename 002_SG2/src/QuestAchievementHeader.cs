/*
 * Fills one quest-achievement header cell from data passed in by the list screen: the quest title,
 * a count of conditional achievements not yet cleared, and the quest-complete reward. Initialize
 * does all the work in one pass. It looks up child objects by path under _transform and skips any
 * step whose child or component is missing. A condition counts as cleared when its id is in the
 * user's achievement map, or when its entry in the condition state is marked cleared. That count
 * then decides whether the remaining-count label or the completion marker is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using I18n;

public class QuestAchievementHeader : MonoConstructable
{
	public QuestAchievementHeader()
		:
		base()
	{
	}

	protected override bool OnConstruct()
	{
		return true;
	}

	/// <summary>
	/// Stops any coroutines still running on this behaviour, so none keep running after the header
	/// is destroyed.
	/// </summary>
	protected void OnDestroy()
	{
		StopAllCoroutines();
    }

	public void Initialize(
			string name,
			SG2.MasterQuestCompleteAchievementData questCompleteAchievement,
			List<SG2.MasterQuestConditionalAchievementData> masterQuestConditionalAchievements,
			SG2.UserAchievementDataMap userAchievements,
			SG2.UserBattleAchievementConditionStateDataMap conditionState
			)
	{
		Transform title = _transform.Find("Stage/Label");
		if (title != null)
		{
			LocalizableBase locale = title.GetComponent<LocalizableBase>();
			if (locale != null)
			{
				locale.SetTranslated(name);
			}
		}

		// Each condition adds at most one, whether one or both sources mark it cleared, so
		// clearCount never exceeds the list's Count.
		uint clearCount = 0;
		if(masterQuestConditionalAchievements != null)
		{
			foreach(SG2.MasterQuestConditionalAchievementData condition in masterQuestConditionalAchievements)
			{
				bool user_cleared = false;
				bool condition_cleared = false;
				if (userAchievements != null &&
					userAchievements.ContainsKey(condition.achievementId))
				{
					user_cleared = true;
				}

				if (conditionState != null &&
					conditionState.ContainsKey(condition.achievementId) &&
					conditionState[condition.achievementId].isCleared)
				{
					condition_cleared = true;
				}

                bool cleared = user_cleared || condition_cleared;

                if (cleared)
                {
                    clearCount++;
                }
			}
		}

		// The reward area is shown only for a non-null reward with a non-zero type. The list
		// screen uses the same test to choose between its two header prefabs.
		if (questCompleteAchievement != null &&
			questCompleteAchievement.reward != null &&
			questCompleteAchievement.reward.type != 0)
		{
			Transform icon = _transform.Find("Reward/Contents");
			if (icon != null)
			{
				AchievementRewardIcon contents = icon.GetComponent<AchievementRewardIcon>();
				if (contents != null)
				{
					contents.Initialize(questCompleteAchievement.reward);
				}
			}

			Transform label = _transform.Find("Reward/Label");
			if (label != null)
			{
				AchievementRewardTextHelper text = label.GetComponent<AchievementRewardTextHelper>();
				if (text != null)
				{
					text.UpdateRewardText(questCompleteAchievement.reward);
				}
			}

            // masterQuestConditionalAchievements may be null here,
            // as the loop above allows.
            if (masterQuestConditionalAchievements != null && clearCount < masterQuestConditionalAchievements.Count)
            {
                Transform progress = _transform.Find("Reward/Progress/Label");
                if (progress != null)
                {
                    LocalizableBase locale = progress.GetComponent<LocalizableBase>();
                    if (locale != null)
                    {
                        // The parameter is the number still to clear: with 5 conditions and 3
                        // cleared it is 2. An int minus a uint gives a long in C#, so the value
                        // passed is a long.
                        locale.I18nParameters = new object[] { masterQuestConditionalAchievements.Count - clearCount };
                        locale.UpdateTranslation();
                    }
                }

                Transform complete = _transform.Find("Reward/Progress/Complete");
                if (complete != null)
                {
                    NGUIUtils.SetActiveDownwards(complete.gameObject, false);
                }
            }
            else
            {
                // This branch runs when every condition is cleared or there is no condition list.
                // The remaining-count label is hidden, and Complete keeps whatever state the
                // prefab gave it.
                Transform progress = _transform.Find("Reward/Progress/Label");
                if (progress != null)
                {
                    NGUIUtils.SetActiveDownwards(progress.gameObject, false);
                }
            }
		}
		else
		{
			Transform reward = _transform.Find("Reward");
			if (reward != null)
			{
				NGUIUtils.SetActiveDownwards(reward.gameObject, false);
			}
		}
    }
}
