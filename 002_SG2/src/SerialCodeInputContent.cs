/*
 * Serial-code entry screen. Instantiate builds the input row from codeInputPrefab and wires cancel
 * to pop the screen and OK to submit. Both OK paths disable the screen and then check the code
 * locally before sending it to the server. Each failure path re-enables the screen so the player
 * can try again. Success or duplicate shows a message and then leaves.
 */
using UnityEngine;

public class SerialCodeInputContent : SimpleScreen {
	public GameObject		codeInputPrefab;
	
	protected SerialCodeInputContentRow	_codeInput;


	public override void Instantiate() {
		base.Instantiate();

		// The row is created under this screen's transform; Load registers OnOKButtonSubmit as its
		// submit callback.
		_codeInput = (SerialCodeInputContentRow)SimpleScreen.Instantiate( codeInputPrefab, this._transform);
		_codeInput.Load( OnOKButtonSubmit);
		_codeInput.SetupLeftButton( "cancel", (bool isDown, SimpleButton button) => {
			if( isDown == false && this.enabled) {
				this.enabled = false;
				Back();
			}
		});
		_codeInput.SetupRightButton( "input_ok", OnOKButtonPressed);

		_codeInput.Show();
	}


	protected void Back() {
		ScreenController.Instance.PopScreen();
	}


	protected void ShowPopup( string messageKey, string detailKey, OnPopupClose onPopupClose=null) {
		var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup( messageKey, detailKey);
		
		popup.SetupMiddleButton( "ok", (bool isDown, SimpleButton button) => {
			if( isDown == false && popup.enabled) {
				popup.Close();

				if( onPopupClose != null) {
					onPopupClose();
				}
			}
		});
		
		popup.Show();
	}


	protected void OnOKButtonSubmit() {
		// Disabling before the check blocks a second submit while the request is in flight.
		if( this.enabled) {
			this.enabled = false;
			CheckSerialCode();
		}
	}


	protected void OnOKButtonPressed( bool isDown, SimpleButton button) {
		if( isDown == false && this.enabled) {
			this.enabled = false;
			CheckSerialCode();
		}
	}
	

	protected void CheckSerialCode() {
		string		code = _codeInput.GetInputCode();

		// 入力チェック
		if( string.IsNullOrEmpty( code) || code.Length != 12) {
			ShowPopup( "communications_failed", "serial_code.syntax_invalid", () => {
				this.enabled = true;
			});

			return;
		}


		// 通信
		var		request = new SG2.UserSerialCodeRequest();
		request.serialCode = _codeInput.GetInputCode();

		var		api = new SG2.UserSerialCodeAPI( request);
		ScreenController.Instance.ExecuteClientAPI( api,
		                                           "serial_code",
		                                           
		                                           (error) => {

			// 失敗
			if( error != null) {
				// On an API error the screen is only re-enabled, because the error dialog chosen
				// by SendAPIErrorDialogTypeHandler is shown separately.
				this.enabled = true;
				return true;
			}

			// 成功
			string	k = "serial_code." + (api.Response.isDuplicate ? "duplicate" : "success");
			ShowPopup( k, k, () => {
				Back();
			});
			return true;
		},

		SendAPIErrorDialogTypeHandler,
		false,
		false);
	}


	private ScreenController.APIErrorDialogType SendAPIErrorDialogTypeHandler( SG2.APIError error, string context) {
		// Codes not listed keep CANCEL_RETRY. For example "serial_code_invalid" gives an OK dialog
		// and "connection" offers RETRY.
		var		retval = ScreenController.APIErrorDialogType.CANCEL_RETRY;
		switch (error.Code) {
			case "master_invalid":					// OK: ignore
			case "status_invalid":					// OK: ignore
			case "not_found":						// OK: ignore
			case "syntax_invalid":					// OK: ignore
			case "serial_code_invalid":				// OK: ignore
			case "serial_code_invalid_limit":		// OK: ignore
				retval = ScreenController.APIErrorDialogType.OK;
				break;
				
			case "internet_unreachable":			// OK: retry
			case "connection":						// OK: retry
			case "response_read":					// OK: retry
			case "response_parse":					// OK: retry
				retval = ScreenController.APIErrorDialogType.RETRY;
				break;
		};
		
		return retval;
	}

	
	public override void Close() {
		base.Close();
		// The close animation starts after the base close.
		AnimateClose( true, 0.2f);
	}
	
	
	protected delegate void OnPopupClose();
}
