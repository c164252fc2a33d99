using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using JsonFx.Json;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// A phone running the game against the server stand-in: the Entrance scene as the player builds it
	// (SG2Instance with its managers, the scene's controller with its loading and message popups).
	static class Phone
	{
		public static string DataPath;

		// A new phone, or the same one started again (its saved files kept) when dataPath is given.
		public static void Start(string dataPath = null)
		{
			Engine.Reset();
			DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Engine.SetPersistentDataPath(DataPath);
			Engine.RegisterScene("Entrance", () => {
				Player.Scenes.Managers();
				new GameObject("AgeAuthenticationManager").AddComponent<AgeAuthenticationManager>();
				var popups = new GameObject("TopPopupContainer");
				Child(popups, "Shade").AddComponent<UISprite>();
				// Prefabs are kept under an inactive root, out of the live scene.
				var prefabs = new GameObject("Prefabs");
				prefabs.SetActive(false);
				var controller = new GameObject("EntranceController").AddComponent<EntranceController>();
				controller.topPopupContainer = popups.transform;
				controller.communicationsPrefab = Popup<SimplePopup>(prefabs, "Communications").gameObject;
				SimpleMessagePopup message = Popup<SimpleMessagePopup>(prefabs, "SimpleMessage");
				message.localizedMessage = Child(message.gameObject, "Message").AddComponent<LocalizedUILabelHelper>();
				message.localizedMessage.gameObject.AddComponent<UILabel>();
				message.middleButton = Button(message.gameObject, "Middle/Background").gameObject;
				controller.simpleMessagePrefab = message.gameObject;
			});
			Engine.LoadScene("Entrance");
		}

		public static GameObject Child(GameObject parent, string path)
		{
			foreach (string name in path.Split('/'))
			{
				Transform found = parent.transform.Find(name);
				if (found == null)
				{
					found = new GameObject(name).transform;
					found.parent = parent.transform;
				}
				parent = found.gameObject;
			}
			return parent;
		}

		public static SimpleButton Button(GameObject parent, string path)
		{
			GameObject go = Child(parent, path);
			go.AddComponent<BoxCollider>();
			return go.AddComponent<SimpleButton>();
		}

		static T Popup<T>(GameObject prefabs, string name) where T : SimplePopup
		{
			GameObject go = Child(prefabs, name);
			Child(go, "Panel").AddComponent<UIPanelAlphaEx>();
			T popup = go.AddComponent<T>();
			popup.fadeInTime = popup.fadeOutTime = 0f;
			return popup;
		}

		// The message key of the popup on top ("" when none).
		public static string Message()
		{
			var popup = ScreenController.Instance.TopPopup as SimpleMessagePopup;
			return popup == null || popup.localizedMessage == null ? "" : popup.localizedMessage.I18nKey;
		}

		public static void Wait(Func<bool> done)
		{
			for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 20; Thread.Sleep(1))
				Engine.Step(1f / 30f);
			Assert.True(done());
		}

		// Runs an API as the screens do (ScreenController.ExecuteClientAPI, loading popup and all); an error
		// comes back without its dialog.
		public static APIError Execute(IClientAPI api, string context)
		{
			bool finished = false;
			APIError error = null;
			ScreenController.Instance.ExecuteClientAPI(api, context, e => {
				error = e;
				finished = true;
				return true;
			}, (e, c) => ScreenController.APIErrorDialogType.HIDE_AND_CLOSE);
			Wait(() => finished);
			return error;
		}

		// The user's data synced as the menu does it (UserAccountManager.UpdateData).
		public static bool Sync()
		{
			bool? synced = null;
			SG2Instance.UserAccount.UpdateData((success, retry) => {
				synced = success;
				return true;
			});
			Wait(() => synced != null);
			return synced.Value;
		}

		public static bool LoadUser()
		{
			bool? loaded = null;
			SG2Instance.UserAccount.LoadUser(success => loaded = success);
			Wait(() => loaded != null);
			return loaded.Value;
		}

		// A new user as the menu makes one: pre-register, keep the guest token, register with the first party;
		// the tutorial then names it.
		public static string Register(string nickName = null)
		{
			var preregister = new UserPreRegisterAPI();
			Assert.Null(Execute(preregister, "users_preregister"));
			SG2Instance.UserAccount.SetGuestAuthToken(preregister.Response.authToken);
			Assert.True(Sync());
			Assert.Equal(1u, SG2Instance.User.Data.profile.status);
			SG2Instance.User.Data.ForgetValuesUpdateTimes();
			uint party = SG2Instance.Master.Data.initialCharacterGroupGrants.Keys.First();
			Assert.Null(Execute(new UserRegisterAPI(new UserRegisterRequest { party = party }), "users_register"));
			Assert.True(Sync());
			if (nickName != null) Assert.Null(Execute(new UserNickNameAPI(new UserNickNameRequest { nickName = nickName }), "user_nickname"));
			return preregister.Response.authToken;
		}

		// Another user on this phone, loaded and synced as at a start.
		public static void SignIn(string authToken)
		{
			SG2Instance.UserAccount.SetGuestAuthToken(authToken);
			Assert.True(LoadUser());
			Assert.True(Sync());
		}
	}

	// Jobs 2, 3 and 5: a new user, log in and status sync, device, age authentication, data transfer.
	[Collection("GameServer")]
	public class AccountTests
	{
		readonly GameServer.Server server;

		public AccountTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		[Fact]
		public void NewUserPreRegistersRegistersAndTakesANickname()
		{
			Phone.Start();
			// A new phone has no token: the menu pre-registers.
			Assert.False(Phone.LoadUser());
			string token = Phone.Register();
			UserData user = SG2Instance.User.Data;
			Assert.Equal(2u, user.profile.status);
			Assert.Equal(server.Api.User(token).deck.Count, user.deck.Count);
			Assert.NotEmpty(user.deck);

			Assert.Equal("syntax_invalid", Phone.Execute(new UserNickNameAPI(new UserNickNameRequest { nickName = "" }), "user_nickname").Code);
			Assert.Null(Phone.Execute(new UserNickNameAPI(new UserNickNameRequest { nickName = "Hero" }), "user_nickname"));
			Assert.Equal("Hero", SG2Instance.User.Data.profile.nickName);
		}

		[Fact]
		public void LogInSyncsStatusAndDeviceAndKeepsTheUserOnThePhone()
		{
			Phone.Start();
			string token = Phone.Register();
			string userId = SG2Instance.User.Data.registry.userId;

			// Started again, the phone reads its user back from the encrypted file. Its new client is
			// refused once with token_invalid and sends the status again.
			Phone.Start(Phone.DataPath);
			Assert.True(Phone.LoadUser());
			Assert.Equal(userId, SG2Instance.User.Data.registry.userId);
			server.Api.User(token).score.coins += 7;
			SG2Instance.User.Data.ForgetValuesUpdateTimes();
			Assert.True(Phone.Sync());
			Assert.Equal(server.Api.User(token).score.coins, SG2Instance.User.Data.score.coins);

			// As EntranceScreen sends the device.
			UserEnvironmentData environment = SG2Instance.UserAccount.CreateEnvironmentData();
			var device = new UserDeviceUpdateAPI(new UserDeviceUpdateRequest { langCode = environment.langCode, countryCode = environment.countryCode,
				currencyCode = environment.currencyCode, deviceModel = environment.deviceModel, operatingSystem = environment.operatingSystem,
				pushToken = environment.pushToken, udId = UdidManager.UDID });
			device.User = SG2Instance.UserAccount.DataManager;
			device.UserAccount = SG2Instance.UserAccount;
			Assert.Null(Phone.Execute(device, "users_device"));
			Assert.Equal(environment.deviceModel, SG2Instance.User.Data.environment.deviceModel);
			Assert.Equal(UdidManager.UDID, server.Api.User(token).environment.udId);

			// A forced login again, as after an authorization error: the same account's status syncs and the caller goes on.
			bool? relogged = null;
			ScreenController.Instance.ForceUserLogin(true, true, success => relogged = success);
			Phone.Wait(() => relogged != null);
			Assert.True(relogged.Value);

			// A token the server does not know: the status call reports the server's error.
			SG2Instance.UserAccount.SetGuestAuthToken(Guid.NewGuid().ToString("N"));
			Assert.True(Phone.LoadUser());
			var status = new UserStatusAPI();
			Assert.True(status.Request.profile);
			APIError error = Phone.Execute(status, "users_status");
			Assert.Equal("account_invalid", error.Code);
			Assert.True(error.IsServerSide);
			Assert.Equal(401, error.Extra);
			Assert.Null(SG2Instance.User.Data.profile);
		}

		static void AgeRecord(AgeAuthenticationManager.AgeKind age, DateTime date, uint usedMoney)
		{
			var record = new AgeAuthenticationData { version = 1, age = age, authenticationDate = date, usedMoney = usedMoney };
			File.WriteAllText(AgeAuthenticationManager.Instance.GetAgeAuthenticationInfoPath(), JsonWriter.Serialize(record));
			AgeAuthenticationManager.Instance.LoadAuthData();
		}

		[Fact]
		public void AgeAuthenticationCapsTheMonthsSpendingUnderTwenty()
		{
			Phone.Start();
			Phone.Register();
			AgeAuthenticationManager age = AgeAuthenticationManager.Instance;
			Assert.True(age.IsNeedAgeAuthentication());
			age.SaveAuthData(AgeAuthenticationManager.AgeKind.FifteenOrLess);
			Assert.False(age.IsNeedAgeAuthentication());
			Assert.False(age.IsOverPurchaseLimitPrice("stone_6"));

			// 499500 yen spent this month: 120 more stays within the 500000 cap, 600 goes over it.
			AgeRecord(AgeAuthenticationManager.AgeKind.FifteenOrLess, DateTime.UtcNow, 499500);
			Assert.False(age.IsOverPurchaseLimitPrice("stone_1"));
			Assert.True(age.IsOverPurchaseLimitPrice("stone_6"));
			age.UpdateUsedMoney("stone_1");
			age.UpdateUsedMoney("stone_6");
			age.LoadAuthData();
			Assert.Equal(500220u, age.AuthenticationData.usedMoney);
			Assert.True(age.IsOverPurchaseLimitPrice("stone_1"));

			// Twenty or more has no cap, and last month's answer holds; under twenty it is asked again.
			DateTime lastMonth = DateTime.UtcNow.AddMonths(-1);
			AgeRecord(AgeAuthenticationManager.AgeKind.TwentyOrMore, lastMonth, 9000000);
			Assert.False(age.IsOverPurchaseLimitPrice("stone_6"));
			Assert.False(age.IsNeedAgeAuthentication());
			AgeRecord(AgeAuthenticationManager.AgeKind.SixteenToNineteen, lastMonth, 0);
			Assert.True(age.IsNeedAgeAuthentication());
		}

		// Data transfer prepared in the Player's Menu (the other tab's row: the password typed twice, OK; the success window
		// shows the code), then performed from the login button of a fresh phone's Entrance: a wrong password is refused,
		// the right one moves the user, which the phone then keeps.
		[Fact]
		public void DataTransferPreparedInTheMenuMovesTheUserToAFreshPhoneFromItsEntrance()
		{
			ShopTests.Menu(server);
			string token = SG2Instance.UserAccount.AuthToken;
			string userId = SG2Instance.User.Data.registry.userId;
			OtherMenuTests.Other("other.datatrans");
			DataTranserPanel panel = OtherMenuTests.Shown<DataTranserPanel>();
			foreach (string box in new[] { "Password", "ConfirmPasswordBox" }) OtherMenuTests.Type(panel.gameObject.transform.Find(box), "pass1234");
			OtherMenuTests.Press(panel.gameObject.transform.Find("Button").gameObject);
			Transform success = OtherMenuTests.Shown<DataTransferSuccessContentRow>().gameObject.transform;
			string code = success.Find("transID").GetComponent<UISysFontLabel>().Text;
			Assert.False(string.IsNullOrEmpty(code));
			Assert.Equal("pass1234", success.Find("password").GetComponent<UISysFontLabel>().Text);

			EntranceScreen entrance = OtherMenuTests.Entrance();
			ConcurrentQueue<string> log = OtherMenuTests.Log();
			OtherMenuTests.Press(entrance.loginButtonTarget.gameObject);
			Transform input = OtherMenuTests.Shown<DataTransferInputRowContent>().gameObject.transform;
			OtherMenuTests.Type(input.Find("transIDBox"), code);
			OtherMenuTests.Type(input.Find("passwordBox"), "pass0000");
			OtherMenuTests.Press(input.Find("Actions/Right").gameObject);
			Phone.Wait(() => Phone.Message() == "popup.main.datatrans.perform_error");
			Assert.Null(SG2Instance.UserAccount.AuthToken);
			OtherMenuTests.Press(((SimpleMessagePopup)ScreenController.Instance.TopPopup).middleButton);

			OtherMenuTests.Type(input.Find("passwordBox"), "\b\b\b\b1234");
			OtherMenuTests.Press(input.Find("Actions/Right").gameObject);
			Phone.Wait(() => Phone.Message() == "popup.main.datatrans.perform_finish");
			Assert.Equal(token, SG2Instance.UserAccount.AuthToken);
			Assert.Equal(userId, SG2Instance.User.Data.registry.userId);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
			Phone.Start(Application.persistentDataPath);
			Assert.True(Phone.LoadUser());
			Assert.Equal(userId, SG2Instance.User.Data.registry.userId);
		}
	}
}
