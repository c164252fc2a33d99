using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SG2.Tests
{
	// Job 12: the catalogue with a character's detail and the sorting of character lists (PartyTests sends the favourites).
	[Collection("GameServer")]
	public class CatalogueTests
	{
		readonly GameServer.Server server;

		public CatalogueTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// Four characters of ten levels: (id, number, rarity).
		static MasterData Master()
		{
			MasterData master = MenuWorld.Master();
			master.characterGrowthTypes[1] = new uint[10];
			master.characterParamTypes[1] = Enumerable.Range(0, 10).Select(i => new MasterCharacterParamTypeData { degree = (uint)(i * 111) }).ToArray();
			uint[,] characters = { { 101, 3, 4 }, { 102, 1, 5 }, { 103, 2, 4 }, { 104, 4, 3 } };
			for (int i = 0; i < characters.GetLength(0); i++)
			{
				master.characters[characters[i, 0]] = new MasterCharacterData {
					number = characters[i, 1], rarityLevel = characters[i, 2], maxLevel = 10,
					characterParamTypeId = 1, characterGrowthTypeId = 1,
				};
			}
			return master;
		}

		// The party menu's catalogue, four of its six characters owned: every master character by number; a tap on the shield
		// opens its detail with an icon for each of its two abilities; back, each owned thumb is open (its button on), each
		// other closed; the sort popup's rarity and "done" order them by rarity down, then number; after a second sort the
		// owned thumbs are still the open ones, and a tap on each opens its character's detail.
		[Fact]
		public void ATapOpensTheCharactersDetailAndTheSortPopupOrdersTheCatalogue()
		{
			PartyCatalogScreen catalogue = PartyTests.Open<PartyCatalogScreen>(server, "party.catalog",
				user => user.characterCollection[301] = new UserCharacterCollectionData { createdAt = 1 });
			Assert.Equal(new uint[] { 101, 102, 201, 301, 302, 401 }, catalogue.DeckBox.CharacterProxies.Select(p => p.characterId));
			PartyTests.Tap(PartyTests.Thumb(catalogue.DeckBox, c => c.characterId == 401).button);
			CharacterDetailSliderScreen detail = null;
			MenuUser.Until(() => (detail = (CharacterDetailSliderScreen)UnityEngine.Object.FindObjectOfType(typeof(CharacterDetailSliderScreen))) != null && detail.enabled
				&& detail.GetComponentsInChildren<AbilityIcon>().Length == 2);
			// A tap on an ability icon (the mine sweeper's) shows the ability's detail, with its caption; its close closes it.
			PartyTests.Tap(detail.GetComponentsInChildren<AbilityIcon>()[0].GetComponent<SimpleButton>());
			FlexiblePopup ability = QuestPlayTests.TopPopup<FlexiblePopup>();
			Assert.Equal("Mine sweeper", ability.transform.Find("AbilityName").GetComponent<UISysFontLabel>().Text);
			PartyTests.Tap(ability.transform.Find("Close").GetComponent<SimpleButton>());
			MenuUser.Until(() => ScreenController.Instance.TopPopup == null);
			PartyTests.Tap(detail.backButton);
			PartyTests.Shown<PartyCatalogScreen>(null);

			// Each cell loaded with its entry, in the grid's order; the owned ones open. Gives the owned ones.
			Func<UserCharacterProxy[]> shown = () => {
				CharacterThumb[] thumbs = null;
				MenuUser.Until(() => (thumbs = catalogue.DeckBox.GetComponentsInChildren<CharacterThumb>().Where(t => t.Proxy != null)
					.OrderBy(t => -t.transform.localPosition.y).ThenBy(t => t.transform.localPosition.x).ToArray())
					.Select(t => t.Proxy).SequenceEqual(catalogue.DeckBox.CharacterProxies));
				Assert.Equal(4, thumbs.Count(t => t.Proxy.IsInCollection));
				Assert.All(thumbs, t => Assert.Equal(t.Proxy.IsInCollection, t.button.enabled));
				return thumbs.Select(t => t.Proxy).Where(p => p.IsInCollection).ToArray();
			};
			// The sort popup's sorter of that index, then "done".
			Action<int> sort = sorter => {
				PartyTests.Tap(catalogue.DeckBox.sortButton);
				SortMenuPopup popup = QuestPlayTests.TopPopup<SortMenuPopup>();
				PartyTests.Tap(popup.GetComponentsInChildren<SortButton>()[sorter].button);
				PartyTests.Tap(popup.doneButtonPrefab);
			};
			shown();
			sort(5);
			Assert.Equal(new uint[] { 102, 302, 101, 301, 401, 201 }, catalogue.DeckBox.CharacterProxies.Select(p => p.characterId));
			shown();
			sort(1);
			foreach (UserCharacterProxy owned in shown())
			{
				PartyTests.Tap(PartyTests.Thumb(catalogue.DeckBox, c => c.characterId == owned.characterId).button);
				CharacterDetailInfo info = null;
				MenuUser.Until(() => (detail = (CharacterDetailSliderScreen)UnityEngine.Object.FindObjectOfType(typeof(CharacterDetailSliderScreen))) != null && detail.enabled
					&& (info = detail.GetComponentInChildren<CharacterDetailInfo>()) != null && info.localizedName.GetComponent<UILabel>().text == owned.name.ToString());
				PartyTests.Tap(detail.backButton);
				PartyTests.Shown<PartyCatalogScreen>(null);
			}
			Assert.DoesNotContain(ShopTests.Logged, line => line.Contains("Exception: "));
		}

		[Fact]
		public void OwnedCharactersSortPartyMembersFirstThenByLevelAndExperience()
		{
			UserData user = MenuWorld.User();
			user.deck["a"] = new UserCharacterData { characterId = 101, level = 5, experiencePoints = 10 };
			user.deck["b"] = new UserCharacterData { characterId = 102, level = 5, experiencePoints = 20 };
			user.deck["c"] = new UserCharacterData { characterId = 103, level = 7 };
			user.deck["d"] = new UserCharacterData { characterId = 104, level = 1 };
			user.deck["e"] = new UserCharacterData { characterId = 101, level = 5, experiencePoints = 10, isFavorite = true };
			user.party.AddRange(new[] { "d", "", "", "" });
			MenuWorld.Start(user, Master());

			List<UserCharacterProxy> proxies = user.deck.Keys.Select(id => new UserCharacterProxy(id)).ToList();
			proxies.Sort(new CompareCharactersByLevelAndExperienceSorter(new UserPartyProxy(), 0, false));
			Assert.Equal(new[] { "d", "c", "b", "e", "a" }, proxies.Select(p => p.userCharacterId));   // equal ones by id, descending
			Assert.True(proxies[3].isFavorite);
		}
	}
}
