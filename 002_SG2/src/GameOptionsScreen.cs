/*
 * Game options screen; it only sets the localized header key for the list.
 */
using UnityEngine;
using I18n;

public class GameOptionsScreen : GeneralOptionsScreen {
	protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.other.game_options";
		localizedHeader.UpdateTranslation();
	}
}
