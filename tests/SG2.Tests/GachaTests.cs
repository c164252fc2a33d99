using Xunit;

namespace SG2.Tests
{
	// Gacha (job 13) as GachaSpin.SpinGacha builds and sends the spin.
	[Collection("GameServer")]
	public class GachaTests
	{
		readonly GameServer.Server server;

		public GachaTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		static GachaSpinRequest Spin(uint gachaId, uint times)
		{
			MasterGachaData gacha = SG2Instance.Master.Data.gachas[gachaId];
			var request = new GachaSpinRequest { gachaId = gachaId, type = gacha.type, times = times };
			request.price = gacha.IsStepUpGacha ? GachaCommon.GetNextStepUpPrice(gacha, gachaId) : gacha.price;
			return request;
		}

		[Fact]
		public void SpinTakesTheStonesGrantsTheCharactersAndIsRefusedWhenShort()
		{
			MenuUser.Start(server);
			MasterGachaData stepUp = SG2Instance.Master.Data.gachas[3];
			Assert.Equal(10u, new UserProxy().GetDeviceCurrencyAmount());
			Assert.Equal(3u, GachaCommon.GetNextStepUpPrice(stepUp, 3));

			var spin = new GachaSpinAPI(Spin(3, 1));
			Assert.Null(MenuUser.Run(spin));
			Assert.Equal(7u, new UserProxy().GetDeviceCurrencyAmount());
			Assert.Equal(4, MenuUser.Data.deck.Count);
			var granted = Assert.Single(spin.Response.characterGrants);
			Assert.True(MenuUser.Data.characterCollection.ContainsKey(MenuUser.Data.deck[granted.Key].characterId));
			// The next step's price comes from the participation the spin brought back.
			Assert.Equal(5u, GachaCommon.GetNextStepUpPrice(stepUp, 3));
			Assert.Equal(1u, GachaCommon.GetStepUpRemainCount(stepUp, 3));

			// Two spins of the rare gacha cost 10: refused, nothing taken or granted.
			var refused = new GachaSpinAPI(Spin(2, 2));
			Assert.Equal("stones_insufficient", MenuUser.Run(refused).Code);
			Assert.Null(refused.Response);
			Assert.Equal(7u, new UserProxy().GetDeviceCurrencyAmount());
			Assert.Equal(4, MenuUser.Data.deck.Count);
		}
	}
}
