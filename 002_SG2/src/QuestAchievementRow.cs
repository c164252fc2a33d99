/*
 * Fills one achievement row of the quest achievement list. It stretches the row background to the
 * given widget, sets the title and description text, shows or hides the reward area, and picks a
 * lit or unlit medal sprite. Each step looks up a child by path under _transform and is skipped
 * when the child or component is missing.
 */
using UnityEngine;
using I18n;

public class QuestAchievementRow : MonoConstructable
{
	public QuestAchievementRow()
		:
		base()
	{
	}

	protected override bool OnConstruct()
	{
		return true;
	}

	public void Initialize(
			UIWidget streachTarget,
			string title,
			string description,
			SG2.MasterRewardData reward,
			bool isCleared,
			bool hasLimit
			)
	{
		Transform background = _transform.Find("Background");
		if (background != null)
		{
			UIStretchEx stretch = background.GetComponent<UIStretchEx>();
			if (stretch != null)
			{
				// The background takes its stretch reference from the widget passed in, which the
				// list screen supplies as its frame background.
				stretch.widget = streachTarget;
                stretch.ForceUpdate();
			}
		}

		Transform titleLabel = _transform.Find("Title/Label");
		if (titleLabel != null)
		{
			LocalizableBase locale = titleLabel.GetComponent<LocalizableBase>();
			if (locale != null)
			{
				locale.SetTranslated(title);
			}
		}

		Transform descriptionLabel = _transform.Find("Description/Label");
		if (descriptionLabel != null)
		{
			LocalizableBase locale = descriptionLabel.GetComponent<LocalizableBase>();
			if (locale != null)
			{
				locale.SetTranslated(description);
			}
		}

		// The reward area is shown only for a non-null reward with a non-zero type; otherwise the
		// whole Reward subtree is turned off.
		if (reward != null &&
			reward.type != 0)
		{
			Transform icon = _transform.Find("Reward/Detail/Contents");
			if (icon != null)
			{
				AchievementRewardIcon contents = icon.GetComponent<AchievementRewardIcon>();
				if (contents != null)
				{
					contents.Initialize(reward);
				}
			}

			// For a limited reward, the EveryTimes marker under the reward icon is turned off.
			if (hasLimit)
			{
				Transform everyTimes = _transform.Find("Reward/Detail/Icon/EveryTimes");
				if (everyTimes != null)
				{
					NGUIUtils.SetActiveDownwards(everyTimes, false);
				}
			}

			Transform label = _transform.Find("Reward/Label");
			if (label != null)
			{
				AchievementRewardTextHelper text = label.GetComponent<AchievementRewardTextHelper>();
				if (text != null)
				{
					text.UpdateRewardText(reward);
				}
			}
		}
		else
		{
			Transform reward2 = _transform.Find("Reward");
			if (reward2 != null)
			{
				NGUIUtils.SetActiveDownwards(reward2.gameObject, false);
			}
		}

		Transform background2 = _transform.Find("Icon/Background");
		if (background2 != null)
		{
			UISprite sprite = background2.GetComponent<UISprite>();
			if (sprite != null)
			{
				string spriteName = string.Empty;

				if (isCleared)
				{
					spriteName = "icon_medal_on_L";
				}
				else
				{
					spriteName = "icon_medal_off_L";
				}

				// MakePixelPerfect resizes the sprite to the native size of the chosen medal
				// image.
				sprite.spriteName = spriteName;
                sprite.MakePixelPerfect();
			}
		}
    }
}
