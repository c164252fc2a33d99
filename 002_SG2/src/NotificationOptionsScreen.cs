/*
 * Notification options screen; it only sets the localized header key for the list.
 */
using I18n;

public class NotificationOptionsScreen : GeneralOptionsScreen
{
	protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.other.notification_options";
		localizedHeader.UpdateTranslation();
	}
}
