/*
 * Friend list variant whose row taps delete a friend instead of opening character details. A
 * released tap disables the screen and asks for confirmation. "No" re-enables the screen. "Yes"
 * sends the delete request, and a success popup then rebuilds the screen through
 * PushAndReplaceWithSelf.
 */
using SG2;

public class FriendsDeleteScreen : FriendsListScreen
{
	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.friends.delete";
		localizedHeader.UpdateTranslation();
	}

	protected override void OnFriendPressed(bool isDown, SimpleButton button)
	{
		// Ignore presses while disabled and act only on release, so one tap starts exactly one
		// confirmation.
		if (!enabled) return;
		if (isDown) return;
		enabled = false;
		// Data holds the friend's user id, set on the row's background button by the base
		// UpdateAction.
		var userId = (string)button.Data;
		ShowConfirmation(userId);
	}

	protected void ShowConfirmation(string userId)
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup("friend_delete_confirmation");
		popup.SetupLeftButton(
			"no_",
			delegate(bool isDown, SimpleButton button) {
				if (isDown) return;
				if (!popup.enabled) return;
				popup.Close();
				// The screen was disabled when the row was tapped; cancelling must re-enable it or
				// every later tap is ignored.
				enabled = true;
			}
		);
		popup.SetupRightButton(
			"yes_",
			delegate(bool isDown, SimpleButton button) {
				if (isDown) return;
				if (!popup.enabled) return;
				// Disabling the popup drops repeated "yes" presses while the request runs.
				popup.enabled = false;
				DeleteFriend(userId);
			}
		);
		popup.Show();
	}

	protected void DeleteFriend(string userId)
	{
		var request = new FriendDeleteRequest{
			userId = userId,
		};
		var client = new FriendDeleteAPI(request);

		ScreenController.Instance.ExecuteClientAPI(
			client,
			"friends_delete",
			delegate(APIError error) {
				if (error != null) {
					// On error the screen is re-enabled so the user can pick again.
					enabled = true;
					return true;
				}
				OnDeleteFriendSuccess();
				return false;
			},
			delegate(APIError error2, string context2) {
				// Maps the server error code to a dialog style; any code not listed keeps the
				// CANCEL_RETRY default.
				var type2 = ScreenController.APIErrorDialogType.CANCEL_RETRY;
				switch (error2.Code) {
				case "system_timeout":
				case "system_failure":
				case "unspecified":
					type2 = ScreenController.APIErrorDialogType.CANCEL_RETRY;
					break;
				case "status_invalid":
				case "self_found":
				case "not_found":
				case "gone":
				case "requester_authorization":
				case "syntax_invalid":
					type2 = ScreenController.APIErrorDialogType.OK;
					break;
				case "internet_unreachable":
				case "connection":
				case "response_read":
				case "response_parse":
					type2 = ScreenController.APIErrorDialogType.RETRY;
					break;
				}
				return type2;
			},
			true,
			false
		);
	}

	protected void OnDeleteFriendSuccess()
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup("friend_deleted");
		popup.SetupMiddleButton(
			"ok",
			delegate(bool isDown, SimpleButton button) {
				if (isDown) return;
				if (!popup.enabled) return;
				popup.Close();
				// Rebuilds the screen so the deleted friend no longer appears in the list.
				PushAndReplaceWithSelf();
			}
		);
		popup.Show();
	}
}
