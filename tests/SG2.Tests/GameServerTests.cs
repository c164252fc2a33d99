using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Calls through the game's own SG2.Client against the server stand-in.
	[Collection("GameServer")]
	public class GameServerTests
	{
		readonly GameServer.Server server;

		public GameServerTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		Client NewClient()
		{
			var client = new GameObject("SG2Client").AddComponent<Client>();
			client.authHeaderName = server.AuthHeader;
			return client;
		}

		// Steps the engine until the call's coroutine has finished.
		static APICall<A, B> Call<A, B>(Client client, string api, A request, AESCrypt crypt, string token)
			where A : class, ITokenizedRequest
			where B : class, ITokenizedResponse
		{
			APICall<A, B> done = null;
			client.CallAPI<A, B>(api, request, crypt, token, call => done = call);
			for (var clock = Stopwatch.StartNew(); done == null && clock.Elapsed.TotalSeconds < 20; Thread.Sleep(1))
				Engine.Step(1f / 30f);
			Assert.NotNull(done);
			return done;
		}

		// SG2Instance.GetUserAPISecret is not in the build yet: the test gives client and server the same cipher.
		static AESCrypt Cipher(string token) { return new AESCrypt("test cipher " + token); }

		[Fact]
		public void RegisterStatusQuestStartAndWinGoThroughTheGameClient()
		{
			Func<string, AESCrypt> gameCipher = server.Api.Cipher;
			server.Api.Cipher = Cipher;
			try
			{
				Client client = NewClient();
				var preregister = Call<UserPreRegisterRequest, UserPreRegisterResponse>(client, "users/preregister", new UserPreRegisterRequest(), Cipher("1234567"), "1234567");
				Assert.Null(preregister.Error);
				string token = preregister.Response.authToken;
				AESCrypt crypt = Cipher(token);

				Assert.Null(Call<UserRegisterRequest, UserRegisterResponse>(client, "users/register", new UserRegisterRequest { party = 1 }, crypt, token).Error);
				var nickname = Call<UserNickNameRequest, UserNickNameResponse>(client, "users/nickname", new UserNickNameRequest { nickName = " " }, crypt, token);
				Assert.Equal("syntax_invalid", nickname.Error.Code);

				// A client that has no server token yet is refused once with token_invalid and sends the call again.
				// assets = "1": a client that has the asset list already (its files use the game's download key).
				var status = Call<UserStatusUpdateRequest, UserStatusUpdateResponse>(NewClient(), "users/status",
					new UserStatusUpdateRequest { registry = true, profile = true, stamina = true, deck = true, party = true, master = "", assets = "1" }, crypt, token);
				Assert.Null(status.Error);
				Assert.Equal(2u, status.Response.profile.status);
				Assert.Equal(3, status.Response.deck.Count);
				Assert.Equal(20u, status.Response.stamina.lastUpdatedStamina);
				Assert.Equal("Gunner", status.Response.master.characters[101].name["en"]);

				var start = Call<UserQuestStartRequest, UserQuestStartResponse>(client, "quests/start", new UserQuestStartRequest { dungeonId = 1, questId = 1 }, crypt, token);
				Assert.Null(start.Error);
				Assert.Equal(2, start.Response.battles.Length);
				Assert.Equal(17u, start.Response.stamina.lastUpdatedStamina);

				var win = Call<UserQuestWinRequest, UserQuestWinResponse>(client, "quests/win", new UserQuestWinRequest { questId = 1, dungeonEventId = start.Response.dungeonEventId }, crypt, token);
				Assert.Null(win.Error);
				Assert.True(win.Response.isFirstClear);
				Assert.True(win.Response.questParticipations[1].isCleared);
				Assert.Equal(1040u, win.Response.score.coins);
				Assert.Equal(2u, win.Response.profile.rank);
				Assert.Equal(4, win.Response.deck.Count);
				Assert.Equal(4, server.Api.User(token).deck.Count);

				var again = Call<UserQuestWinRequest, UserQuestWinResponse>(client, "quests/win", new UserQuestWinRequest { questId = 1 }, crypt, token);
				Assert.Equal("not_found", again.Error.Code);
			}
			finally
			{
				server.Api.Cipher = gameCipher;
			}
		}
	}
}
