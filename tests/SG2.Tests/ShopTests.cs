using System;
using System.Collections.Concurrent;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace SG2.Tests
{
	// Shop (job 17) in the Player's Menu scene: stones bought through the store stand-in, the box expanded and stamina
	// recovered through the shop's rows.
	[Collection("GameServer")]
	public class ShopTests
	{
		readonly GameServer.Server server;

		public ShopTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// A saved user past the tutorial (its quests cleared, its nickname set, today's login bonuses seen) in the Player's
		// Menu scene, at the play mode select; arrange changes the server's copy of the user first. Gives the auth token.
		internal static string Menu(GameServer.Server server, Action<UserData> arrange = null)
		{
			return Menu(token => {
				MultiplayTests.Arrange(server, token, "Tester");
				if (arrange != null) arrange(server.Api.User(token));
			});
		}

		// The log (OtherMenuTests.Log) since the Entrance (on the way to the Menu) loaded.
		internal static ConcurrentQueue<string> Logged;

		// A new user (today's login bonuses seen) in the Player's Menu scene, at the play mode select, reached as the Player's
		// next run on its folder does: the Entrance, whose "touch to start" the finger taps. arrange is given the auth token
		// once the user is registered, before its status is read again. Gives the token.
		internal static string Menu(Action<string> arrange)
		{
			QuestPlayTests.Boot();
			string token = QuestPlayTests.Register();
			arrange(token);
			SG2Instance.User.Data.ForgetValuesUpdateTimes();
			QuestPlayTests.Status();
			Assert.Null(SG2Instance.User.UpdateData((prev, cur, now) => { cur.contLoginRewards = null; cur.cumulativeLogin = null; return true; }));
			Engine.Reset();
			Logged = OtherMenuTests.Log();
			Player.Scenes.Register();
			Engine.LoadScene("Entrance");
			var finger = new GameObject("Finger").AddComponent<Player.Finger>();
			OtherMenuTests.Shown<PlayModeSelectScreen>();
			Object.Destroy(finger.gameObject);
			return token;
		}

		// Taps the footer's (or header's) button of that name.
		internal static void Tab(string name)
		{
			FooterController footer = (FooterController)Object.FindObjectOfType(typeof(FooterController));
			OtherMenuTests.Press(footer.navigation.Find(name).gameObject);
		}

		// The shop's rows: stamina recovered (the spend popup's yes) and the box expanded, a stone each, here and on the
		// server; at full stamina the recovery is refused, and with no stone left the expansion offers the stone shop.
		[Fact]
		public void StaminaAndBoxRowsSpendAStoneEach()
		{
			string token = Menu(server, user => { user.stamina.lastUpdatedStamina = 5; user.stones.provision = 2; });
			var log = OtherMenuTests.Log();
			uint size = new UserProxy().maxCharacters;
			Tab("Shop");
			ShopMainScreen shop = OtherMenuTests.Shown<ShopMainScreen>();

			OtherMenuTests.Press(shop.Menus[1].button.gameObject);
			QuestPlayTests.Press<SpendPopup>(popup => popup.rightButton);
			MenuUser.Until(() => Phone.Message() == "popup.main.stamina_recovered");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.middleButton);
			var user = new UserProxy();
			Assert.Equal(user.maxStamina, user.Stamina);
			Assert.Equal(1u, user.GetDeviceCurrencyAmount());
			Assert.Equal(1u, server.Api.User(token).stones.provision);

			OtherMenuTests.Press(OtherMenuTests.Shown<ShopMainScreen>().Menus[2].button.gameObject);
			QuestPlayTests.Press<SpendPopup>(popup => popup.rightButton);
			MenuUser.Until(() => Phone.Message() == "popup.main.extend_characters");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.middleButton);
			Assert.Equal(size + 5, new UserProxy().maxCharacters);
			Assert.Equal(size + 5, server.Api.User(token).profile.maxCharacters);
			Assert.Equal(0u, new UserProxy().GetDeviceCurrencyAmount() + server.Api.User(token).stones.provision);

			OtherMenuTests.Press(OtherMenuTests.Shown<ShopMainScreen>().Menus[1].button.gameObject);
			MenuUser.Until(() => Phone.Message() == "popup.main.shop_stamina_recovery_limit");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.middleButton);
			OtherMenuTests.Press(OtherMenuTests.Shown<ShopMainScreen>().Menus[2].button.gameObject);
			QuestPlayTests.Press<SpendPopup>(popup => popup.rightButton);
			MenuUser.Until(() => Phone.Message() == "popup.main.shop_stones_insufficient_android");
			Assert.Equal(size + 5, server.Api.User(token).profile.maxCharacters);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// Buy stones: the stone screen's row asks the buyer's age first (kept for the next purchase); the store stand-in
		// answers unpaid and nothing is granted; paid at the test's word, the stones come.
		[Fact]
		public void BuyStonesAsksTheAgeAndIsRefusedUnpaid()
		{
			string token = Menu(server);
			var log = OtherMenuTests.Log();
			Tab("Shop");
			OtherMenuTests.Press(OtherMenuTests.Shown<ShopMainScreen>().Menus[0].button.gameObject);
			ShopStoneScreen stones = OtherMenuTests.Shown<ShopStoneScreen>();
			SimpleButton buy = Array.Find(stones.GetComponentsInChildren<SimpleButton>(), button => "stone_6".Equals(button.Data));
			OtherMenuTests.Press(buy.gameObject);
			QuestPlayTests.Press<FlexiblePopup>(popup => popup.transform.Find("TwentyOrMore").gameObject);
			OtherMenuTests.Shown<ShopStoneScreen>();   // the purchase cancelled
			Assert.True(File.Exists(AgeAuthenticationManager.Instance.GetAgeAuthenticationInfoPath()));
			Assert.Equal(10u, new UserProxy().GetDeviceCurrencyAmount());
			Assert.Equal(0u, server.Api.User(token).stones.purchase);

			GoogleIAB.TestPurchaseSucceeds = true;
			server.Api.PayNextPurchase = true;
			try
			{
				OtherMenuTests.Press(buy.gameObject);
				MenuUser.Until(() => Phone.Message() == "popup.main.stone_purchased_format.plural_android");
			}
			finally
			{
				GoogleIAB.TestPurchaseSucceeds = false;
				server.Api.PayNextPurchase = false;
			}
			Assert.Equal(16u, new UserProxy().GetDeviceCurrencyAmount());
			Assert.Equal(5u, server.Api.User(token).stones.purchase);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}
	}
}
