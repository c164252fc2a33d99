using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Hunt (job 20): points and trophies won through hunt quests; the hunt screen from a notice's link, its point reward list
	// and its trophy exchange through the Player's Menu.
	[Collection("GameServer")]
	public class HuntTests
	{
		const uint Hunt = 3;
		readonly GameServer.Server server;

		public HuntTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// The current quest won, then sent as the menu does on its start (ProcessCurrentQuestParticipation) until done.
		internal static void Win(Func<bool> done)
		{
			SG2Instance.User.Data.currentQuestParticipation.state = UserCurrentQuestParticipationState.Won;
			typeof(MenuController).GetMethod("ProcessCurrentQuestParticipation", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(QuestPlayTests.Menu(), new object[] { (Action<bool>)(resumed => Assert.True(resumed)) });
			MenuUser.Until(done);
		}

		[Fact]
		public void HuntWinsShowTheirPointsAndTheTierPassedPaysTrophiesByMail()
		{
			string dataPath = QuestPlayTests.Boot();
			Player.Scenes.Register();
			QuestPlayTests.Register();
			MasterHuntDungeonData hunt = SG2Instance.Master.Data.dungeons[Hunt].hunt;
			uint tier = hunt.huntReward.First(x => x.Value.reward.huntTrophies > 0).Key;

			// The first hunt quest, started as the menu starts it, played in the Player's Quest scene, the finger chaining and
			// the dragon left a hit point: as it dies its hunt points show and fly to the menu bar, the win sends them (the
			// score quests/win answers) and the mission clear shows the hunt point alert.
			MasterQuestData paid = server.Master.Data.dungeons[Hunt].quests[21];
			paid.ticketsReceived = 2;   // the server's first clear pays two tickets
			QuestPlayTests.Menu().StartQuest(new QuestStartDetailInfo { dungeonId = Hunt, questId = 21 }, null, null, (apiError, resourceError) => { });
			new GameObject("Finger").AddComponent<Player.Finger>();
			AnimatedHuntPointsLabel points = null;
			MenuUser.Until(() => {
				QuestController quest = QuestController.Instance;
				if (quest != null && quest.battle != null && quest.battle.Enemies != null && quest.battle.Enemies.Units != null)
					foreach (EnemyController enemy in quest.battle.Enemies.Units)
						if (enemy != null && enemy.HitPoints > 1) enemy.ReplaceHitPoint(1);
				return (points = (AnimatedHuntPointsLabel)UnityEngine.Object.FindObjectOfType(typeof(AnimatedHuntPointsLabel))) != null;
			});
			Assert.Equal("60P", points.labelPoint.text);
			QuestMenuBarController bar = QuestController.Instance.menuBar;
			MenuUser.Until(() => bar.Hunts == 60);
			// The first clear's alert shows its tickets: a row with the ticket icon and their count.
			Transform ticket = null;
			MenuUser.Until(() => {
				var firstTime = (MissionClearFirstTimeContents)UnityEngine.Object.FindObjectOfType(typeof(MissionClearFirstTimeContents));
				return firstTime != null && (ticket = firstTime.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "InfoRow00")) != null;
			});
			paid.ticketsReceived = 0;
			Assert.Equal("icon_ticket_ML_" + I18nInstance.GetLanguage(), ticket.Find("Icon").GetComponent<UISprite>().spriteName);
			Assert.Equal("2", ticket.Find("Label").GetComponent<LocalizedUILabelHelper>().I18nParameters[0]);
			MenuUser.Until(() => UnityEngine.Object.FindObjectOfType(typeof(MissionClearHuntPointRewardContents)) != null);
			Assert.Equal(60u, MenuUser.Data.huntScore.points);

			// Relaunched (the Player's scenes left behind), more hunt quests started (MenuController.StartQuest: the Quest scene
			// loads only on success) and won through the menu's win until the points pass the tier that pays trophies.
			QuestPlayTests.Boot(dataPath);
			while (MenuUser.Data.huntScore.points < hunt.huntReward[tier].points)
			{
				bool loaded = false;
				Engine.RegisterScene("Quest", () => loaded = true);
				QuestPlayTests.Menu().StartQuest(new QuestStartDetailInfo { dungeonId = Hunt, questId = 21 }, null, null, (apiError, resourceError) => { });
				MenuUser.Until(() => loaded);
				Win(() => SG2Instance.User.Data.currentQuestParticipation == null);
			}

			// The tier's reward comes in a mail, fetched as the menu does before the present box opens.
			bool synced = false;
			MenuController.Instance.ContinueUpdateFriendMailsAndServiceMails(ok => synced = ok, false, 0, true, 0);
			MenuUser.Until(() => synced);
			string mail = MenuUser.Data.serviceMails.First(m => m.Value[0].reward.huntTrophies > 0).Key;
			Assert.Null(MenuUser.Run(new ServiceMailOpenAPI(new ServiceMailOpenRequest { uniqueMailId = mail })));
			Assert.Equal(hunt.huntReward[tier].reward.huntTrophies, new UserProxy().GetHuntTrophies(Hunt));
		}

		// The other tab's news, its page's link to the hunt missions: the hunt screen once its row shows.
		internal static HuntDungeonSelectionRow Open()
		{
			OtherMenuTests.Other("other.news");
			OtherMenuTests.Shown<InformationAlertPopup>().webViewField.Callback("changeScreen,mission,hunt");
			HuntDungeonSelectionRow row = null;
			MenuUser.Until(() => (row = UnityEngine.Object.FindObjectOfType(typeof(HuntDungeonSelectionRow)) as HuntDungeonSelectionRow) != null);
			return row;
		}

		// A user with 60 points and a trophy, one of the reward's three exchanges used: the point reward list (the highest tier
		// first) marks the tier passed; the exchange's row asks its popup, whose exchange grants the character for the trophy
		// (here and on the server) and leaves one exchange; with no trophy left the next is refused.
		[Fact]
		public void HuntScreenOpensFromANoticeLinkAndATrophyIsExchangedThroughItsPopup()
		{
			string token = ShopTests.Menu(server, user => {
				user.huntDungeonId = Hunt;
				user.huntScore = new UserHuntScoreData { points = 60, trophies = 1 };
				user.huntTrophyExchangeHistory[1] = new UserHuntTrophyExchangeHistoryData { count = 1 };
			});
			var log = ShopTests.Logged;
			HuntDungeonSelectionRow row = Open();
			OtherMenuTests.Press(row.rewardListButton.gameObject);
			HuntPointRewardScreen rewards = OtherMenuTests.Shown<HuntPointRewardScreen>();
			HuntPointRewardRow[] tiers = null;
			MenuUser.Until(() => (tiers = rewards.GetComponentsInChildren<HuntPointRewardRow>()).Length == 2);
			Assert.Equal(new[] { false, true }, tiers.Select(t => t.recievedTrans.gameObject.activeSelf));
			OtherMenuTests.Press(rewards.transform.Find("Contents/TopPanel/Bar/BackButton").gameObject);

			OtherMenuTests.Press(OtherMenuTests.Shown<HuntDungeonSelectionScreen>().GetComponentInChildren<HuntDungeonSelectionRow>().exchangeListButton.gameObject);
			HuntTrophyExchangeScreen exchange = OtherMenuTests.Shown<HuntTrophyExchangeScreen>();
			HuntTrophyExchangeRow reward = null;
			MenuUser.Until(() => (reward = exchange.GetComponentInChildren<HuntTrophyExchangeRow>()) != null);
			Assert.Equal("2", reward.exchangeTimesLabel.I18nParameters[0]);
			int deck = MenuUser.Data.deck.Count;
			OtherMenuTests.Press(reward.exchangeButton.gameObject);
			QuestPlayTests.Press<HuntTrophyExchangePopup>(popup => popup.rightButton);
			MenuUser.Until(() => Phone.Message() == "popup.main.hunt_exchange.already_exchange");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.middleButton);
			Assert.Equal(deck + 1, MenuUser.Data.deck.Count);
			Assert.Equal(0u, server.Api.User(token).huntScore.trophies);
			Assert.Equal("1", reward.exchangeTimesLabel.I18nParameters[0]);

			OtherMenuTests.Press(reward.exchangeButton.gameObject);
			QuestPlayTests.Press<HuntTrophyExchangePopup>(popup => popup.rightButton);
			MenuUser.Until(() => Phone.Message() == "popup.main.hunt_exchange.trophies_insufficient");
			Assert.Equal(deck + 1, MenuUser.Data.deck.Count);

			// The row set up again with another exchange (the first tier's coins) describes that reward.
			MasterHuntDungeonData hunt = SG2Instance.Master.Data.dungeons[Hunt].hunt;
			reward.Setup(new MasterHuntTrophyExchangeProxy(2, new MasterHuntTrophyExchangeData { count = 1, maxTimes = 3, reward = hunt.huntReward[1].reward }), null);
			Assert.Equal(hunt.huntReward[1].reward.coins.ToString(), reward.rewardDetail.I18nParameters[0]);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}
	}
}
