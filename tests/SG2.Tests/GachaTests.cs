using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace SG2.Tests
{
	// Gacha (job 13) in the Player's Menu scene: a banner's spin button, the confirmation, the pod animation, the result.
	[Collection("GameServer")]
	public class GachaTests
	{
		readonly GameServer.Server server;

		public GachaTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// The gacha list's button of a single spin (or of playCount spins) of the gacha given (the rare one by default).
		static GameObject Spin(Predicate<GachaBannerButtonInfo> gachaOf = null, uint playCount = 1)
		{
			GachaSelectionScreen gacha = OtherMenuTests.Shown<GachaSelectionScreen>();
			ButtonTexture spin = null;
			MenuUser.Until(() => (spin = Array.Find(gacha.GetComponentsInChildren<ButtonTexture>(), b => b.gameObject.activeInHierarchy && b.ButtonInfo is GachaBannerButtonInfo
				&& (gachaOf ?? (info => info.GachaId == 1))((GachaBannerButtonInfo)b.ButtonInfo) && ((GachaBannerButtonInfo)b.ButtonInfo).PlayCount == playCount)) != null);
			return spin.Button.gameObject;
		}

		// The rare gacha's single spin (its first one free) through its confirmation: the pod dropped by a tap, the result's
		// grant box and, the character being new, its grant animation and detail; the result's tap opens the gacha again.
		[Fact]
		public void ABannersSpinGoesThroughItsConfirmationAndAnimationToTheResult()
		{
			string token = ShopTests.Menu(server, user => user.characterCollection.Clear());
			var log = ShopTests.Logged;
			ShopTests.Tab("Gacha");
			OtherMenuTests.Press(Spin());
			// The confirmation's title shows the rare gacha's word.
			Assert.StartsWith("word_rareGacha_L", QuestPlayTests.TopPopup<GachaConfirmPopup>().transform.Find("Title/Sprite").GetComponent<UISprite>().spriteName);
			QuestPlayTests.Press<GachaConfirmPopup>(popup => popup.doButton.gameObject);
			GachaPodAnimationScreen pod = OtherMenuTests.Shown<GachaPodAnimationScreen>();
			Assert.Equal(4, MenuUser.Data.deck.Count);
			Assert.Equal(10u, new UserProxy().GetDeviceCurrencyAmount());   // the first spin is free
			MenuUser.Until(() => pod.fullButton.OnPressDelegate != null);   // the animation started
			OtherMenuTests.Press(pod.fullButton.gameObject);

			CharacterDetailSliderScreen detail = OtherMenuTests.Shown<CharacterDetailSliderScreen>();
			Assert.Contains(MenuController.Instance.Screens, screen => screen is GachaResultScreen);   // under the new character's detail
			MenuUser.Until(() => detail.AllowBack);
			OtherMenuTests.Press(detail.backButton.gameObject);
			GachaResultScreen result = OtherMenuTests.Shown<GachaResultScreen>();
			MenuUser.Until(() => {
				result.outlineButton.OnPressDelegate(true, result.outlineButton);
				return Object.FindObjectOfType(typeof(GachaResultScreen)) == null;
			});
			OtherMenuTests.Shown<GachaSelectionScreen>();
			Assert.Equal(4, server.Api.User(token).deck.Count);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// The friend gacha (listed beside the rare one): its single spin through its banner paid in friend points, here and
		// on the server; back on the list, the next with too few points left is refused before any call.
		[Fact]
		public void TheFriendGachaSpinsForFriendPointsAndRefusesTooFew()
		{
			string token = ShopTests.Menu(server, user => user.score.friendPoints = 150);
			var log = ShopTests.Logged;
			ShopTests.Tab("Gacha");
			OtherMenuTests.Press(Spin(info => info.GachaData.IsFriendGacha));
			QuestPlayTests.Press<GachaConfirmPopup>(popup => popup.doButton.gameObject);
			GachaPodAnimationScreen pod = OtherMenuTests.Shown<GachaPodAnimationScreen>();
			foreach (UserData user in new UserData[] { server.Api.User(token), MenuUser.Data })
			{
				Assert.Equal(50u, user.score.friendPoints);
				Assert.Equal(4, user.deck.Count);
			}
			MenuUser.Until(() => pod.fullButton.OnPressDelegate != null);
			OtherMenuTests.Press(pod.fullButton.gameObject);
			GachaResultScreen result = OtherMenuTests.Shown<GachaResultScreen>();
			MenuUser.Until(() => {
				result.outlineButton.OnPressDelegate(true, result.outlineButton);
				return Object.FindObjectOfType(typeof(GachaResultScreen)) == null;
			});
			OtherMenuTests.Press(Spin(info => info.GachaData.IsFriendGacha));
			MenuUser.Until(() => Phone.Message() == "popup.main.friend_points_insufficient");
			Assert.Equal(50u, server.Api.User(token).score.friendPoints);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// The rare gacha's ten-spin with a free bonus of four: its fourteen pods all dropped by the skip, then the result.
		[Fact]
		public void ATenSpinWithItsFreeBonusDropsAllFourteenPodsToTheResult()
		{
			string token = ShopTests.Menu(server, user => user.stones.provision = 50);
			var log = ShopTests.Logged;
			SG2Instance.Master.Data.gachas[1].maxSpinTimeFreeBonus = 4;
			ShopTests.Tab("Gacha");
			OtherMenuTests.Press(Spin(playCount: 10));
			QuestPlayTests.Press<GachaConfirmPopup>(popup => popup.doButton.gameObject);
			GachaPodAnimationScreen pod = OtherMenuTests.Shown<GachaPodAnimationScreen>();
			Assert.Equal(3 + 14, server.Api.User(token).deck.Count);   // ten and the bonus four granted
			MenuUser.Until(() => pod.skipButton.OnPressDelegate != null);
			OtherMenuTests.Press(pod.skipButton.gameObject);
			OtherMenuTests.Shown<GachaResultScreen>();
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// The rare gacha's spin (its free one used) with two stones for a price of five: the insufficient screen with the
		// price and the stones had; its cancel goes back to the list, nothing spun.
		[Fact]
		public void ARareSpinWithTooFewStonesShowsTheInsufficientScreen()
		{
			string token = ShopTests.Menu(server, user => {
				user.stones.provision = 2;
				user.gachaHistory[1] = new UserGachaHistoryData { firstSpinAt = 1, lastSpinAt = 1 };
			});
			var log = ShopTests.Logged;
			ShopTests.Tab("Gacha");
			OtherMenuTests.Press(Spin());
			GachaInsufficientRowContents row = OtherMenuTests.Shown<GachaInsufficientScreen>().GetComponentInChildren<GachaInsufficientRowContents>();
			Assert.Equal(new[] { "5", "2" }, Array.ConvertAll(new[] { "Cost/Value", "Have/Value" }, path => row.transform.Find(path).GetComponent<LocalizedUILabelHelper>().I18nParameters[0]));
			OtherMenuTests.Press(row.cancelButton.gameObject);
			MenuUser.Until(() => Object.FindObjectOfType(typeof(GachaInsufficientScreen)) == null);
			OtherMenuTests.Shown<GachaSelectionScreen>();
			Assert.Equal(3, server.Api.User(token).deck.Count);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}
	}
}
