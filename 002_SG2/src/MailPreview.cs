/*
 * A popup that shows or composes a mail. Each method does nothing when its serialized field is
 * unassigned.
 */
using UnityEngine;

public class MailPreview : SimpleMessagePopup {

	public UISysFontLabel nickNameLabel;
	public WebViewField webViewField;
	public UISysFontLabel warningLabel;

	public void UpdateNickName(string nickName)
	{
		if(nickNameLabel != null) {
			nickNameLabel.enabled = true;
			nickNameLabel.Text = nickName;
		}
	}

	public void UpdateWarning(string warning)
	{
		if(warningLabel != null) {
			warningLabel.enabled = true;
			warningLabel.Text = warning;
		}
	}

	public void UpdateText(string text, System.Action callback)
	{
		if(webViewField != null) {
			webViewField.SetupTextField(callback, text, "left", "normal");
		}
	}

	public void UpdateInput(System.Action callback, string placeholder="", uint maxLength=0)
	{
		if(webViewField != null) {
			// The input field starts with empty text, left alignment and the given placeholder and
			// maximum length.
			webViewField.SetupInputField(callback, "", placeholder, maxLength, "left", "normal");
		}
	}

	public void GetInput(System.Action<string> callback)
	{
		if(webViewField != null) {
			// The text comes back through the callback rather than a return value. If webViewField
			// is unassigned, the callback is not called.
			webViewField.GetInputFieldText(callback);
		}
	}
}
