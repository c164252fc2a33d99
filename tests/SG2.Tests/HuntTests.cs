using System.Linq;
using Xunit;

namespace SG2.Tests
{
	// Hunt trophy exchange (job 20) as HuntTrophyExchangeScreen reads the user's hunt and sends ExecuteExchange.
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
		public void TrophyExchangeSpendsTrophiesUpToItsMaximumTimes()
		{
			// Trophies the user has from the hunt event (the stand-in's master data gives none through play).
			MenuUser.Start(server, null, user => { user.huntDungeonId = Hunt; user.huntScore.trophies = 3; });
			Assert.Equal(Hunt, new UserProxy().HuntDungeonId);
			Assert.Equal(0u, new UserProxy().GetHuntTrophies(Hunt + 1));

			MasterHuntTrophyExchangeProxy proxy = Exchange();
			Assert.Equal(3u, proxy.maxTimes);
			for (uint used = 0; used < proxy.maxTimes; used++)
			{
				proxy = Exchange();
				Assert.Equal(used, proxy.LastTimes);
				Assert.Null(MenuUser.Run(Send(proxy)));
				Assert.Equal(3 - (used + 1) * proxy.count, new UserProxy().GetHuntTrophies(Hunt));
				Assert.Equal(4 + (int)used, MenuUser.Data.deck.Count);
			}
			proxy = Exchange();
			Assert.True(proxy.IsRecieve);
			Assert.Equal(0u, proxy.RemainingTimes);

			// One more is refused and changes nothing.
			Assert.NotNull(MenuUser.Run(Send(proxy)));
			Assert.Equal(6, MenuUser.Data.deck.Count);
			Assert.Equal(3u, MenuUser.Data.huntTrophyExchangeHistory[proxy.RewardId].count);
		}
	}
}
