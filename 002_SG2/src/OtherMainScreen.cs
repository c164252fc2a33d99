/*
 * Builds the "other" menu: rows for news, profile, theme song, options, help, support and data
 * transfer. Outside review and beta builds it also adds invite and serial-code entry. A half-width
 * back-to-title row always ends the list. Most row handlers use the MonoBehaviour enabled flag as
 * a one-shot guard: they clear it before a push or download and set it back only on the failure
 * paths shown here. Invite and serial-code entry first download banner images and push their
 * screen only after an error-free download. The theme song is fetched on demand and handed to
 * SoundManager, which the handler checks to tell whether it is already loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SG2;
using I18n;

public class OtherMainScreen : StandardListMenuScreen
{
    public GameObject userProfilePrefab;
    public GameObject tipsPrefab;
    public GameObject optionPrefab;
    public GameObject notificationPrefab;
    public GameObject dataTransferPrefab;
    public GameObject inviteUersPrefab;
    public GameObject serialCodePrefab;
    public GameObject miniRowPrefab;
    /// <summary>
    /// Context key handed to the news popup, both option screens and the support popups.
    /// </summary>
    protected string _context = "menu.other";
    /// <summary>
    /// Identifier passed to BundledAudioSound.AddBGMClip to build the theme song's download list.
    /// </summary>
    const uint THEMA_SONG_ID = 2000;
    protected AudioSound themaSongAudio;
    /// <summary>
    /// Filled by the yes handler in OnThemaSongListen and read by OnEndDownloadThemaSong, which
    /// uses its first entry, so it must be populated before that callback runs.
    /// </summary>
    private List<BundledAudioSound.BGMInfo> bgms;

    protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
    {
        localizedHeader.I18nKey = "menu.screen.header.other.main";
        localizedHeader.UpdateTranslation();
    }

    /// <summary>
    /// Yields every row from the base list first, then appends the back-to-title row so it always
    /// sits last.
    /// </summary>
    protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
    {
        foreach(var cell in base.BuildCells(t))
        {
            yield return cell;
        }

        yield return CreateBackTitleMenu(t);
    }

    /// <summary>
    /// The order of each returned array is the row order on screen.
    /// </summary>
    protected override Menu[] BuildMenuListData()
    {
        Menu newsMenu
            = new Menu(
                OnNewsPressed,
                "other.news",
                null,
                null,
                null,
                "icon_information");

        Menu userProfileMenu
            = new Menu(
                OnUserProfilePressed,
                "other.user_status",
                null,
                I18nInstance.LocalizeI18nKeyForPlatform("other.user_status"),
                null,
                "icon_userStatus");

        Menu themaSongMenu
            = new Menu(
                OnThemaSongListen,
                "other.thema_song_listen",
                null,
                null,
                null,
                "playbgm_icon");

        Menu generalOptionsMenu
            = new Menu(
                OnGeneralOptionsPressed,
                "other.general_options",
                null,
                null,
                null,
                "icon_speaker");

        Menu notificationOptionsMenu
            = new Menu(
                OnNotificationOptionsPressed,
                "other.notification_options",
                null,
                null,
                null,
                "icon_notifi");

        Menu helpMenu
            = new Menu(
                OnHelpPressed,
                "other.help",
                null,
                null,
                null,
                "icon_tips");

        Menu supportMenu
            = new Menu(
                OnSupportPressed,
                "other.support",
                null,
                null,
                null,
                "icon_contact");

        Menu datatransferMenu
            = new Menu(
                OnDataTransferPressed,
                "other.datatrans",
                null,
                null,
                null,
                "icon_data_trans");

        // Review and beta builds get the eight-entry list without invite and serial-code rows.
        if (ScreenController.IsAppleReview || ScreenController.IsBeta)
        {
            return new Menu[]
        {
            newsMenu,
            userProfileMenu,
            themaSongMenu,
            generalOptionsMenu,
            notificationOptionsMenu,
            helpMenu,
            supportMenu,
            datatransferMenu
        };
        }
        else
        {
            // Only this branch builds the invite and serial-code menus, placed right after the
            // theme song row.
            Menu inviteUsersMenu
            = new Menu(
                OnInviteUsersPressed,
                "other.invite_user",
                null,
                null,
                null,
                "icon_invitationCode");

            Menu serialCodeMenu
           = new Menu(
               OnSerialCodePressed,
               "other.serial_code",
               null,
               null,
               null,
               "icon_campaignCode");

            return new Menu[]
            {
                newsMenu,
                userProfileMenu,
                themaSongMenu,
                inviteUsersMenu,
                serialCodeMenu,
                generalOptionsMenu,
                notificationOptionsMenu,
                helpMenu,
                supportMenu,
                datatransferMenu
            };
        }
    }

    /// <summary>
    /// Guarded by enabled. Both banner images must download before the invite screen is pushed. The
    /// download popup is closed in every case, and on error the screen is re-enabled so the button
    /// works again.
    /// </summary>
    public void TransitionToInviteScreen()
    {
        if (enabled)
        {
            enabled = false;
            var resourceNameArray = new List<string>();
            resourceNameArray.Add("invite/input/banner.png");
            resourceNameArray.Add("invite/input/detail.png");
            var screenController = ScreenController.Instance;

            screenController.DownloadResourcesWithPopup(resourceNameArray, true, true,
                delegate (ClientResourceError resourceError, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
                {
                    if (popup != null)
                    {
                        popup.Close();
                    }
                    if (resourceError != null)
                    {
                        enabled = true;
                        return;
                    }
                    screenController.PushScreen(inviteUersPrefab);
                });
        }
    }

    /// <summary>
    /// Same pattern as TransitionToInviteScreen, with a single banner image.
    /// </summary>
    public void TransitionToSerialCodeScreen()
    {
        if (enabled)
        {
            enabled = false;
            var resourceNameArray = new List<string>();
            resourceNameArray.Add("serial/input/banner.png");
            var screenController = ScreenController.Instance;

            screenController.DownloadResourcesWithPopup(resourceNameArray, true, true,
                delegate (ClientResourceError resourceError, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
                {
                    if(popup != null)
                    {
                        popup.Close();
                    }
                    if(resourceError != null)
                    {
                        enabled = true;
                        return;
                    }
                    screenController.PushScreen(serialCodePrefab);
                });
        }
    }

    protected void OnInviteUsersPressed(SimpleButton button)
    {
        TransitionToInviteScreen();
    }

    protected void OnSerialCodePressed(SimpleButton button)
    {
        TransitionToSerialCodeScreen();
    }
    
    /// <summary>
    /// Pushes directly, with no download step.
    /// </summary>
    protected void OnDataTransferPressed(SimpleButton button)
    {
        if (enabled)
        {
            enabled = false;
            ScreenController.Instance.PushScreen(dataTransferPrefab);
        }
    }

    /// <summary>
    /// When the user ticket is still valid the profile screen is pushed at once. Otherwise
    /// ContinueUpdateStones runs first, and the push happens only in its success callback.
    /// </summary>
    protected void OnUserProfilePressed(SimpleButton button)
    {
        if (enabled)
        {
            enabled = false;
            var user = new UserProxy();
            if (user != null && !user.IsTicketExpired)
            {
                ScreenController.Instance.PushScreen(userProfilePrefab);
            }
            else
            {
                ScreenController.Instance.ContinueUpdateStones(
                    delegate (bool success)
                    {
                        if (!success)
                        {
                            // ボーナス石を受け取らなかったら中断
                            enabled = true;
                            return;
                        }

                        ScreenController.Instance.PushScreen(userProfilePrefab);
                    }
                );
            }
        }
    }

    /// <summary>
    /// Not guarded by enabled. If SoundManager already holds a theme song, only an OK popup is
    /// shown. Otherwise a yes/no popup offers to load and play it, and the yes and no handlers act
    /// only on release of an enabled button.
    /// </summary>
    protected void OnThemaSongListen(SimpleButton button)
    {

        SimpleMessagePopup confirmPopup;
        if (SoundManager.Instance.ThemaSongAudio != null)
        {
            confirmPopup = ScreenController.Instance.CreateSimpleMessagePopup("already_play_thema_song");

            confirmPopup.SetupMiddleButton("ok",
                delegate (bool isDown, SimpleButton okButton)
                {
                    confirmPopup.Close();
                }
            );
        }
        else
        {
            confirmPopup = ScreenController.Instance.CreateSimpleMessagePopup("thema_song_listen");

            confirmPopup.SetupRightButton
                (
                "yes_",
                    delegate (bool isDown, SimpleButton yesButton)
                    {
                        if (!isDown && yesButton.enabled)
                        {
                            confirmPopup.Close();
                            // Re-checked at press time: if a song is present by then, it is played
                            // directly instead of downloaded.
                            if (SoundManager.Instance.ThemaSongAudio != null)
                            {
                                SoundManager.Instance.ThemaSongAudio.Play();
                            }
                            else
                            {
                                var preloadResourceIds = new List<string>();
                                // Replaces any earlier list. Null entries from AddBGMClip are
                                // skipped when collecting resource ids, but bgms itself keeps
                                // them.
                                bgms = new List<BundledAudioSound.BGMInfo>();

                                BundledAudioSound.AddBGMClip(bgms, THEMA_SONG_ID, true);
                                for (int i = 0; i< bgms.Count; i++)
                                {
                                    if (bgms[i] == null) continue;
                                    preloadResourceIds.Add(bgms[i].resourceId);
                                }

                                MenuController.Instance.DownloadResourcesWithPopup
                                    (
                                    resourceIds: preloadResourceIds,
                                    askRetry: true,
                                    askCancel: true,
                                    done:
                                    delegate (ClientResourceError resourceError, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
                                    {
                                        if (popup != null)
                                        {
                                            popup.Close();
                                        }

                                        // On error the popup is closed and nothing plays; this
                                        // path never cleared enabled, so there is nothing to
                                        // restore.
                                        if (resourceError != null) {
                                            return;
                                        }

                                        OnEndDownloadThemaSong();
                                    }
                                    );
                            }
                        }
                    }
                );
            confirmPopup.SetupLeftButton
                (
                "no_",
                    delegate (bool isDown, SimpleButton noButton)
                    {
                        if (!isDown && noButton.enabled)
                        {
                            confirmPopup.Close();
                        }
                    }
                );
        }

        confirmPopup.Show();
    }

    /// <summary>
    /// Runs only after a successful download. Creates the sound from the first bgms entry. When a
    /// sound comes back, all other BGM is stopped and the sound is stored on SoundManager before
    /// playing, which makes the next OnThemaSongListen take the already-playing branch.
    /// </summary>
    protected void OnEndDownloadThemaSong()
    {
        var enqueueList = new ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList(2);

        BundledAudioSound.Create(bgms[0].clipId, "bgm_loop", false, false, enqueueList
            , delegate (BundledAudioSound sound)
            {
                if (sound != null)
                {
                    SoundManager.Instance.StopAllBgm();
                    SoundManager.Instance.ThemaSongAudio = sound;
                    SoundManager.Instance.ThemaSongAudio.Play();
                }
            }
            , true
        );

    }
    /// <summary>
    /// Opens the news popup every time, without the once-a-day check of CheckAndOpenPopup. Passing
    /// this lets NoticeHelper disable the screen while the popup is up and re-enable it from the
    /// callback it hands to the popup.
    /// </summary>
    protected void OnNewsPressed(SimpleButton button)
    {
        NoticeHelper.OpenPopup(_context, this);
    }

    /// <summary>
    /// The cast assumes the pushed screen is a GeneralOptionsScreen; Load receives the context
    /// before Show is called.
    /// </summary>
    protected void OnGeneralOptionsPressed(SimpleButton button)
    {
        if (enabled)
        {
            enabled = false;
            ScreenController.Instance.PushScreen(optionPrefab, (screen) =>
            {
                var optionScreen = (GeneralOptionsScreen)screen;
                optionScreen.Load(_context);
                optionScreen.Show();
            });
        }
    }

    /// <summary>
    /// Uses the same GeneralOptionsScreen cast, so the screen built from notificationPrefab must be
    /// that type or derive from it.
    /// </summary>
    protected void OnNotificationOptionsPressed(SimpleButton button)
    {
        if (enabled)
        {
            enabled = false;
            ScreenController.Instance.PushScreen(notificationPrefab, (screen) =>
            {
                var optionScreen = (GeneralOptionsScreen)screen;
                optionScreen.Load(_context);
                optionScreen.Show();
            });
        }
    }

    protected void OnHelpPressed(SimpleButton button)
    {
        if (enabled)
        {
            enabled = false;
            ScreenController.Instance.PushScreen(tipsPrefab);
        }
    }

    /// <summary>
    /// No enabled guard. The standard query parameters are appended to the FAQ address, and the
    /// popup's callback then opens the support confirmation popup with the same context.
    /// </summary>
    protected void OnSupportPressed(SimpleButton button)
    {
        var query = WebViewUtils.GetStandardQueryParameters();
        var supportUrl = "http://www.game-site.example/question/question.html";
        ScreenController.Instance.ShowSupportFAQPopup
        (supportUrl + query,
             "popup.main.loading_faq",
            _context,
           () =>
               ScreenController.Instance.ShowSupportConfirmPopup(_context)
        );
    }

    /// <summary>
    /// Leaves the menu entirely by loading the entrance scene.
    /// </summary>
    protected void OnReturnToTitlePressed(SimpleButton button)
    {
        MenuController.Instance.LoadEntranceScene();
    }

    /// <summary>
    /// Builds the back-to-title row by hand from miniRowPrefab instead of through the Menu list.
    /// Title, icon, button data and press handler are wired the way a list row is, then the
    /// background is narrowed.
    /// </summary>
    protected UISimpleGridCell CreateBackTitleMenu(Transform t)
    {
        Transform prefabMiniRowRoot = miniRowPrefab.transform;
        Menu backMenuData
            = new Menu
                (
                    OnReturnToTitlePressed,
                    "other.return_to_title",
                    null,
                    string.Empty, //現在は設定不要、今後仕様変更の場合はテキスト設定無しでもOK
                    null,
                    "icon_backTitle"
                );
        var row = NGUIUtils.InstantiateFarAway(miniRowPrefab, t, prefabMiniRowRoot);
        var cell = row.GetComponent<UISimpleGridCell>();
        var rowTransform = row.transform;
        UpdateTitle(rowTransform, backMenuData);
        UpdateIcon(rowTransform, backMenuData);
        var background = rowTransform.Find("Background").GetComponent<SimpleButton>();
        backMenuData.button = background;
        background.Data = backMenuData.data;
        // The press handler is attached only when one is present.
        if (backMenuData.onPressHandler != null)
        {
            UpdateAction(background, backMenuData.onPressHandler);
        }
        backMenuData.OnCreate(row);

        // A relativeSize.x of 0.5 halves the horizontal stretch factor, and ForceUpdate is called
        // so the change takes effect right away.
        var backStretch = rowTransform.Find("Background").GetComponent<UIStretchEx>();
        backStretch.relativeSize.x = 0.5f;
        backStretch.ForceUpdate();
        return cell;
    }
}
