/*
 * Lets the user write and send a mail to one friend. Load builds a MailPreview with back and send
 * buttons, an input field and a warning. The component's enabled flag works as a tap lock: it is
 * false while input is set up, a popup is open or a request is running, and true when taps are
 * allowed. Sending reads the input asynchronously, checks it locally, then calls the send API.
 * PushContext on send is matched by PopContext on a failed check or an API error, while success
 * shows a popup that closes the screen.
 */
using UnityEngine;
using SG2;

public class FriendsMailSendScreen : FriendsMailScreen
{
	protected string _userId;

	/// <summary>
	/// Left empty; Load calls base.Instantiate itself once the preview has been built.
	/// </summary>
	public override void Instantiate()
	{
	}

	public void Load(string userId, string nickName)
	{
		// disable tap event of screen controller
		this.enabled = false;

		_userId = userId;

		_mailPreview = (MailPreview)SimpleScreen.Instantiate(mailPreviewPrefab, _transform);
		_mailPreview.SetupLeftButton("back", delegate(bool isDown, SimpleButton button) {
			// Reacts only to a release while unlocked. Clearing enabled first stops a second tap
			// from popping the screen twice.
			if(isDown == false && this.enabled == true) {
				this.enabled = false;
				ScreenController.Instance.PopScreen(null);
			}
		});
		_mailPreview.SetupRightButton("send", OnSendPressed);

		// update nickName
		_mailPreview.UpdateNickName(nickName);

		string inputPlaceholder = I18nInstance.Translate("menu.friends_mail_send.placeholder");
		// Taps stay locked until the input field invokes this callback. The limit of 255 matches
		// the length check in OnSendPrepared.
		_mailPreview.UpdateInput(delegate() {
			this.enabled = true;
		}, inputPlaceholder, 255);

		string inputWarning = I18nInstance.Translate("menu.friends_mail_send.warning");
		_mailPreview.UpdateWarning(inputWarning);

		_mailPreview.Show();

		base.Instantiate();
	}

	protected void OnSendPressed(bool isDown, SimpleButton button)
	{
		if(isDown == false && this.enabled == true) {
			this.enabled = false;

			// Pushed before the asynchronous read, and popped again on each failure path.
			PushContext();

			_mailPreview.GetInput(delegate(string message) {
				OnSendPrepared(_userId, message);
			});
		}
	}

	protected void OnSendPrepared(string userId, string message)
	{
		string errorKey = null;

		// Any change made by RemoveSurrogateString counts as an invalid character. This check
		// comes before the empty check and the 255-character limit, so only the first matching
		// error is shown.
		string cleanString = TextUtils.RemoveSurrogateString(message);
		if(cleanString != message) {
			errorKey = "friend_mail_send_invalid_character";
		} else if(string.IsNullOrEmpty(message) == true) {
			errorKey = "friend_mail_send_empty";
		} else if(message.Length > 255) {
			errorKey = "friend_mail_send_length_limit";
		}

		if(errorKey != null) {
			// Closing this popup pops the context and unlocks the screen, so the user can edit the
			// text and send again.
			SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup(errorKey, null);
			popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
				if(isDown == false && popup.enabled == true) {
					popup.Close();

					PopContext();

					this.enabled = true;
				}
			});
			popup.Show();
		} else {
			SendMail(userId, message);
		}
	}

	protected void SendMail(string userId, string message)
	{
		FriendMailSendRequest request = new FriendMailSendRequest();
		request.userId = userId;
		request.message = message;
		FriendMailSendAPI api = new FriendMailSendAPI(request);
		// On error the context is popped and taps are re-enabled before returning true. On success
		// the confirmation popup is shown and false is returned.
		ScreenController.Instance.ExecuteClientAPI(api, "friends_mails_send", delegate(APIError error) {
			if(error != null) {
				PopContext();
				this.enabled = true;
				return true;
			}

			OnSendMailSuccess();
			return false;
		}, FriendMailSendAPIErrorDialogTypeHandler, false/*isForceExecute*/, false/*isCacheQuery*/);
	}

	private ScreenController.APIErrorDialogType FriendMailSendAPIErrorDialogTypeHandler(APIError error, string context)
	{
		// Codes not listed fall back to CANCEL_RETRY, like system failures. Request errors such as
		// not_friend get a plain OK, and connection-level failures offer RETRY.
		ScreenController.APIErrorDialogType dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;

		switch (error.Code) {
		case "system_timeout":
		case "system_failure":
		case "unspecified":
			dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			break;
			
		case "status_invalid":
		case "self_found":
		case "not_friend":
		case "not_found":
		case "gone":
		case "syntax_invalid":
			dialogType = ScreenController.APIErrorDialogType.OK;
			break;

		case "internet_unreachable":
		case "connection":
		case "response_read":
		case "response_parse":
			dialogType = ScreenController.APIErrorDialogType.RETRY;
			break;
		}

		return dialogType;
	}

	protected void OnSendMailSuccess()
	{
		string key = "mail_sent";

		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup(key, null);
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if(isDown == false && popup.enabled == true) {
				popup.Close();
				
				// Closing the success popup also leaves this screen.
				ScreenController.Instance.PopScreen(null);
			}
		});
		popup.Show();
	}
}
