/*
 * Friend list variant whose row taps open a mail compose screen for the chosen friend.
 */
using SG2;

public class FriendsMailSendListScreen : FriendsListScreen
{
	public UnityEngine.GameObject mailSendPrefab;

	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.friends.mail_send";
		localizedHeader.UpdateTranslation();
	}

	protected override void OnFriendPressed(bool isDown, SimpleButton button)
	{
		if (enabled && !isDown) {
			var userId = (string)button.Data;
			// The friend is looked up in the stored user data by the row's user id.
			var friend = SG2Instance.User.Data.friends[userId];
			// Returns before disabling if the friend is missing or invalid, so the screen stays
			// usable.
			if (friend == null || !friend.IsValid) return;
			enabled = false;
			ScreenController.Instance.PushScreen(
				mailSendPrefab,
				delegate(SimpleScreen screen) {
					var s = (FriendsMailSendScreen)screen;
					s.Load(userId, friend.nickName);
					s.Show();
				}
			);
		}
	}
}
