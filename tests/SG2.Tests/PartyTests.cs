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

		// PartyEvolutionScreen.Evolution: the chosen evolution of the base character and the materials.
		static UserCharactersEvolveAPI Evolve(string source, uint target, string material)
		{
			return new UserCharactersEvolveAPI(new UserCharactersEvolveRequest { sourceUserCharacterId = source, targetCharacterId = target,
				materialUserCharacterIds = Ids(material) });
		}

		// PartyFormationScreen.SyncFormation: the whole formation and the shown party go up; the local copy follows only once accepted.
		[Fact]
		public void PartySetChangesLeaderAndPartyOnlyWhenTheServerAccepts()
		{
			MenuUser.Start(server);
			var before = new UserPartyProxy();
			Assert.Equal(3, before.CurrentPartyAllValid.Count);
			string gunner = MenuUser.IdOf(101), shield = MenuUser.IdOf(401);
			Assert.Equal(gunner, before.GetLeaderUserCharacterFromCurrentParty().userCharacterId);

			var party = new UserPartyData(MenuUser.Data.party);
			party[0] = shield;
			party[2] = gunner;
			party[4] = gunner;
			Assert.Null(MenuUser.Run(new UserCharactersPartySetAPI(new UserCharactersPartySetRequest { party = party, partyIndex = 1 })));
			var after = new UserPartyProxy();
			Assert.Equal(1u, after.CurrentPartyIndex);
			Assert.Equal(gunner, after.GetLeaderUserCharacterFromCurrentParty().userCharacterId);
			Assert.Equal(shield, after.GetLeaderUserCharacterFromPartyIndex(0).userCharacterId);
			Assert.Equal(2, after.GetIndexByUserCharacterIdFromPartyIndex(0, gunner));

			var refused = new UserPartyData(party);
			refused[5] = "nobody";
			APIError error = MenuUser.Run(new UserCharactersPartySetAPI(new UserCharactersPartySetRequest { party = refused, partyIndex = 0 }));
			Assert.Equal("not_found", error.Code);
			Assert.True(UserPartyProxy.IsEqual(after, new UserPartyProxy()));
			Assert.Equal(1u, MenuUser.Data.partyIndex);
		}

		// PartyFortifyScreen: the materials are used up, the target gains their experience, the coins pay for it.
		[Fact]
		public void FortifyUsesUpTheMaterialAndRaisesTheTarget()
		{
			MenuUser.Start(server);
			string gunner = MenuUser.IdOf(101), bit = MenuUser.IdOf(201);
			var target = new UserCharacterProxy(gunner, MenuUser.Data.deck, null);
			uint coins = MenuUser.Data.score.coins;

			var fortify = new UserCharactersFortifyAPI(new UserCharactersFortifyRequest { targetUserCharacterId = gunner, materialUserCharacterIds = Ids(bit) });
			Assert.Null(MenuUser.Run(fortify));
			Assert.NotNull(fortify.Response.fortifySuccessType);
			Assert.False(MenuUser.Data.deck.ContainsKey(bit));
			Assert.DoesNotContain(bit, MenuUser.Data.party);
			var raised = new UserCharacterProxy(gunner, MenuUser.Data.deck, null);
			Assert.True(raised.level > target.level || raised.experiencePoints > target.experiencePoints);
			Assert.Equal(coins - target.fortifyCoinsRequired, MenuUser.Data.score.coins);

			// The target cannot be its own material; nothing changes.
			var refused = new UserCharactersFortifyAPI(new UserCharactersFortifyRequest { targetUserCharacterId = gunner, materialUserCharacterIds = Ids(gunner) });
			Assert.Equal("material_invalid", MenuUser.Run(refused).Code);
			Assert.Null(refused.Response);
			Assert.Equal(2, MenuUser.Data.deck.Count);
		}

		// PartyEvolutionScreen.Evolution: the character becomes the evolution it chose, the material goes.
		[Fact]
		public void EvolveTurnsTheCharacterIntoItsEvolution()
		{
			MenuUser.Start(server);
			string gunner = MenuUser.IdOf(101), bit = MenuUser.IdOf(201);
			var source = new UserCharacterProxy(gunner, MenuUser.Data.deck, null);
			uint target = source.evolutions.Keys.First();
			uint coins = MenuUser.Data.score.coins;

			// Without its material the evolution is refused and the deck is left as it was.
			Assert.Equal("material_invalid", MenuUser.Run(Evolve(gunner, target, MenuUser.IdOf(401))).Code);
			Assert.Equal(3, MenuUser.Data.deck.Count);

			Assert.Null(MenuUser.Run(Evolve(gunner, target, bit)));
			var evolved = new UserCharacterProxy(gunner, MenuUser.Data.deck, null);
			Assert.Equal(102u, evolved.characterId);
			Assert.Equal("Gun master", evolved.name["en"]);
			Assert.True(MenuUser.Data.characterCollection.ContainsKey(102));
			Assert.False(MenuUser.Data.deck.ContainsKey(bit));
			Assert.Equal(coins - source.evolutions[target].coinsRequired, MenuUser.Data.score.coins);
		}

		// PartySellScreen.Sell: the characters go and their price (what the screen shows) comes in as coins.
		[Fact]
		public void SellRemovesTheCharactersAndPaysTheirPrice()
		{
			MenuUser.Start(server);
			string shield = MenuUser.IdOf(401);
			var sold = new UserCharacterProxy(shield, MenuUser.Data.deck, null);
			uint coins = MenuUser.Data.score.coins;

			// A party member is kept.
			Assert.Equal("character_protected", MenuUser.Run(new UserCharactersSellAPI(new UserCharactersSellRequest { materialUserCharacterIds = Ids(shield) })).Code);
			Assert.True(MenuUser.Data.deck.ContainsKey(shield));

			var party = new UserPartyData(MenuUser.Data.party);
			party[party.IndexOf(shield)] = "";
			Assert.Null(MenuUser.Run(new UserCharactersPartySetAPI(new UserCharactersPartySetRequest { party = party, partyIndex = 0 })));
			Assert.Null(MenuUser.Run(new UserCharactersSellAPI(new UserCharactersSellRequest { materialUserCharacterIds = Ids(shield) })));
			Assert.False(MenuUser.Data.deck.ContainsKey(shield));
			Assert.Equal(2, MenuUser.Data.deck.Count);
			Assert.True(sold.sellPrice > 0);
			Assert.Equal(coins + sold.sellPrice, MenuUser.Data.score.coins);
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
