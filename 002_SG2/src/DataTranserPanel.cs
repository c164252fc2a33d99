/*
 * Collects a new password, checks it locally, and asks the server to prepare a data transfer code.
 * OnPressOKButton takes enabled as an input lock, runs the checks and either shows an error popup,
 * whose OK re-enables the panel, or sends the prepare API. On success onFinish pushes the success
 * screen with the response and re-enables the panel once that screen is destroyed.
 */
using I18n;
using UnityEngine;

public class DataTranserPanel : MonoConstructable
{
	public GameObject successWindowPrefab;
	/// <summary>
	/// Inclusive length bounds: 4 and 16 characters pass, 3 and 17 fail.
	/// </summary>
	private readonly int PASSWORD_MIN = 4;
	private readonly int PASSWORD_MAX = 16;
	private UISysFontLabel password;
	private UISysFontLabel password_confirm;

	public void Load ()
	{
		Construct();
		var okButton = transform.Find ("Button/Background").GetComponent<SimpleButton>();
		okButton.OnPressDelegate = OnPressOKButton;
		// password comes from the ConfirmPasswordBox label and password_confirm from the Password
		// label; the format and length checks read the former.
		password = transform.FindChild ("ConfirmPasswordBox/lblConfirm").GetComponent<UISysFontLabel>();
		password_confirm = transform.FindChild ("Password/lblPassword").GetComponent<UISysFontLabel>();

	}

	protected void OnPressOKButton(bool isDown, SimpleButton button)
	{
		if (!isDown && enabled) {
			enabled = false;

			// Only ASCII letters and digits pass: "abc1" passes, while "ab-1" and an empty string
			// fail.
			if (!System.Text.RegularExpressions.Regex.Match (password.Text, "^[a-zA-Z0-9]+$").Success) {
				ShowErrorPopup ("datatrans.str_error");
				return;
			}

			//文字数少ない
			if (password.Text.Length <= 0 || password.Text == string.Empty) {
				ShowErrorPopup ("datatrans.empty");
				return;
			}

			//もう一回
			if (password.Text != password_confirm.Text) {
				ShowErrorPopup ("datatrans.comp_error");
				return;
			}

			// Runs after the equality check, so a mismatched pair reports comp_error even if its
			// length is also wrong; a matching "abc" pair fails here.
			if (password.Text.Length < PASSWORD_MIN || password.Text.Length > PASSWORD_MAX) {
				//文字数多い
				ShowErrorPopup ("datatrans.input_error");
				return;
			}

			SG2.InheritingPrepareRequest req = new SG2.InheritingPrepareRequest();
            req.password = password.Text;

            SG2.UserDataTransferAPI api = new SG2.UserDataTransferAPI(req);
            string context = "shop_stone_create";
			ScreenController.Instance.ExecuteClientAPI(api, context, (error) => {return onFinish(req, api.Response, error);}, InheritingPrepareAPIErrorDialogTypeHandler, true, false);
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

	private bool onFinish(SG2.InheritingPrepareRequest req, SG2.InheritingPrepareResponse res, SG2.APIError error)
	{
		if (error != null) {
            Debug.Log("InheritingPrepareAPI error");
            return false;
		}
				
		Debug.Log("inheritingCode:" + res.inheritingCode);

		ScreenController.Instance.PushScreen(successWindowPrefab, screen => {
            SimpleScreen.OnWillDestroyHandler del = null;
            ((DataTransferSuccessContent)screen).SetResponse(res);
            // Removes itself on its first call and re-enables the panel; clearing del makes any
            // later call do nothing.
            del = screen_ =>
            {
                if (del != null) {
                    screen.OnWillDestroy -= del;
                    del = null;
                    enabled = true;
                }
            };
            screen.OnWillDestroy += del;
        });

        return true;
	}

	/// <summary>
	/// Codes not listed fall back to CANCEL_RETRY; listed request or state errors get OK, and
	/// connection or response reading errors get RETRY.
	/// </summary>
	private ScreenController.APIErrorDialogType InheritingPrepareAPIErrorDialogTypeHandler(SG2.APIError error, string context)
	{
		ScreenController.APIErrorDialogType dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;

		switch (error.Code) {
			case "system_timeout":
			case "system_failure":
			case "unspecified":
				dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
				break;
				
			case "status_invalid":
			case "self_found":
			case "stamina_insufficient":
			case "not_found":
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
		}
		return dialogType;
	}

}
