/*
 * Writes the cleared and total counts, cleared first, into the child Label's translation
 * parameters and refreshes its text.
 */
using UnityEngine;
using I18n;

public class MissionClearAchievementDungeonIcon : MonoConstructable
{
	public void UpdateCount(uint masterCount, uint clearedCount)
	{
		Transform labelTransform = _transform.Find("Label");
		if (labelTransform != null) {
			LocalizableBase label = labelTransform.GetComponent<LocalizableBase>();
			if (label != null) {
				label.I18nParameters = new object[]{ clearedCount, masterCount };
				label.UpdateTranslation();
			}
		}
	}
}
