using System;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Shop (job 17): stones bought through PurchaseManager, the box expanded and stamina recovered as ShopMainScreen asks.
	[Collection("GameServer")]
	public class ShopTests
	{
		readonly GameServer.Server server;

		public ShopTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// The menu as PurchaseManager and the shop's screen find it (ScreenController.Instance), with its header, the
		// message popups and the box expansion's spend popup, blank but for the parts they set; the billing and age
		// managers. No art.
		static void Scene(Transform prefabs)
		{
			MenuController menu = QuestPlayTests.Menu(prefabs);
			menu.headerPrefab = Player.Scenes.HeaderPrefab(prefabs);
			menu.simpleMessagePrefab = Player.Scenes.MessagePopup<SimpleMessagePopup>(prefabs, "SimpleMessage").gameObject;
			menu.simpleMessageWithDetailPrefab = Player.Scenes.DetailPopup(prefabs);
			GameObject spend = Player.Scenes.MessagePopup<SpendPopup>(prefabs, "ExtendCharacter").gameObject;
			foreach (string label in new[] { "Title/Label", "Cost/Value", "Have/Value", "Character/Value" })
				Phone.Child(spend, label).AddComponent<UILabel>();
			Phone.Child(spend, "Description").AddComponent<UISysFontLabel>();
			foreach (string icon in new[] { "Cost/Icon", "Cost/Ticket", "Have/Icon", "Have/Ticket" })
				Phone.Child(spend, icon);
			menu.extendCharacterPopupPrefab = spend;
			new GameObject("IABManager", typeof(IABManager));
			new GameObject("AgeAuthenticationManager", typeof(AgeAuthenticationManager));
		}

		// Presses a button of the popup on top once it is a T.
		static void Press<T>(Func<T, GameObject> button) where T : SimpleMessagePopup
		{
			T popup = null;
			MenuUser.Until(() => (popup = ScreenController.Instance.TopPopup as T) != null);
			SimpleButton simple = button(popup).GetComponentInChildren<SimpleButton>();
			simple.OnPressDelegate(false, simple);
		}

		// ShopStonePurchaseScreen.StartPurchaseForAndroid: billing set up, then PurchaseManager.Purchase; gives (success, cancelled).
		static bool[] Buy(string productId)
		{
			bool[] result = null;
			string userId = MenuUser.Data.registry.userId;
			IABManager.Instance.SetSucceededEventHandler(() =>
				SG2Instance.Purchase.Purchase(userId, productId, (id, success, cancelled, error) => result = new[] { success, cancelled }));
			IABManager.Instance.Init();
			MenuUser.Until(() => result != null);
			return result;
		}

		[Fact]
		public void StonePurchaseGrantsNothingUnpaidAndItsStonesOncePaid()
		{
			MenuUser.Start(server, Scene);
			Assert.Contains("stone_6", SG2Instance.Purchase.RequestProducts(false));
			Assert.Equal(10u, new UserProxy().GetDeviceCurrencyAmount());

			// The store stand-in answers "not paid": the purchase ends cancelled, no stone here or on the server.
			Assert.Equal(new[] { false, true }, Buy("stone_6"));
			Assert.Equal(10u, new UserProxy().GetDeviceCurrencyAmount());
			Assert.Equal(0u, server.Api.User(MenuUser.AuthToken).stones.purchase);

			GoogleIAB.TestPurchaseSucceeds = true;
			server.Api.PayNextPurchase = true;
			try
			{
				Assert.Equal(new[] { true, false }, Buy("stone_6"));
			}
			finally
			{
				GoogleIAB.TestPurchaseSucceeds = false;
				server.Api.PayNextPurchase = false;
			}
			var user = new UserProxy();
			Assert.Equal(5u, user.purchase);
			Assert.Equal(16u, user.GetDeviceCurrencyAmount());
		}

		// The shop's main screen and its box expansion row, without the list (its prefab is not built here): its Update
		// walks the list's rows, and does not run, as the row's press disables the screen until its popups are answered.
		class ShopScreen : ShopMainScreen
		{
			public void ExpandBox()
			{
				OnExtendCharactersPressed(null);
			}
		}

		[Fact]
		public void ExpandBoxAddsRoomForAStoneAndOffersTheStoneShopWithoutOne()
		{
			MenuUser.Start(server, Scene, user => user.stones.provision = 1);
			uint size = new UserProxy().maxCharacters;
			ShopScreen shop = new GameObject("ShopMain").AddComponent<ShopScreen>();
			var log = OtherMenuTests.Log();

			// The stones updated, then the spend popup, whose "yes" sends the expansion.
			shop.ExpandBox();
			Press<SpendPopup>(popup => popup.rightButton);
			MenuUser.Until(() => Phone.Message() == "popup.main.extend_characters");
			// The size and price the request carried, as the game reports them (the server stand-in takes its own).
			Assert.Contains(log, line => line.StartsWith("Countly: spend.coins count=1 sum=" + SG2Instance.Master.Data.commonDefinitions.boxExpandPrice + " ")
				&& line.Contains("target=max_" + size));
			Assert.Equal(size + SG2Instance.Master.Data.commonDefinitions.boxExpandAdditionalSize, new UserProxy().maxCharacters);
			Assert.Equal(0u, new UserProxy().GetDeviceCurrencyAmount());
			Press<SimpleMessagePopup>(popup => popup.middleButton);

			// No stone left: "yes" offers the stone shop and sends nothing.
			shop.ExpandBox();
			Press<SpendPopup>(popup => popup.rightButton);
			MenuUser.Until(() => ScreenController.Instance.TopPopup is SimpleMessageWithDetailPopup);
			Assert.Equal("popup.main.shop_stones_insufficient_android", Phone.Message());
			Assert.Equal(size + 5, new UserProxy().maxCharacters);
			Assert.Equal(size + 5, server.Api.User(MenuUser.AuthToken).profile.maxCharacters);
		}

		// ShopMainScreen.RecoverStamina(false): offered while stamina is below the maximum (ConfirmRecoveryStamina).
		[Fact]
		public void StaminaRecoveryRefillsForAStoneAndIsRefusedWhenFull()
		{
			MenuUser.Start(server, null, user => user.stamina.lastUpdatedStamina = 5);
			var before = new UserProxy();
			Assert.True(before.Stamina < before.maxStamina);

			Assert.Null(MenuUser.Run(new ShopStaminaAPI(new ShopStaminaRequest { useTickets = false })));
			var after = new UserProxy();
			Assert.Equal(after.maxStamina, after.Stamina);
			Assert.Equal(10u - SG2Instance.Master.Data.commonDefinitions.recoverStaminaPrice, after.GetDeviceCurrencyAmount());

			Assert.Equal("stamina_limit", MenuUser.Run(new ShopStaminaAPI(new ShopStaminaRequest { useTickets = false })).Code);
			Assert.Equal(after.GetDeviceCurrencyAmount(), new UserProxy().GetDeviceCurrencyAmount());
		}
	}
}
