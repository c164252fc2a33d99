using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// The hunt's exchange screen, kept inactive (no list prefabs here): the first reward, read as Load does, exchanged.
	class HuntExchangeScreen : HuntTrophyExchangeScreen
	{
		public MasterHuntTrophyExchangeProxy Exchange(uint dungeonId)
		{
			_dungeonId = dungeonId;
			_dungeonProxy = new MasterDungeonProxy(dungeonId);
			_exchangeListProxy = new MasterHuntTrophyExchangeListProxy(_dungeonProxy.trophyExchange);
			Assert.True(UpdateProxy());
			MasterHuntTrophyExchangeProxy reward = _exchangeListProxy.All.First();
			ExecuteExchange(reward);
			return reward;
		}
	}

	// Hunt (job 20): trophies won through hunt quests, exchanged on HuntTrophyExchangeScreen.
	[Collection("GameServer")]
	public class HuntTests
	{
		const uint Hunt = 3;

		// The current quest won, then sent as the menu does on its start (ProcessCurrentQuestParticipation) until done.
		internal static void Win(Func<bool> done)
		{
			SG2Instance.User.Data.currentQuestParticipation.state = UserCurrentQuestParticipationState.Won;
			typeof(MenuController).GetMethod("ProcessCurrentQuestParticipation", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(QuestPlayTests.Menu(), new object[] { (Action<bool>)(resumed => Assert.True(resumed)) });
			MenuUser.Until(done);
		}

		[Fact]
		public void TrophiesWonInTheHuntAreExchangedUpToTheMaximumTimes()
		{
			string dataPath = QuestPlayTests.Boot();
			Player.Scenes.Register();
			QuestPlayTests.Register();
			MasterHuntDungeonData hunt = SG2Instance.Master.Data.dungeons[Hunt].hunt;
			uint tier = hunt.huntReward.First(x => x.Value.reward.huntTrophies > 0).Key;

			// The first hunt quest, started as the menu starts it, played in the Player's Quest scene, the finger chaining and
			// the dragon left a hit point: as it dies its hunt points show and fly to the menu bar, the win sends them (the
			// score quests/win answers) and the mission clear shows the hunt point alert.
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

			// The exchange screen, with the menu's message popup (kept under it, inactive): before the trophies are had, an
			// exchange is refused.
			var go = new GameObject("HuntTrophyExchange");
			go.SetActive(false);
			HuntExchangeScreen screen = go.AddComponent<HuntExchangeScreen>();
			MenuController.Instance.simpleMessagePrefab = Player.Scenes.MessagePopup<SimpleMessagePopup>(go.transform, "SimpleMessage").gameObject;
			int deck = MenuUser.Data.deck.Count;
			screen.Exchange(Hunt);
			MenuUser.Until(() => Phone.Message() == "popup.main.hunt_exchange.trophies_insufficient");
			Assert.Equal(deck, MenuUser.Data.deck.Count);

			// The tier's reward comes in a mail, fetched as the menu does before the present box opens.
			bool synced = false;
			MenuController.Instance.ContinueUpdateFriendMailsAndServiceMails(ok => synced = ok, false, 0, true, 0);
			MenuUser.Until(() => synced);
			string mail = MenuUser.Data.serviceMails.First(m => m.Value[0].reward.huntTrophies > 0).Key;
			Assert.Null(MenuUser.Run(new ServiceMailOpenAPI(new ServiceMailOpenRequest { uniqueMailId = mail })));
			uint trophies = hunt.huntReward[tier].reward.huntTrophies;
			Assert.Equal(trophies, new UserProxy().GetHuntTrophies(Hunt));

			// Exchanged up to its maximum times (3), each sending the times used so far.
			for (uint used = 0; used < 3; used++)
			{
				SimplePopup shown = ScreenController.Instance.TopPopup;
				MasterHuntTrophyExchangeProxy reward = screen.Exchange(Hunt);
				Assert.Equal(used, reward.LastTimes);
				MenuUser.Until(() => ScreenController.Instance.TopPopup != shown && Phone.Message() == "popup.main.hunt_exchange.already_exchange");
				Assert.Equal(trophies - (used + 1) * reward.count, new UserProxy().GetHuntTrophies(Hunt));
				Assert.Equal(deck + 1 + (int)used, MenuUser.Data.deck.Count);
			}
		}
	}
}
