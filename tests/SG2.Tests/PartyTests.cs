using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// The Menu scene's managers as the party, gacha, shop and hunt screens find them, with a user registered and
	// loaded through the game's own API classes. Calls run as the screens start them, stepping the engine.
	static class MenuUser
	{
		public static string AuthToken { get { return SG2Instance.UserAccount.AuthToken; } }

		public static UserData Data { get { return SG2Instance.User.Data; } }

		// scene adds the scene's other objects; arrange changes the server's copy of the user before the first status.
		public static void Start(GameServer.Server server, Action<Transform> scene = null, Action<UserData> arrange = null)
		{
			Engine.Reset();
			Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
			Engine.RegisterScene("Menu", () => {
				var go = new GameObject("SG2Instance", typeof(SG2Instance), typeof(SG2Client), typeof(ClientResourceManager),
					typeof(PurchaseManager), typeof(UserHelperHistoryManager));
				go.GetComponent<SG2Client>().authHeaderName = server.AuthHeader;
				if (scene != null)
				{
					var prefabs = new GameObject("Prefabs");
					prefabs.SetActive(false);
					scene(prefabs.transform);
				}
			});
			Engine.LoadScene("Menu");
			Engine.Step(1f / 30f);
			Assert.Null(Run(new UserPreRegisterAPI()));
			Assert.Null(Run(new UserRegisterAPI(new UserRegisterRequest { party = 1 })));
			if (arrange != null) arrange(server.Api.User(AuthToken));
			// As UserAccountManager.UpdateData: status again while the local data asks for more.
			for (var status = new UserStatusAPI(); status.Request.IsValid; status = new UserStatusAPI())
				Assert.Null(Run(status));
		}

		public static APIError Run(IClientAPI api)
		{
			bool done = false;
			APIError error = null;
			api.Execute(e => { error = e; done = true; });
			Until(() => done);
			return error;
		}

		public static void Until(Func<bool> done)
		{
			for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(1))
			{
				Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
				Engine.Step(1f / 30f);
			}
		}

		public static string IdOf(uint characterId) { return Data.deck.First(c => c.Value.characterId == characterId).Key; }
	}

	// Party jobs (8 to 12) as their screens call them.
	[Collection("GameServer")]
	public class PartyTests
	{
		readonly GameServer.Server server;

		public PartyTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		static List<string> Ids(params string[] ids) { return new List<string>(ids); }

		// The exceptions given less the game's own one that each load of the formation logs: a NullReferenceException in
		// PartyBaseScreen.LoadCharacters, which reads the sort button it never sets.
		internal static string[] Others(IEnumerable<string> exceptions)
		{
			return exceptions.Where(e => !System.Text.RegularExpressions.Regex.IsMatch(e, "^NullReferenceException: [^\n]*\n +at PartyBaseScreen\\.LoadCharacters\\(\\)")).ToArray();
		}

		// The Player's Menu scene for a saved user past the tutorial (ShopTests.Menu; arrange changes the server's copy first),
		// then the footer's party button, then the party menu's row of that title; its screen once shown.
		internal static T Open<T>(GameServer.Server server, string row, Action<UserData> arrange = null) where T : PartyBaseScreen
		{
			ShopTests.Menu(server, arrange);
			Tap(MenuController.Instance.Footer.PartyButton);
			PartyMainScreen party = null;
			MenuUser.Until(() => (party = (PartyMainScreen)UnityEngine.Object.FindObjectOfType(typeof(PartyMainScreen))) != null && party.enabled && party.Menus != null);
			Tap(party.Menus.First(m => m.titleI18nKey == row).button);
			return Shown<T>(null);
		}

		// The party screen of type T (other than the one given) once it takes touches, its deck's thumbs loaded.
		internal static T Shown<T>(T other) where T : PartyBaseScreen
		{
			T screen = null;
			MenuUser.Until(() => (screen = (T)UnityEngine.Object.FindObjectOfType(typeof(T))) != null && screen != other && screen.enabled
				&& (screen.DeckBox == null || screen.DeckBox.sortButton.enabled));
			return screen;
		}

		// A finger's tap: down, then up.
		internal static void Tap(SimpleButton button)
		{
			button.gameObject.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			button.gameObject.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		}

		// The thumb of the character asked for, once the grid has loaded it.
		internal static CharacterThumb Thumb(Component parent, Func<UserCharacterProxy, bool> which)
		{
			CharacterThumb found = null;
			MenuUser.Until(() => (found = parent.GetComponentsInChildren<CharacterThumb>().FirstOrDefault(thumb => thumb.Proxy != null && which(thumb.Proxy))) != null);
			return found;
		}

		// Taps the right button ("yes") of the confirmation, then waits for done.
		static void Yes(Func<bool> done)
		{
			Tap(QuestPlayTests.TopPopup<SimpleMessageWithDetailPopup>().rightButton.GetComponentInChildren<SimpleButton>());
			MenuUser.Until(done);
		}

		// The character taken out of every party.
		static void Out(UserData user, uint characterId)
		{
			string id = user.deck.First(c => c.Value.characterId == characterId).Key;
			for (int i = 0; i < user.party.Count; i++) if (user.party[i] == id) user.party[i] = "";
		}

		// The formation: each slot has its thumb (the shield's abilities' icons made on the way); the bit's slot tapped, the
		// shield picked on the list swaps with it; the back sends the party (characters/party/set) and the server's and the
		// client's parties agree. No exception is logged but the game's own one of each formation load (Others).
		[Fact]
		public void FormationSwapsTwoSlotsThroughItsListAndItsBackSendsTheParty()
		{
			PartyFormationScreen formation = Open<PartyFormationScreen>(server, "party.formation");
			for (int i = 0; i < UserPartyData.SIZE; i++) Assert.NotNull(formation.partyCharacters.Find("Grid/Party0/Slot" + i + "/Character"));
			string bit = MenuUser.IdOf(201), shield = MenuUser.IdOf(401);
			int slot = MenuUser.Data.party.IndexOf(bit), other = MenuUser.Data.party.IndexOf(shield);
			Func<CharacterThumb> slotThumb = () => formation.partyCharacters.Find("Grid/Party0/Slot" + slot + "/Character").GetComponent<CharacterThumb>();
			Tap(slotThumb().button);
			PartyFormationListScreen list = Shown<PartyFormationListScreen>(null);
			// The sort popup's acquisition-date sorter labels the shield's thumb with the day it was obtained.
			Tap(list.DeckBox.sortButton);
			SortMenuPopup sort = QuestPlayTests.TopPopup<SortMenuPopup>();
			Tap(sort.GetComponentsInChildren<SortButton>()[7].button);
			Tap(sort.doneButtonPrefab);
			CharacterThumb dated = null;
			MenuUser.Until(() => (dated = Thumb(list.DeckBox, c => c.userCharacterId == shield)).localizedLevel.I18nKey == "menu.character_thumb.createdAt.format");
			Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(MenuUser.Data.deck[shield].createdAt).LocalDateTime.ToString("yyyy/MM/dd"), dated.localizedLevel.I18nParameters[0]);
			Tap(Thumb(list.DeckBox, c => c.userCharacterId == shield).button);
			MenuUser.Until(() => formation.enabled && slotThumb().Id == shield);
			Tap(formation.backButton);
			UserData user = server.Api.User(MenuUser.AuthToken);
			MenuUser.Until(() => user.party[slot] == shield && MenuUser.Data.party[slot] == shield);
			Assert.Equal(bit, user.party[other]);
			Assert.Equal(user.party, MenuUser.Data.party);
			Assert.Empty(Others(MultiplayTests.Exceptions(ShopTests.Logged)));
		}

		// Evolution: the gunner at its maximum level tapped, its material (the bit, out of the parties) chosen with it, execute
		// and "yes": both sides hold the gun master, the bit gone, its price paid; the fortify animation shows it, to the
		// evolved character's detail and its banner.
		[Fact]
		public void EvolutionEvolvesTheTappedCharacterWithItsMaterial()
		{
			PartyEvolutionScreen evolution = Open<PartyEvolutionScreen>(server, "party.evolution", user => {
				user.deck.Values.First(c => c.characterId == 101).level = 5;
				Out(user, 201);
			});
			string gunner = MenuUser.IdOf(101), bit = MenuUser.IdOf(201);
			uint coins = MenuUser.Data.score.coins;
			Tap(Thumb(evolution.DeckBox, c => c.characterId == 101).button);
			Tap(evolution.executeButton);
			Yes(() => UnityEngine.Object.FindObjectOfType(typeof(PartyFortifyAnimationScreen)) != null);
			foreach (UserData user in new UserData[] { server.Api.User(MenuUser.AuthToken), MenuUser.Data })
			{
				Assert.Equal(102u, user.deck[gunner].characterId);
				Assert.False(user.deck.ContainsKey(bit));
				Assert.Equal(coins - 100, user.score.coins);
			}
			// The animation ends on the evolved character's detail and its limit break banner.
			MenuUser.Until(() => UnityEngine.Object.FindObjectOfType(typeof(CharacterLevelUpBanner)) != null);
			Assert.DoesNotContain(ShopTests.Logged, line => line.Contains("Exception: "));
		}

		// Sell: the shield (out of the parties) tapped, execute and "yes": it goes on both sides and its price comes in; the
		// result's OK opens the screen again without it.
		[Fact]
		public void SellSellsTheTappedCharacterForItsPrice()
		{
			PartySellScreen sell = Open<PartySellScreen>(server, "party.sell", user => Out(user, 401));
			string shield = MenuUser.IdOf(401);
			uint coins = MenuUser.Data.score.coins, price = new UserCharacterProxy(shield, MenuUser.Data.deck, null).sellPrice;
			Tap(Thumb(sell.DeckBox, c => c.userCharacterId == shield).button);
			Tap(sell.executeButton);
			Yes(() => Phone.Message() == "popup.main.party_sell");
			foreach (UserData user in new UserData[] { server.Api.User(MenuUser.AuthToken), MenuUser.Data })
			{
				Assert.False(user.deck.ContainsKey(shield));
				Assert.Equal(coins + price, user.score.coins);
			}
			Tap(((SimpleMessagePopup)ScreenController.Instance.TopPopup).middleButton.GetComponentInChildren<SimpleButton>());
			Assert.Equal(2, Shown(sell).DeckBox.CharacterProxies.Count);
			Assert.DoesNotContain(ShopTests.Logged, line => line.Contains("Exception: "));
		}

		// PartyFortifyScreen: the materials are used up, the target gains their experience, the coins pay for it; above
		// level 1, as the screen's price and gauge (PartyFortifyCharacter) reckon them at each one's level.
		[Fact]
		public void FortifyUsesUpTheMaterialAndRaisesTheTarget()
		{
			MenuUser.Start(server, arrange: user => {
				user.deck.Values.First(c => c.characterId == 101).level = 3;
				user.deck.Values.First(c => c.characterId == 201).level = 3;
			});
			string gunner = MenuUser.IdOf(101), bit = MenuUser.IdOf(201);
			var target = new UserCharacterProxy(gunner, MenuUser.Data.deck, null);
			var gauge = new PartyFortifyCharacter { Proxy = target };
			gauge.AddExperiencePoints(new UserCharacterProxy(bit, MenuUser.Data.deck, null));
			uint coins = MenuUser.Data.score.coins;

			var fortify = new UserCharactersFortifyAPI(new UserCharactersFortifyRequest { targetUserCharacterId = gunner, materialUserCharacterIds = Ids(bit) });
			Assert.Null(MenuUser.Run(fortify));
			Assert.NotNull(fortify.Response.fortifySuccessType);
			Assert.False(MenuUser.Data.deck.ContainsKey(bit));
			Assert.DoesNotContain(bit, MenuUser.Data.party);
			var raised = new UserCharacterProxy(gunner, MenuUser.Data.deck, null);
			Assert.Equal(gauge.Level, raised.level);
			Assert.Equal(gauge.ExperiencePoints, raised.experiencePoints);
			Assert.Equal(coins - target.fortifyCoinsRequired, MenuUser.Data.score.coins);

			// The target cannot be its own material; nothing changes.
			var refused = new UserCharactersFortifyAPI(new UserCharactersFortifyRequest { targetUserCharacterId = gunner, materialUserCharacterIds = Ids(gunner) });
			Assert.Equal("material_invalid", MenuUser.Run(refused).Code);
			Assert.Null(refused.Response);
			Assert.Equal(2, MenuUser.Data.deck.Count);
		}

		// CharacterDetailSliderScreen.SendUserCharacterFavoriteSet: each edited flag is set; an unknown id changes nothing.
		[Fact]
		public void FavouriteSetMarksEachEditedCharacter()
		{
			MenuUser.Start(server);
			string bit = MenuUser.IdOf(201), shield = MenuUser.IdOf(401);
			var favorites = new UserCharactersFavoriteDataMap();
			favorites.Add(bit, true);
			favorites.Add(shield, false);
			Assert.Null(MenuUser.Run(new UserCharactersFavoriteSetAPI(new UserCharactersFavoriteSetRequest { userCharactersFavorites = favorites })));
			Assert.True(new UserCharacterProxy(bit, MenuUser.Data.deck, null).isFavorite);
			Assert.False(new UserCharacterProxy(shield, MenuUser.Data.deck, null).isFavorite);

			var unknown = new UserCharactersFavoriteDataMap();
			unknown.Add("nobody", true);
			var refused = new UserCharactersFavoriteSetAPI(new UserCharactersFavoriteSetRequest { userCharactersFavorites = unknown });
			Assert.Equal("not_found", MenuUser.Run(refused).Code);
			Assert.True(MenuUser.Data.deck[bit].isFavorite);
		}
	}
}
