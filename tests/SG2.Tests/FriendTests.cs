using Xunit;

namespace SG2.Tests
{
	// Job 14: search, friend requests sent and answered, delete, invite code.
	[Collection("GameServer")]
	public class FriendTests
	{
		readonly GameServer.Server server;

		public FriendTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// An empty map comes back from the server as none.
		static bool Has<T>(System.Collections.Generic.IDictionary<string, T> map, string userId)
		{
			return map != null && map.ContainsKey(userId);
		}

		// FriendsSearchWindowContents as its prefab holds it: the id is typed into its field a character at a time, as NGUI
		// sends each to the field (its validator keeps digits, up to the field's length), then the search button submits it.
		static string TypedSearch(string typed)
		{
			var go = new UnityEngine.GameObject("FriendsSearchWindow");
			Phone.Child(go, "Search/ID/Label").AddComponent<UISysFontLabel>();
			Phone.Button(go, "Search/ID/Button/Background");
			SimpleButton search = Phone.Button(go, "Actions/Right/Background");
			Phone.Button(go, "Review/Review_Button/Background");
			Phone.Child(go, "Search/Search_Box/Hint");
			var field = Phone.Child(go, "Search/Search_Box/ID_bg").AddComponent<UIFormattedSysInput>();
			field.maxChars = 10;   // the ids' length
			string submitted = null;
			go.AddComponent<FriendsSearchWindowContents>().OnSubmitDelegate = id => submitted = id;
			foreach (char c in typed) field.SendMessage("OnInput", c.ToString());
			search.OnPressDelegate(false, search);
			return submitted;
		}

		[Fact]
		public void FriendIsFoundAskedAcceptedAndDeleted()
		{
			Phone.Start();
			string first = Phone.Register();
			UserRegistryData firstRegistry = SG2Instance.User.Data.registry;
			Phone.Start();
			string second = Phone.Register();
			UserRegistryData secondRegistry = SG2Instance.User.Data.registry;

			// FriendsSearchContents.SearchUser with the typed id: an unknown one is refused; a known one, typed as the other
			// user's screen shows it (in groups of four), gives its user.
			var search = new UserSearchAPI(new UserSearchRequest { inviteId = TypedSearch("0000000000") });
			Assert.Equal("not_found", Phone.Execute(search, "users_search").Code);
			search = new UserSearchAPI(new UserSearchRequest { inviteId = TypedSearch(FormatString.SeparateInviteIdBySpace(firstRegistry.inviteId)) });
			Assert.Null(Phone.Execute(search, "users_search"));
			Assert.Equal(firstRegistry.userId, search.Response.userId);

			// FriendRequestPopupContents.SendFriendRequest: a request already sent is refused.
			var request = new FriendRequestSendRequest { userId = search.Response.userId, needsAsync = false };
			Assert.Null(Phone.Execute(new FriendRequestSendAPI(request), "friends_requests_send"));
			Assert.Equal("already_executed", Phone.Execute(new FriendRequestSendAPI(request), "friends_requests_send").Code);

			// The first user's sync brings the request (UserAccountManager asks friends/update); FriendsRequestsScreen accepts it.
			Phone.SignIn(first);
			Assert.True(SG2Instance.User.Data.friendRequests.profiles.ContainsKey(secondRegistry.userId));
			var accept = new FriendRequestProcessRequest { userId = secondRegistry.userId, accept = true, reject = false };
			Assert.Null(Phone.Execute(new FriendRequestProcessAPI(accept), "friends_requests_process"));
			Assert.True(SG2Instance.User.Data.friends.ContainsKey(secondRegistry.userId));
			Assert.False(Has(SG2Instance.User.Data.friendRequests.profiles, secondRegistry.userId));

			// FriendsDeleteScreen: gone from both lists; deleting again is refused.
			var delete = new FriendDeleteRequest { userId = secondRegistry.userId };
			Assert.Null(Phone.Execute(new FriendDeleteAPI(delete), "friends_delete"));
			Assert.False(Has(SG2Instance.User.Data.friends, secondRegistry.userId));
			Assert.Equal("not_found", Phone.Execute(new FriendDeleteAPI(delete), "friends_delete").Code);
			Phone.SignIn(second);
			Assert.False(Has(SG2Instance.User.Data.friends, firstRegistry.userId));
		}

		// The other tab's invite row (its screen once the banner and detail are downloaded): the row's input button, the
		// other user's code typed into the popup's field (as the other user's screen shows it) and OK give the reward mail;
		// the same code sent again is refused.
		[Fact]
		public void InviteCodeTypedInTheMenuGivesTheRewardMailOnce()
		{
			QuestPlayTests.Boot();
			QuestPlayTests.Register();
			string inviteId = SG2Instance.User.Data.registry.inviteId;
			OtherMenuTests.Menu(server);
			int mails = SG2Instance.User.Data.serviceMails.Count;

			OtherMenuTests.Other("other.invite_user");
			foreach (string answer in new[] { "user_invite.invite_success", "communications_failed" })
			{
				OtherMenuTests.Press(OtherMenuTests.Shown<InviteUsersRowContents>().gameObject.transform.Find("SearchButton").gameObject);
				InviteUsersCodeInputRowContents input = OtherMenuTests.Shown<InviteUsersCodeInputRowContents>();
				OtherMenuTests.Type(input, FormatString.SeparateInviteIdBySpace(inviteId));
				OtherMenuTests.Press(input.rightButton);
				Phone.Wait(() => Phone.Message() == "popup.main." + answer);
				Assert.Equal(mails + 1, SG2Instance.User.Data.serviceMails.Count);
				Assert.False(SG2Instance.User.Data.isInviteInputAvailable);
				OtherMenuTests.Press(((SimpleMessagePopup)ScreenController.Instance.TopPopup).middleButton);
			}
		}
	}
}
