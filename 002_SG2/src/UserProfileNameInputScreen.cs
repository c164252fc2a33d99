/*
 * Lets the user change their nickname. Load instantiates the input prefab under this screen, wires
 * the cancel and change buttons and remembers the current name. The screen's enabled flag works as
 * a busy lock. Each accepted button release disables it, and it comes back only when an error
 * popup is dismissed or the nickname API reports an error, so repeated taps cannot send twice. A
 * new name is checked locally before it is sent, and success pops the screen.
 */
using SG2;
using UnityEngine;

public class UserProfileNameInputScreen : SimpleScreen
{

    public GameObject nameInputPrefab;
    protected UserProfileNameInput _nameInput;
    protected string _originalNickName;

    public void Load(string nickname)
    {
        _nameInput = (UserProfileNameInput)Instantiate(nameInputPrefab, _transform);
        _nameInput.Load(nickname);
        _nameInput.SetupLeftButton("cancel", (bool isDown, SimpleButton button) =>
        {
            if (!isDown && base.enabled)
            {
                base.enabled = false;
                Back();
            }
        });
        _originalNickName = nickname;
        _nameInput.SetupRightButton("change", OnChangePressed);
        _nameInput.Show();
        Instantiate();
    }

    protected void Back()
    {
        ScreenController.Instance.PopScreen();
    }

    protected bool IsValidNickname(string nickname)
    {
        // Length counts UTF-16 code units, so a name of 17 characters or more, or an empty or null
        // name, is rejected.
        if (string.IsNullOrEmpty(nickname) || nickname.Length > 16)
        {
            return false;
        }
        return true;
    }

    protected bool HasEmoticons(string nickname)
    {
        // True when TextUtils.RemoveSurrogateString returns a different string, meaning the name
        // contained characters that this call strips.
        return TextUtils.RemoveSurrogateString(nickname) != nickname;
    }

    protected void ShowErrorPopup(string i18nKey)
    {
        var popup = ScreenController.Instance.CreateSimpleMessagePopup(i18nKey);
        popup.SetupMiddleButton("ok", (bool isDown, SimpleButton button) =>
        {
            if (!isDown && popup.enabled)
            {
                popup.Close();
                base.enabled = true;
            }
        });
        popup.Show();
    }

    protected void OnChangePressed(bool isDown, SimpleButton button)
    {
        if (!isDown && base.enabled)
        {
            base.enabled = false;
            var nickname = _nameInput.GetNickName();
            // The order of the checks decides the message: an unchanged name is reported as
            // unchanged even if it would also fail the syntax check.
            if (nickname == _originalNickName)
            {
                ShowErrorPopup("user_nickname.unchanged");
                return;
            }
            if (!IsValidNickname(nickname))
            {
                ShowErrorPopup("user_nickname.syntax_invalid");
                return;
            }
            if (HasEmoticons(nickname))
            {
                ShowErrorPopup("user_nickname.invalid_character");
                return;
            }
            var request = new UserNickNameRequest();
            request.nickName = nickname;
            var api = new UserNickNameAPI(request);
            ScreenController.Instance.ExecuteClientAPI(api, "user_nickname",
                (error) =>
                {
                    // On an API error the screen only unlocks so the user can edit and retry; on
                    // success it leaves through Back.
                    if (error != null)
                    {
                        base.enabled = true;
                        return true;
                    }
                    Back();
                    return true;
                },
                UserNickNameSendAPIErrorDialogTypeHandler);
        }
    }

    ScreenController.APIErrorDialogType UserNickNameSendAPIErrorDialogTypeHandler(APIError error, string context)
    {
        // Codes not listed keep CANCEL_RETRY. Input-related codes get a plain OK dialog, and
        // connection or response failures get RETRY.
        var dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
        switch (error.Code)
        {
            case "unspecified":
                dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                break;
            case "syntax_invalid":
            case "improper_words":
            case "status_invalid":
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

    public override void Close()
    {
        // After the base close, the screen animates out over 0.2 seconds.
        base.Close();
        AnimateClose(true, 0.2f);
    }

}
