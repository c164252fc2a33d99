/*
 * After a quest with a helper, shows one of two popups built from MissionFriendPopup. Load must
 * run before Show, since Show reads the stored participation data at once. The registered variant
 * offers only OK. The other offers no and yes, and yes starts a friend request that passes through
 * login, a friend-limit check, an optional friend-data refresh and the send API, with the screen's
 * enabled flag blocking repeat presses until one of those paths turns it back on. PushContext and
 * PopContext fade the screen out and in when another screen covers it.
 */
using UnityEngine;
using System.Collections;

public class MissionFriendScreen : SimpleScreen
{
	/// <summary>
	/// Oldest age, in seconds, that the friends and friendRequests data may have before they are
	/// fetched again.
	/// </summary>
	public const uint MAX_DATA_AGE_SECONDS = 60;

	public GameObject missionFriendRegisteredContentsPrefab;
	public GameObject missionFriendNonRegisteredContentsPrefab;
	
	protected	SG2.UserCurrentQuestParticipationData	_participation;
	
	public float fadeInDuration = 0.3f;
	public float fadeOutDuration = 0.3f;	
	
	public override void Show()
	{
		base.Show();
		Initialize();
		OnShown();
	}
	
	public override void Close()
	{
		// A disabled screen ignores Close, which covers both a screen pushed under another and one
		// with a friend request in progress.
		if(!base.enabled)	{return;}
		base.Close();
		
		StartCoroutine(AnimateInOut(false, 0.2f));
		
		OnClosed();
		Object.Destroy(gameObject);
	}
	
	public override void PushContext()
	{
		// Disabled first so input is ignored during the 0.2-second fade; the hierarchy is
		// deactivated and the base push done only once the fade has finished.
		base.enabled = false;
		StartCoroutine( AnimateOut() );
	}
	
	protected IEnumerator AnimateOut()
	{
		yield return StartCoroutine(AnimateInOut(false, 0.2f));
		NGUIUtils.SetActiveDownwards(gameObject, false);
		base.PushContext();
	}
	
	public override void PopContext()
	{
		NGUIUtils.SetActiveDownwards(gameObject, true);
		// AnimateIn resets the animation, waits for the end of one frame and fades in over 0.2
		// seconds. Only then does it re-enable the screen and run the base pop.
		StartCoroutine( AnimateIn() );
	}
	
	protected IEnumerator AnimateIn()
	{
		AnimationReset(false);
		yield return new WaitForEndOfFrame();
		yield return StartCoroutine(AnimateInOut(true, 0.2f));
		
		base.enabled = true;
		base.PopContext();
	}
	
	public void Load(SG2.UserCurrentQuestParticipationData participation){
		_participation = participation;
	}
	
	protected void Initialize(){
		ShowMissionFriendPopup();
	}
	
	protected void ShowMissionFriendPopup()
	{
		var userProxy = new SG2.UserProxy();
		var friendListProxy = new SG2.UserFriendListProxy();
		
		var helperProxy = new SG2.UserPublicProfileProxy(_participation.request.helperUserId, _participation.helper);
		
		// The registered popup shows when the player's friend count has reached maxFriends or the
		// helper is already a friend. With 30 friends and a limit of 30 it shows even for a helper
		// who is not a friend, so no request is offered.
		if((userProxy != null && friendListProxy != null && friendListProxy.All != null && friendListProxy.All.Count >= userProxy.maxFriends) ||  _participation.response.isFriendHelper)
		{
			ShowRegisteredPopup((int)_participation.response.friendPointsGrant,  helperProxy);
		}else
		{
			ShowNonRegisteredPopup((int)_participation.response.friendPointsGrant,  helperProxy);
		}
	}
	
	protected void ShowRegisteredPopup(int friendPointsGrant, SG2.UserPublicProfileProxy helperProxy)
	{
		if(missionFriendRegisteredContentsPrefab != null)
		{
			var popup = (MissionFriendPopup)Instantiate(missionFriendRegisteredContentsPrefab, _transform);
			popup.Setup(friendPointsGrant, helperProxy);
			
			// OK closes the popup and leaves this screen.
			popup.SetupMiddleButton("ok", (isDown, button)=>{
				if(!isDown && popup.enabled)
				{
					popup.Close();
					ScreenController.Instance.PopScreen();
				}
			});
			popup.Show();
		}
	}
	
	protected void ShowNonRegisteredPopup(int friendPointsGrant, SG2.UserPublicProfileProxy helperProxy)
	{
		if(missionFriendNonRegisteredContentsPrefab != null)
		{
			var popup = (MissionFriendPopup)Instantiate(missionFriendNonRegisteredContentsPrefab, _transform);
			popup.Setup(friendPointsGrant, helperProxy);
			popup.SetupLeftButton("no_", (isDown, button)=>{
				if(!isDown && popup.enabled)
				{
					popup.Close();
					ScreenController.Instance.PopScreen();
				}
			});
			
			// Yes leaves this popup open while the request runs.
			popup.SetupRightButton("yes_", (isDown, button)=>{
				if(!isDown && popup.enabled)
				{
					SendFriendRequest(helperProxy.userId);
				}
			});
			popup.Show();
		}
	}
	
	protected void SendFriendRequest(string userId)
	{
		// enabled is the busy flag: a repeated yes while a request is pending is ignored.
		if( !this.enabled ){return;}
		
		this.enabled = false;
		
		ScreenController.Instance.ContinueLoginUser((success)=>{
			if( !success ) {
				this.enabled = true;
				return;
			}
			
			SG2.UserProxy userModel = new SG2.UserProxy();
			SG2.UserFriendListProxy friendListModel = new SG2.UserFriendListProxy();
			// At or above the friend limit no request is sent; the limit popup's OK re-enables the
			// screen.
			if(userModel != null && friendListModel != null && friendListModel.All != null && friendListModel.All.Count >= userModel.maxFriends) {
				var popup = ScreenController.Instance.CreateSimpleMessagePopup("friends_limit");
				popup.SetupMiddleButton("ok", (isDown, button)=>{
					if(!isDown && popup.enabled){
						popup.Close();
						this.enabled = true;
					}
				});
				popup.Show();
			} else {
				_UpdateData(()=>
				{
					ExecuteSendFriendRequest(userId);
				});
			}
		}, ScreenController.ShowLoginReason.LoginRequired);
	}
	
	protected void _UpdateData(OnUpdateHandler onUpdate)
	{
		uint curSec = TimeUtils.SecondsSinceEpoch();
		SG2.UserData userData = SG2Instance.User.Data;
		// Both data sets must pass IsValueUpToDate within MAX_DATA_AGE_SECONDS. Otherwise they are
		// refreshed first, and the send runs from the API callback or is skipped with the screen
		// re-enabled if the refresh fails.
		if(userData.IsValueUpToDate("friends", MAX_DATA_AGE_SECONDS, curSec) && userData.IsValueUpToDate("friendRequests", MAX_DATA_AGE_SECONDS, curSec))
		{
			onUpdate();
			return;
		}
		
		SG2.FriendsUpdateAPI api = new SG2.FriendsUpdateAPI();
		ScreenController.Instance.ExecuteClientAPI(api, "friends", (error)=>{
			if(error != null) {
				this.enabled = true;
				return true;
			}
			onUpdate();
			return true;
		}, (error, context)
			=> {
			// Codes not listed keep the CANCEL_RETRY default.
			ScreenController.APIErrorDialogType type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			switch(error.Code) {
				case "system_timeout" :
				case "system_failure" :
				case "unspecified" :
					type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
					break;
			
				case "status_invalid" :
				case "syntax_invalid" :
					type = ScreenController.APIErrorDialogType.OK;
					break;
			
				case "internet_unreachable" :
				case "connection" :
				case "response_read":
				case "response_parse":
					type = ScreenController.APIErrorDialogType.RETRY;
					break;
			}
			return type;
		});
	}
	
	protected void ExecuteSendFriendRequest(string userId)
	{
		SG2.FriendRequestSendRequest request = new SG2.FriendRequestSendRequest();
		request.userId = userId;
		request.needsAsync = true;
		
		SG2.FriendRequestSendAPI api = new SG2.FriendRequestSendAPI(request);
		ScreenController.Instance.ExecuteClientAPI(api, "friends_requests_send", (error)=>{
			if(error != null) {
				// An existing request or an existing friendship ends the flow by popping the
				// screen instead of showing success.
				if(error.Code == "already_executed" || error.Code == "friend_found")
				{
					this.enabled = true;
					MenuController.Instance.PopScreen();
					return false;
				}
				
				this.enabled = true;
				return true;
			}
			OnSendFriendRequestSuccess();
			return false;
		}, (error, context) => {
			ScreenController.APIErrorDialogType type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			switch(error.Code) {
			case "system_timeout" :
			case "system_failure" :
			case "unspecified" :
				type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
				break;
			
			case "status_invalid" :
			case "self_found" :
			case "not_found" :
			case "gone" :
			case "syntax_invalid" :
			case "friends_limit" :
			case "requester_friends_limit" :
			case "requester_authorization" :
				type = ScreenController.APIErrorDialogType.OK;
				break;
			
			case "already_executed" :
			case "friend_found":
				type = ScreenController.APIErrorDialogType.HIDE_AND_CLOSE;
				break;
			
			case "internet_unreachable" :
			case "connection" :
			case "response_read":
			case "response_parse":
				type = ScreenController.APIErrorDialogType.RETRY;
				break;
			}
			return type;
		});
	}
	
	protected void OnSendFriendRequestSuccess()
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup("friend_request_sent");
		popup.SetupMiddleButton("ok", (isDown, button)=>{ if(!isDown && popup.enabled){ popup.Close(); }});
		// The screen is re-enabled and popped only after the success popup has closed.
		popup.OnDidClose += (screen)=>{
			this.enabled = true;
			MenuController.Instance.PopScreen();
		};
		popup.Show();
	}
	
	protected delegate void OnUpdateHandler();
}
