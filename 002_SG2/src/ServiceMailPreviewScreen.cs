/*
 * Shows one service mail, asks the server to open or delete it, and switches between unread and
 * already-read preview layouts. LoadMail picks the first view from the mail's IsNew flag, whether
 * it carries a reward, and whether the account is registered. Receiving goes through
 * ContinueLoginUser, then the "service_mails_open" API, and the result decides whether the read or
 * unread preview is rebuilt. The screen's enabled flag is turned off while a popup or request is
 * pending and turned back on when input is allowed again, with PushContext/PopContext bracketing
 * many of those spans. _onDidChangeMailState is called after a successful open or delete.
 */
using UnityEngine;
using SG2;

public class ServiceMailPreviewScreen : ServiceMailScreen
{


	/// <summary>
	/// Prefabs instantiated under this screen's transform: the read preview, the unread preview and
	/// the reward popup. If rewardPopupPrefab is null, mails with a reward fall back to the plain
	/// preview.
	/// </summary>
	public GameObject mailPreviewAlreadyReadPrefab;
	public GameObject mailPreviewUnreadPrefab;
	public GameObject rewardPopupPrefab;
    /// <summary>
    /// Most recently created reward popup. Each reward-popup call replaces it, and the button
    /// callbacks read this field rather than a local.
    /// </summary>
    protected ServiceMailRewardPopup _rewardPopup = null;
    

    /// <summary>
    /// Empty override: the base Instantiate runs only from LoadMail, after the first view has been
    /// chosen.
    /// </summary>
    public override void Instantiate()
    {
    }
    /// <summary>
    /// onDidChangeMailState is stored and invoked after a successful open or delete. The screen is
    /// disabled up front and re-enabled by the preview once its text is updated. A null mail builds
    /// no view but still runs base.Instantiate.
    /// </summary>
    public void LoadMail(ServiceMailData mail, OnDidChangeMailState onDidChangeMailState = null)
    {
        _onDidChangeMailState = onDidChangeMailState;
        enabled = false;
        
        if (mail != null)
        {
            if (mail.serviceMail.IsNew)
            {
                // For a new mail with no reward, an unregistered user just sees the unread
                // preview. A registered user sends the open request at once, ending on the read
                // preview on success or the unread one on failure. New mails with a reward always
                // show the reward popup first, whatever the login state.
                if (SG2Instance.UserAccount == null || SG2Instance.UserAccount.IsRegistered == false) // 未ログインユーザー.
                {
                    if (mail.reward != null) // 報酬付きメール.
                    {
                        ShowRewardUnreadPopup(mail);
                    }
                    else // 報酬無しメール.
                    {
                        ShowMailPreviewUnread(mail);
                    }
                }
                else // ログインユーザー.
                {
                    if (mail.reward != null) // 報酬付きメール.
                    {
                        ShowRewardUnreadPopup(mail);
                    }
                    else // 報酬無しメール.
                    {
                        OpenServiceMail(mail,
                            () => { ShowMailPreviewAlreadyRead(mail); },
                            () => { ShowMailPreviewUnread(mail); }
                            );
                    }
                }
            }
            else // 既読メール.
            {
                ShowMailPreviewAlreadyRead(mail);
            }
        }

        base.Instantiate();
    }
    //
    // Callbacks.
    //
    protected void OnBackPressed(bool isDown, SimpleButton button)
    {
        // Acts on button release and only while the screen is enabled, and disables the screen
        // first so a second press cannot pop the screen twice.
        if ((isDown == false) && (enabled == true))
        {
            enabled = false;
            ScreenController.Instance.PopScreen(null);
        }
    }
    /// <summary>
    /// Expects the context to have been pushed, which the delete button does. No pops the context
    /// and re-enables the screen. Yes disables the popup so it cannot be pressed again, then starts
    /// the delete request and leaves the popup open.
    /// </summary>
    protected void ShowDeleteConfirmationPopup(ServiceMailData mail)
    {
        SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("mail_delete_confirmation");
        popup.SetupLeftButton("no_", (bool isDown, SimpleButton button) => {
            if ((isDown == false) && (popup.enabled == true))
            {
                popup.Close();
                PopContext();
                enabled = true;
            }
        });
        popup.SetupRightButton("yes_", (bool isDown, SimpleButton button) => {
            if ((isDown == false) && (popup.enabled == true))
            {
                popup.enabled = false;
                DeleteServiceMail(mail.serviceMail);
            }
        });
        popup.Show();
    }
    /// <summary>
    /// Deletion uses the mail's mailId. On error, the context pushed before the confirmation is
    /// popped and the screen re-enabled. On success, the change callback fires before the deleted
    /// notice appears.
    /// </summary>
    protected void DeleteServiceMail(UserServiceMailProxy mail)
    {
        ServiceMailRemoveRequest req = new ServiceMailRemoveRequest();
        req.uniqueMailId = mail.mailId;
        
        
        ServiceMailRemoveAPI api = new ServiceMailRemoveAPI(req);

        ScreenController.Instance.ExecuteClientAPI(api, "service_mails_remove",
        (APIError error) => {
                
                if (error != null) // Delete service mail failed.
                {
                    PopContext();
                    enabled = true;
                    return true;
                }
                
				if (_onDidChangeMailState != null)
				{
					_onDidChangeMailState();
				}
				
				OnDidDeleteMailSuccessfully();
				
				return false;
			}, (error2, context2) => {
                
                // Only "unspecified" maps to CANCEL_RETRY explicitly. State, not-found and
                // already-removed errors get OK, network and response errors get RETRY, and any
                // other code falls back to CANCEL_RETRY.
                ScreenController.APIErrorDialogType result = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                
                switch(error2.Code)
                {
                    case "unspecified":
                        result = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                        break;
                    case "status_invalid":
                    case "not_found":
                    case "syntax_invalid":
                    case "already_removed":
                        result = ScreenController.APIErrorDialogType.OK;
                        break;
                    case "internet_unreachable":
                    case "connection":
                    case "response_read":
                    case "response_parse":
                        result = ScreenController.APIErrorDialogType.RETRY;
                        break;
                }
                
                return result;
            }, true, false);
    }
    /// <summary>
    /// Once the user acknowledges the deletion notice, the whole screen is popped, returning to
    /// whatever was shown before the preview.
    /// </summary>
    protected void OnDidDeleteMailSuccessfully()
    {
        SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("mail_deleted");
        popup.SetupMiddleButton("ok", (bool isDown, SimpleButton button) => {
            if ((isDown == false) && (popup.enabled == true))
            {
            	popup.Close();
                enabled = false;
                ScreenController.Instance.PopScreen(null);
            }
        });
        popup.Show();
    }
    /// <summary>
    /// Offers the reward of an unread mail. Receive later closes the popup and shows the unread
    /// preview. Receive runs ContinueLoginUser with LoginRequired and reopens this same popup if
    /// login fails. Otherwise it sends the open request, ending on the read preview on success or
    /// the unread one on failure.
    /// </summary>
    protected void ShowRewardUnreadPopup(ServiceMailData mail)
    {
        enabled = false;
        
        if (rewardPopupPrefab != null) // Create reward popup.
        {
            _rewardPopup = (ServiceMailRewardPopup)SimpleScreen.Instantiate(rewardPopupPrefab, _transform);
            _rewardPopup.Setup(mail.reward, "service_mail_present.unread.");
            _rewardPopup.SetupLeftButton("recieve_later", (bool isDown, SimpleButton button) => {
                if ((isDown == false) && (_rewardPopup.enabled == true))
                {
                    _rewardPopup.enabled = false;
                    _rewardPopup.Close();
                    enabled = true;
                    ShowMailPreviewUnread(mail);
                }
            });
            _rewardPopup.SetupRightButton("recieve", (bool isDown, SimpleButton button) => {
                if ((isDown == false) && (_rewardPopup.enabled == true))
                {
                    _rewardPopup.enabled = false;
                    _rewardPopup.Close();
                    ScreenController.Instance.ContinueLoginUser((bool success) => {
                            if (success == false) // Continue login failed.
                            {
                                ShowRewardUnreadPopup(mail);
                                return;
                            }

                            OpenServiceMail(mail,
                                () => { ShowMailPreviewAlreadyRead(mail); },
                                () => { ShowMailPreviewUnread(mail); }
                                );
                        },
                        ScreenController.ShowLoginReason.LoginRequired);
                }
            });
            _rewardPopup.Show();
        }
        else // Do not create popup.
        {
            ShowMailPreviewUnread(mail);
        }
    }
    /// <summary>
    /// Same flow for an already-read mail that carries a reward, with two differences. Receive
    /// disables the screen and pushes the context until the flow ends. A STONES reward stops after
    /// login with the platform-invalid popup instead of opening the mail.
    /// </summary>
    protected void ShowRewardAlreadyReadPopup(ServiceMailData mail)
    {
        enabled = false;
        
        if (rewardPopupPrefab != null) // Create reward popup.
        {
            _rewardPopup = (ServiceMailRewardPopup)SimpleScreen.Instantiate(rewardPopupPrefab, _transform);
            _rewardPopup.Setup(mail.reward, "service_mail_present.already_read.");
            _rewardPopup.SetupLeftButton("recieve_later", (bool isDown, SimpleButton button) => {
                if ((isDown == false) && (_rewardPopup.enabled == true))
                {
                    _rewardPopup.enabled = false;
                    _rewardPopup.Close();
                    enabled = true;
                    ShowMailPreviewAlreadyRead(mail);
                }
            });
            _rewardPopup.SetupRightButton("recieve", (bool isDown, SimpleButton button) => {
                if ((isDown == false) && (_rewardPopup.enabled == true))
                {
                    _rewardPopup.enabled = false;
                    _rewardPopup.Close();
                    enabled = false;
                    PushContext();
                    ScreenController.Instance.ContinueLoginUser((bool success) => {
                            if (success == false) // Continue login failed.
                            {
                                enabled = true;
                                PopContext();
                                ShowRewardAlreadyReadPopup(mail);
                                return;
                            }
                            
                            // Stone rewards are not opened here: the platform popup is shown, and
                            // once it closes the context is popped and the reward popup rebuilt.
                            if ((mail != null) && (mail.reward != null) && (mail.reward.type == (uint)UserReward.UserRewardType.STONES))
                            {
                                ShowPlatformInvalidPopup(() => {
                                        enabled = true;
                                        PopContext();
                                        ShowRewardAlreadyReadPopup(mail);
                                    });
                                return;                            
                            }
                            
                            OpenServiceMail(mail,
                                () => {
                                        enabled = true;
                                        PopContext();
                                        ShowMailPreviewAlreadyRead(mail);
                                    },
                                () => {
                                        enabled = true;
                                        PopContext();
                                        ShowMailPreviewUnread(mail);
                                    }
                                );
                        },
                        ScreenController.ShowLoginReason.LoginRequired);
                }
            });
            _rewardPopup.Show();
        }
        else // Do not create popup.
        {
            ShowMailPreviewAlreadyRead(mail);
        }
    }
        
    /// <summary>
    /// Builds a new unread preview on each call and assigns it to _mailPreview. Back pops the
    /// screen; Receive closes the preview, pushes the context and logs in. Every later branch
    /// (login failure, stone reward, open failure or success) re-enables the screen, pops the
    /// context and builds a fresh preview, so each push is matched by one pop.
    /// </summary>
    protected void ShowMailPreviewUnread(ServiceMailData mail)
    {
        enabled = false;
        _mailPreview = (ServiceMailPreview)SimpleScreen.Instantiate(mailPreviewUnreadPrefab, _transform);
        _mailPreview.SetupLeftButton("back", OnBackPressed);
        _mailPreview.SetupRightButton("recieve", (bool isDown, SimpleButton button) => {
            if ((isDown == false) && (_mailPreview.enabled == true))
            {
                _mailPreview.enabled = false;
                _mailPreview.Close();
                enabled = false;
                PushContext();
                ScreenController.Instance.ContinueLoginUser((bool success) => {
                        if (success == false) // Continue login failed.
                        {
                            enabled = true;
                            PopContext();
                            ShowMailPreviewUnread(mail);
                            return;
                        }
                        
                        if ((mail != null) && (mail.reward != null) && (mail.reward.type == (uint)UserReward.UserRewardType.STONES))
                        {
                            ShowPlatformInvalidPopup(() => {
                                    enabled = true;
                                    PopContext();
                                    ShowMailPreviewUnread(mail);
                                });
                            return;                            
                        }
                        
                        OpenServiceMail(mail,
                            () => {
                                    enabled = true;
                                    PopContext();
                                    ShowMailPreviewAlreadyRead(mail);
                                },
                            () => {
                                    enabled = true;
                                    PopContext();
                                    ShowMailPreviewUnread(mail);
                                }
                            );
                    },
                    ScreenController.ShowLoginReason.LoginRequired);
            }
        });
        // Body text is the mail message, then a blank line and the reward line when both are
        // present. Example: message "Thanks" with a reward gives "Thanks", two newlines, then the
        // translated not-received reward text. With no message, only the reward text is shown.
        string message = string.Empty;
        if (mail.message != null)
        {
            message = (string)mail.message;
        }
        if (mail.reward != null)
        {
            if (message.Length > 0)
            {
                message += "\n\n";
            }
            message += GetRewardContentText(mail.reward, "not_recieved");
        }
        // The screen is re-enabled only when the preview reports its text is in place, so input
        // stays blocked until then.
        _mailPreview.UpdateText(message, () => {
                enabled = true;
            });
        _mailPreview.Show();
    }
    /// <summary>
    /// In the read layout, left is delete and right is back, the reverse of the unread layout's
    /// back and receive. Delete disables the screen and pushes the context before asking for
    /// confirmation; the confirmation popup or the delete request pops it again.
    /// </summary>
    protected void ShowMailPreviewAlreadyRead(ServiceMailData mail)
    {
        enabled = false;
        _mailPreview = (ServiceMailPreview)SimpleScreen.Instantiate(mailPreviewAlreadyReadPrefab, _transform);
        _mailPreview.SetupLeftButton("delete", (bool isDown, SimpleButton button) => {
            if ((isDown == false) && (enabled == true))
            {
                enabled = false;
                PushContext();
                ShowDeleteConfirmationPopup(mail);
            }
        });
        _mailPreview.SetupRightButton("back", OnBackPressed);
        string message = string.Empty;
        if (mail.message != null)
        {
            message = (string)mail.message;
        }
        if (mail.reward != null)
        {
            if (message.Length > 0)
            {
                message += "\n\n";
            }
            message += GetRewardContentText(mail.reward, "recieved");
        }
        _mailPreview.UpdateText(message, () => {
                enabled = true;
            });
        _mailPreview.Show();
    }
    
    //
    // Requests.
    //
    protected delegate void OpenServiceMailSucceedHandler();
    protected delegate void OpenServiceMailFailedHandler();
    /// <summary>
    /// Sends the open request for the mail id. On error only failedHandler runs; on success
    /// _onDidChangeMailState runs before succeedHandler. Both handlers are optional.
    /// </summary>
    protected void OpenServiceMail(ServiceMailData mail,
        OpenServiceMailSucceedHandler succeedHandler = null, OpenServiceMailFailedHandler failedHandler = null)
    {
        ServiceMailOpenRequest req = new ServiceMailOpenRequest();
        req.uniqueMailId = mail.mailId;
        
        
        ServiceMailOpenAPI api = new ServiceMailOpenAPI(req);
        
        ScreenController.Instance.ExecuteClientAPI(api, "service_mails_open",
        (APIError error) => {
                
                if (error != null) // Open service mail failed.
                {
                    if (failedHandler != null)
                    {
                        failedHandler();
                    }
                    return true;
                }
				
				if (_onDidChangeMailState != null)
				{
					_onDidChangeMailState();
				}
		
                if (succeedHandler != null)
                {
                    succeedHandler();
                }
		
				return true;
				
            }, ServiceMailOpenAPIErrorDialogTypeHandler, false, false);
    }
    /// <summary>
    /// Maps open errors to dialog types. "already_opened" and "stones_not_confirmed" use
    /// HIDE_AND_CLOSE, and limit, missing, removed or bad-status errors use OK. Network and
    /// response errors use RETRY, while system errors and any unlisted code use CANCEL_RETRY.
    /// </summary>
    ScreenController.APIErrorDialogType ServiceMailOpenAPIErrorDialogTypeHandler(APIError error, string context)
    {
        ScreenController.APIErrorDialogType result = ScreenController.APIErrorDialogType.CANCEL_RETRY;
        switch(error.Code)
        {
            case "system_failure":
            case "unspecified":
            case "system_timeout":
                result = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                break;
            case "already_opened":
            case "stones_not_confirmed":
                result = ScreenController.APIErrorDialogType.HIDE_AND_CLOSE;
                break;
            case "status_invalid":
            case "already_removed":
            case "stones_limit":
            case "coins_limit":
            case "characters_limit":
            case "friend_points_limit":
            case "not_found":
            case "tickets_limit":
                result = ScreenController.APIErrorDialogType.OK;
                break;
            case "internet_unreachable":
            case "connection":
            case "response_read":
            case "response_parse":
                result = ScreenController.APIErrorDialogType.RETRY;
                break;
        }
        return result;
    }
    
    //
    // Protected.
    //
    protected string GetRewardContentText(UserRewardData reward, string format)
    {
        // Builds the reward line in two translation steps. First, the reward type picks a
        // content-text format key, which is filled with the amount or the character's name. That
        // text then goes into "menu.reward_recieve_message." plus format. Example: a COINS reward
        // with format "recieved" translates "menu.reward_content_text.coins_format" with
        // reward.coins, then "menu.reward_recieve_message.recieved" with that result.
        object formatValue = null;
        string key = "menu.reward_content_text.";
        
        // A reward type not listed here leaves the key as the bare prefix and the value null.
        switch ((UserReward.UserRewardType)reward.type)
        {
            case UserReward.UserRewardType.STONES: // Pay currency.
                key += "stones_format";
                formatValue = reward.stones;
                break;
            case UserReward.UserRewardType.COINS: // Free currency.
                key += "coins_format";
                formatValue = reward.coins;
                break;
            case UserReward.UserRewardType.CHARACTER: // Character.
                // Character rewards look up master data by characterId and show the character's
                // name instead of an amount.
                MasterCharacterDataMap m_characters = SG2Instance.Master.Data.characters;
                IMasterCharacterData character = m_characters[reward.characterId];
                key += "characters_format";
                formatValue = character.name.ToString();
                break;
            case UserReward.UserRewardType.FRIEND_POINTS:
                key += "friend_points_format";
                formatValue = reward.friendPoints;
                break;
            case UserReward.UserRewardType.TICKETS:
                key += "tickets_format";
                formatValue = reward.tickets;
                break;
            case UserReward.UserRewardType.HUNT_TROPHIES:
                key += "hunt_trophies_format";
                formatValue = reward.huntTrophies;
                break;
        }
        
        string contentText = I18nInstance.Translate(key, formatValue);
        
        return I18nInstance.Translate("menu.reward_recieve_message." + format, contentText);
    }
    
    //
    //Platform invalid popup
    //
    protected delegate void OnDidPlatformInvalidPopupCompleteHandler();
    /// <summary>
    /// The message key goes through LocalizeI18nKeyForPlatform, so the text can differ per
    /// platform. OK only closes the popup; complete runs from the close event, and the handler then
    /// removes itself so it fires once.
    /// </summary>
    protected void ShowPlatformInvalidPopup(OnDidPlatformInvalidPopupCompleteHandler complete)
    {
        SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup(I18nInstance.LocalizeI18nKeyForPlatform("service_mail_present.platform_invalid"));
        popup.SetupMiddleButton("ok", (bool isDown, SimpleButton button) => {
            if ((isDown == false) && (popup.enabled == true))
            {
                popup.Close();
            }
        });
        // del is declared before the lambda is assigned so the lambda can refer to itself when
        // unsubscribing.
        SimpleScreen.OnDidCloseHandler del = null;
        del = (SimpleScreen screen) => {
                if (del != null)
                {
                    popup.OnDidClose -= del;
                    if (complete != null)
                    {
                        complete();
                    }
                }
            };
        popup.OnDidClose += del;
        popup.Show();
    }
    
    /// <summary>
    /// Callback type for callers that must refresh after a mail is opened or deleted.
    /// </summary>
    public delegate void OnDidChangeMailState();
    protected OnDidChangeMailState _onDidChangeMailState;
}
