using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Gacha (job 13) as GachaSpin.SpinGacha builds and sends the spin, then shows its animation.
	[Collection("GameServer")]
	public class GachaTests
	{
		readonly GameServer.Server server;

		public GachaTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		static GachaSpin spin;

		// The menu with its screen container, and the gacha screen's GachaSpin with a blank animation screen.
		static void Scene(Transform prefabs)
		{
			QuestPlayTests.Menu().mainContainer = new GameObject("Main").transform;
			var go = new GameObject("GachaTop");
			go.SetActive(false);
			spin = go.AddComponent<GachaSpin>();
			spin.animationPrefab = Phone.Child(prefabs.gameObject, "GachaPodAnimation");
			var animation = spin.animationPrefab.AddComponent<GachaPodAnimationScreen>();
			animation.showHeader = animation.showFooter = false;
		}

		[Fact]
		public void SpinTakesTheStonesGrantsTheCharactersAndIsRefusedWhenShort()
		{
			MenuUser.Start(server, Scene);
			MasterGachaData stepUp = SG2Instance.Master.Data.gachas[3];
			Assert.Equal(10u, new UserProxy().GetDeviceCurrencyAmount());
			Assert.Equal(3u, GachaCommon.GetNextStepUpPrice(stepUp, 3));

			var log = OtherMenuTests.Log();

			spin.SpinGacha(new UserProxy(), 3, stepUp, false, false, 1, 0, false);
			MenuUser.Until(() => MenuController.Instance.Screens.Count > 0);
			Assert.IsType<GachaPodAnimationScreen>(MenuController.Instance.Screens.Peek());
			Assert.Equal(7u, new UserProxy().GetDeviceCurrencyAmount());
			Assert.Equal(4, MenuUser.Data.deck.Count);
			Assert.Contains(log, line => line.StartsWith("Countly: gacha_3.spend_coins count=1 sum=3 "));   // the price the request carried
			// The next step's price comes from the participation the spin brought back.
			Assert.Equal(5u, GachaCommon.GetNextStepUpPrice(stepUp, 3));
			Assert.Equal(1u, GachaCommon.GetStepUpRemainCount(stepUp, 3));

			// Two spins of the rare gacha cost 10: refused, nothing taken or granted, the screen told.
			bool refused = false;
			spin.OnSpinErrorDelegate = () => refused = true;
			spin.SpinGacha(new UserProxy(), 2, SG2Instance.Master.Data.gachas[2], false, false, 2, 0, false);
			MenuUser.Until(() => refused);
			Assert.Equal(7u, new UserProxy().GetDeviceCurrencyAmount());
			Assert.Equal(4, MenuUser.Data.deck.Count);
			Assert.Single(MenuController.Instance.Screens);
		}
	}
}
