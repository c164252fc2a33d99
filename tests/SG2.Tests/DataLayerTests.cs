using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// The data layer the screens read: parties (job 8), the hunt row's next reward (job 20), the local stores beneath them.
	[Collection("GameServer")]
	public class DataLayerTests
	{
		readonly GameServer.Server server;

		public DataLayerTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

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

		// A character's values at its level: the gunner at level 2 of 5 reads the second row of its param table (a quarter
		// of the way from its minimum to its maximum); a copy of the shield's proxy keeps its abilities.
		[Fact]
		public void CharacterProxyReadsItsLevelsRowOfTheParamTableAndItsCopyKeepsTheAbilities()
		{
			GameStart.NewData();
			GameStart.Boot();
			global::SG2Instance.Master.Data = new GameServer.Master(GameServer.Master.BuiltIn()).Data;
			var deck = new UserDeckData();
			deck["a"] = new UserCharacterData { characterId = 101, level = 2 };
			deck["d"] = new UserCharacterData { characterId = 401, level = 1 };
			var gunner = new UserCharacterProxy("a", deck, null);
			Assert.Equal(308u, gunner.hitPoints);   // 300 + 300 * 25/1000, rounded half to even
			Assert.Equal(105u, gunner.sellPrice);   // 100 + 200 * 25/1000
			var copy = new UserCharacterProxy(new UserCharacterProxy("d", deck, null));
			Assert.Equal(new[] { "mine_sweeper", "footwork" }, copy.abilityDatas.Select(a => a.abilityId));
		}

		// The translator keeps the tables it has read for the whole run, as the game runs once: a test that reads its own
		// tables starts it anew, before and after.
		class Translator : I18nInstance
		{
			public static void Restart()
			{
				_instance = new I18nInstance();
				TranslatedString.sharedTranslator = _instance;
			}
		}

		// The hunt screen's texts on an English device, opened from a notice's link in the Player's Menu for a user with 60
		// points (rewards at 50 and 150): its own language first (the row's next reward: a tier reached is no longer next),
		// then Japanese (the list's header), then the key (the banner's publish message).
		[Fact]
		public void HuntScreenTellsThePointsToTheNextRewardInTheDevicesLanguageOrJapaneseOrTheKey()
		{
			ShopTests.Menu(server, user => { user.huntDungeonId = 3; user.huntScore.points = 60; });
			Engine.RegisterResource("I18n/ja", new TextAsset(Encoding.UTF8.GetBytes("menu.screen.header.quest.dungeon_selection_hunt: 狩り\nmenu.hunt_event.next_reward: 次の報酬まで {0} pt\n")));
			Engine.RegisterResource("I18n/en", new TextAsset(Encoding.UTF8.GetBytes("menu.hunt_event.next_reward: {0} pt to the next reward\n")));
			CultureInfo culture = CultureInfo.CurrentUICulture;
			CultureInfo.CurrentUICulture = new CultureInfo("en-US");
			Translator.Restart();
			try
			{
				HuntDungeonSelectionRow row = HuntTests.Open();
				Assert.Equal("90 pt to the next reward", row.nextRewardMessage.Label.Text);
				HuntDungeonSelectionScreen screen = OtherMenuTests.Shown<HuntDungeonSelectionScreen>();
				Assert.Equal("狩り", screen.transform.Find("Contents/TopPanel/Bar/Caption/Label").GetComponent<UILabel>().text);
				Assert.Equal("menu.hunt_event.publish_term.action", screen.GetComponentInChildren<HuntBannerSlider>().publishMessage.Label.text);
			}
			finally
			{
				CultureInfo.CurrentUICulture = culture;
				Player.Scenes.Register();
				Translator.Restart();
			}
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
