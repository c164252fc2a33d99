using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// The game's managers as the Entrance scene holds them, on a fresh engine and data folder.
	static class MenuWorld
	{
		public static uint Now { get { return TimeUtils.SecondsSinceEpoch(); } }

		public static void Start(UserData user, MasterData master)
		{
			Engine.Reset();
			Engine.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
			Player.Scenes.Managers();
			SG2Instance.Master.Data = master;
			SG2Instance.User.Data = user;
		}

		// A registered user of rank 2 whose stamina snapshot of 3 is 750 s old.
		public static UserData User()
		{
			return new UserData {
				registry = new UserRegistryData { userId = "u1" },
				profile = new UserProfileData { status = 3, rank = 2, experiencePoints = 50, nickName = "Tester" },
				stamina = new UserStaminaData { lastUpdatedStamina = 3, lastUpdatedStaminaAt = Now - 750 },
				score = new UserScoreData { coins = 12345, friendPoints = 450 },
				stones = new UserStoneData { purchase = 10, provision = 5 },
				questParticipations = new UserQuestParticipationDataMap(),
				deck = new UserDeckData(),
				party = new UserPartyData(),
			};
		}

		// One stamina point per 300 s; ranks 1..3 with 10, 12, 14 stamina.
		public static MasterData Master()
		{
			return new MasterData {
				commonDefinitions = new MasterCommonDefinitionsData { secsPerStaminaUp = 300, maxParties = 1 },
				userRanks = new MasterUserRankDataList {
					new MasterUserRankData { experiencePointsRequired = 100, maxStamina = 10 },
					new MasterUserRankData { experiencePointsRequired = 200, maxStamina = 12 },
					new MasterUserRankData { experiencePointsRequired = 400, maxStamina = 14 },
				},
				dungeons = new MasterDungeonDataMap(),
				gachas = new MasterGachaDataMap(),
				balloons = new MasterBalloonPlaceMap(),
				characters = new MasterCharacterDataMap(),
				characterParamTypes = new MasterCharacterParamTypeDataMap(),
				characterGrowthTypes = new MasterCharacterGrowthTypeDataMap(),
				characterSkills = new MasterCharacterSkillDataMap(),
				characterLeaderSkills = new MasterCharacterLeaderSkillDataMap(),
				characterAbility = new MasterCharacterAbilityDataMap(),
			};
		}
	}

	// The play mode choice's banner list, as the screen builds its slider.
	class PlayModeBanners : PlayModeSelectScreen
	{
		public List<BannerSlider.IBannerInfo> Banners() { return CreateBannerResourceList(0); }
	}

	// Jobs 6, 18, 19: the main menu, its cumulative login popup and achievement texts, on the server stand-in's master data.
	[Collection("GameServer")]
	public class MenuTests
	{
		readonly GameServer.Server server;

		public MenuTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// The device set to English with this table for the action; the default (ja) table stays as it was.
		static void InEnglish(Action action)
		{
			const string table = "panels.1: Gun\n"
				+ "panels.3: Sword\n"
				+ "battle_achievement.1.single: Defeat {0} with {1}\n"
				+ "battle_achievement.1.fallback: Defeat {0} with panels {1}\n"
				+ "battle_achievement.7: Connect {1} panels\n"
				+ "battle_achievement.44: Clear within {0}\n"
				+ "time_unit.hour: h\n"
				+ "time_unit.minute: m\n"
				+ "time_unit.second: s\n";
			Engine.RegisterResource("I18n/en", new TextAsset(System.Text.Encoding.UTF8.GetBytes(table)));
			CultureInfo culture = CultureInfo.CurrentUICulture;
			CultureInfo.CurrentUICulture = new CultureInfo("en");
			try
			{
				action();
			}
			finally
			{
				CultureInfo.CurrentUICulture = culture;
			}
		}

		[Fact]
		public void MenuShowsTheUsersValuesAndItsButtonsChangeScreenAndScene()
		{
			GameObject partyPrefab = null;
			MenuUser.Start(server, prefabs => {
				MenuController menu = QuestPlayTests.Menu(prefabs);
				menu.headerPrefab = Player.Scenes.HeaderPrefab(prefabs);
				menu.footerPrefab = Player.Scenes.FooterPrefab(prefabs);
				menu.partyPrefab = partyPrefab = Player.Scenes.PartyScreen(prefabs);
			}, user => {
				// Rank 2 with 15 of its 30 experience points; a stamina snapshot of 3, 750 s old.
				user.profile.rank = 2;
				user.profile.experiencePoints = 15;
				user.stamina = new UserStaminaData { lastUpdatedStamina = 3, lastUpdatedStaminaAt = GameServer.Api.Now - 750 };
				user.score.coins = 12345;
				user.stones.purchase = 10;
				user.stones.provision = 5;
			});
			Engine.RegisterScene("Entrance", () => new GameObject("Entrance"));
			var exceptions = new ConcurrentQueue<string>();
			Application.RegisterLogCallback((text, stackTrace, type) => { if (type == LogType.Exception) exceptions.Enqueue(text); });
			MenuController controller = MenuController.Instance;
			controller.ShowHeader();
			controller.ShowFooter();
			for (int frame = 0; frame < 5; frame++)
				Engine.Step(1f / 30f);
			// The footer checks the master's shop balloon on each frame: its term is over, so it shows none (showing one
			// would throw, as the game never sets the footer's shop button transform it places the balloon at).
			Assert.Empty(exceptions);
			Assert.False(BalloonManager.IsShowBalloon(BalloonManager.BalloonPlaceKind.GlobalNavi, BalloonManager.BalloonIndexKind.Shop));

			HeaderController header = controller.Header;
			Assert.Equal("2", header.localizedRank.I18nParameters[0]);
			Assert.Equal(12345u.ToString("N0"), header.localizedCosmos.I18nParameters[0]);
			Assert.Equal("15", header.localizedTickets.I18nParameters[0]);        // purchased and provided stones
			Assert.Equal(0.5f, header.experienceGauge.fillAmount, 3);            // 15 of 30 inside 0.1..0.9

			FooterController footer = controller.Footer;
			Assert.Equal("7", footer.localizedStamina.I18nParameters[0]);         // 3 + four 180 s ticks
			Assert.Equal("25", footer.localizedStaminaMax.I18nParameters[0]);     // rank 2's maximum
			Assert.Equal(2u, footer.localizedStaminaTime.I18nParameters[0]);      // 2:30 to the next point

			// The special mission's banner, on the asset list.
			Assert.Equal("dungeons/banner/2.png", Assert.Single(new GameObject("PlayModeSelect").AddComponent<PlayModeBanners>().Banners()).TextureResourceId);

			footer.PartyButton.SendMessage("OnPress", false);
			Assert.Same(partyPrefab, controller.Screens.Peek().Prefab);
			Assert.IsType<PartyMainScreen>(controller.Screens.Peek());

			controller.LoadEntranceScene();
			Assert.Equal("Entrance", Application.loadedLevelName);
			Assert.Null(MenuController.Instance);
			Assert.NotNull(GameObject.Find("Entrance"));
			Assert.NotNull(GameObject.Find("SG2Instance"));
		}

		[Fact]
		public void BadgeCountsSumTheirPartsAndRecountWhenTheUserDataIsReplaced()
		{
			UserData user = MenuWorld.User();
			user.friendRequests = new UserFriendRequestListHeadData { profiles = new UserFriendRequestDataMap { { "f1", new UserFriendRequestData() }, { "f2", new UserFriendRequestData() } } };
			user.serviceMails = new UserServiceMailDataMap {
				{ "a", new List<UserServiceMailData> { new UserServiceMailData { status = 1 }, new UserServiceMailData { status = 2 } } },
				{ "b", new List<UserServiceMailData> { new UserServiceMailData { status = 1 }, new UserServiceMailData { status = 3 } } },
			};
			user.questParticipations[11] = new UserQuestParticipationData { isCleared = true };
			MenuWorld.Start(user, server.Master.Read<MasterData>());
			new GameObject("BadgeCountManager").AddComponent<BadgeCountManager>();

			BadgeCountManager badges = BadgeCountManager.Instance;
			Assert.Equal(1, badges.MissionCount);              // the published hunt; the cleared special mission does not count
			Assert.Equal(4, badges.GachaCount);                // 450 friend points buy four 100-point spins
			Assert.Equal(2, badges.ApprovalPendingCount);
			Assert.Equal(2, badges.PresentFromProviderCount);  // new and valid mails of every list
			Assert.Equal(4, badges.FriendCount);

			int changes = 0;
			badges.OnDidChangeBadgeCount += manager => changes++;
			Assert.Null(SG2Instance.User.UpdateData((prev, cur, time) => { cur.friendRequests = null; return true; }));
			Engine.Step(0.1f);
			Assert.Equal(1, changes);
			Assert.Equal(2, badges.FriendCount);
		}

		[Fact]
		public void CumulativeLoginShowsTodaysRewardThenTheNextByTheUsersNextCount()
		{
			MenuUser.Start(server, prefabs => QuestPlayTests.Menu(prefabs).cumulativeLoginBonusPrefab = Player.Scenes.CumulativeLogin(prefabs));
			MenuController menu = MenuController.Instance;
			// The day's first status counted login 1; the server's master rewards logins 1, 2, 5 and 10.
			UserCumulativeLoginInfo login = MenuUser.Data.cumulativeLogin;
			Assert.Equal(2u, login.nextCount);
			UserRewardDataMap rewards = login.rewardData.rewards;

			// As MenuController.ResumeTutorialOrNormalMode shows it; shown, it is taken from the user data.
			menu.ShowCumulativeLoginBonus(login.rewardData);
			CumulativeLoginPopup today = QuestPlayTests.TopPopup<CumulativeLoginPopup>();
			Assert.Equal("1", today.cumulativeCountLabel.text);
			Assert.True(today.todaysReward.gameObject.activeSelf);
			Assert.Equal(UserRewardFormatUtils.GetIconSpriteName(rewards[1][0]), today.rewardIcon.spriteName);

			today.okButton.OnPressDelegate(false, today.okButton);
			CumulativeLoginPopup next = QuestPlayTests.TopPopup<CumulativeLoginPopup>(popup => popup != today);
			Assert.Equal("1", next.cumulativeCountLabel.text);   // days left to the second
			Assert.Equal(UserRewardFormatUtils.GetIconSpriteName(rewards[2][0]), next.rewardIcon.spriteName);
			Assert.False(next.wordGet.activeSelf);
		}

		[Fact]
		public void AchievementTextPicksItsKeyByTheAssignedPanels()
		{
			MenuWorld.Start(MenuWorld.User(), server.Master.Read<MasterData>());
			InEnglish(() => {
				var erase = MasterQuestAchievementConditionDataUtils.GetById((uint)BattleAchievementConditionType.ManyEraseCount);
				Assert.Equal("Defeat 10 with Sword", erase.Translate(new MasterQuestAchievementConditionData { type = 1, effectValue1 = 10, effectValue2 = 3 }));
				Assert.Equal("Defeat 10 with panels Gun, Sword", erase.Translate(new MasterQuestAchievementConditionData { type = 1, effectValue1 = 10, effectValue2 = 13 }));
				Assert.Equal(string.Empty, erase.Translate(new MasterQuestAchievementConditionData { type = 1, effectValue2 = 33 }));   // a repeated panel

				var connect = MasterQuestAchievementConditionDataUtils.GetById((uint)BattleAchievementConditionType.SpecifiedConnectPanelCount);
				Assert.Equal("Connect 6 panels", connect.Translate(new MasterQuestAchievementConditionData { type = 7, effectValue2 = 6 }));
				var realtime = MasterQuestAchievementConditionDataUtils.GetById((uint)BattleAchievementConditionType.FewRealtimeCount);
				Assert.Equal("Clear within 1h2m5s", realtime.Translate(new MasterQuestAchievementConditionData { type = 44, effectValue1 = 3725 }));
				Assert.Null(MasterQuestAchievementConditionDataUtils.GetById(999));
			});
		}
	}
}
