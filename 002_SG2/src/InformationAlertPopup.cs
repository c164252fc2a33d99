/*
 * Full-screen alert popup whose web view can ask the app to switch screens. SetupURL loads the
 * page, subscribes to the view's screen-change requests and logs an open event.
 * OnReceiveScreenChangeRequest then maps each request's key and parameter to a menu screen.
 * Mission and sub-mission requests that cannot be resolved fall back to a message popup that opens
 * the quest screen once dismissed. Each opening and each handled request is reported to Countly
 * with the user's segmentation and the popup's context.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using SG2;

/// <summary>
/// InformationAlertPopup class.
/// </summary>
public class InformationAlertPopup : AlertPopup
{
    /// <summary>
    /// Keys the web page sends to pick a destination. A key outside this set is logged but changes
    /// nothing and leaves the popup open.
    /// </summary>
    protected const string DestinationKeyMission        = "mission";
    protected const string DestinationKeySubMission     = "subMission";
    protected const string DestinationKeyGacha          = "gacha";
    protected const string DestinationKeyOther          = "other";
    protected const string DestinationKeyInvite         = "invite";
    protected const string DestinationKeyShop           = "shop";

    /// <summary>
    /// Parameters for the mission key: normal, special and hunt map to dungeon types 0, 1 and 3 in
    /// OnReceiveScreenChangeRequest.
    /// </summary>
    protected const string DestinationParamMissionNormal    = "normal";
    protected const string DestinationParamMissionSpecial   = "special";
    protected const string DestinationParamMissionHunt      = "hunt";

    #region UIViewController

    public override bool IsFullScreen { get { return true; } }

    #endregion

    /// <summary>
    /// Setup WebView.
    /// </summary>
    /// <param name="url">URL.</param>
    /// <param name="titleKey">Title key.</param>
    /// <param name="callback">Callback.</param>
    public override void SetupURL(string url, string titleKey, string context, System.Action callback = null)
    {
        base.SetupURL(url, titleKey, context, callback);

        if (webViewField != null) {
            // Removing before adding keeps a single subscription when SetupURL is called more than
            // once on the same view.
            webViewField.OnReceiveScreenChangeRequest -= OnReceiveScreenChangeRequest;
            webViewField.OnReceiveScreenChangeRequest += OnReceiveScreenChangeRequest;
        }

        OpenAnalytics();
    }

    protected override void OnDestroy()
    {
        if (webViewField != null) {
            // Unsubscribing stops the view from calling back into a destroyed popup.
            webViewField.OnReceiveScreenChangeRequest -= OnReceiveScreenChangeRequest;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Raises the receive screen change request event.
    /// </summary>
    /// <param name="destinationKey">Destination key.</param>
    /// <param name="destinationParam">Destination parameter.</param>
    protected void OnReceiveScreenChangeRequest(string destinationKey, string destinationParam)
    {
        // Requests that arrive while this component is disabled are ignored, including their
        // analytics.
        if (!enabled) {
            return;
        }

        // Logged before routing, so unknown keys and failed lookups are still recorded.
        ChangeScreenAnalytics(destinationKey, destinationParam);

        if (destinationKey == DestinationKeyMission) {
            Close();

            MenuController.Instance.MultiplayModeState = MenuController.MultiplayMode.SOLO;
            if (destinationParam == DestinationParamMissionNormal) {
                MenuController.Instance.ShowQuestScreenFromDungeonType(0u, true);
            } else if (destinationParam == DestinationParamMissionSpecial) {
                MenuController.Instance.ShowQuestScreenFromDungeonType(1u, true);
            } else if (destinationParam == DestinationParamMissionHunt) {
                MenuController.Instance.ShowQuestScreenFromDungeonType(3u, true);
            } else {
                TransitionToMissionTopOnError();
            }
        } else if (destinationKey == DestinationKeySubMission) {
            Close();

            if (!string.IsNullOrEmpty(destinationParam)) {
                // For subMission the parameter is a dungeon ID written as text, which is converted
                // and then looked up in the master data.
                uint dungeonId = TextUtils.StringToUint(destinationParam);
                var proxy = MissionUtils.GetMasterDungeonProxy(dungeonId);

                if (proxy != null) {
                    // An active dungeon the user has participated in opens its quest screen
                    // directly. An active dungeon not yet reached, or an inactive one, shows a
                    // message and then goes to the mission top for its type.
                    if (proxy.IsActive) {
                        if (MissionUtils.ExistsDungeonParticipationFromDungeonId(dungeonId)) {
                            MenuController.Instance.MultiplayModeState = MenuController.MultiplayMode.SOLO;
                            MenuController.Instance.ShowQuestScreenFromDungeonType(proxy.type, true, true, dungeonId, true);
                        } else {
                            DungeonSelectionScreen.type = proxy.type;
                            TransitionToMissionTop("alert_to_mission_not_reached", proxy.type);
                        }
                    } else {
                        DungeonSelectionScreen.type = proxy.type;
                        TransitionToMissionTop("alert_to_mission_not_been_performed", proxy.type);
                    }
                } else {
                    TransitionToMissionTopOnError();
                }
            } else {
                TransitionToMissionTopOnError();
            }
        } else if (destinationKey == DestinationKeyGacha) {
            Close();
            MenuController.Instance.ShowGachaScreen(true);
        } else if (destinationKey == DestinationKeyOther) {
            Close();
            MenuController.Instance.ShowOtherScreen(true, false);
        } else if (destinationKey == DestinationKeyInvite) {
            Close();
            MenuController.Instance.ShowOtherScreen(true, true);
        } else if (destinationKey == DestinationKeyShop) {
            Close();
            MenuController.Instance.ShowShopScreen();
        }
    }

    public void TransitionToMissionTopOnError()
    {
        // Fallback for unknown or missing parameters: it uses type 1, the same type as the special
        // mission list, with the not-performed message.
        DungeonSelectionScreen.type = 1u;
        TransitionToMissionTop("alert_to_mission_not_been_performed", 1u);
    }

    #region private method

    public void TransitionToMissionTop(string key, uint type) {
        var popup = ScreenController.Instance.CreateSimpleMessagePopup(key, null);
        // Acts only on button release and only while the popup is still enabled. The lambda
        // captures type, so the screen opened matches this call.
        popup.SetupMiddleButton("ok", (isDown, button) => {
            if (!isDown && popup.enabled) {
                popup.Close();
                MenuController.Instance.MultiplayModeState = MenuController.MultiplayMode.SOLO;
                MenuController.Instance.ShowQuestScreenFromDungeonType(type, true);
            }
        });
        popup.Show();
    }

    #endregion

    #region Analytics

    protected void OpenAnalytics()
    {
        // The capacity is only an initial size hint; the dictionary receives the user segmentation
        // and an optional context.
        var segmentation = new Dictionary<string, string>(4);
        SG2Instance.AddUserSegmentation(segmentation);
        if (!string.IsNullOrEmpty(_context)) {
            segmentation["context"] = _context;
        }
        CountlyManager.Emit("news.open", 1, segmentation);
    }

    protected void ChangeScreenAnalytics(string destinationKey, string destinationParam)
    {
        var segmentation = new Dictionary<string, string>(6);
        SG2Instance.AddUserSegmentation(segmentation);
        if (!string.IsNullOrEmpty(_context)) {
            segmentation["context"] = _context;
        }
        // Empty values are left out rather than sent as empty strings.
        if (!string.IsNullOrEmpty(destinationKey)) {
            segmentation["key"] = destinationKey;
        }
        if (!string.IsNullOrEmpty(destinationParam)) {
            segmentation["param"] = destinationParam;
        }
        CountlyManager.Emit("news.change_screen", 1, segmentation);
    }

    #endregion
}
