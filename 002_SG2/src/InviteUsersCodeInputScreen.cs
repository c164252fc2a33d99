/*
 * Builds a numeric invite-code input row and sends the entered code to the invite API.
 * InviteUsersCodeInputScreen.Instantiate creates the row, passes its own OnSubmit to Load, and
 * wires the cancel and OK buttons. Both submit paths clear the screen's enabled flag before
 * CheckCode, so only one check runs at a time. The flag comes back when a request fails or the
 * empty-code popup closes. On success, the screen pops after the confirmation popup is dismissed.
 */
using System;
using UnityEngine;

public class InviteUsersCodeInputRowContents : SimpleMessagePopup
{
	protected UISysFontLabel _label;
	protected UIFormattedSysInput _input;
	protected BoxCollider _guardCollider;
	protected Action _OnOKButtonSubmit;

	/// <summary>
	/// Finds the Label, Foreground and Placeholder children by name, sets the input's formatter and
	/// validator, and stores the callback that OnSubmit invokes.
	/// </summary>
	public void Load(System.Action OnOKButtonSubmit)
	{
		Transform		labelTrans = _transform.Find("Label");
		_label = labelTrans.GetComponent<UISysFontLabel>();
		Transform		inputTrans = _transform.Find("Foreground");
		_input = inputTrans.GetComponent<UIFormattedSysInput>();
		_input.formatter	= FormatString.SeparateInviteIdBySpace;
		_input.validator	= ValidateID;
		_OnOKButtonSubmit	= OnOKButtonSubmit;

		Transform placeHolderTrans	= _transform.Find("Placeholder");
		// The guard collider is enabled only while the input is selected. The placeholder shows
		// only when the input is deselected and empty.
		_input.onChangeSelectedState +=
			delegate(bool isSelected) {
				if(_guardCollider != null) {
					_guardCollider.enabled = isSelected;
				}
				if(isSelected == false && string.IsNullOrEmpty(_input.text)) {
					placeHolderTrans.gameObject.SetActive(true);
				}
				else {
					placeHolderTrans.gameObject.SetActive(false);
				}
			};

		// Guard
		Transform guardTrans		= _transform.Find("Guard/Background");
		// The guard is optional. _guardCollider stays null unless Guard/Background has both a
		// SimpleButton and a BoxCollider, and the selection handler checks for null.
		if(guardTrans != null) {
			SimpleButton	simpleButton	= guardTrans.GetComponent<SimpleButton>();
			if(simpleButton != null) {
				_guardCollider			= guardTrans.GetComponent<BoxCollider>();
				if(_guardCollider != null) {
					_guardCollider.enabled		= false;
				}
			}
		}
	}

	/// <summary>
	/// Returns '\0' for every character once the text has reached maxChars. Otherwise the character
	/// goes through TextUtils.FilterNonNumeric, and only a non-'\0' result is upper-cased.
	/// </summary>
	protected char ValidateID(string currentText, char nextChar)
	{
		if(currentText.Length >= _input.maxChars) {
			return '\0';
		}
		nextChar			= TextUtils.FilterNonNumeric(nextChar);
		if(nextChar != '\0') {
			nextChar		= char.ToUpper(nextChar);
		}
		return nextChar;
	}

	protected void OnSubmit(string inputString)
	{
		if(enabled) {
			_OnOKButtonSubmit();
		}
	}

	public string GetInputedCode()
	{
		// Returns an empty string, never null, when the input is missing or blank.
		if(_input == null || string.IsNullOrEmpty(_input.text)) {
			return string.Empty;
		}
		return _input.text;
	}
}

public class InviteUsersCodeInputScreen : SimpleScreen
{
	public GameObject codeInputPrefab;

	protected InviteUsersCodeInputRowContents _codeInput;

	public override void Instantiate()
	{
		base.Instantiate();

		_codeInput		= (InviteUsersCodeInputRowContents)InviteUsersCodeInputRowContents.Instantiate(
							codeInputPrefab,
							this._transform);
		_codeInput.Load(OnSubmit);

		// Left BackButton
		_codeInput.SetupLeftButton (
			"cancel",
			delegate(bool isDown, SimpleButton button) {
				if(isDown == false && enabled) {
					enabled		= false;
					Back();
				}
			});

		// Right
		_codeInput.SetupRightButton (
			"input_ok",
			OnOKButtonPressed);

		// Show.
		_codeInput.Show();
	}

	protected void Back()
	{
		ScreenController.Instance.PopScreen(null);
	}

	protected delegate void	OnPopupClose();
	/// <summary>
	/// The OK button closes the popup before it runs the optional onPopupClose callback. Presses
	/// while the popup is disabled are ignored.
	/// </summary>
	protected void ShowPopup(string key, OnPopupClose onPopupClose = null)
	{
		SimpleMessagePopup popup	= ScreenController.Instance.CreateSimpleMessagePopup(key);
		popup.SetupMiddleButton(
				"ok",
				delegate(bool isDown, SimpleButton button) {
					if(isDown == false && popup.enabled) {
						popup.Close();
						if(onPopupClose != null) {
							onPopupClose();
						}
					}
				});
		popup.Show();
	}

	#region API
	protected void OnSubmit()
	{
		if(enabled) {
			enabled		= false;
			CheckCode();
		}
	}

	protected void OnOKButtonPressed(bool isDown, SimpleButton button)
	{
		if(isDown == false && enabled) {
			enabled		= false;
			CheckCode();
		}
	}

	protected void CheckCode()
	{
		string inviteId			= _codeInput.GetInputedCode();
		// An empty code never reaches the API. enabled comes back only after the user dismisses
		// the error popup.
		if(string.IsNullOrEmpty(inviteId)) {
			ShowPopup ("user_invite.invalid_id",
				delegate() {
					enabled		= true;
				});
			return;
		}

		// Call API of User Invite.
		SG2.UserInviteRequest req		= new SG2.UserInviteRequest();
		req.inviteId					= inviteId;
		SG2.UserInviteAPI api 			= new SG2.UserInviteAPI(req);
		ScreenController.Instance.ExecuteClientAPI(api, "invite_input",
			delegate(SG2.APIError error) {
				// On failure the screen is re-enabled so the user can try again. Both branches
				// return true.
				if(error != null) {
					enabled					= true;
					return true;
				}
				ShowPopup ("user_invite.invite_success",
					delegate() {
						Back();
					});
				return true;
			},
			InviteUsersSendAPIErrorDialogTypeHandler);
	}

	private ScreenController.APIErrorDialogType InviteUsersSendAPIErrorDialogTypeHandler(SG2.APIError error, string context)
	{
		// CANCEL_RETRY is the default, so any code not listed below also gets it. Input and state
		// errors get OK, stones_not_confirmed gets HIDE_AND_CLOSE, and network or response-reading
		// failures get RETRY.
		ScreenController.APIErrorDialogType errorDialogType	= ScreenController.APIErrorDialogType.CANCEL_RETRY;

		switch(error.Code) {
		case "system_timeout":
		case "system_failure":
		case "unspecified":
			errorDialogType		= ScreenController.APIErrorDialogType.CANCEL_RETRY;
			break;
		case "syntax_invalid":
		case "master_invalid":
		case "platform_invalid":
		case "status_invalid":
		case "already_executed":
		case "self_found":
		case "not_found":
		case "gone":
			errorDialogType		= ScreenController.APIErrorDialogType.OK;
			break;
		case "stones_not_confirmed":
			errorDialogType		= ScreenController.APIErrorDialogType.HIDE_AND_CLOSE;
			break;
		case "internet_unreachable":
		case "connection":
		case "response_read":
		case "response_parse":
			errorDialogType		= ScreenController.APIErrorDialogType.RETRY;
			break;
		}

		return errorDialogType;
	}

	#endregion API

	public override void Close()
	{
		base.Close();
		AnimateClose(true, 0.2f);
	}
}
