using System.Linq;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Job 14: search, friend requests sent and answered, the list, delete, invite code.
	[Collection("GameServer")]
	public class FriendTests
	{
		readonly GameServer.Server server;

		public FriendTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// A user past the tutorial (named, both tutorial quests cleared) on a phone of its own: its data folder.
		internal static string Saved(GameServer.Server server, string nickName)
		{
			string dataPath = QuestPlayTests.Boot();
			MultiplayTests.Arrange(server, QuestPlayTests.Register(), nickName);
			return dataPath;
		}

		// The phone started again into the Player's Menu scene on a later day (its saved data all fetched again; today's
		// login bonus already seen).
		internal static void Menu(string dataPath)
		{
			QuestPlayTests.Boot(dataPath);
			Player.Scenes.Register();
			SG2Instance.User.UpdateData((prev, cur, now) => {
				cur.ForgetValuesUpdateTimes();
				cur.contLoginRewards = null;
				cur.cumulativeLogin = null;
				return true;
			}, true);
			Engine.LoadScene("Menu");
		}

		// The friends tab from the footer once the menu is up, then the row given of its menu: the screen it opens.
		internal static T Friends<T>(int row) where T : SimpleScreen
		{
			Top<PlayModeSelectScreen>();
			ShopTests.Tab("Friends");
			OtherMenuTests.Press(Top<FriendsMainScreen>().Menus[row].button.gameObject);
			return Top<T>();
		}

		// The screen on top, once it takes taps.
		internal static T Top<T>() where T : SimpleScreen
		{
			T top = null;
			MenuUser.Until(() => ScreenController.Instance != null && ScreenController.Instance.Screens.Count > 0
				&& (top = ScreenController.Instance.Screens.Peek() as T) != null && top.enabled);
			return top;
		}

		static void Back(SimpleScreen screen)
		{
			OtherMenuTests.Press(screen.transform.Find("Contents/TopPanel/Bar/BackButton").gameObject);
		}

		// The names on the screen's friend rows, once it shows as many as expected (they are built a frame at a time).
		static string[] Rows(SimpleScreen screen, int count)
		{
			FriendThumbRowContents[] rows = null;
			MenuUser.Until(() => (rows = screen.GetComponentsInChildren<FriendThumbRowContents>()).Length == count);
			return rows.Select(row => row.transform.Find("UserData/RankAndName/NickName").GetComponent<UISysFontLabel>().Text).ToArray();
		}

		// Jobs of the friends tab through the Player's Menu: the search window takes the other user's id typed as shown (in
		// groups of four) and its result's yes sends the request; the other user accepts it on the requests screen's
		// popup; the friend is then in the list, and delete takes them out.
		[Fact]
		public void FriendIsFoundAskedAcceptedListedAndDeleted()
		{
			string first = Saved(server, "Aki");
			UserRegistryData firstRegistry = SG2Instance.User.Data.registry;
			Menu(Saved(server, "Ben"));
			var log = OtherMenuTests.Log();
			FriendsSearchContents search = Friends<FriendsSearchContents>(4);
			UIFormattedSysInput field = search.GetComponentInChildren<UIFormattedSysInput>();
			foreach (char c in FormatString.SeparateInviteIdBySpace(firstRegistry.inviteId)) field.SendMessage("OnInput", c.ToString());
			OtherMenuTests.Press(search.GetComponentInChildren<FriendsSearchWindowContents>().transform.Find("Actions/Right").gameObject);
			QuestPlayTests.Press<FriendRequestPopupContents>(popup => popup.rightButton, popup => popup.transform.Find("Helper/Profile/Name").GetComponent<UILabel>().text == "Aki");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.middleButton, popup => popup.localizedMessage.I18nKey == "popup.main.friend_request_sent");
			string second = SG2Instance.User.Data.registry.userId;
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));

			Menu(first);
			log = OtherMenuTests.Log();
			FriendsRequestsScreen requests = Friends<FriendsRequestsScreen>(1);
			Assert.Equal(new[] { "Ben" }, Rows(requests, 1));
			OtherMenuTests.Press(requests.GetComponentInChildren<FriendThumbRowContents>().transform.Find("Background").gameObject);
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.rightButton, popup => popup.localizedMessage.I18nKey == "popup.main.friend_request_accept_confirmation");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.middleButton, popup => popup.localizedMessage.I18nKey == "popup.main.friend_request_accepted");
			Back(Top<FriendsRequestsScreen>());
			OtherMenuTests.Press(Top<FriendsMainScreen>().Menus[0].button.gameObject);
			Assert.Equal(new[] { "Ben" }, Rows(Top<FriendsListScreen>(), 1));
			Back(Top<FriendsListScreen>());
			OtherMenuTests.Press(Top<FriendsMainScreen>().Menus[2].button.gameObject);
			FriendsDeleteScreen delete = Top<FriendsDeleteScreen>();
			Rows(delete, 1);
			OtherMenuTests.Press(delete.GetComponentInChildren<FriendThumbRowContents>().transform.Find("Background").gameObject);
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.rightButton, popup => popup.localizedMessage.I18nKey == "popup.main.friend_delete_confirmation");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.middleButton, popup => popup.localizedMessage.I18nKey == "popup.main.friend_deleted");
			Top<FriendsDeleteScreen>();
			Assert.True(SG2Instance.User.Data.friends == null || !SG2Instance.User.Data.friends.ContainsKey(second));
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// The other tab's invite row (its screen once the banner and detail are downloaded): the row's input button, the
		// other user's code typed into the popup's field (as the other user's screen shows it) and OK give the reward mail;
		// back on the invite screen its input button is hidden, and the same code sent again is refused.
		[Fact]
		public void InviteCodeTypedInTheMenuGivesTheRewardMailOnce()
		{
			QuestPlayTests.Boot();
			QuestPlayTests.Register();
			string inviteId = SG2Instance.User.Data.registry.inviteId;
			ShopTests.Menu(server);
			int mails = SG2Instance.User.Data.serviceMails.Count;

			OtherMenuTests.Other("other.invite_user");
			OtherMenuTests.Press(OtherMenuTests.Shown<InviteUsersRowContents>().gameObject.transform.Find("SearchButton").gameObject);
			InviteUsersCodeInputRowContents input = OtherMenuTests.Shown<InviteUsersCodeInputRowContents>();
			OtherMenuTests.Type(input, FormatString.SeparateInviteIdBySpace(inviteId));
			OtherMenuTests.Press(input.rightButton);
			Phone.Wait(() => Phone.Message() == "popup.main.user_invite.invite_success");
			OtherMenuTests.Press(((SimpleMessagePopup)ScreenController.Instance.TopPopup).middleButton);
			Top<InviteUsersContent>();
			Assert.False(OtherMenuTests.Shown<InviteUsersRowContents>().gameObject.transform.Find("SearchButton").gameObject.activeSelf);
			Assert.Equal("already_executed", Phone.Execute(new UserInviteAPI(new UserInviteRequest { inviteId = inviteId }), "invite_input").Code);
			Assert.Equal(mails + 1, SG2Instance.User.Data.serviceMails.Count);
			Assert.False(SG2Instance.User.Data.isInviteInputAvailable);
		}
	}
}
