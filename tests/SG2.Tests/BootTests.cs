using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace SG2.Tests
{
	// The start: the Entrance scene as the Player builds it, against the server stand-in.
	[Collection("GameServer")]
	public class BootTests
	{
		readonly GameServer.Server server;

		public BootTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// Steps frames (HTTP answers come in real time) until done holds, at most 30 s.
		static bool StepUntil(Func<bool> done)
		{
			for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 30; Thread.Sleep(2))
			{
				if (done()) return true;
				Engine.Step(1f / 30f);
			}
			return done();
		}

		static void Boot(string data)
		{
			Engine.Reset();
			Engine.SetPersistentDataPath(data);
			Player.Scenes.Register();
			Engine.LoadScene("Entrance");
		}

		[Fact]
		public void EntranceBootsAndATapRegistersTheGuestThatTheNextBootLoads()
		{
			string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			Boot(data);
			Engine.Step(1f / 30f);
			Assert.NotNull(SG2Instance.Purchase.DataBase);   // initialised at Start
			Assert.NotNull(SG2Instance.ClientResource);
			Assert.NotNull(SG2Instance.UserHelperHistory);
			Assert.True(File.Exists(Path.Combine(data, "xra37gvndiajj43p")));   // app version keychain backup
			Assert.Null(SG2Instance.UserAccount.AuthToken);

			Player.Finger finger = new GameObject("Finger").AddComponent<Player.Finger>();
			Assert.True(StepUntil(() => finger.tapped));
			Assert.True(StepUntil(() => Application.loadedLevelName == "Menu" && SG2Instance.User.Data != null && SG2Instance.User.Data.registry != null));
			string token = SG2Instance.UserAccount.AuthToken;
			Assert.NotNull(server.Api.User(token));   // preregistered on the server stand-in
			Assert.Equal(1u, SG2Instance.User.Data.profile.status);   // users/status read back: the party is still to choose
			Assert.True(File.Exists(Path.Combine(data, "t7lndlzttpjgl0qbtpnqdi7ka")));   // guest keychain backup
			Assert.True(StepUntil(() => server.Api.User(token).profile.status == 2));   // the finger chose a party: users/register
			Assert.True(StepUntil(() => Application.loadedLevelName == "Quest"));   // the story skipped and tapped on: quests/start

			Boot(data);
			Assert.True(StepUntil(() => SG2Instance.User.Data != null && SG2Instance.User.Data.registry != null));
			Assert.Equal(token, SG2Instance.UserAccount.AuthToken);
			Assert.Equal("Entrance", Application.loadedLevelName);
		}

		// Jobs 24-26 from the start: the finger plays the first tutorial quest in the Player's own Quest scene (the board,
		// its chains, the allies' and enemies' turns) to its win; back in the Menu the win is merged and shown.
		[Fact]
		public void TheFingerPlaysTheFirstTutorialQuestToItsWin()
		{
			string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			Boot(data);
			Player.Finger finger = new GameObject("Finger").AddComponent<Player.Finger>();
			Assert.True(StepUntil(() => Application.loadedLevelName == "Quest"));
			string token = SG2Instance.UserAccount.AuthToken;
			Assert.True(StepUntil(() => Application.loadedLevelName == "Menu" && Object.FindObjectOfType(typeof(MissionClearWindow)) != null));
			Assert.True(finger.chains > 0);
			SG2.UserData server = this.server.Api.User(token);
			Assert.Contains(server.questParticipations.Values, p => p.isCleared);   // quests/win
			Assert.Equal(server.score.coins, SG2Instance.User.Data.score.coins);
			Assert.Equal(server.deck.Count, SG2Instance.User.Data.deck.Count);   // the drop
		}
	}
}
