using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists incoming friend requests newest first and lets the player refuse or accept each one. The
/// screen's enabled flag acts as a single input lock: every handler sets it to false before it
/// opens a popup or calls the server, and every outcome path sets it back to true.
/// </summary>
public class FriendsRequestsScreen : SimpleListMenuScreen
{
    public GameObject descriptionPrefab;
    public GameObject rowPrefab;
    public GameObject infoPrefab;

    /// <summary>
    /// Filled in Instantiate before base.Instantiate, because the grid build that base.Instantiate
    /// starts reads this list when it sorts, sizes the scroll and creates the rows.
    /// </summary>
    protected List<SG2.UserFriendRequestProxy> _requests;
    protected uint _max;

    public override void Instantiate()
    {
        var requestsHeadData = SG2Instance.User.Data.friendRequests;
        int count = 0;
        if (requestsHeadData != null && requestsHeadData.profiles != null) {
            count = requestsHeadData.profiles.Count;
        }

        // When there is no request data, the list is still created and left empty. Later code can
        // then read Count without a null check, and the description cell shows the empty text.
        _requests = new List<SG2.UserFriendRequestProxy>(count);
        if (count > 0) {
            foreach (KeyValuePair<string, SG2.UserFriendRequestData> kvp in requestsHeadData.profiles) {
                SG2.UserFriendRequestProxy proxy = new SG2.UserFriendRequestProxy(kvp.Key, kvp.Value);
                _requests.Add(proxy);
            }
        }

        base.Instantiate();
    }

    protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
    {
        localizedHeader.I18nKey = "menu.screen.header.friends.requests";
        localizedHeader.UpdateTranslation();
    }

    protected override void InitializeGrid()
    {
        // The sort runs here so the order is fixed before base.InitializeGrid builds any cells.
        _delayBuildEnabled = true;

        BuildMenuListData();

        base.InitializeGrid();
    }

    /// <summary>
    /// Sets the scroll range by hand from the prefab heights, not from the laid-out cells. The row
    /// count used here must match the number of rows BuildCells yields.
    /// </summary>
    protected override void CalculateScroll()
    {
        // The top margin is negated so that a positive margin becomes a negative minimum scroll.
        float topMargin = _grid.margin.y * (-1);
        float bottomMargin = _grid.margin.w;

        float descriptionHeight = 0;
        if (descriptionPrefab != null) {
            UISimpleGridCell descriptionCell = descriptionPrefab.GetComponent<UISimpleGridCell>();
            descriptionHeight = descriptionCell.size.y;
            if (descriptionCell.stretch != null) {
                descriptionHeight += descriptionCell.stretch.gameObject.transform.localScale.y;
            }
        }

        float rowHeight = 0;
        if (rowPrefab != null) {
            UISimpleGridCell rowCell = rowPrefab.GetComponent<UISimpleGridCell>();
            rowHeight = rowCell.size.y;
            if (rowCell.stretch != null) {
                rowHeight += rowCell.stretch.gameObject.transform.localScale.y;
            }
        }

        // For example, a 100 description, 80 rows, 4 padding and 3 requests give 100 + (80 + 4) *
        // 3 = 352. Padding is counted once per row and not for the description cell.
        float frameHeight = descriptionHeight + (rowHeight + _grid.padding.y) * _requests.Count;

        Vector2 minScroll = new Vector2(0, Mathf.RoundToInt(topMargin));
        Vector2 maxScroll = new Vector2(0, Mathf.RoundToInt(bottomMargin + frameHeight));

        _grid.useCalculateScroll = true;
        _grid.calculatedMinScroll = minScroll;
        _grid.calculatedMaxScroll = maxScroll;
    }

    /// <summary>
    /// Sorts by time in descending order, so the newest request comes first. Requests with the same
    /// time keep no guaranteed order, because List.Sort is not stable.
    /// </summary>
    protected void BuildMenuListData()
    {
        _requests.Sort((r1, r2) =>
        {
            if (r1.time > r2.time) {
                return -1;
            } else if (r1.time < r2.time) {
                return 1;
            } else {
                return 0;
            }
        });
    }

    protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
    {
        // The description cell is always yielded first, even when there are no requests. This
        // matches the descriptionHeight that CalculateScroll adds.
        yield return CreateTopDescription(t);

        Transform prefabTrans = rowPrefab.transform;
        foreach (var request in _requests) {
            // instantiate
            GameObject go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
            UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
            Transform trans = go.transform;

            // prepare
            FriendThumbRowContents row = go.GetComponent<FriendThumbRowContents>();
            // SetThumb is given the lowercase leader, while the ability icon and the skill texts
            // below use the Leader property.
            row.SetThumb(request.leader.characterId, request.leader.level, request.leader.skillLevel, _grid);
            row.UpdateNickName(request.nickName);
            row.UpdateRank(request.rank);
            row.UpdateLastPlay(request.LastAccessAtRelative);
            row.SetAbilityIcon(request.Leader, _grid, false, true);

            var leader = request.Leader;

            string leaderSkillTitle;
            string leaderSkillExplanation;
            string leaderSkillTitleNone;
            if (leader.HasLeaderSkill) {
                leaderSkillTitle = leader.leaderSkillName;
                leaderSkillExplanation = leader.LeaderSkillExplanation;
                leaderSkillTitleNone = string.Empty;
            } else {
                leaderSkillTitle = string.Empty;
                leaderSkillExplanation = string.Empty;
                // Only one of the skill-title and no-skill labels gets text; the other two fields
                // are set to empty. This clears the row prefab's default text.
                leaderSkillTitleNone = I18nInstance.Translate("menu.character_info.not_leaderskill");
            }

            row.UpdateLeaderSkill(leaderSkillTitle);
            row.UpdateLeaderSkillExplanation(leaderSkillExplanation);
            row.UpdateLeaderSkillNone(leaderSkillTitleNone);

            row.UpdateSkill(leader.skillName, leader.skillLevel);
            row.UpdateSkillExplanation(leader.SkillExplanation);

            // Every thumb shares this handler. The character is found later through the pressed
            // thumb's Proxy, not through the request.
            row.Thumb.OnPressDelegate = OnThumbPressed;

            // The sender's user id is stored on the row's Background button, so one shared handler
            // can tell which request was pressed.
            UpdateAction(trans, request.userId);

            yield return cell;
        }
    }

    protected UISimpleGridCell CreateTopDescription(Transform t)
    {
        GameObject go = NGUIUtils.InstantiateFarAway(descriptionPrefab, t, null);
        UISimpleGridCell descriptionCell = go.GetComponent<UISimpleGridCell>();

        Transform labelTrans = go.transform.Find("Label");
        UISysFontLabel label = labelTrans.GetComponent<UISysFontLabel>();

        if (_requests.Count > 0) {
            // The text shows the current count against the master-data maximum, for example "3 /
            // 20".
            uint max = SG2Instance.Master.Data.commonDefinitions.maxFriendRequests;
            label.Text = I18nInstance.Translate("menu.screen.description.friends.requests.format", _requests.Count, max);
        } else {
            label.Text = I18nInstance.Translate("menu.screen.description.friends.requests.empty");
        }
        label.enabled = true;

        return descriptionCell;
    }

    protected void UpdateAction(Transform trans, string userId)
    {
        Transform backgroundTransform = trans.Find("Background");
        SimpleButton button = backgroundTransform.GetComponent<SimpleButton>();
        button.Data = userId;
        button.OnPressDelegate = OnRequestPressed;
    }

    protected void OnThumbPressed(CharacterThumb thumb, bool isDown)
    {
        // Drops input while another action is running. Acting on release and then disabling the
        // screen stops a second press from pushing a second screen.
        if (enabled == false) {
            return;
        }

        if (isDown == false) {
            enabled = false;

            ScreenController.Instance.PushScreen(infoPrefab, delegate(SimpleScreen screen) 
            {
                var slider = (CharacterDetailSliderScreen)screen;
                slider.LoadCharacter(thumb.Proxy);
            });
        }
    }

    protected void OnRequestPressed(bool isDown, SimpleButton button)
    {
        if (enabled == false) {
            return;
        }

        if (isDown == false) {
            enabled = false;

            string userId = (string)button.Data;
            ShowConfirmation(userId);
        }
    }

    /// <summary>
    /// Three choices: refuse sends the request at once, close unlocks the screen, and accept first
    /// checks the friend limit. Every button checks popup.enabled, so only the first release acts.
    /// </summary>
    protected void ShowConfirmation(string userId)
    {
        SimpleMessagePopup popup = ScreenController.Instance.CreateThreeButtonMessagePopup("friend_request_accept_confirmation");
        popup.SetupLeftButton("refuse", delegate(bool isDown, SimpleButton button)
        {
            if (isDown == false && popup.enabled) {
                popup.enabled = false;
                ProcessRequest(userId, false);
            }
        });
        popup.SetupMiddleButton("close", delegate(bool isDown, SimpleButton button)
        {
            if (isDown == false && popup.enabled) {
                popup.Close();
                enabled = true;
            }
        });
        popup.SetupRightButton("accept", delegate(bool isDown, SimpleButton button)
        {
            if (isDown == false && popup.enabled) {
                popup.enabled = false;

                // The popup is not closed here. If the limit is reached, SendFriendRequest opens a
                // new confirmation for the same user.
                SendFriendRequest(userId);
            }
        });
        popup.Show();
    }

    protected void ProcessRequest(string userId, bool accept)
    {
        var request = new SG2.FriendRequestProcessRequest();
        request.userId = userId;
        request.accept = accept;
        // accept and reject are always opposite values, so the server never sees both or neither.
        request.reject = !accept; // mutually exclusive

        var api = new SG2.FriendRequestProcessAPI(request);

        ScreenController.Instance.ExecuteClientAPI(api, "friends_requests_process", delegate(SG2.APIError error)
        {
            if (error != null) {
                // If the server says the user is already a friend, the friend list is refreshed
                // and the normal success popup is shown instead of an error.
                if (error.Code == "friend_found") {
                    var friendsUpdate = new SG2.FriendsUpdateAPI();
                    ScreenController.Instance.ExecuteClientAPI(friendsUpdate, "friends", delegate(SG2.APIError fu_error)
                    {
                        if (fu_error != null) {
                            enabled = true;
                            // Returning true means the error was handled here and the screen is
                            // unlocked again. Returning false goes on to the success popup.
                            return true;
                        }
                        
                        OnProcessFriendRequestSuccess(accept);
                        return false;
                    }, delegate(SG2.APIError fu_error, string fu_context)
                    {
                        var type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                        switch (fu_error.Code) {
                            case "system_timeout":
                                type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                                break;
                            case "system_failure":
                                type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                                break;
                            case "unspecified":
                                type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                                break;
                            case "status_invalid":
                                type = ScreenController.APIErrorDialogType.OK;
                                break;
                            case "syntax_invalid":
                                type = ScreenController.APIErrorDialogType.OK;
                                break;
                            case "internet_unreachable":
                                type = ScreenController.APIErrorDialogType.RETRY;
                                break;
                            case "connection":
                                type = ScreenController.APIErrorDialogType.RETRY;
                                break;
                            case "response_read":
                                type = ScreenController.APIErrorDialogType.RETRY;
                                break;
                            case "response_parse":
                                type = ScreenController.APIErrorDialogType.RETRY;
                                break;
                            default:
                                break;
                        }
                        return type;
                    });

                    return true;
                }

                enabled = true;
                return true;
            }

            OnProcessFriendRequestSuccess(accept);
            return false;
        }, delegate(SG2.APIError error, string context) 
        {
            var type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
            switch (error.Code) {
                case "system_timeout":
                    type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                    break;
                case "system_failure":
                    type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                    break;
                case "unspecified":
                    type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                    break;
                case "status_invalid":
                    type = ScreenController.APIErrorDialogType.OK;
                    break;
                case "self_found":
                    type = ScreenController.APIErrorDialogType.OK;
                    break;
                case "not_found":
                    type = ScreenController.APIErrorDialogType.OK;
                    break;
                case "friend_found":
                    // friend_found is hidden, because the success callback above already handles
                    // that case.
                    type = ScreenController.APIErrorDialogType.HIDE_AND_CLOSE;
                    break;
                case "gone":
                    type = ScreenController.APIErrorDialogType.OK;
                    break;
                case "syntax_invalid":
                    type = ScreenController.APIErrorDialogType.OK;
                    break;
                case "friends_limit":
                    type = ScreenController.APIErrorDialogType.OK;
                    break;
                case "requester_friends_limit":
                    type = ScreenController.APIErrorDialogType.OK;
                    break;
                case "requester_authorization":
                    type = ScreenController.APIErrorDialogType.OK;
                    break;
                case "internet_unreachable":
                    type = ScreenController.APIErrorDialogType.RETRY;
                    break;
                case "connection":
                    type = ScreenController.APIErrorDialogType.RETRY;
                    break;
                case "response_read":
                    type = ScreenController.APIErrorDialogType.RETRY;
                    break;
                case "response_parse":
                    type = ScreenController.APIErrorDialogType.RETRY;
                    break;
                default:
                    break;
            }
            return type;
        });
    }

    protected void OnProcessFriendRequestSuccess(bool accept)
    {
        // This builds the popup key, either "friend_request_accepted" or "friend_request_refused".
        string key = "friend_request_" + (accept == true ? "accepted" : "refused");

        SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup(key);
        popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button)
        {
            if (isDown == false && popup.enabled) {
                popup.Close();
                // The screen rebuilds itself, so the processed request drops out of a list that is
                // read again from the user data.
                PushAndReplaceWithSelf();
            }
        });
        popup.Show();
    }

    protected override void OnBackPressed(bool isDown, SimpleButton button)
    {
        if (enabled == false) {
            return;
        }

        if (isDown == false) {
            ScreenController.Instance.PopScreen();
        }
    }

    protected void SendFriendRequest(string userId)
    {
        var user = new SG2.UserProxy();
        var myFriendList = new SG2.UserFriendListProxy();
        if (user != null && myFriendList != null && myFriendList.All != null) {
            // When the friend list is already full, the player is told and then sent back to the
            // same confirmation. From there they can refuse or close instead.
            if ((myFriendList.All.Count) >= user.maxFriends) {
                SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("friends_limit");
                popup.showBackground = true;
                popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button)
                {
                    if (isDown == false && popup.enabled) {
                        popup.Close();
                        ShowConfirmation(userId);
                    }
                });
                popup.Show();
            } else {
                ProcessRequest(userId, true);
            }
        }
    }
}
