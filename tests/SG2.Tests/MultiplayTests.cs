using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Jobs 30 and 31 through the Player's Menu: the lobby's screens (the play mode's create and join, the party select, the
	// room search, the matching room), the room on the game server and on Photon (the stand-in), the quest's state between
	// the players by RPC in the Player's Quest scene, and the multiplay quest paths to the luck bonus.
	[Collection("GameServer")]
	public class MultiplayTests
	{
		readonly GameServer.Server server;

		public MultiplayTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		static IEnumerator Then(IEnumerator routine, Action done)
		{
			yield return routine;
			done();
		}

		// A fourth in the first party, as MultiPlayPartySelectScreen asks: the first free rare spin adds one.
		static void FullParty()
		{
			var spin = new GachaSpinAPI(new GachaSpinRequest { gachaId = 2, times = 1 });
			Assert.Null(QuestPlayTests.Run(spin));
			var party = new UserPartyData(SG2Instance.User.Data.party);
			party[3] = SG2Instance.User.Data.deck.Keys.First(id => !party.Contains(id));
			Assert.Null(QuestPlayTests.Run(new UserCharactersPartySetAPI(new UserCharactersPartySetRequest { party = party })));
		}

		// A registered user past the tutorial (a nickname, the tutorial's quests cleared), in the Player's Menu scene: the
		// finger taps through the day's login popups to the play mode select.
		static PlayModeMenu PlayMode(GameServer.Server server, bool fullParty)
		{
			// A new start: no connection left from an earlier run in this process.
			PhotonNetwork.Disconnect();
			MenuUser.Until(() => PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated);
			QuestPlayTests.Boot();
			Player.Scenes.Register();
			UserData user = server.Api.User(QuestPlayTests.Register());
			if (fullParty) FullParty();
			user.profile.nickName = "Mika";
			foreach (uint quest in new uint[] { 1, 2 }) user.questParticipations[quest] = new UserQuestParticipationData { isCleared = true };
			SG2Instance.User.Data.ForgetValuesUpdateTimes();
			QuestPlayTests.Status();
			Engine.LoadScene("Menu");
			var finger = new GameObject("Finger").AddComponent<Player.Finger>();
			PlayModeSelectScreen screen = Screen<PlayModeSelectScreen>();
			UnityEngine.Object.Destroy(finger.gameObject);
			return screen.GetComponentInChildren<PlayModeMenu>();
		}

		// The screen of the type once it shows and takes touches.
		static T Screen<T>() where T : SimpleScreen
		{
			T screen = null;
			MenuUser.Until(() => (screen = UnityEngine.Object.FindObjectOfType(typeof(T)) as T) != null && screen.enabled);
			return screen;
		}

		static T Top<T>() where T : SimplePopup
		{
			T popup = null;
			MenuUser.Until(() => (popup = ScreenController.Instance.TopPopup as T) != null && popup.enabled);
			return popup;
		}

		// The play mode's create-room button, the popup's friend match, the first dungeon and its first quest, the party
		// select's OK: the matching room's menu.
		static MatchingRoomMenu CreateRoom(PlayModeMenu playMode)
		{
			OtherMenuTests.Press(playMode.btnSelectCreateRoom.gameObject);
			OtherMenuTests.Press(Top<RoomConfigPopup>().btnFriendMatch.gameObject);
			OtherMenuTests.Press(Screen<DungeonSelectionScreen>().GetComponentInChildren<DungeonSelectionRow>().button.gameObject);
			OtherMenuTests.Press(Screen<QuestSelectionScreen>().GetComponentInChildren<UISimpleGridCell>().transform.Find("Background").gameObject);
			OtherMenuTests.Press(Screen<MultiPlayPartySelectScreen>().GetComponentInChildren<MultiPlayPartySelectRow>().confirmButton.gameObject);
			return Screen<MatchingRoomScreen>().GetComponentInChildren<MatchingRoomMenu>();
		}

		[Fact]
		public void ARoomCreatedFromThePlayModeReachesTheMatchingRoomShowingItsCode()
		{
			PlayModeMenu playMode = PlayMode(server, true);
			var log = OtherMenuTests.Log();
			MatchingRoomMenu room = CreateRoom(playMode);
			Assert.True(room.inviteRoot.activeSelf);
			string code = room.inviteRoot.transform.Find("Number").GetComponent<UISysFontLabel>().Text;
			var find = new MultiPlayFindRoomAPI(new MultiPlayFindRoomRequest { shareId = code });
			Assert.Null(QuestPlayTests.Run(find));
			Assert.Equal(PhotonNetwork.room.name, find.Response.roomId);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// The join button's party select refuses a party of three; with four its OK opens the room search, whose code
		// input's code that no room has is refused by the server.
		[Fact]
		public void AJoinNeedsFourInThePartyAndACodeNoRoomHasIsRefused()
		{
			PlayModeMenu playMode = PlayMode(server, false);
			var log = OtherMenuTests.Log();
			OtherMenuTests.Press(playMode.btnSelectJoinRoom.gameObject);
			SimpleButton ok = Screen<MultiPlayPartySelectScreen>().GetComponentInChildren<MultiPlayPartySelectRow>().confirmButton;
			OtherMenuTests.Press(ok.gameObject);
			MenuUser.Until(() => Phone.Message() == "popup.main.multiplay_error.character_shortage");
			OtherMenuTests.Press(Top<SimpleMessagePopup>().middleButton);
			Assert.False(UnityEngine.Object.FindObjectOfType(typeof(RoomSearchScreen)));
			FullParty();
			OtherMenuTests.Press(ok.gameObject);
			OtherMenuTests.Press(Screen<RoomSearchScreen>().btnSearch.gameObject);
			UnitedFrontCodeInputPopup input = Top<UnitedFrontCodeInputPopup>();
			input.GetComponentInChildren<UIFormattedSysInput>().SendMessage("OnInput", "NOROOM", SendMessageOptions.DontRequireReceiver);
			OtherMenuTests.Press(input.transform.Find("Participation").gameObject);
			SimpleMessageWithDetailPopup refused = Top<SimpleMessageWithDetailPopup>();
			// The error's detail ends with the start of its code's hash.
			Assert.EndsWith("-" + MD5.Hash("not_found").Substring(0, 5), (string)refused.localizedDetail.I18nParameters[0]);
			Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(MatchingRoomScreen)));
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		[Fact]
		public void QuestStateTravelsByRpcAndTheMultiplayQuestMergesIntoTheUserData()
		{
			PlayModeMenu playMode = PlayMode(server, true);
			MatchingRoomMenu roomMenu = CreateRoom(playMode);
			MatchingManager matching = Screen<MatchingRoomScreen>().GetComponent<MatchingManager>();
			string roomId = PhotonNetwork.room.name;
			uint token = MenuController.Instance.MultiplaySubmitToken;

			// MatchingRoomMenu: the owner's start, with the room and the submit token, from the line-up UpdateRoomParties
			// leaves for the owner alone (four rows) and the sub-leader's fifth slot (a friend spin's character): its rows
			// repeat one player as they repeat players in a room of two to four. The participation it stores holds the one.
			Assert.Null(QuestPlayTests.Run(new GachaSpinAPI(new GachaSpinRequest { gachaId = 1, times = 1 })));
			RoomParty[] lineUp = matching.UpdateRoomParties();
			string fifth = SG2Instance.User.Data.deck.Keys.First(id => lineUp.All(row => row.ucid != id));
			lineUp[4] = new RoomParty { uid = lineUp[0].uid, rank = 1, ucid = fifth, cid = (int)SG2Instance.User.Data.deck[fifth].characterId, plv = 1, slv = 1 };
			matching.SetRoomCustomProperty("partyInfo", matching.SerializeRoomParty(lineUp), true);
			// The players' own data, as the room's server sends it back.
			MenuUser.Until(() => matching.GetUserSyncInfo(lineUp[0].uid) != null);
			object[] started = null;
			roomMenu.StartQuest(null, (apiError, resourceError) => started = new object[] { apiError, resourceError });
			MenuUser.Until(() => SG2Instance.User.Data.currentQuestParticipation != null);
			UserCurrentQuestParticipationData stored = SG2Instance.User.Data.currentQuestParticipation;
			Assert.Equal(QuestPlayMode.Multiplay, stored.playMode);
			Assert.Equal(roomId, stored.roomId);
			Assert.Equal(new[] { SG2Instance.User.Data.registry.userId }, stored.multiplayUserIds);
			Assert.Equal(15u, SG2Instance.User.Data.stamina.lastUpdatedStamina);   // the dragon's nest takes five

			// The download with the room's players, then the Quest scene. Its GameRoomManager: the room's players and parties,
			// the start state, then a blood burst result sent to all and combined once every player's has come back.
			Top<MatchingSyncDownloadPopup>();
			MenuUser.Until(() => QuestController.Instance != null);
			Assert.Equal(new object[] { null, null }, started);
			GameRoomManager game = QuestController.Instance.gameRoomManager;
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
			MenuUser.Until(() => finished);
			BattleTurn combined = game.CombineBloodBurstResult(new BattleTurn());
			Assert.Equal(new List<int> { 3, 4 }, combined.Chains[1]);
			Assert.Equal(new List<int> { 5 }, combined.Chains[2]);
			Assert.Equal(12, combined.BloodBurstChainCut);
			Assert.Equal(1, game.BloodBurstPlayerCount);

			// Continued, then won: the participation StartQuest stored, sent by the Player's Menu on its start (its multiplay
			// win), which shows the luck bonus, a row a player. Then a second quest lost; nothing is left to continue.
			Assert.Null(QuestPlayTests.Run(new MultiplayQuestContinueAPI(new MultiPlayQuestContinueRequest { roomId = roomId, submitToken = token })));
			Assert.Equal(9u, SG2Instance.User.Data.stones.provision);
			SG2Instance.User.Data.currentQuestParticipation.state = UserCurrentQuestParticipationState.Won;
			Engine.LoadScene("Menu");
			LuckBonusRow row = Screen<LuckBonusScreen>().GetComponentInChildren<LuckBonusRow>();
			Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(LuckBonusRow)));
			Assert.Equal("Mika", row.transform.Find("MiddlePanel/UserParam/NickName").GetComponent<UISysFontLabel>().Text);
			UserData user = SG2Instance.User.Data, served = server.Api.User(SG2Instance.UserAccount.AuthToken);
			Assert.True(user.questParticipations[stored.request.questId].isCleared);
			Assert.True(user.profile.rank > 1);
			Assert.Equal(served.profile.rank, user.profile.rank);
			Assert.Equal(served.score.coins, user.score.coins);
			Assert.Equal(served.deck.Count, user.deck.Count);
			Assert.Null(QuestPlayTests.Run(new MultiPlayQuestStartAPI(new MultiPlayQuestStartRequest { dungeonId = 2, questId = 11, roomId = roomId, submitToken = token })));
			Assert.Null(QuestPlayTests.Run(new MultiplayQuestLoseAPI(new MultiPlayQuestLoseRequest { roomId = roomId, submitToken = token })));
			Assert.Null(SG2Instance.User.Data.questParticipations[11]);
			Assert.Equal("not_found", QuestPlayTests.Run(new MultiplayQuestContinueAPI(new MultiPlayQuestContinueRequest { roomId = roomId })).Code);
		}
	}
}
