using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SG2.Tests
{
	// Job 12: the catalogue and the sorting of character lists (PartyTests sends the favourites).
	public class CatalogueTests
	{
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

		[Fact]
		public void CatalogueHoldsEveryMasterCharacterAndSortsByRarityOrCollectionTime()
		{
			UserData user = MenuWorld.User();
			user.characterCollection = new UserCharacterCollectionDataMap();
			user.characterCollection[101] = new UserCharacterCollectionData { createdAt = 300 };
			user.characterCollection[103] = new UserCharacterCollectionData { createdAt = 500 };
			MenuWorld.Start(user, Master());

			// As PartyCatalogScreen.CreateProxies builds them: one per master character.
			var proxies = new List<UserCharacterProxy>();
			foreach (uint characterId in SG2Instance.Master.Data.characters.Keys)
			{
				proxies.Add(new UserCharacterProxy(null, new UserCharacterData { characterId = characterId }, SG2Instance.User.Data.characterCollection));
			}
			Assert.Equal(2, proxies.Count(p => p.IsInCollection));

			var party = new UserPartyProxy();
			proxies.Sort(new CompareCharactersByRaritySorterForCollection(party, -1, true));
			Assert.Equal(new uint[] { 102, 103, 101, 104 }, proxies.Select(p => p.characterId));   // rarity down, then number up
			proxies.Sort(new CompareCharactersByCharacterCreatedAtSorterForCollection(party, -1, true));
			Assert.Equal(new uint[] { 103, 101, 102, 104 }, proxies.Select(p => p.characterId));   // newest collected first
			proxies.Sort(new CompareCharactersByCharacterNumberSorter(party, -1, true));
			Assert.Equal(new uint[] { 102, 103, 101, 104 }, proxies.Select(p => p.characterId));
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
