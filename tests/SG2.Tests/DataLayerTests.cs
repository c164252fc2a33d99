using System.IO;
using System.Linq;
using Xunit;

namespace SG2.Tests
{
	// The data layer the screens read: parties (job 8), hunt rewards (job 20), the local stores beneath them.
	public class DataLayerTests
	{
		[Fact]
		public void PartyProxyReadsLeaderAndSlotsOfEachPartyFromTheFlatList()
		{
			GameStart.NewData();
			GameStart.Boot();
			global::SG2Instance.Master.Data = new GameServer.Master(GameServer.Master.BuiltIn()).Data;
			var deck = new UserDeckData();
			deck["a"] = new UserCharacterData { characterId = 101, level = 2 };
			deck["b"] = new UserCharacterData { characterId = 201, level = 1 };
			deck["c"] = new UserCharacterData { characterId = 301, level = 1 };
			// four slots a party; "gone" is no longer in the deck and the last slot is cut short
			global::SG2Instance.User.Data = new UserData { deck = deck, partyIndex = 1, party = new UserPartyData { "a", "b", "", "", "c", "gone", "a" } };

			var party = new UserPartyProxy();
			Assert.Equal(3, party.MaxParties);   // as many as the master allows, though the data holds two
			Assert.Equal("a", party.GetLeaderUserCharacterFromPartyIndex(0).userCharacterId);
			Assert.Equal(301u, party.GetLeaderUserCharacterFromCurrentParty().characterId);
			Assert.Equal(new[] { "c", "a" }, party.CurrentPartyAllValid.Select(p => p.userCharacterId));
			Assert.Equal(2, party.GetIndexByUserCharacterIdFromPartyIndex(1, "a"));
			Assert.Equal(-1, party.GetIndexByUserCharacterIdFromPartyIndex(1, "b"));
			Assert.Equal(4, party.GetIndexByUserCharacterIdFromAll("c"));
			Assert.Equal(-1, party.GetIndexByUserCharacterIdFromAll("gone"));
			Assert.Null(party.GetLeaderUserCharacterFromPartyIndex(2));
		}

		[Fact]
		public void HuntRewardListGivesTheNextTierAboveThePoints()
		{
			var map = new MasterHuntPointRewardDataMap();
			map[1] = new MasterHuntPointRewardData { points = 150, reward = new MasterRewardData { type = 1, stones = 2 } };
			map[2] = new MasterHuntPointRewardData { points = 50, reward = new MasterRewardData { type = 2, coins = 500 } };
			map[3] = new MasterHuntPointRewardData { points = 100 };   // no reward: no tier
			var list = new MasterHuntPointRewardListProxy(map);

			Assert.Equal(2u, list.NextPointReward(0).RewardId);
			Assert.Equal(1u, list.NextPointReward(50).RewardId);   // a tier reached is no longer next
			Assert.Null(list.NextPointReward(150));
			Assert.Equal(new uint[] { 150, 50 }, list.All(-1).Select(r => r.points));
			Assert.Empty(new MasterHuntPointRewardListProxy(null).All(0));
		}

		[Fact]
		public void PrefStoreWritesOnlyWhenChangedReloadsAndDeletes()
		{
			string dir = GameStart.NewData();
			var crypt = new AESCrypt(global::SG2Instance.GetSharedStorageSecret());
			var prefs = new GeneralPrefManager(crypt);
			Assert.Null(prefs.Data);
			Assert.True(prefs.Save(false));   // nothing changed, nothing written
			Assert.False(prefs.Save(true));   // nothing to write
			Assert.Empty(Directory.GetFiles(dir));

			prefs.Data = new GeneralPrefData { sound = new SoundPrefData { isSEMuted = true } };
			Assert.True(prefs.Save(false));
			Assert.True(new GeneralPrefManager(crypt).Data.sound.isSEMuted);

			prefs.Delete();
			Assert.Null(prefs.Data);
			Assert.Empty(Directory.GetFiles(dir));
		}
	}
}
