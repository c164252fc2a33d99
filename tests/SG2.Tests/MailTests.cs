using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SG2.Tests
{
	// Jobs 15 and 16 and the serial code of job 22: friend mail, service mail, serial code.
	[Collection("GameServer")]
	public class MailTests
	{
		readonly GameServer.Server server;

		public MailTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		[Fact]
		public void FriendMailIsSentReadAndRemoved()
		{
			Phone.Start();
			string first = Phone.Register("First");
			string firstId = SG2Instance.User.Data.registry.userId;
			Phone.Start();
			string second = Phone.Register("Second");
			string secondId = SG2Instance.User.Data.registry.userId;

			// FriendsMailSendScreen.SendMail: to friends only.
			var send = new FriendMailSendRequest { userId = firstId, message = "Hello" };
			Assert.Equal("not_friend", Phone.Execute(new FriendMailSendAPI(send), "friends_mails_send").Code);
			Assert.Null(Phone.Execute(new FriendRequestSendAPI(new FriendRequestSendRequest { userId = firstId }), "friends_requests_send"));
			Phone.SignIn(first);
			Assert.Null(Phone.Execute(new FriendRequestProcessAPI(new FriendRequestProcessRequest { userId = secondId, accept = true }), "friends_requests_process"));
			Phone.SignIn(second);
			Assert.Null(Phone.Execute(new FriendMailSendAPI(send), "friends_mails_send"));

			// The inbox (FriendsMailInboxScreen) lists the synced mails with their senders' profiles.
			Phone.SignIn(first);
			UserFriendMailListData inbox = SG2Instance.User.Data.friendMails;
			string mailId = inbox.mails.Keys.Single();
			Assert.Equal(secondId, inbox.mails[mailId].userId);
			Assert.Equal("Hello", inbox.mails[mailId].message);
			Assert.True(inbox.mails[mailId].IsNew);
			Assert.True(inbox.profiles[secondId].IsValid);

			// Opened (FriendsMailInboxScreen.OpenFriendMail), then removed (FriendsMailPreviewScreen.DeleteFriendMail).
			Assert.Null(Phone.Execute(new FriendMailOpenAPI(new FriendMailOpenRequest { friendMailId = mailId }), "friends_mails_open"));
			Assert.False(SG2Instance.User.Data.friendMails.mails[mailId].IsNew);
			var remove = new FriendMailRemoveRequest { friendMailId = mailId };
			Assert.Null(Phone.Execute(new FriendMailRemoveAPI(remove), "friends_mails_remove"));
			Assert.True(SG2Instance.User.Data.friendMails.mails == null || !SG2Instance.User.Data.friendMails.mails.ContainsKey(mailId));
			Assert.Equal("not_found", Phone.Execute(new FriendMailRemoveAPI(remove), "friends_mails_remove").Code);

			// The body as the send screen reads it from its preview's page (MailPreview.GetInput): a comma typed in it is kept.
			Phone.SignIn(second);
			MailPreview preview = Phone.Child(new UnityEngine.GameObject("UIRoot", typeof(UIRoot)), "MailPreview").AddComponent<MailPreview>();
			preview.webViewField = Phone.Child(preview.gameObject, "WebView").AddComponent<WebViewField>();
			bool ready = false;
			string typed = null;
			preview.UpdateInput(() => ready = true, "", 255);
			Phone.Wait(() => ready);
			preview.webViewField.TextareaValue = "a,b";
			preview.GetInput(message => typed = message);
			Phone.Wait(() => typed != null);
			Assert.Null(Phone.Execute(new FriendMailSendAPI(new FriendMailSendRequest { userId = firstId, message = typed }), "friends_mails_send"));
			Assert.Equal("a,b", server.Api.User(first).friendMails.mails.Values.Single().message);
		}

		// The inbox's own list (FriendsMailInboxScreen.AppendFriendMails) of the mails the user holds.
		class Inbox : FriendsMailInboxScreen
		{
			public List<MailData> Mails()
			{
				_mails = new List<MailData>();
				AppendFriendMails(SG2Instance.User.Data.friendMails);
				return _mails;
			}
		}

		[Fact]
		public void MailFromASenderNotYetHeldComesWithAnOpenAndIsOpened()
		{
			Phone.Start();
			Phone.Register("Second");
			string secondId = SG2Instance.User.Data.registry.userId;
			Phone.Start();
			Phone.Register("Third");
			string thirdId = SG2Instance.User.Data.registry.userId;
			Phone.Start();
			string first = Phone.Register("First");

			// Mails land in the box as friends/mails/send leaves them: one before the inbox's sync, one after it.
			UserFriendMailDataMap box = server.Api.User(first).friendMails.mails;
			box["fromsecond00"] = new UserFriendMailData { userId = secondId, message = "Hello", sentAt = 1, status = 1 };
			SG2Instance.User.Data.ForgetValuesUpdateTimes();
			Assert.True(Phone.Sync());
			var inbox = new UnityEngine.GameObject("FriendsMailInbox").AddComponent<Inbox>();
			Assert.Single(inbox.Mails());
			box["fromthird000"] = new UserFriendMailData { userId = thirdId, message = "Hi", sentAt = 2, status = 1 };

			// FriendsMailInboxScreen.OpenFriendMail: the answer brings the new mail and its sender's profile.
			Assert.Null(Phone.Execute(new FriendMailOpenAPI(new FriendMailOpenRequest { friendMailId = "fromsecond00" }), "friends_mails_open"));
			MailData third = inbox.Mails().Single(m => m.mailId == "fromthird000");
			Assert.Equal("Third", third.friendMail.nickName);
			Assert.True(third.friendMail.IsNew);
			Assert.Null(Phone.Execute(new FriendMailOpenAPI(new FriendMailOpenRequest { friendMailId = third.mailId }), "friends_mails_open"));
			Assert.All(inbox.Mails(), m => Assert.False(m.friendMail.IsNew));
		}

		static HashSet<string> MailIds()
		{
			UserServiceMailDataMap mails = SG2Instance.User.Data.serviceMails;
			return mails == null ? new HashSet<string>() : new HashSet<string>(mails.Keys);
		}

		// The serial code screen of the Player's Menu (the other tab's row, opened once its banner is downloaded): its row's
		// input button, the code typed into the input popup's field as the keyboard sends it (its validator keeps digits, up
		// to 12), then OK. Gives the key of the message the screen answers with; its OK closes it and goes back.
		static string TypedSerialCode(string typed)
		{
			if (UnityEngine.Object.FindObjectOfType(typeof(SerialCodeContent)) == null) OtherMenuTests.Other("other.serial_code");
			OtherMenuTests.Press(OtherMenuTests.Shown<SerialCodeContentRow>().gameObject.transform.Find("Button").gameObject);
			SerialCodeInputContentRow input = OtherMenuTests.Shown<SerialCodeInputContentRow>();
			OtherMenuTests.Type(input, typed);
			OtherMenuTests.Press(input.rightButton);
			SimpleMessageWithDetailPopup answer = QuestPlayTests.TopPopup<SimpleMessageWithDetailPopup>();
			string message = Phone.Message();
			OtherMenuTests.Press(answer.middleButton);
			Phone.Wait(() => ScreenController.Instance.TopPopup == null && UnityEngine.Object.FindObjectOfType(typeof(SerialCodeInputContent)) == null);
			return message;
		}

		[Fact]
		public void SerialCodeGivesAMailThatOpensOnce()
		{
			ShopTests.Menu(server);

			// SerialCodeInputContent.CheckSerialCode: a code of 12, typed as the code is handed out (in groups of four); an
			// unknown one is refused, a second input is a duplicate.
			Assert.Equal("serial_code_invalid", Phone.Execute(new UserSerialCodeAPI(new UserSerialCodeRequest { serialCode = "999999999999" }), "serial_code").Code);
			HashSet<string> before = MailIds();
			Assert.Equal("popup.main.serial_code.success", TypedSerialCode("1000  0000  0003"));
			string mailId = MailIds().Except(before).Single();
			Assert.Equal("popup.main.serial_code.duplicate", TypedSerialCode("1000  0000  0003"));
			Assert.Equal(before.Count + 1, MailIds().Count);

			// The mail opened (as the preview's receive opens it) is refused a second open.
			var open = new ServiceMailOpenRequest { uniqueMailId = mailId };
			Assert.Null(Phone.Execute(new ServiceMailOpenAPI(open), "service_mails_open"));
			Assert.Equal("already_opened", Phone.Execute(new ServiceMailOpenAPI(open), "service_mails_open").Code);
		}

		// Service mail through the Player's Menu (the friends tab's present row): a reward mail's row opens its preview with the
		// reward's popup; "later" and back close it unchanged, each unread row still showing its New mark and not its Read
		// mark; opened again, "receive" pays it (mails/open) and shows the read mail's text; its delete removes it
		// (mails/remove) back to the inbox, which goes back to the friends menu.
		[Fact]
		public void RewardMailIsReceivedReadAndDeletedThroughThePreview()
		{
			FriendTests.Menu(FriendTests.Saved(server, "Aki"));
			var log = OtherMenuTests.Log();
			ServiceMailInboxScreen inbox = FriendTests.Friends<ServiceMailInboxScreen>(3);
			SimpleButton row = null;
			MenuUser.Until(() => (row = inbox.GetComponentsInChildren<ServiceMailThumbRowContents>().Select(r => r.transform.Find("Background").GetComponent<SimpleButton>())
				.FirstOrDefault(b => ((ServiceMailData)b.Data).reward.coins > 0)) != null);
			var mail = (ServiceMailData)row.Data;
			uint coins = SG2Instance.User.Data.score.coins;
			ServiceMailRewardPopup reward = null;
			OtherMenuTests.Press(row.gameObject);
			MenuUser.Until(() => (reward = (ServiceMailRewardPopup)UnityEngine.Object.FindObjectOfType(typeof(ServiceMailRewardPopup))) != null && reward.enabled);
			OtherMenuTests.Press(reward.leftButton);
			OtherMenuTests.Press(FriendTests.Top<ServiceMailPreviewScreen>().GetComponentInChildren<ServiceMailPreview>().leftButton);
			Assert.Same(inbox, FriendTests.Top<ServiceMailInboxScreen>());
			Assert.All(inbox.GetComponentsInChildren<ServiceMailThumbRowContents>(), r => {
				bool isNew = ((ServiceMailData)r.transform.Find("Background").GetComponent<SimpleButton>().Data).serviceMail.IsNew;
				Assert.Equal(isNew, r.transform.Find("New").gameObject.activeSelf);
				Assert.Equal(!isNew, r.transform.Find("Read").gameObject.activeSelf);
			});

			OtherMenuTests.Press(row.gameObject);
			MenuUser.Until(() => (reward = (ServiceMailRewardPopup)UnityEngine.Object.FindObjectOfType(typeof(ServiceMailRewardPopup))) != null && reward.enabled);
			OtherMenuTests.Press(reward.rightButton);
			ServiceMailPreviewScreen preview = FriendTests.Top<ServiceMailPreviewScreen>();
			Assert.Equal(coins + mail.reward.coins, SG2Instance.User.Data.score.coins);
			Assert.Equal(2u, SG2Instance.User.Data.serviceMails[mail.mailId][0].status);
			Assert.StartsWith((string)mail.message + "\n\n", preview.GetComponentInChildren<ServiceMailPreview>().webViewField.Text);

			OtherMenuTests.Press(preview.GetComponentInChildren<ServiceMailPreview>().leftButton);
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.rightButton, popup => popup.localizedMessage.I18nKey == "popup.main.mail_delete_confirmation");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.middleButton, popup => popup.localizedMessage.I18nKey == "popup.main.mail_deleted");
			OtherMenuTests.Press(FriendTests.Top<ServiceMailInboxScreen>().transform.Find("Contents/TopPanel/Bar/BackButton").gameObject);
			FriendTests.Top<FriendsMainScreen>();
			Assert.False(SG2Instance.User.Data.serviceMails.ContainsKey(mail.mailId));
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}
	}
}
