/*
 * Fills one quest row in the dungeon achievement list. The row's background stretches to the frame
 * widget it is given. The title is either the quest name or a localized placeholder. A medal
 * sprite shows completion, and a label shows cleared versus total. Height reports the background's
 * Y scale once Initialize has found it.
 */
using I18n;
using System;
using UnityEngine;

public class DungeonAchievementRow : MonoConstructable
{
	protected Transform _background;

	protected override bool OnConstruct()
	{
		return true;
	}

	public void Initialize(UIWidget streachTarget, bool isKnown, string title, uint masterCount, uint clearedCount)
	{
		this._background = base._transform.Find("Background");
		if (this._background != null)
		{
			UIStretchEx component = this._background.GetComponent<UIStretchEx>();
			if (component != null)
			{
				component.widget = streachTarget;
			}
		}
		Transform transform = base._transform.Find("Title/Label");
		if (transform != null)
		{
			LocalizableBase component2 = transform.GetComponent<LocalizableBase>();
			if (component2 != null)
			{
				// For known quests the i18n key is cleared, so the raw title is shown rather than
				// a translation.
				if (isKnown)
				{
					component2.i18nKey = string.Empty;
					component2.SetTranslated(title);
				}
				else
				{
					component2.i18nKey = "menu.dungeon_achievement.row.unknwon_title";
					component2.UpdateTranslation();
				}
			}
		}
		Transform transform2 = base._transform.Find("Progress/Icon");
		if (transform2 != null)
		{
			UISprite component3 = transform2.GetComponent<UISprite>();
			if (component3 != null)
			{
				string spriteName = string.Empty;
				// The medal is on only when cleared reaches the master count. For example, 2 of 3
				// shows the off medal, and 3 of 3 shows the on medal.
				if (clearedCount < masterCount)
				{
					spriteName = "icon_medal_off_S";
				}
				else
				{
					spriteName = "icon_medal_on_M";
				}
				component3.spriteName = spriteName;
				component3.MakePixelPerfect();
			}
		}
		Transform transform3 = base._transform.Find("Progress/Label");
		if (transform3 != null)
		{
			LocalizableBase component4 = transform3.GetComponent<LocalizableBase>();
			if (component4 != null)
			{
				// The parameters are passed as cleared first, then master, for the label's
				// translation.
				component4.I18nParameters = new object[]
				{
					clearedCount,
					masterCount
				};
				component4.UpdateTranslation();
			}
		}
	}

	/// <summary>
	/// Returns 0 until Initialize has found a Background child.
	/// </summary>
	public float Height
	{
		get
		{
			float result = 0f;
			if (this._background != null)
			{
				result = this._background.transform.localScale.y;
			}
			return result;
		}
	}
}
