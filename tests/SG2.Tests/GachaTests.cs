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

		// The rare gacha's single spin (its first one free) through its confirmation: the pod dropped by a tap, the result's
		// grant box and, the character being new, its grant animation and detail; the result's tap opens the gacha again.
		[Fact]
		public void ABannersSpinGoesThroughItsConfirmationAndAnimationToTheResult()
		{
			string token = ShopTests.Menu(server, user => user.characterCollection.Clear());
			var log = OtherMenuTests.Log();
			ShopTests.Tab("Gacha");
			GachaSelectionScreen gacha = OtherMenuTests.Shown<GachaSelectionScreen>();
			ButtonTexture spin = null;
			MenuUser.Until(() => (spin = Array.Find(gacha.GetComponentsInChildren<ButtonTexture>(), b => b.gameObject.activeInHierarchy && b.ButtonInfo is GachaBannerButtonInfo
				&& ((GachaBannerButtonInfo)b.ButtonInfo).GachaId == 1 && ((GachaBannerButtonInfo)b.ButtonInfo).PlayCount == 1)) != null);
			OtherMenuTests.Press(spin.Button.gameObject);
			ShopTests.Press<GachaConfirmPopup>(popup => popup.doButton.gameObject);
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
			var log = OtherMenuTests.Log();
			ShopTests.Tab("Gacha");
			GachaSelectionScreen gacha = OtherMenuTests.Shown<GachaSelectionScreen>();
			Func<GameObject> spin = () => {
				ButtonTexture found = null;
				MenuUser.Until(() => (found = Array.Find(gacha.GetComponentsInChildren<ButtonTexture>(), b => b.gameObject.activeInHierarchy && b.ButtonInfo is GachaBannerButtonInfo
					&& ((GachaBannerButtonInfo)b.ButtonInfo).GachaData.IsFriendGacha && ((GachaBannerButtonInfo)b.ButtonInfo).PlayCount == 1)) != null);
				return found.Button.gameObject;
			};
			OtherMenuTests.Press(spin());
			ShopTests.Press<GachaConfirmPopup>(popup => popup.doButton.gameObject);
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
			gacha = OtherMenuTests.Shown<GachaSelectionScreen>();
			OtherMenuTests.Press(spin());
			MenuUser.Until(() => Phone.Message() == "popup.main.friend_points_insufficient");
			Assert.Equal(50u, server.Api.User(token).score.friendPoints);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}
	}
}
