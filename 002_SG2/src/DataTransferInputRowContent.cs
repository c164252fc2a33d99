/*
 * Takes a transfer code and password, asks the server to perform the transfer, then switches this
 * device over to the returned account. On success onFinish starts DataTransfer, which deletes the
 * current user, installs the new auth token, updates device data and reloads user status. Each
 * callback sets dt_state and WairForState polls for it, so these steps run strictly in order. If
 * either later API fails, RollbackToken restores the token saved in backupAuthToken. enabled
 * serves as an input lock throughout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I18n;
using SG2;

public class DataTransferInputRowContent : SimpleMessagePopup
{
	private const float DATA_TRANSFER_TIMEOUT = 10.0f;
	private UISysFontLabel transID;
	private UISysFontLabel password;
	/// <summary>
	/// Current step of DataTransfer; written by OnDidDeleteUser and the API callbacks, read by
	/// WairForState.
	/// </summary>
	private DATA_TRANSFER_STATE dt_state;
	private string backupAuthToken;
	/// <summary>
	/// Set by the device update and status callbacks when their API fails; reset before each of
	/// those calls.
	/// </summary>
	bool isAPIError = false;

	public void Load()
	{
		var ok = transform.FindChild("Actions/Right/Background").GetComponent<SimpleButton>();
		ok.OnPressDelegate = OnPressOKButton;
		var cancel = transform.FindChild("Actions/Left/Background").GetComponent<SimpleButton>();
		cancel.OnPressDelegate = OnPressCancelButton;
		transID = transform.FindChild("transIDBox/lblTransID").GetComponent<UISysFontLabel>();
		password = transform.FindChild("passwordBox/lblPassword").GetComponent<UISysFontLabel>();


	}

	protected void OnPressOKButton(bool isDown, SimpleButton button)
	{
		// Acts on release and only while enabled; enabled is cleared once the request is sent, so
		// repeated presses do not send it again.
		if (!isDown && enabled) {
			/** データ引継ぎの実データ送信へ **/
			Debug.Log("transID:" + transID.Text);
			// Both fields must be non-empty; otherwise the error popup's OK re-enables input.
			if (string.IsNullOrEmpty(transID.Text) || string.IsNullOrEmpty(password.Text)) {
				ShowErrorPopup("datatrans.perform_error");
				return;
			}
			SG2.InheritingPerformRequest req = new SG2.InheritingPerformRequest();
			req.inheritingCode = transID.Text;
			req.password = password.Text;
			SG2.UserDataTransferPerformAPI api = new SG2.UserDataTransferPerformAPI(req);
			string context = "data_transfer_perform";

			ScreenController.Instance.ExecuteClientAPI(api, context, (error) => {return onFinish(req, api.Response, error);}, InheritingPrepareAPIErrorDialogTypeHandler, true, false);
			//ingore input
			enabled = false;
		}
	}

	protected void ShowErrorPopup(string i18nKey)
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup(i18nKey);
		
		popup.SetupMiddleButton("ok", (isDown, button) => {
			if (!isDown && popup.enabled) {
				popup.Close();
				enabled = true;
			}
		});
		popup.Show();
	}

	/// <summary>
	/// Unlike ShowErrorPopup, closing this leaves enabled unchanged; it shows both the finished and
	/// the failed message.
	/// </summary>
	protected void ShowSuccsessPopup(string i18nKey)
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup(i18nKey);	
		popup.SetupMiddleButton("ok", (isDown, button) => {
			if (!isDown && popup.enabled) {
				popup.Close();
			}
		});
		popup.Show();
	}

	/// <summary>
	/// The OK button does not close this popup; each press calls OnClientUpdatePressed again.
	/// </summary>
	protected void ShowForceRequirePopup()
	{
		var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup("client_update_required", "client_update_required");
		
		popup.SetupMiddleButton("ok", (isDown, button) => {
			if (!isDown && popup.enabled) {
				OnClientUpdatePressed();
			}
		});
		popup.Show();
	}

	protected void OnClientUpdatePressed()
	{
		AppMarketUtils.OpenAppTopURL();
	}

	/// <summary>
	/// On error, input is re-enabled and a popup is shown for the listed codes only, with the
	/// update code getting the forced update popup; other codes get none from here. Returns true on
	/// error, false after starting the transfer.
	/// </summary>
	private bool onFinish(SG2.InheritingPerformRequest req, SG2.InheritingPerformResponse res, SG2.APIError error)
	{
		if (error != null) {
			Debug.Log("InheritingPrepareAPI error:" + error.Code);
			enabled = true;
			switch (error.Code) {
				case "not_found":
				case "incorrect_password":
				case "response_checks":
					ShowErrorPopup("datatrans.perform_error");
					break;
				case "update_required":
					ShowForceRequirePopup();
					break;
			}
			return true;
		}

		Debug.Log("userId:" + res.userId);

		// データ引継ぎ開始
		StartCoroutine(DataTransfer(res));

		return false;
	}


	IEnumerator DataTransfer (InheritingPerformResponse res) {
		/** userdelete送信**/
		this.backupAuthToken = SG2Instance.UserAccount.AuthToken;
		Debug.Log("[DataTransfer]START");
		// DeleteUser reports completion through OnDidDeleteUser, which sets the state the wait
		// below looks for.
		SG2Instance.UserAccount.DeleteUser(true, OnDidDeleteUser);
		SG2Instance.User.Delete();

		Debug.Log("[DataTransfer]SG2Instance.User.Delete finish.");

		/** userdelete処理待ち **/
		yield return StartCoroutine(WairForState(DATA_TRANSFER_STATE.FINISH_DELETE_USER));

		// READ_TOKEN and UPDATE_DEVICE only mark progress; no wait targets them.
		dt_state = DATA_TRANSFER_STATE.READ_TOKEN;
		/** 引継ぎ後新規トークンをセット **/
		SG2Instance.UserAccount.SetGuestAuthToken(res.authToken);
		//ローカルにもセーブ
		UpdateUserData(res.authToken);

		Debug.Log("[DataTransfer]SG2Instance.UserAccount.SetLoginAuthToken finish.");

		dt_state = DATA_TRANSFER_STATE.UPDATE_DEVICE;
		//APIから、引継ぎ後新規ユーザーステータス取得
		this.isAPIError = false;
		// Filled from fresh environment data plus the device UDID, and sent under the new token.
		SG2.UserDeviceUpdateRequest device_request = new SG2.UserDeviceUpdateRequest();
		var envData = SG2Instance.UserAccount.CreateEnvironmentData();
		device_request.langCode = envData.langCode;
		device_request.countryCode = envData.countryCode;
		device_request.currencyCode = envData.currencyCode;
		device_request.deviceModel = envData.deviceModel;
		device_request.operatingSystem = envData.operatingSystem;
		device_request.pushToken = envData.pushToken;
		device_request.udId = UdidManager.UDID;
		
		UserDeviceUpdateAPI device_api = new SG2.UserDeviceUpdateAPI(device_request);
		device_api.User = SG2Instance.UserAccount.DataManager;
		device_api.UserAccount = SG2Instance.UserAccount;
		// Both branches set RELOAD_USER, so the wait below ends once the callback runs; the error
		// branch also flags isAPIError and re-enables input.
		ScreenController.Instance.ExecuteClientAPI(device_api, "users_device", (error) =>
                                                   {
		        Debug.Log("[DataTransfer]UserDeviceUpdateAPI finish.");
		        if (error != null)
		        {
			        this.isAPIError = true;
			        enabled = true;
			        dt_state = DATA_TRANSFER_STATE.RELOAD_USER;
			        return true;
		        }
		        Debug.Log("[DataTransfer]FINISH");
		        dt_state = DATA_TRANSFER_STATE.RELOAD_USER;
		        return true;
	        }, ScreenController.Instance.UsersStatusUpdateErrorHandler, true, false);

		yield return StartCoroutine(WairForState(DATA_TRANSFER_STATE.RELOAD_USER));

		// A failed device update rolls back before the status call is tried.
		if (isAPIError) {
			RollbackToken();
			yield break;
		}

		this.isAPIError = false;
		SG2.UserStatusAPI api = new SG2.UserStatusAPI();
		SG2.UserStatusUpdateRequest request = api.Request;
		// FINISH is set on both paths; only a successful response is saved to the data manager,
		// returning false, while an error returns true.
		ScreenController.Instance.ExecuteClientAPI(api, "users_status", (error) => {
				
			Debug.Log("[DataTransfer]UserStatusAPI finish.");
			if (error != null) {
				this.isAPIError = true;
				enabled = true;
				dt_state = DATA_TRANSFER_STATE.FINISH;
				return true;
			}
			
			dt_state = DATA_TRANSFER_STATE.FINISH;			
			SG2Instance.UserAccount.DataManager.Save(true);
			return false;
		}, ScreenController.Instance.UsersStatusUpdateErrorHandler, true, false);

		yield return StartCoroutine(WairForState(DATA_TRANSFER_STATE.FINISH));
		if (isAPIError) {
			RollbackToken();
			yield break;
		}

		// Success path: shows the finished message and pops this screen.
		ShowSuccsessPopup("datatrans.perform_finish");
		Back();
	}

	/// <summary>
	/// Yields one frame at a time until dt_state equals target_state; only equality is checked, so
	/// enum order plays no part.
	/// </summary>
	IEnumerator WairForState(DATA_TRANSFER_STATE target_state)
	{
		while (this.dt_state != target_state) {
			yield return null;
		}
	}

	/// <summary>
	/// Deletes the transferred account, reinstalls backupAuthToken in UserAccount and local data,
	/// shows the failed message and pops the screen. OnDidDeleteUser sets dt_state again here, but
	/// nothing waits on it.
	/// </summary>
	void RollbackToken()
	{
		/** トークンを戻す **/
		enabled = true;
		
		SG2Instance.UserAccount.DeleteUser(true, OnDidDeleteUser);
		SG2Instance.User.Delete();
		
		Debug.Log("[RollbackToken]SetLoginAuthToken .");
		SG2Instance.UserAccount.SetGuestAuthToken(backupAuthToken);
		UpdateUserData(backupAuthToken);//ローカルにもセーブ
		ShowSuccsessPopup("datatrans.perform_failed");
		Back();
	}

	protected void OnDidDeleteUser()
	{
		Debug.Log("[DataTransfer]SG2Instance.UserAccount.DeleteUser finish.");
		dt_state = DATA_TRANSFER_STATE.FINISH_DELETE_USER;
	}
	
	/**
	 * ローカルのデータも更新しておく
	 **/
	private void UpdateUserData(string authToken) 
	{
		// The delegate returns the result of applying the token to the current data with
		// ReadAuthToken.
		SG2Instance.User.UpdateData(delegate(UserData prevData, UserData curData, uint now) {
			return curData.ReadAuthToken(authToken, now);
		});
	}

	/// <summary>
	/// Re-enables input first, then maps the code to a dialog type, defaulting to CANCEL_RETRY for
	/// unlisted codes; perform failures such as not_found or incorrect_password get HIDE_AND_CLOSE.
	/// The reassigned context only changes the local parameter used in the log line.
	/// </summary>
	private ScreenController.APIErrorDialogType InheritingPrepareAPIErrorDialogTypeHandler(APIError error, string context)
	{
		ScreenController.APIErrorDialogType dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
		enabled = true;
		switch (error.Code) {
			case "system_timeout":
			case "system_failure":
			case "unspecified":
				dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
				break;
				
			case "status_invalid":
			case "self_found":
			case "stamina_insufficient":
			case "friend_points_limit":
			case "characters_limit":
			case "tickets_limit":
			case "allow_helper_restriction":
			case "syntax_invalid":
			case "invalid_npc_helper":
			case "min_user_rank_restriction":
			case "max_user_rank_restriction":
			case "min_character_rarity_restriction":
			case "max_character_rarity_restriction":
			case "character_weapon_type_restriction":
			case "account_invalid":
			case "gone":
				dialogType = ScreenController.APIErrorDialogType.OK;
				break;
				
			case "internet_unreachable":
			case "connection":
			case "response_read":
			case "response_parse":
				dialogType = ScreenController.APIErrorDialogType.RETRY;
				break;
			case "not_found":
				context = "datatrans.perform_error";
				dialogType = ScreenController.APIErrorDialogType.HIDE_AND_CLOSE;
				break;

			case "incorrect_password":
			case "response_checks":
			case "update_required":
				context = "datatrans.perform_error";
				dialogType = ScreenController.APIErrorDialogType.HIDE_AND_CLOSE;
				break;

			case "duplicated_data":
				dialogType = ScreenController.APIErrorDialogType.OK;
			break;

				
		}
		Debug.Log("####### Inheriting error:"+error.Code+" "+context);
		return dialogType;
	}

	/// <summary>
	/// Takes the lock and pops the screen without sending anything.
	/// </summary>
	protected void OnPressCancelButton(bool isDown, SimpleButton button)
	{
		if (!isDown && enabled) {
			enabled = false;
			Back();
		}
	}

	protected void Back()
	{
		ScreenController.Instance.PopScreen();
	}

	/// <summary>
	/// READY is the default value of dt_state before any step runs.
	/// </summary>
	private enum DATA_TRANSFER_STATE
	{
		READY,
		FINISH_DELETE_USER,
		READ_TOKEN,
		RELOAD_USER,
		UPDATE_DEVICE,
		FINISH
	}
}
