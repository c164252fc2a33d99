using System;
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

	// Jobs 6, 18, 19, 22: the main menu, its login rewards, achievement texts, tips and static pages.
	public class MenuTests
	{
		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}

		static LocalizedUILabelHelper Label(GameObject parent, string name)
		{
			GameObject go = Child(parent, name);
			go.AddComponent<UILabel>();
			return go.AddComponent<LocalizedUILabelHelper>();
		}

		// The device set to English with this table for the action; the default (ja) table stays as it was.
		static void InEnglish(Action action)
		{
			const string table = "tips.category0.title: Battle\n"
				+ "tips.category0.tip0.title: Chains\n"
				+ "tips.category0.tip1.title_android: Store\n"
				+ "tips.category0.tip3.title: Unreachable\n"
				+ "tips.category1.title: Party\n"
				+ "tips.category1.tip0.title: Leader\n"
				+ "tips.category3.title: Unreachable\n"
				+ "panels.1: Gun\n"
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
			MenuWorld.Start(MenuWorld.User(), MenuWorld.Master());
			GameObject partyPrefab = null;
			Engine.RegisterScene("Menu", () => {
				var camera = new GameObject("Main Camera");
				camera.tag = "MainCamera";
				camera.AddComponent<Camera>();
				var prefabs = new GameObject("Prefabs");
				prefabs.SetActive(false);
				var menu = new GameObject("Menu").AddComponent<MenuController>();
				menu.mainContainer = Child(menu.gameObject, "Main").transform;
				menu.topPopupContainer = Child(menu.gameObject, "Popups").transform;
				Child(menu.topPopupContainer.gameObject, "Shade").AddComponent<UISprite>();
				menu.tutorial = Child(menu.gameObject, "Tutorial").AddComponent<MenuTutorialController>();
				menu.headerPrefab = Player.Scenes.HeaderPrefab(prefabs.transform);
				menu.footerPrefab = Player.Scenes.FooterPrefab(prefabs.transform);
				partyPrefab = Child(prefabs, "Party");
				partyPrefab.AddComponent<SimpleScreen>();
				menu.partyPrefab = partyPrefab;
			});
			Engine.RegisterScene("Entrance", () => new GameObject("Entrance"));
			Engine.LoadScene("Menu");
			MenuController controller = MenuController.Instance;
			controller.ShowHeader();
			controller.ShowFooter();

			HeaderController header = controller.Header;
			Assert.Equal("2", header.localizedRank.I18nParameters[0]);
			Assert.Equal(12345u.ToString("N0"), header.localizedCosmos.I18nParameters[0]);
			Assert.Equal("15", header.localizedTickets.I18nParameters[0]);        // purchased and provided stones
			Assert.Equal(0.3f, header.experienceGauge.fillAmount, 3);            // 50 of 200 inside 0.1..0.9

			FooterController footer = controller.Footer;
			Assert.Equal("5", footer.localizedStamina.I18nParameters[0]);         // 3 + two 300 s ticks
			Assert.Equal("12", footer.localizedStaminaMax.I18nParameters[0]);     // rank 2's maximum
			Assert.Equal(2u, footer.localizedStaminaTime.I18nParameters[0]);      // 2:30 to the next point

			footer.PartyButton.SendMessage("OnPress", false);
			Assert.Same(partyPrefab, controller.Screens.Peek().Prefab);

			controller.LoadEntranceScene();
			Assert.Equal("Entrance", Application.loadedLevelName);
			Assert.Null(MenuController.Instance);
			Assert.NotNull(GameObject.Find("Entrance"));
			Assert.NotNull(GameObject.Find("SG2Instance"));
		}

		[Fact]
		public void BadgeCountsSumTheirPartsAndRecountWhenTheUserDataIsReplaced()
		{
			uint now = MenuWorld.Now;
			UserData user = MenuWorld.User();
			user.friendRequests = new UserFriendRequestListHeadData { profiles = new UserFriendRequestDataMap { { "f1", new UserFriendRequestData() }, { "f2", new UserFriendRequestData() } } };
			user.serviceMails = new UserServiceMailDataMap {
				{ "a", new List<UserServiceMailData> { new UserServiceMailData { status = 1 }, new UserServiceMailData { status = 2 } } },
				{ "b", new List<UserServiceMailData> { new UserServiceMailData { status = 1 }, new UserServiceMailData { status = 3 } } },
			};
			MasterData master = MenuWorld.Master();
			master.gachas[1] = new MasterGachaData { gachaCategory = "normalGacha", price = 200, startDate = now - 100, endDate = now + 100 };
			master.gachas[2] = new MasterGachaData { gachaCategory = "rareGacha", price = 1, startDate = now - 100, endDate = now + 100 };
			var open = new MasterDungeonEventData { startDate = now - 100, endDate = now + 1000, dayOfWeekFlg = 1111111 };
			master.dungeons[1] = new MasterDungeonData { type = 1, number = 1, quests = new MasterQuestDataMap { { 11, new MasterQuestData { number = 1 } } }, events = new MasterDungeonEventDataMap { { 1, open } } };
			master.dungeons[2] = new MasterDungeonData { type = 1, number = 2, quests = new MasterQuestDataMap { { 21, new MasterQuestData { number = 1 } } }, events = new MasterDungeonEventDataMap { { 2, open } } };
			user.questParticipations[21] = new UserQuestParticipationData { isCleared = true };
			MenuWorld.Start(user, master);
			new GameObject("BadgeCountManager").AddComponent<BadgeCountManager>();

			BadgeCountManager badges = BadgeCountManager.Instance;
			Assert.Equal(1, badges.MissionCount);              // the cleared special mission does not count
			Assert.Equal(2, badges.GachaCount);                // 450 friend points buy two 200-point spins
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
		public void CumulativeLoginShowsTodaysRewardByCountAndTheNextByTheUsersNextCount()
		{
			UserData user = MenuWorld.User();
			user.cumulativeLogin = new UserCumulativeLoginInfo { nextCount = 5, nextLoginAt = MenuWorld.Now + 3600 };
			MenuWorld.Start(user, MenuWorld.Master());
			var today = new UserRewardData { coins = 100 };
			var next = new UserRewardData { stones = 1 };
			var rewards = new UserRewardDataMap();
			rewards[3] = new List<UserRewardData> { today };
			rewards[4] = new List<UserRewardData>();
			rewards[5] = new List<UserRewardData> { next };
			var login = new UserCumulativeLoginRewardData { loginCumulativeCount = 3, rewards = rewards };

			Assert.Same(today, CumulativeLoginPopup.GetCumulativeLoginTodaysReward(login));
			Assert.Same(next, CumulativeLoginPopup.GetNextRewardData(login));
			login.loginCumulativeCount = 4;
			Assert.Null(CumulativeLoginPopup.GetCumulativeLoginTodaysReward(login));   // an empty day has no reward
			Assert.Equal(5u, login.NextCumulativeCount);

			var proxy = new UserProxy();
			Assert.Equal(5u, proxy.GetCumulativeLoginNotificationNextCount());
			Assert.InRange(proxy.GetCumulativeLoginNotificationRemainSeconds(), 3590u, 3600u);
		}

		[Fact]
		public void AchievementTextPicksItsKeyByTheAssignedPanels()
		{
			MenuWorld.Start(MenuWorld.User(), MenuWorld.Master());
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

		[Fact]
		public void TipsCountUntilTheFirstGapAndStaticPagesCarryTheUser()
		{
			MenuWorld.Start(MenuWorld.User(), MenuWorld.Master());
			InEnglish(() => {
				Assert.Equal(new[] { 0, 1 }, TipDictionary.GetCategories());
				Assert.Equal(new[] { 0, 1 }, TipDictionary.GetCategoryTips(0));   // tip1 only has the platform title
				Assert.Equal(1, TipDictionary.GetCategoryTipCount(1));
				Assert.Equal("tips.category0.tip1", TipDictionary.GetTipKey(0, 1));
			});

			string query = WebViewUtils.GetStandardQueryParameters();
			Assert.StartsWith("?time=", query);
			Assert.Contains("&platform=2&", query);
			Assert.EndsWith("&status=3&rank=2", query);
			SG2Instance.User.Data.profile = null;
			Assert.DoesNotContain("rank=", WebViewUtils.GetStandardQueryParameters());
		}
	}
}
