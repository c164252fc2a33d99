// ---------------------------------------------
// ミッションクリア(実績クエスト情報)
// ---------------------------------------------
using UnityEngine;

public class MissionClearAchievementQuestDetail : MonoConstructable
{
	public UIPanel[] extensionPanels;
	
	protected override bool OnConstruct()
	{
		return true;
	}
	
	/// <summary>
	/// Fills the title and description labels, then either sets up the reward block or hides it.
	/// Any child path or component that is missing is skipped silently, so a prefab without that
	/// node just keeps its current state.
	/// </summary>
	public void Initialize(string title, string description, SG2.MasterRewardData reward, bool hasLimit)
	{
		Transform tf = _transform.Find("Title/Label");
		if(tf != null)
		{
			I18n.LocalizableBase localizableLabel = tf.GetComponent<I18n.LocalizableBase>();
			if(localizableLabel != null)
			{
				localizableLabel.SetTranslated(title);
			}
		}
		
		tf = _transform.Find("Description/Label");
		if(tf != null)
		{
			I18n.LocalizableBase localizableLabel = tf.GetComponent<I18n.LocalizableBase>();
			if(localizableLabel != null)
			{
				localizableLabel.SetTranslated(description);
			}
		}
		
		// A null reward, or one whose type is 0, counts as no reward, and the else branch
		// deactivates the whole Reward subtree.
		if(reward != null && reward.type != 0)
		{
			tf = _transform.Find("Reward/Detail/Contents");
			if(tf != null)
			{
				AchievementRewardIcon rewardIcon = tf.GetComponent<AchievementRewardIcon>();
				if(rewardIcon != null)
				{
					rewardIcon.Initialize(reward);
				}
			}
			// When hasLimit is true the EveryTimes marker is deactivated; when it is false the
			// marker keeps whatever state the prefab gave it.
			if(hasLimit)
			{
				tf = _transform.Find("Reward/Detail/Icon/EveryTimes");
				if(tf != null)
				{
					NGUIUtils.SetActiveDownwards(tf, false);
				}
			}
			
			tf = _transform.Find("Reward/Label");
			if(tf != null)
			{
				AchievementRewardTextHelper rewardText = tf.GetComponent<AchievementRewardTextHelper>();
				if(rewardText != null)
				{
					rewardText.UpdateRewardText(reward);
				}
			}
		}
		else
		{
			tf = _transform.Find("Reward");
			if(tf != null)
			{
				NGUIUtils.SetActiveDownwards(tf.gameObject, false);
			}
		}
	}
}
