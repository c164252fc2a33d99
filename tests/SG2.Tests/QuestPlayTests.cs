using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Job 24: a quest started, resumed after a relaunch and won through the game's own API classes; continued and lost in the
	// Player's Quest scene; the quest's menu (its lists, options and forfeit) there.
	[Collection("GameServer")]
	public class QuestPlayTests
	{
		readonly GameServer.Server server;

		public QuestPlayTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// The SG2Instance object of the Entrance scene, on a fresh persistent data path or on the one given (a relaunch).
		internal static string Boot(string dataPath = null)
		{
			Engine.Reset();
			dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Engine.SetPersistentDataPath(dataPath);
			Player.Scenes.Managers();
			// As the Entrance's start does before any user data is read: the device's language (this sets up the translator
			// the master data's names are read through; without it a skill has no name, so none).
			SG2Instance.UserAccount.CreateEnvironmentData();
			return dataPath;
		}

		// The Menu scene as UIRoot/Camera/Menu, its controller without its own start (OtherMenuController: it does not load
		// the user on its own), with its screen and popup containers and the loading and download popups it shows while a
		// call runs or a quest starts: blank, with the parts they set. Its prefabs go under the root given, or one of its own.
		internal static MenuController Menu(Transform prefabs = null)
		{
			if (prefabs == null)
			{
				prefabs = new GameObject("Prefabs").transform;
				prefabs.gameObject.SetActive(false);
			}
			var root = new GameObject("UIRoot", typeof(UIRoot));
			GameObject camera = Phone.Child(root, "Camera");
			camera.AddComponent<Camera>();
			camera.tag = "MainCamera";
			GameObject menu = Phone.Child(camera, "Menu");
			menu.SetActive(false);
			var controller = menu.AddComponent<OtherMenuController>();
			controller.tutorial = menu.AddComponent<MenuTutorialController>();
			controller.mainContainer = Phone.Child(menu, "Main").transform;
			controller.topPopupContainer = Phone.Child(menu, "TopPopup").transform;
			Phone.Child(menu, "TopPopup/Shade").AddComponent<UISprite>();
			controller.communicationsPrefab = OtherMenuTests.Popup<SimplePopup>(prefabs, "Communications").gameObject;
			controller.downloadPrefab = Player.Scenes.DownloadPopup(prefabs);
			menu.SetActive(true);
			MenuController.Instance = controller;
			return controller;
		}

		// Steps the engine until the call's callback has run.
		internal static APIError Run(IClientAPI api)
		{
			bool done = false;
			APIError error = null;
			api.Execute(e => { error = e; done = true; });
			for (var clock = Stopwatch.StartNew(); !done && clock.Elapsed.TotalSeconds < 20; Thread.Sleep(1))
				Engine.Step(1f / 30f);
			Assert.True(done);
			return error;
		}

		// As UserAccountManager.ContinueUpdateData: status calls until no part is left to fetch.
		internal static void Status()
		{
			for (int i = 0; i < 5; i++)
			{
				var api = new UserStatusAPI();
				api.Request.balloons = false;
				if (!api.Request.IsValid) return;
				Assert.Null(Run(api));
			}
			Assert.Fail("users/status keeps asking");
		}

		// As MenuController does: pre-register, status, register with the first party (values forgotten), status. Gives the auth token.
		internal static string Register()
		{
			var preregister = new UserPreRegisterAPI();
			Assert.Null(Run(preregister));
			SG2Instance.UserAccount.SetGuestAuthToken(preregister.Response.authToken);
			Status();
			SG2Instance.User.Data.ForgetValuesUpdateTimes();
			Assert.Null(Run(new UserRegisterAPI(new UserRegisterRequest { party = 1 })));
			Status();
			return preregister.Response.authToken;
		}

		[Fact]
		public void StartResumeAndWinMergeRewardsRankAndDropsIntoTheUserData()
		{
			string dataPath = Boot();
			Register();
			UserData user = SG2Instance.User.Data;
			Assert.Equal(2u, user.profile.status);
			Assert.Equal(3, user.deck.Count);
			Assert.Equal(20u, user.stamina.lastUpdatedStamina);

			// Started from the confirmation screen: the start, the participation with its battle state saved, what the
			// battle loads downloaded, then the Quest scene.
			Menu();
			Engine.RegisterScene("Quest", () => new GameObject("Quest"));
			object[] started = null;
			MenuController.Instance.StartQuest(new QuestStartDetailInfo { dungeonId = 1, questId = 1 }, null, null,
				(apiError, resourceError) => started = new object[] { apiError, resourceError });
			MenuUser.Until(() => Application.loadedLevelName == "Quest");
			Assert.Equal(new object[] { null, null }, started);
			Assert.Equal("Quest", Application.loadedLevelName);
			var participation = SG2Instance.User.Data.currentQuestParticipation;
			Assert.Equal(17u, SG2Instance.User.Data.stamina.lastUpdatedStamina);
			Assert.Equal(3, participation.battleStateData.allyData.Count);
			Assert.True(SG2Instance.ClientResource.HasResource("enemies/2/battle.u3d"));

			// Relaunched (MenuController.ProcessCurrentQuestParticipation): the saved quest is back, a state of an older
			// version is migrated, one of a newer version refused, and what the battle loads is on the asset list.
			Boot(dataPath);
			participation = SG2Instance.User.Data.currentQuestParticipation;
			Assert.True(participation.IsUndecided);
			UserCurrentQuestBattleStateData state = participation.battleStateData;
			state.version = 0;
			Assert.Same(state, MigrateUserCurrentQuestBattleState.Migrate(state));
			Assert.Equal(UserCurrentQuestBattleStateData.VERSION, state.version);
			state.version = UserCurrentQuestBattleStateData.VERSION + 1;
			Assert.Null(MigrateUserCurrentQuestBattleState.Migrate(state));
			var resources = new UserCurrentQuestParticipationDataUtils(participation).GetResourceIds();
			Assert.Contains("enemies/2/battle.u3d", resources);
			Assert.Contains("characters/101/battle.u3d", resources);
			Assert.All(resources, id => Assert.True(id == null || SG2Instance.ClientResource.IsValidResourceId(id), id));

			// Won (QuestController.UpdateParticipation), then sent as MenuController.WinQuestParticipation does.
			participation.state = UserCurrentQuestParticipationState.Won;
			var win = new UserQuestWinAPI(new UserQuestWinRequest { questId = participation.request.questId,
				dungeonEventId = participation.response.dungeonEventId, achievements = participation.clearedAchievements });
			Assert.Null(Run(win));
			Assert.True(win.Response.isFirstClear);
			user = SG2Instance.User.Data;
			Assert.Equal(2u, user.profile.rank);                   // its 10 experience points fill rank 1
			Assert.Equal(25u, user.stamina.lastUpdatedStamina);    // and rank 2 starts full
			Assert.Equal(1040u, user.score.coins);                 // the battles' 40 coins
			Assert.Equal(4, user.deck.Count);                      // the dropped character
			Assert.True(user.questParticipations[1].isCleared);
			Assert.Equal("not_found", Run(new UserQuestWinAPI(new UserQuestWinRequest { questId = 1 })).Code);
			Assert.Equal(4, SG2Instance.User.Data.deck.Count);
		}

		// The top popup once it is a T (the one asked for) taking touches.
		internal static T TopPopup<T>(Func<T, bool> which = null) where T : SimplePopup
		{
			T popup = null;
			MenuUser.Until(() => (popup = ScreenController.Instance.TopPopup as T) != null && popup.enabled && (which == null || which(popup)));
			return popup;
		}

		// Waits for the top popup to be a T (the one asked for) taking touches, and presses its button.
		internal static void Press<T>(Func<T, GameObject> button, Func<T, bool> which = null) where T : SimplePopup
		{
			OtherMenuTests.Press(button(TopPopup(which)));
		}

		// Steps the quest, the finger playing, until the continue offer shows: while the party has more, the game's damage
		// path leaves it the one hit point the enemies' next attack takes. The game-over banner shows before the offer.
		static void Lose()
		{
			MenuUser.Until(() => {
				QuestController quest = QuestController.Instance;
				if (quest != null && quest.battle != null && quest.Participation.battleStateData.progressData.progressState == UserCurrentQuestBattleStateData.State.PROGRESS
					&& quest.battle.Allies.HitPoints > 1)
					quest.battle.Allies.InflictDamage(quest.battle.Allies.HitPoints - 1);
				return ScreenController.Instance.TopPopup is SpendPopup;
			});
			Assert.False(QuestController.Instance.battle.Allies.IsAlive);
			Assert.NotNull(QuestController.Instance.gameOverAnchor.GetComponentInChildren<QuestGameOverBanner>());
		}

		// Quest 2, started as the menu starts it by a user past the tutorial, lost in the Player's Quest scene: the offer's
		// continue and the confirmation's yes pay a stone and the battle goes on; lost again with no stones, the continue
		// asks for some, then the offer refused and the give-up confirmed, the menu sends the loss.
		[Fact]
		public void ALostQuestContinuesForAStoneThenGivesUpToTheMenuAndAStartWithoutStaminaIsRefused()
		{
			Boot();
			Player.Scenes.Register();
			string token = Register();
			MultiplayTests.Arrange(server, token, "Tester");
			SG2Instance.User.Data.ForgetValuesUpdateTimes();
			Status();
			MenuController menu = Menu();
			menu.tutorial.Initialize();
			Assert.False(menu.tutorial.IsEnabled);
			bool started = false;
			menu.StartQuest(new QuestStartDetailInfo { dungeonId = 1, questId = 2 }, null, null, (apiError, resourceError) => started = apiError == null && resourceError == null);
			new GameObject("Finger").AddComponent<Player.Finger>();

			Lose();
			Assert.True(started);
			Assert.Equal(10u, SG2Instance.User.Data.stones.provision);
			Press<SpendPopup>(offer => offer.rightButton);   // continue
			Press<SimpleMessagePopup>(confirm => confirm.rightButton, confirm => !(confirm is SpendPopup));   // yes
			QuestController quest = QuestController.Instance;
			MenuUser.Until(() => SG2Instance.User.Data.stones.provision == 9 && quest.gameOverAnchor.GetComponentInChildren<QuestGameOverBanner>() == null);
			Assert.Equal(9u, server.Api.User(token).stones.provision);
			Assert.True(quest.battle.Allies.IsAlive);

			// Lost again with no stones left: the continue opens the game's popup saying so, whose "yes" opens the buy-stones
			// screen (a row for each stone on sale, between its header and footer) and its back brings the offer again, as
			// the popup's "no" does; the offer refused and the give-up confirmed, the menu sends the loss, no stone paid.
			server.Api.User(token).stones.provision = 0;
			Lose();
			Press<SpendPopup>(offer => offer.rightButton);   // continue
			Press<SimpleMessageWithDetailPopup>(stones => stones.rightButton, stones => stones.localizedMessage.I18nKey == "popup.main.shop_stones_insufficient_android");   // yes
			ShopStoneScreen shop = null;
			MenuUser.Until(() => (shop = (ShopStoneScreen)UnityEngine.Object.FindObjectOfType(typeof(ShopStoneScreen))) != null && shop.enabled);
			Assert.Equal(SG2Instance.Master.Data.stones.Count + 2, shop.GetComponentsInChildren<UISimpleGridCell>().Length);
			OtherMenuTests.Press(shop.transform.Find("Contents/TopPanel/Bar/BackButton").gameObject);
			Press<SpendPopup>(offer => offer.rightButton);   // continue
			Press<SimpleMessageWithDetailPopup>(stones => stones.leftButton);   // no
			Press<SpendPopup>(offer => offer.leftButton);    // give up
			Press<SpendPopup>(confirm => confirm.leftButton, confirm => confirm.leftKey == "giveup_end");
			MenuUser.Until(() => Application.loadedLevelName == "Menu" && SG2Instance.User.Data.currentQuestParticipation == null);
			Assert.Equal("not_found", Run(new UserQuestContinueAPI(new UserQuestContinueRequest { questId = 2 })).Code);   // quests/lose ended it
			Assert.Equal(0u, server.Api.User(token).stones.provision + server.Api.User(token).stones.purchase);

			server.Api.User(token).stamina = new UserStaminaData { lastUpdatedStamina = 2, lastUpdatedStaminaAt = GameServer.Api.Now };
			var refused = new UserQuestStartAPI(new UserQuestStartRequest { dungeonId = 1, questId = 1 });
			Assert.Equal("stamina_insufficient", Run(refused).Code);
			Assert.Null(refused.Response);
			Assert.Equal(16u, SG2Instance.User.Data.stamina.lastUpdatedStamina);
		}

		// A story quest past the tutorial, in the Player's scenes: the menu bar's button opens the quest's menu, whose
		// achievement list and options open and come back (SE switched off there); forfeit asks first, "no" leaves the quest
		// going and the back row resumes it, where the finger's chain plays a turn to its end; forfeit's "yes" sends the loss
		// (quests/lose) and returns to the Menu.
		[Fact]
		public void TheQuestMenuOpensItsListsAndForfeitsOnceAsked()
		{
			ShopTests.Menu(server);
			var log = ShopTests.Logged;
			var calls = new StringWriter();
			server.Log = calls;
			MenuController.Instance.StartQuest(new QuestStartDetailInfo { dungeonId = 1, questId = 2 }, null, null, (apiError, resourceError) => { });
			QuestController quest = null;
			MenuUser.Until(() => (quest = QuestController.Instance) != null && quest.puzzle != null && quest.puzzle.enabled);
			GameObject menuButton = quest.menuBar.transform.Find("Button/Background").gameObject;
			OtherMenuTests.Press(menuButton);
			QuestMainMenuScreen menu = OtherMenuTests.Shown<QuestMainMenuScreen>();
			Assert.True(quest.IsPaused);
			OtherMenuTests.Press(menu.Menus[0].button.gameObject);   // the achievement list
			QuestAchievementMainScreen achievements = OtherMenuTests.Shown<QuestAchievementMainScreen>();
			string goal = SG2Instance.Master.Data.dungeons[1].quests[2].conditionalAchievements[0].name.ToString();
			Assert.Equal(goal, Assert.Single(achievements.GetComponentsInChildren<QuestAchievementRow>()).transform.Find("Title/Label").GetComponent<UILabel>().text);
			OtherMenuTests.Press(achievements.transform.Find("Contents/TopPanel/Bar/BackButton").gameObject);
			OtherMenuTests.Press(OtherMenuTests.Shown<QuestMainMenuScreen>().Menus[1].button.gameObject);   // the options
			GameOptionsScreen options = OtherMenuTests.Shown<GameOptionsScreen>();
			OtherMenuTests.Press(OtherMenuTests.Shown<GameOptionsPanel>().gameObject.transform.Find("SE/Off").gameObject);
			Assert.True(SoundManager.Instance.IsSEMuted);
			OtherMenuTests.Press(options.transform.Find("Contents/TopPanel/Bar/BackButton").gameObject);

			OtherMenuTests.Press(OtherMenuTests.Shown<QuestMainMenuScreen>().Menus[2].button.gameObject);   // forfeit
			Press<SimpleMessagePopup>(confirm => confirm.leftButton, confirm => confirm.localizedMessage.I18nKey == "popup.main.quest_forfeit_confirmation_title");   // no
			OtherMenuTests.Press(OtherMenuTests.Shown<QuestMainMenuScreen>().GetComponentsInChildren<UISimpleGridCell>().Last().transform.Find("Background").gameObject);   // back
			MenuUser.Until(() => UnityEngine.Object.FindObjectOfType(typeof(QuestMainMenuScreen)) == null && !quest.IsPaused);
			Assert.True(SG2Instance.User.Data.currentQuestParticipation.IsUndecided);
			// With SE muted the finger's chain plays its turn to its end: the next turn takes the finger again.
			int turn = quest.battle.Turn.Number;
			var finger = new GameObject("Finger").AddComponent<Player.Finger>();
			MenuUser.Until(() => quest.battle.Turn.Number > turn && quest.puzzle.GetComponent<FingerDownDetector>().enabled);
			UnityEngine.Object.Destroy(finger.gameObject);

			OtherMenuTests.Press(menuButton);
			OtherMenuTests.Press(OtherMenuTests.Shown<QuestMainMenuScreen>().Menus[2].button.gameObject);   // forfeit
			Press<SimpleMessagePopup>(confirm => confirm.rightButton);   // yes
			Press<TipPopup>(tip => tip.middleButton);   // the tip shown on the way out
			MenuUser.Until(() => Application.loadedLevelName == "Menu" && SG2Instance.User.Data.currentQuestParticipation == null);
			server.Log = null;
			Assert.Contains("quests/lose 200", calls.ToString());
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}
	}
}
