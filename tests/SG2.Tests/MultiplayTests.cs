using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Jobs 30 and 31: the room on the game server and on Photon (the stand-in), the matching room, the quest's state
	// between the players by RPC, and the multiplay quest paths.
	[Collection("GameServer")]
	public class MultiplayTests
	{
		readonly GameServer.Server server;

		public MultiplayTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		static void StepUntil(Func<bool> done)
		{
			for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 20; Thread.Sleep(1))
				Engine.Step(1f / 30f);
			Assert.True(done());
		}

		static IEnumerator Then(IEnumerator routine, Action done)
		{
			yield return routine;
			done();
		}

		// A registered user with four in the first party, as MultiPlayPartySelectScreen asks: the first free rare spin adds one.
		static void FullParty(GameServer.Server server)
		{
			QuestPlayTests.Boot();
			QuestPlayTests.Register();
			var spin = new GachaSpinAPI(new GachaSpinRequest { gachaId = 2, times = 1 });
			Assert.Null(QuestPlayTests.Run(spin));
			var party = new UserPartyData(SG2Instance.User.Data.party);
			party[3] = SG2Instance.User.Data.deck.Keys.First(id => !party.Contains(id));
			Assert.Null(QuestPlayTests.Run(new UserCharactersPartySetAPI(new UserCharactersPartySetRequest { party = party })));
		}

		// As MultiPlayPartySelectScreen: the lobby, the room on the server, then the Photon room carrying the owner's party.
		static LobbyManager OpenRoom(out MultiPlayCreateRoomResponse room)
		{
			var lobby = new GameObject("MultiPlayPartySelectScreen").AddComponent<LobbyManager>();
			bool inLobby = false, inRoom = false;
			lobby.onJoindLobby = () => inLobby = true;
			lobby.onJoindRoom = () => inRoom = true;
			lobby.Initialize(true);
			StepUntil(() => PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated);
			var user = new UserProxy();
			var party = new UserPartyProxy();
			string playerParty = lobby.SerializeRoomPlayerParty(lobby.CreateRoomPlayerParty(user, party, 0));
			lobby.ConnectLobby(new SyncMatchingUserinfo(user.userId, user.nickName, (int)user.rank, 0, playerParty));
			StepUntil(() => inLobby);
			var create = new MultiPlayCreateRoomAPI(new MultiPlayCreateRoomRequest { matchingMode = "public", dungeonId = 1, questId = 1, submitToken = 7 });
			Assert.Null(QuestPlayTests.Run(create));
			room = create.Response;
			string roomParty = lobby.SerializeRoomParty(lobby.CreateDeffaultRoomPartyForOwner(user, party, 0));
			lobby.CreateRoom(new RoomProperties(room.roomId, LobbyManager.MatchingMode.RANDOM, "", 1, 1, 1, room.shareId, false, roomParty));
			StepUntil(() => inRoom);
			return lobby;
		}

		[Fact]
		public void RoomIsCreatedFoundReadiedAndClosedAndAGoneRoomCannotBeJoined()
		{
			FullParty(server);
			MultiPlayCreateRoomResponse room;
			LobbyManager lobby = OpenRoom(out room);
			Assert.Equal(room.roomId, PhotonNetwork.room.name);
			Assert.Equal(1, (int)lobby.GetRoomCustomProperty("questId"));

			// RoomSearchScreen: the share code finds the room, whose quest is then validated for a guest.
			var find = new MultiPlayFindRoomAPI(new MultiPlayFindRoomRequest { shareId = room.shareId });
			Assert.Null(QuestPlayTests.Run(find));
			Assert.Equal(room.roomId, find.Response.roomId);
			Assert.Null(QuestPlayTests.Run(new MultiPlayQuestValidateAPI(new MultiPlayQuestValidateRequest { roomId = room.roomId, playerCategory = MatchingManager.GetPlayerCategory(false) })));
			Assert.Equal("not_found", QuestPlayTests.Run(new MultiPlayFindRoomAPI(new MultiPlayFindRoomRequest { shareId = "x" + room.shareId })).Code);
			APIError gone = QuestPlayTests.Run(new MultiPlayQuestValidateAPI(new MultiPlayQuestValidateRequest { roomId = "gone", playerCategory = "guest" }));
			Assert.Equal(ScreenController.APIErrorDialogType.OK, MultiPlayPartySelectScreen.MultiPlayQuestValidateAPIErrorDialogTypeHandler(gone, "quests_start"));

			// MatchingRoomScreen: the members as the room shows them, ready, then the quest start closes the room.
			var matching = new GameObject("MatchingRoomScreen").AddComponent<MatchingManager>();
			matching.UpdateMemberSyncInfo();
			SyncMatchingUserinfo me = matching.GetUserSyncInfo(SG2Instance.User.Data.registry.userId);
			Assert.Equal(1, me.rank);
			Assert.False(matching.CheckAllMemberReadyOK(true));
			matching.SetReadyOK();
			Assert.True(matching.CheckAllMemberReadyOK(true));
			matching.SetQuestStartForMaster();
			Assert.False(PhotonNetwork.room.open);
			Assert.Equal(RoomProperties.Status.QUEST, (RoomProperties.Status)matching.GetRoomCustomProperty("status"));

			// Left by its only player, the room is gone: an invite to it fails as RoomSearchScreen shows it.
			bool left = false;
			matching.onLeftRoom = () => left = true;
			matching.LeaveRoom();
			StepUntil(() => left && lobby.NetworkDetailState == PeerState.JoinedLobby);
			RealTimeNetworkErrorInfo failed = null;
			lobby.onPhotonJoinRoomFailed = e => failed = e;
			lobby.JoinRoomInvite(room.roomId);
			StepUntil(() => failed != null);
			Assert.Equal(1201, failed.ErrorCode);
		}

		[Fact]
		public void QuestStateTravelsByRpcAndTheMultiplayQuestMergesIntoTheUserData()
		{
			FullParty(server);
			// The Quest scene's GameRoomManager, with the receiver and sender the scene links to it.
			var go = new GameObject("GameRoomManager");
			go.AddComponent<PhotonView>();
			var game = go.AddComponent<GameRoomManager>();
			typeof(GameRoomManager).GetField("_receiver", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, go.AddComponent<QuestSocketReceiver>());
			typeof(GameRoomManager).GetField("_sender", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, go.AddComponent<QuestSocketSender>());
			Assert.False(game.Initialize());   // not in a room
			MultiPlayCreateRoomResponse room;
			OpenRoom(out room);

			// MatchingRoomMenu: the owner's start, with the room and the submit token, from the line-up UpdateRoomParties
			// leaves for the owner alone (four rows) and the sub-leader's fifth slot (a friend spin's character): its rows
			// repeat one player as they repeat players in a room of two to four. The participation it stores holds the one.
			Assert.Null(QuestPlayTests.Run(new GachaSpinAPI(new GachaSpinRequest { gachaId = 1, times = 1 })));
			var matching = new GameObject("MatchingRoomScreen").AddComponent<MatchingManager>();
			matching.UpdateMemberSyncInfo();
			RoomParty[] lineUp = matching.UpdateRoomParties();
			string fifth = SG2Instance.User.Data.deck.Keys.First(id => lineUp.All(row => row.ucid != id));
			lineUp[4] = new RoomParty { uid = lineUp[0].uid, rank = 1, ucid = fifth, cid = (int)SG2Instance.User.Data.deck[fifth].characterId, plv = 1, slv = 1 };
			matching.SetRoomCustomProperty("partyInfo", matching.SerializeRoomParty(lineUp), true);
			var roomMenu = new GameObject("MatchingRoomMenu").AddComponent<MatchingRoomMenu>();
			typeof(MatchingRoomMenu).GetField("_matchingManager", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(roomMenu, matching);
			QuestPlayTests.Menu().MultiplaySubmitToken = 7;
			roomMenu.StartQuest(null, (apiError, resourceError) => Assert.Fail("start failed"));
			MenuUser.Until(() => SG2Instance.User.Data.currentQuestParticipation != null);
			UserCurrentQuestParticipationData stored = SG2Instance.User.Data.currentQuestParticipation;
			Assert.Equal(QuestPlayMode.Multiplay, stored.playMode);
			Assert.Equal(room.roomId, stored.roomId);
			Assert.Equal(new[] { SG2Instance.User.Data.registry.userId }, stored.multiplayUserIds);
			Assert.Equal(17u, SG2Instance.User.Data.stamina.lastUpdatedStamina);

			// QuestController: the room's players and parties, the start state, then a blood burst result sent to all
			// and combined once every player's has come back.
			Assert.True(game.Initialize());
			Assert.Equal(SG2Instance.User.Data.registry.userId, game.UserInfos[0].userId);
			Assert.Equal(5, game.UserInfos[0].characters.Count);
			game.SetQuestStartState();
			Assert.Equal(0, game.GetBattleProgressData().eTrn);
			var turn = new BattleTurn();
			turn.AddChain(1, 3);
			turn.AddChain(1, 4);
			turn.AddChain(2, 5);
			turn.BloodBurstChainCut = 12;
			game.SendResultBloodBurst(turn);
			bool finished = false;
			game.StartCoroutine(Then(game.waitBloodBurstFinished(), () => finished = true));
			StepUntil(() => finished);
			BattleTurn combined = game.CombineBloodBurstResult(new BattleTurn());
			Assert.Equal(new List<int> { 3, 4 }, combined.Chains[1]);
			Assert.Equal(new List<int> { 5 }, combined.Chains[2]);
			Assert.Equal(12, combined.BloodBurstChainCut);
			Assert.Equal(1, game.BloodBurstPlayerCount);

			// Continued, then won: the participation StartQuest stored, sent by the menu's multiplay win
			// (WinQuestParticipationMulti). Then a second quest lost; nothing is left to continue.
			Assert.Null(QuestPlayTests.Run(new MultiplayQuestContinueAPI(new MultiPlayQuestContinueRequest { roomId = room.roomId, submitToken = 7 })));
			Assert.Equal(9u, SG2Instance.User.Data.stones.provision);
			HuntTests.Win(() => SG2Instance.User.Data.questParticipations?[1]?.isCleared == true);
			UserData user = SG2Instance.User.Data;
			Assert.Equal(2u, user.profile.rank);
			Assert.Equal(1040u, user.score.coins);
			Assert.Equal(6, user.deck.Count);
			Assert.Null(QuestPlayTests.Run(new MultiPlayQuestStartAPI(new MultiPlayQuestStartRequest { dungeonId = 1, questId = 2, roomId = room.roomId, submitToken = 7 })));
			Assert.Null(QuestPlayTests.Run(new MultiplayQuestLoseAPI(new MultiPlayQuestLoseRequest { roomId = room.roomId, submitToken = 7 })));
			Assert.Null(SG2Instance.User.Data.questParticipations[2]);
			Assert.Equal("not_found", QuestPlayTests.Run(new MultiplayQuestContinueAPI(new MultiPlayQuestContinueRequest { roomId = room.roomId })).Code);
		}
	}
}
