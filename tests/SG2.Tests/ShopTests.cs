using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// The Menu scene's controller as PurchaseManager finds it (ScreenController.Instance): the popup container and the
	// blank communications popup that ExecuteClientAPI shows while a call runs. No art.
	class ShopSceneController : ScreenController
	{
		protected override bool OnConstruct()
		{
			_instance = this;
			return base.OnConstruct();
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

		// ShopMainScreen.ExtendCharacters: the request as the screen fills it from the profile and master data.
		static ShopExpandBoxAPI ExpandBox()
		{
			MasterCommonDefinitionsData common = SG2Instance.Master.Data.commonDefinitions;
			return new ShopExpandBoxAPI(new ShopExpandBoxRequest { maxCharacters = MenuUser.Data.profile.maxCharacters,
				boxExpandAdditionalSize = common.boxExpandAdditionalSize, boxExpandPrice = common.boxExpandPrice });
		}

		[Fact]
		public void ExpandBoxAddsRoomForAStoneAndIsRefusedWithoutOne()
		{
			MenuUser.Start(server, null, user => user.stones.provision = 1);
			uint size = new UserProxy().maxCharacters;

			Assert.Null(MenuUser.Run(ExpandBox()));
			Assert.Equal(size + SG2Instance.Master.Data.commonDefinitions.boxExpandAdditionalSize, new UserProxy().maxCharacters);
			Assert.Equal(0u, new UserProxy().GetDeviceCurrencyAmount());

			Assert.Equal("stones_insufficient", MenuUser.Run(ExpandBox()).Code);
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
