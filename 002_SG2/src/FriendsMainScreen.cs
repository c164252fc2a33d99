/*
 * The friends hub menu. BuildMenuListData lists five entries, each pairing a press handler with a
 * label key and an icon. Two of the entries also have a creation callback that attaches a badge
 * counter. Most handlers push their prefab screen at once. The present entry first refreshes
 * friend and service mails and pushes its screen only on success, keeping enabled false as a lock
 * while it waits. The badge callbacks read counts from BadgeCountManager but report zero while the
 * tutorial is on.
 */
using UnityEngine;

public class FriendsMainScreen : StandardListMenuScreen
{
	/// <summary>
	/// Passed as both data-age limits to the mail refresh in PushServiceMailScreen.
	/// </summary>
	protected const uint MAX_DATA_AGE_SECONDS = 60;

	public GameObject friendsListPrefab;
	public GameObject friendsRequestsPrefab;
	public GameObject friendsMailInboxPrefab;
	public GameObject friendsPresentPrefab;
	public GameObject friendsMailSendPrefab;
	public GameObject friendsSearchPrefab;
	public GameObject friendsDeletePrefab;

	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.friends.main";
		localizedHeader.UpdateTranslation();
	}

	protected override Menu[] BuildMenuListData()
	{
		// Only the requests and present entries have creation callbacks, which attach badges; the
		// others pass null.
		return new Menu[] {
			new Menu(OnFriendsListPressed, "friends.list", null, null, null, "icon_friendList", null, null, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid),
			new Menu(OnFriendsRequestsPressed, "friends.requests", null, null, null, "icon_approveFriend", null, OnCreateApprovalPending, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid),
			new Menu(OnFriendsDeletePressed, "friends.delete", null, null, null, "icon_offFriend", null, null, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid),
			new Menu(OnFriendsPresentPressed, "friends.present", null, null, null, "icon_presentBox", null, OnCreatePresentFromProvider, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid),
			new Menu(OnFriendsSearchPressed, "friends.search", null, null, null, "icon_searchID", null, null, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid),
		};
	}

	protected void OnFriendsListPressed(SimpleButton button)
	{
		PushScreen(friendsListPrefab, true, false);
	}

	protected void OnFriendsRequestsPressed(SimpleButton button)
	{
		PushScreen(friendsRequestsPrefab, true, false);
	}
	
	protected void OnFriendsMailInboxPressed(SimpleButton button)
	{
		PushScreen(friendsMailInboxPrefab, false, true);
	}
	
	protected void OnFriendsPresentPressed(SimpleButton button)
	{
		PushServiceMailScreen(friendsPresentPrefab);
	}
	
	protected void OnFriendsMailSendPressed(SimpleButton button)
	{
		PushScreen(friendsMailSendPrefab, true, false);
	}
	
	protected void OnFriendsSearchPressed(SimpleButton button)
	{
		PushScreen(friendsSearchPrefab, true, false);
	}

	protected void OnFriendsDeletePressed(SimpleButton button)
	{
		PushScreen(friendsDeletePrefab, true, false);
	}

	protected void PushScreen(GameObject prefab, bool friendsAndFriendRequests, bool friendMailsAndServiceMails)
	{
		ScreenController.Instance.PushScreen(prefab, null);
	}

	protected void PushServiceMailScreen(GameObject prefab)
	{
		// The lock blocks repeated presses while the refresh runs. On failure it is released; on
		// success it stays held as the new screen is pushed.
		if(this.enabled == true) {
			this.enabled = false;

			bool isRetryEnabled = false;
			// Retry is offered only for a registered account. A null UserAccount means no retry.
			if(SG2Instance.UserAccount != null && SG2Instance.UserAccount.IsRegistered == true) {
				isRetryEnabled = true;
			}

			// get service mails
			MenuController.Instance.ContinueUpdateFriendMailsAndServiceMails(delegate(bool success) {
				if(success == false) {
					this.enabled = true;
				} else {
					ScreenController.Instance.PushScreen(prefab, null);
				}
			}, isRetryEnabled, MAX_DATA_AGE_SECONDS, true, MAX_DATA_AGE_SECONDS);
		}
		
	}

	protected void OnCreateApprovalPending(GameObject go)
	{
		if(go != null) {
			// While the tutorial is enabled the badge count is 0; otherwise it is the pending
			// approval count.
			SetupBadgeController(go, delegate(BadgeCountManager badgeCountManager) {
				if(MenuController.IsTutorialEnabled == true) {
					return 0;
				}

				return badgeCountManager.ApprovalPendingCount;
			});
		}
	}

	protected void OnCreateUnreadMessage(GameObject go)
	{
		if(go != null) {
			SetupBadgeController(go, delegate(BadgeCountManager badgeCountManager) {
				if(MenuController.IsTutorialEnabled == true) {
					return 0;
				}
				
				return badgeCountManager.UnreadMessageCount;
			});
		}
	}

	protected void OnCreatePresentFromProvider(GameObject go)
	{
		if(go != null) {
			SetupBadgeController(go, delegate(BadgeCountManager badgeCountManager) {
				if(MenuController.IsTutorialEnabled == true) {
					return 0;
				}

				return badgeCountManager.PresentFromProviderCount;
			});
		}
	}


	protected void SetupBadgeController(GameObject go, BadgeController.OnDidChangeBadgeCountHandler onChangeBadgeCount)
	{
		// The badge is an optional child named "Badge". When it is missing, no handler is set up.
		Transform trans = go.transform.Find("Badge");
		if(trans != null) {
			BadgeController badgeController = trans.GetComponent<BadgeController>();
			badgeController.SetupChangeBadgeCountHandler(onChangeBadgeCount);
		}
	}
}
