/*
 * Lists the other members of a finished quest's party so the player can send each of them a friend
 * request. Load fills parallel arrays of ids, nicknames, ranks and character ids, sets the
 * first-meeting bonus text, then builds the screen, and BuildCells turns those arrays into rows. A
 * row's button runs SendFriendRequest, which uses the screen's enabled flag as a busy lock through
 * login, a friend-limit check, an optional friend-data refresh and the send call; each exit turns
 * the flag back on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SG2;


public class FriendRequstScreen : SimpleListMenuScreen {
#region INSPCTOR_FIELD
	// Resources
	[SerializeField] protected GameObject	rowPrefab		;
	
	// RefindSubWidgets
	[SerializeField] protected SimpleButton	okButton		;
	[SerializeField] protected GameObject firstBonusRoot;
	[SerializeField] protected LocalizedUISysFontLabelHelper firstMeetingDescription;
#endregion
#region MEMBER_VARIABLE
	protected List<MultiPlayQuestParty>		questParty;
	protected string[]						partyUserIds;
	protected string[]						partyNickNames;
	protected uint[]						partyUserCharacterIds;
	private uint[]							partyRanks;
	private QuestPlayMode					playMode;
#endregion

	/// <summary>
	/// Left empty so nothing is built on the usual call; the base Instantiate runs only at the end
	/// of Load, once the party arrays are filled.
	/// </summary>
	public override void Instantiate() {}

	public override void PopContext() {
		base.PopContext();
	}

	public void Load(UserCurrentQuestParticipationData participation, List<MultiPlayQuestParty> i_questParty, List<uint> firstMeetingBonus){
		playMode = participation.playMode;
		if(participation.playMode == QuestPlayMode.Multiplay)
		{
			partyUserIds = participation.multiplayUserIds;
			partyNickNames = participation.multiplayNicknames;
			partyRanks = participation.multiplayUserRanks;
			partyUserCharacterIds = participation.multiplayUserCharacterIds;
		}else
		{
			if(participation.request.useHelperNpc)
			{
				partyUserIds = new []{participation.request.helperNpcId.ToString()};
			}else
			{
				partyUserIds = new []{participation.request.helperUserId};
			}
			// Outside multiplay the arrays hold one entry for the helper, and
			// partyUserCharacterIds is not set here because only the multiplay branch of
			// BuildCells reads it.
			partyNickNames = new []{participation.helper.nickName};
			partyRanks = new[]{participation.helper.rank};
		}
		
		questParty = i_questParty;

		if(firstMeetingBonus !=  null && firstMeetingBonus.Count > 0)
		{
			var bonus = SG2Instance.Master.Data.commonDefinitions.firstMeetingBonusSoul;
			// The total bonus is the per-user amount times the number of users. With 5 per user
			// and 3 users the label gets "3" and "15"; a null or empty list hides the whole bonus
			// block instead.
			bonus *= (uint)firstMeetingBonus.Count;

			firstMeetingDescription.I18nParameters = new object[]{firstMeetingBonus.Count.ToString(), bonus.ToString()};

			firstMeetingDescription.UpdateTranslation();
		}else{
			firstBonusRoot.SetActive(false);
		}
		
		base.Instantiate();
	}
	
	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader) {}

	protected override void InitializeGrid()
	{
		_grid.showScrollBars = UISimpleGrid.ShowCondition.WhenDragging;
		_delayBuildEnabled = true;
		base.InitializeGrid();
	}
	
	protected override void InitializeActions() {
		okButton.OnPressDelegate = OnPressOKButton;
	}
	
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t) {
		UserPublicProfileDataMap friendsData = SG2Instance.User.Data.friends;
		// Index i must line up across partyUserIds, partyNickNames, partyRanks and, in multiplay,
		// partyUserCharacterIds.
		for(int i = 0; i < partyUserIds.Length; i++) {
			/// 自分以外を表示
			if(partyUserIds[i] == SG2Instance.User.Data.registry.userId)
				{continue;}
			MultiPlayQuestParty userData = null;
			// Linear search for the party entry whose id, as a string, equals this id. Ids with no
			// entry get no row, so there can be fewer rows than ids.
			foreach(MultiPlayQuestParty tmpUserData in questParty){
				if(tmpUserData.userId.ToString() == partyUserIds[i] ) {
					userData = tmpUserData;
					break;
				}
			}

			if(userData == null){continue;}
			
			GameObject	go		= NGUIUtils.InstantiateFarAway(rowPrefab, t);
			UISimpleGridCell cell		= go.GetComponent<UISimpleGridCell>();
			FriendRequestRow	rowScript	= go.GetComponent<FriendRequestRow>();
			
			var proxy           = UserCharacterProxy.CreateVirtualUserCharacterProxy(userData.characterId, userData.level, userData.skillLevel, userData.luck);
			
			rowScript.UpdateNickName(partyNickNames[i]);
			rowScript.UpdateRank(partyRanks[i]);
			rowScript.SetThumb(proxy, _grid);

			// Server entries get a thumbnail press set from the user and character id, and Dummy
			// entries reuse the long-press action for a normal press. Other types, and rows
			// outside multiplay, get neither.
			if(playMode == QuestPlayMode.Multiplay){
				if(userData.dataType == MultiPlayQuestParty.DataType.Server){
					rowScript.SetThumbnailPressEventForMultiPlay(partyUserIds[i], partyUserCharacterIds[i], null);
				}else if(userData.dataType == MultiPlayQuestParty.DataType.Dummy){
					rowScript.CopyLongPressEventToPress();
				}
			}

			/// フレンドチェックフレンドの時は読めないときがある
			if(friendsData != null) {
				rowScript.SetEnableFriendRequestButton(!friendsData.ContainsKey(partyUserIds[i]));
			} else {
				rowScript.SetEnableFriendRequestButton(true);
			}
			rowScript.SetOnPressFriendRequestEvent(partyUserIds[i], SendFriendRequest);
			yield return cell;
		}
	}
	
	protected void OnPressOKButton(bool isDown, SimpleButton button) {
		if(!isDown && button.enabled){
			ScreenController.Instance.PopScreen();
		}
	}
	
	protected void SendFriendRequest(string userId, GameObject requestButtonRoot)
	{
		// enabled acts as a busy flag: a second press while one request is in progress is ignored,
		// and every path that ends the attempt must set it back to true.
		if( !this.enabled ){return;}
		
		this.enabled = false;
		
		ScreenController.Instance.ContinueLoginUser((success)=>{
			if( !success ) {
				this.enabled = true;
				return;
			}
			
			SG2.UserProxy userModel = new SG2.UserProxy();
			SG2.UserFriendListProxy friendListModel = new SG2.UserFriendListProxy();
			// At or above the limit no request is sent. With 50 friends and maxFriends of 50 the
			// limit popup shows, and its OK button frees the screen again.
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
					ExecuteSendFriendRequest(userId, requestButtonRoot);
				});
			}
		}, ScreenController.ShowLoginReason.LoginRequired);
	}
	
	protected void _UpdateData(OnUpdateHandler onUpdate)
	{
		uint curSec = TimeUtils.SecondsSinceEpoch();
		UserData userData = SG2Instance.User.Data;
		// Sends directly when both the friends and friendRequests data pass IsValueUpToDate within
		// 60 seconds; otherwise it refreshes them first and sends from the API callback.
		if(userData.IsValueUpToDate("friends", 60, curSec) && userData.IsValueUpToDate("friendRequests", 60, curSec))
		{
			onUpdate();
			return;
		}
		
		FriendsUpdateAPI api = new FriendsUpdateAPI();
		ScreenController.Instance.ExecuteClientAPI(api, "friends", (error)=>{
			// On a failed refresh the screen is re-enabled and onUpdate is skipped, so no request
			// goes out.
			if(error != null) {
				this.enabled = true;
				return true;
			}
			onUpdate();
			return true;
		}, (error, context)
			=> {
			// Maps error codes to a dialog kind; any code not listed keeps the CANCEL_RETRY
			// default.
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
	
	protected  void ExecuteSendFriendRequest(string userId, GameObject requestButtonRoot)
	{
		SG2.FriendRequestSendRequest request = new SG2.FriendRequestSendRequest();
		request.userId = userId;
		request.needsAsync = true;
		
		SG2.FriendRequestSendAPI api = new SG2.FriendRequestSendAPI(request);
		ScreenController.Instance.ExecuteClientAPI(api, "friends_requests_send", (error)=>{
			if(error != null) {
				// If a request already exists or the user is already a friend, the screen is
				// re-enabled and popped instead of showing success.
				if(error.Code == "already_executed" || error.Code == "friend_found")
				{
					this.enabled = true;
					MenuController.Instance.PopScreen();
					return false;
				}
				
				this.enabled = true;
				return true;
			}
			OnSendFriendRequestSuccess(requestButtonRoot);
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
	
	protected void OnSendFriendRequestSuccess(GameObject requestButtonRoot)
	{
		// The screen stays disabled until the popup has closed. Only then is it re-enabled and the
		// row's button root hidden, so the same user can't be requested again from that row.
		var popup = ScreenController.Instance.CreateSimpleMessagePopup("friend_request_sent");
		popup.SetupMiddleButton("ok", (isDown, button)=>{ if(!isDown && popup.enabled){ popup.Close(); }});
		popup.OnDidClose += (screen)=>{
			this.enabled = true;
			requestButtonRoot.SetActive(false);
		};
		popup.Show();
	}
	
	protected delegate void OnUpdateHandler();
	
}
