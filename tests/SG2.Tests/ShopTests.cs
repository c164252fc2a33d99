using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// The Menu scene's controller as PurchaseManager and the shop's screen find it (ScreenController.Instance): the popup
	// container, the blank communications popup that ExecuteClientAPI shows while a call runs and the message popups. No art.
	class ShopSceneController : ScreenController
	{
		protected override bool OnConstruct()
		{
			_instance = this;
			return base.OnConstruct();
		}

		static T Message<T>(Transform prefabs, string name) where T : SimpleMessagePopup
		{
			var message = Phone.Child(prefabs.gameObject, name).AddComponent<T>();
			message.fadeInTime = message.fadeOutTime = 0f;
			Phone.Child(message.gameObject, "Panel").AddComponent<UIPanelAlphaEx>();
			message.localizedMessage = Phone.Child(message.gameObject, "Message").AddComponent<LocalizedUILabelHelper>();
			message.middleButton = Phone.Button(message.gameObject, "Middle/Background").gameObject;
			return message;
		}

		public static void Build(Transform prefabs)
		{
			var controller = new GameObject("Menu").AddComponent<ShopSceneController>();
			controller.topPopupContainer = new GameObject("TopPopup").transform;
			controller.topPopupContainer.parent = controller.gameObject.transform;
			new GameObject("Shade", typeof(UISprite)).transform.parent = controller.topPopupContainer;
			var popup = new GameObject("Communications", typeof(SimplePopup)).GetComponent<SimplePopup>();
			popup.gameObject.transform.parent = prefabs;
			popup.fadeInTime = popup.fadeOutTime = 0f;
			new GameObject("Panel", typeof(UIPanelAlphaEx)).transform.parent = popup.gameObject.transform;
			controller.communicationsPrefab = popup.gameObject;
			controller.simpleMessagePrefab = Message<SimpleMessagePopup>(prefabs, "SimpleMessage").gameObject;
			var detail = Message<SimpleMessageWithDetailPopup>(prefabs, "SimpleMessageWithDetail");
			detail.localizedDetail = Phone.Child(detail.gameObject, "Detail").AddComponent<LocalizedUILabelHelper>();
			controller.simpleMessageWithDetailPrefab = detail.gameObject;
			new GameObject("IABManager", typeof(IABManager));
			new GameObject("AgeAuthenticationManager", typeof(AgeAuthenticationManager));
		}
	}

	// Shop (job 17): stones bought through PurchaseManager, the box expanded and stamina recovered as ShopMainScreen asks.
	[Collection("GameServer")]
	public class ShopTests
	{
		readonly GameServer.Server server;

		public ShopTests(GameServerFixture fixture)
		{
			server = fixture.Server;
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
			MenuUser.Start(server, ShopSceneController.Build);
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

		// The shop's main screen, kept inactive (its list prefab is not built here); its box expansion (ExtendCharacters)
		// runs as the spend popup's "yes" starts it.
		class ShopScreen : ShopMainScreen
		{
			public void ExpandBox()
			{
				ExtendCharacters(false).MoveNext();
			}
		}

		[Fact]
		public void ExpandBoxAddsRoomForAStoneAndIsRefusedWithoutOne()
		{
			MenuUser.Start(server, ShopSceneController.Build, user => user.stones.provision = 1);
			uint size = new UserProxy().maxCharacters;
			var go = new GameObject("ShopMain");
			go.SetActive(false);
			ShopScreen shop = go.AddComponent<ShopScreen>();
			var log = new List<string>();
			Application.RegisterLogCallback((text, stackTrace, type) => log.Add(text));

			shop.ExpandBox();
			MenuUser.Until(() => Phone.Message() == "popup.main.extend_characters");
			// The size and price the request carried, as the game reports them (the server stand-in takes its own).
			Assert.Contains(log, line => line.StartsWith("Countly: spend.coins count=1 sum=" + SG2Instance.Master.Data.commonDefinitions.boxExpandPrice + " ")
				&& line.Contains("target=max_" + size));
			Assert.Equal(size + SG2Instance.Master.Data.commonDefinitions.boxExpandAdditionalSize, new UserProxy().maxCharacters);
			Assert.Equal(0u, new UserProxy().GetDeviceCurrencyAmount());

			shop.ExpandBox();
			MenuUser.Until(() => ScreenController.Instance.TopPopup is SimpleMessageWithDetailPopup);
			Assert.Equal("popup.main.communications_failed", Phone.Message());
			Assert.Equal(size + 5, new UserProxy().maxCharacters);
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
