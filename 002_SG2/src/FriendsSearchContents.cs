using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A single-cell screen that takes an invite id, checks it on the client, searches for the user on
/// the server, and offers to send a friend request.
/// </summary>
public class FriendsSearchContents : SimpleListMenuScreen
{
    public GameObject contentsPrefab;

    protected FriendsSearchWindowContents _window;

    protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
    {
        localizedHeader.I18nKey = "menu.screen.header.friends.search";
        localizedHeader.UpdateTranslation();
    }

    protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
    {
        Transform prefabTrans = contentsPrefab.transform;
        GameObject go = NGUIUtils.InstantiateFarAway(contentsPrefab, t, prefabTrans);
        UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
        _window = go.GetComponent<FriendsSearchWindowContents>();
        _window.OnSubmitDelegate = OnSubmitDelegate;

        CenterCellOnGrid(cell);

        yield return cell;
    }

    protected void CenterCellOnGrid(UISimpleGridCell cell)
    {
        Vector2 cSize = Vector2.zero;
        cSize += cell.GetSize();

        // This is the free vertical space, grid area minus cell size minus top and bottom margins.
        // Only half of it is added to the top margin.
        Vector2 gSize = -new Vector2(0, _grid.margin.y + _grid.margin.w);
        gSize += _grid.Area - cSize;

        // For example, 300 of free height gives a top margin increase of 150. Floor keeps the
        // offset on a whole pixel.
        float mTop = Mathf.Floor(gSize.y / 2f);
        // bottom is not needed; inner contents

        _grid.margin.y += mTop;
    }

    protected void OnSubmitDelegate(string inviteId)
    {
        if (this.enabled == false) {
            return;
        }

        // The lock is taken before validation. Every branch below has to set enabled back to true,
        // whether through a popup or through the search.
        this.enabled = false;

        string invalidKey = null;
        if (string.IsNullOrEmpty(inviteId)) {
            invalidKey = "user_search_empty";
        } else if (inviteId == SG2Instance.User.Data.registry.inviteId) {
            invalidKey = "user_search_self";
        }

        if (invalidKey != null) {
            SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup(invalidKey);
            popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button)
            {
                if (isDown == false && popup.enabled) {
                    popup.Close();

                    enabled = true;
                }
            });
            popup.Show();
        } else {
            SearchUser(inviteId);
        }
    }

    protected void SearchUser(string inviteId)
    {
        var request = new SG2.UserSearchRequest();
        request.inviteId = inviteId;

        var api = new SG2.UserSearchAPI(request);
        ScreenController.Instance.ExecuteClientAPI(api, "users_search", delegate(SG2.APIError error)
        {
            if (error != null) {
                enabled = true;

                // not handled
                return true;
            }

            var response = api.Response;
            SG2.UserPublicProfileProxy proxy = new SG2.UserPublicProfileProxy(response.userId, response.profile);
            ShowSearchResult(proxy);

            return false;
        }, delegate(SG2.APIError error, string context) 
        {
            var type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
            switch (error.Code) {
                case "unspecified":
                    type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                    break;
                case "status_invalid":
                    type = ScreenController.APIErrorDialogType.OK;
                    break;
                case "not_found":
                    type = ScreenController.APIErrorDialogType.OK;
                    break;
                case "self_found":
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

    protected void ShowInvalidResult()
    {
        SG2.APIClientError error = new SG2.APIClientError("user_data_checks");
        SimpleMessagePopup popup = ScreenController.Instance.ShowErrorPopup(error, null);
        popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button)
        {
            if (isDown == false && popup.enabled) {
                popup.Close();
                enabled = true;
            }
        });
        popup.Show();
    }

    protected void ShowSearchResult(SG2.UserPublicProfileProxy proxy)
    {
        if (proxy == null || proxy.IsValid == false) {
            ShowInvalidResult();
            return;
        }

        FriendRequestPopupContents popup = ScreenController.Instance.CreateFriendRequestPopup(proxy);
        popup.SetupLeftButton("no_", delegate(bool isDown, SimpleButton button)
        {
            if (isDown == false && popup.enabled) {
                popup.Close();
            }
        });
        popup.SetupRightButton("yes_", delegate(bool isDown, SimpleButton button) 
        {
            if (isDown == false && popup.enabled) {
                popup.enabled = false;

                SendFriendRequest(popup, proxy);
            }
        });

        // The handler removes itself from OnWillClose, so it runs only once. It unlocks the screen
        // however the popup closes, unless a button has already disabled the popup.
        SimpleScreen.OnWillCloseHandler onWillCloseDelegate = null;
        onWillCloseDelegate = delegate(SimpleScreen screen)
        {
            if (popup.enabled) {
                popup.enabled = false;
                popup.OnWillClose -= onWillCloseDelegate;

                enabled = true;
            }
        };
        popup.OnWillClose += onWillCloseDelegate;

        popup.Show();
    }

    protected void SendFriendRequest(FriendRequestPopupContents requestPopup, SG2.UserPublicProfileProxy proxy)
    {
        var user = new SG2.UserProxy();
        var myFriendList = new SG2.UserFriendListProxy();
        if (user != null && myFriendList != null && myFriendList.All != null) {
            if ((myFriendList.All.Count) >= user.maxFriends) {
                SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("friends_limit");
                popup.showBackground = true;
                popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button)
                {
                    if (isDown == false && popup.enabled) {
                        popup.Close();
                        // When the friend limit is reached, the same search result is shown again,
                        // so the player can decline instead.
                        ShowSearchResult(proxy);
                    }
                });
                popup.Show();
            } else {
                requestPopup.SendFriendRequest(proxy.userId, delegate()
                {
                    // Both the success and the failure callback unlock the screen.
                    enabled = true;
                }, delegate()
                {
                    enabled = true;
                });
            }
        }
    }
}
