using System.Linq;
using Xunit;

namespace SG2.Tests
{
	// Hunt (job 20): trophies won through hunt quests, exchanged as HuntTrophyExchangeScreen reads the user's hunt and sends ExecuteExchange.
	[Collection("GameServer")]
	public class HuntTests
	{
		const uint Hunt = 3;

		readonly GameServer.Server server;

		public HuntTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// HuntTrophyExchangeScreen.Load and UpdateProxy: the dungeon's exchanges with the times the user has used.
		static MasterHuntTrophyExchangeProxy Exchange()
		{
			var list = new MasterHuntTrophyExchangeListProxy(new MasterDungeonProxy(Hunt).trophyExchange);
			MasterHuntTrophyExchangeProxy proxy = list.All.First();
			UserHuntTrophyExchangeHistoryData history = new UserProxy().GetHuntTrophyExchangeHistoryData(proxy.RewardId);
			if (history != null) proxy.LastTimes = history.count;
			return proxy;
		}

		static UserHuntTrophyExchangeAPI Send(MasterHuntTrophyExchangeProxy proxy)
		{
			return new UserHuntTrophyExchangeAPI(new HuntTrophyExchangeRequest { trophyRewardId = proxy.RewardId, dungeonId = Hunt, count = proxy.count,
				times = proxy.LastTimes, reward = proxy.reward });
		}

		[Fact]
		public void TrophiesWonInTheHuntAreExchangedUpToTheMaximumTimes()
		{
			MenuUser.Start(server, prefabs => QuestPlayTests.Menu(prefabs));
			Assert.Equal(0u, new UserProxy().GetHuntTrophies(Hunt));

			// Hunt quests won (as MenuController.StartQuest and WinQuestParticipation send them) until the points pass the
			// tier that pays trophies; its reward comes in a mail, fetched as the menu does before the present box opens.
			MasterHuntDungeonData hunt = SG2Instance.Master.Data.dungeons[Hunt].hunt;
			uint tier = hunt.huntReward.First(x => x.Value.reward.huntTrophies > 0).Key;
			UserQuestWinAPI win;
			do
			{
				Assert.Null(MenuUser.Run(new UserQuestStartAPI(new UserQuestStartRequest { dungeonId = Hunt, questId = 21 })));
				win = new UserQuestWinAPI(new UserQuestWinRequest { questId = 21 });
				Assert.Null(MenuUser.Run(win));
			}
			while (MenuUser.Data.huntScore.points < hunt.huntReward[tier].points);
			Assert.Contains(tier, win.Response.huntPointRewardIds);
			Assert.Equal(Hunt, new UserProxy().HuntDungeonId);
			bool synced = false;
			MenuController.Instance.ContinueUpdateFriendMailsAndServiceMails(ok => synced = ok, false, 0, true, 0);
			MenuUser.Until(() => synced);
			string mail = MenuUser.Data.serviceMails.First(m => m.Value[0].reward.huntTrophies > 0).Key;
			Assert.Null(MenuUser.Run(new ServiceMailOpenAPI(new ServiceMailOpenRequest { uniqueMailId = mail })));
			uint trophies = hunt.huntReward[tier].reward.huntTrophies;
			Assert.Equal(trophies, new UserProxy().GetHuntTrophies(Hunt));
			Assert.Equal(0u, new UserProxy().GetHuntTrophies(Hunt + 1));

			MasterHuntTrophyExchangeProxy proxy = Exchange();
			Assert.Equal(3u, proxy.maxTimes);
			int deck = MenuUser.Data.deck.Count;
			for (uint used = 0; used < proxy.maxTimes; used++)
			{
				proxy = Exchange();
				Assert.Equal(used, proxy.LastTimes);
				Assert.Null(MenuUser.Run(Send(proxy)));
				Assert.Equal(trophies - (used + 1) * proxy.count, new UserProxy().GetHuntTrophies(Hunt));
				Assert.Equal(deck + 1 + (int)used, MenuUser.Data.deck.Count);
			}
			proxy = Exchange();
			Assert.True(proxy.IsRecieve);
			Assert.Equal(0u, proxy.RemainingTimes);

			// One more is refused and changes nothing.
			Assert.NotNull(MenuUser.Run(Send(proxy)));
			Assert.Equal(deck + 3, MenuUser.Data.deck.Count);
			Assert.Equal(3u, MenuUser.Data.huntTrophyExchangeHistory[proxy.RewardId].count);
		}
	}
}
