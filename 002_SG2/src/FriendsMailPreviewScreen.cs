/*
 * Full-screen preview of one friend mail, shown in a MailPreview built from mailPreviewPrefab. The
 * preview offers delete and reply. Both hide this screen through PushContext: a short fade-out,
 * then deactivation. For delete, a confirmation popup follows. "No" or a failed request restores
 * the screen through PopContext, which activates it and fades it back in. A successful delete
 * shows a popup whose OK button pops the screen. Reply pushes the send screen for the mail's
 * sender.
 */
using System.Collections;
using UnityEngine;
using I18n;
using SG2;

public class FriendsMailPreviewScreen : FriendsMailScreen
{
	public GameObject mailReplyPrefab;
	protected Transform _middlePanel;

	public override void Instantiate()
	{
		base.Instantiate();

		// _middlePanel is looked up here; nothing else in this class reads it.
		_middlePanel = _transform.Find("MiddlePanel");

		var caption = _transform.Find("TopPanel/Bar/Caption/Label");
		var localizedHeader = caption.GetComponent<LocalizableBase>();
		localizedHeader.i18nKey = "menu.screen.header.friends.mail_inbox";
		localizedHeader.UpdateTranslation();
		
		var back = _transform.Find("TopPanel/Bar/BackButton");
		var btn = back.GetComponentInChildren<SimpleButton>();
		btn.OnPressDelegate = OnBackPressed;
		// The back button is wired and enabled by hand, because this screen sets up its own top
		// bar.
		btn.enabled = true;
	}

	public override void PushContext()
	{
		// Disabled at once so no input is handled during the fade-out.
		enabled = false;
		StartCoroutine(AnimateOut());
	}
	
	protected IEnumerator AnimateOut()
	{
		yield return StartCoroutine(AnimateInOut(false, 0.2f));
		// deactivating must be after the close animation to prevent short flick of animation.
		NGUIUtils.SetActiveDownwards(gameObject, false);
		base.PushContext();
	}

	public override void PopContext()
	{
		// activating must be before the open animation to prevent short flick of animation.
		NGUIUtils.SetActiveDownwards(gameObject, true);
		StartCoroutine(AnimateIn());
	}
	
	protected IEnumerator AnimateIn()
	{
		AnimationReset(false);
		yield return new WaitForEndOfFrame();
		yield return StartCoroutine(AnimateInOut(true, 0.2f));
		// The screen is re-enabled only after the fade-in finishes, so buttons stay dead during
		// the animation.
		enabled = true;
		base.PopContext();
	}

	public void LoadMail(MailData mail)
	{
		// Delete and reply check enabled, so they ignore presses until the message text has loaded
		// and the callback re-enables the screen.
		enabled = false;
		_mailPreview = (MailPreview)SimpleScreen.Instantiate(mailPreviewPrefab, _transform);
		_mailPreview.SetupLeftButton(
			"delete",
			delegate(bool isDown, SimpleButton button) {
				if (isDown) return;
				if (!enabled) return;
				enabled = false;
				// Hides this screen before the confirmation popup; the popup's "no" and a failed
				// request undo it with PopContext.
				PushContext();
				ShowDeleteConfirmationPopup(mail);
			}
		);
		SetupFriendMail(mail.friendMail);
		_mailPreview.UpdateText(mail.message,
			delegate {
				enabled = true;
			}
		);
		_mailPreview.Show();

		base.Instantiate();
	}

	protected void SetupFriendMail(UserFriendMailProxy mail)
	{
		_mailPreview.UpdateNickName(mail.nickName);
		_mailPreview.SetupRightButton(
			"reply",
			delegate(bool isDown, SimpleButton button) {
				if (isDown) return;
				if (!enabled) return;
				enabled = false;
				PushContext();
				ComposeFriendMailReply(mail);
			}
		);
	}

	protected void ComposeFriendMailReply(UserFriendMailProxy mail)
	{
		MenuController.Instance.PushScreen(
			mailReplyPrefab,
			delegate(SimpleScreen screen) {
				var sendScreen = (FriendsMailSendScreen)screen;
				// The reply is addressed to the original sender, by user id and nickname.
				sendScreen.Load(mail.userId, mail.nickName);
				sendScreen.Show();
			}
		);
	}

	protected void OnBackPressed(bool isDown, SimpleButton button)
	{
		if (isDown) return;
		if (!enabled) return;
		enabled = false;
		ScreenController.Instance.PopScreen();
	}

	protected void ShowDeleteConfirmationPopup(MailData mail)
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup("mail_delete_confirmation");
		popup.SetupLeftButton(
			"no_",
			delegate(bool isDown, SimpleButton button) {
				if (isDown) return;
				if (!popup.enabled) return;
				popup.Close();
				// Restores and animates the screen back in, since the delete button hid it.
				PopContext();
				enabled = true;
			}
		);
		popup.SetupRightButton(
			"yes_",
			delegate(bool isDown, SimpleButton button) {
				if (isDown) return;
				if (!popup.enabled) return;
				popup.enabled = false;
				DeleteFriendMail(mail.friendMail);
			}
		);
		popup.Show();
	}

	protected void DeleteFriendMail(UserFriendMailProxy mail)
	{
		var request = new FriendMailRemoveRequest{
			friendMailId = mail.mailId,
		};
		var client = new FriendMailRemoveAPI(request);

		ScreenController.Instance.ExecuteClientAPI(
			client,
			"friends_mails_remove",
			delegate(APIError error) {
				if (error != null) {
					// Like "no", a failed request brings the hidden screen back and re-enables it.
					PopContext();
					enabled = true;
					return true;
				}
				OnDidDeleteMailSuccessfully();
				return false;
			},
			delegate(APIError error2, string context2) {
				var type2 = ScreenController.APIErrorDialogType.CANCEL_RETRY;
				switch (error2.Code) {
				case "unspecified":
					type2 = ScreenController.APIErrorDialogType.CANCEL_RETRY;
					break;
				case "status_invalid":
				case "not_found":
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
	
	protected void OnDidDeleteMailSuccessfully()
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup("mail_deleted");
		popup.SetupMiddleButton(
			"ok",
			delegate(bool isDown, SimpleButton button) {
				if (isDown) return;
				if (!popup.enabled) return;
				popup.Close();
				enabled = false;
				// Pops the preview so the inbox is shown again.
				ScreenController.Instance.PopScreen();
			}
		);
		popup.Show();
	}
}
