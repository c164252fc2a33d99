using System;
using System.Net;
using System.Net.Http;
using Xunit;

namespace SG2.Tests
{
	// The game's server stand-in, in-process on a free port; every HTTP of the game goes to it through the proxy setting.
	public class GameServerFixture : IDisposable
	{
		public readonly GameServer.Server Server = new GameServer.Server();

		public GameServerFixture()
		{
			Server.Start();
			HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Server.Port);
		}

		public void Dispose()
		{
			Server.Stop();
		}
	}

	[CollectionDefinition("GameServer")]
	public class GameServerCollection : ICollectionFixture<GameServerFixture>
	{
	}
}
