using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Jobs 30 and 31 through the Player's Menu: the lobby's screens (the play mode's create and join, the party select, the
	// room search, the matching room), the room on the game server and on Photon (the stand-in), and a multiplay quest of
	// two players in two processes, from the kick-off through the battle's state between them to the luck bonus.
	[Collection("GameServer")]
	public class MultiplayTests
	{
		readonly GameServer.Server server;

		public MultiplayTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// A fourth in the first party, as MultiPlayPartySelectScreen asks: the first free rare spin adds one.
		static void FullParty()
		{
			var spin = new GachaSpinAPI(new GachaSpinRequest { gachaId = 1, times = 1 });
			Assert.Null(QuestPlayTests.Run(spin));
			var party = new UserPartyData(SG2Instance.User.Data.party);
			party[3] = SG2Instance.User.Data.deck.Keys.First(id => !party.Contains(id));
			Assert.Null(QuestPlayTests.Run(new UserCharactersPartySetAPI(new UserCharactersPartySetRequest { party = party })));
		}

		// A registered user past the tutorial (a nickname, the tutorial's quests cleared), in the Player's Menu scene at the
		// play mode select.
		static PlayModeMenu PlayMode(GameServer.Server server, bool fullParty)
		{
			return PlayMode(token => Arrange(server, token, "Mika"), fullParty);
		}

		// The server's copy of the user past the tutorial: the name given, the tutorial's quests cleared.
		internal static void Arrange(GameServer.Server server, string token, string name)
		{
			UserData user = server.Api.User(token);
			user.profile.nickName = name;
			foreach (uint quest in new uint[] { 1, 2 }) user.questParticipations[quest] = new UserQuestParticipationData { isCleared = true };
		}

		// arrange is given the auth token once the user is registered, before its status is read again.
		static PlayModeMenu PlayMode(Action<string> arrange, bool fullParty)
		{
			// A new start: no connection left from an earlier run in this process.
			PhotonNetwork.Disconnect();
			MenuUser.Until(() => PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated);
			ShopTests.Menu(token => {
				if (fullParty) FullParty();
				arrange(token);
			});
			return OtherMenuTests.Shown<PlayModeSelectScreen>().GetComponentInChildren<PlayModeMenu>();
		}

		// The play mode's create-room button, the popup's quick-match box if asked (tapped: pressed, released, clicked, as
		// UICamera passes it), its friend or random match, the first dungeon and its first quest, the party select's OK: the
		// matching room's menu.
		static MatchingRoomMenu CreateRoom(PlayModeMenu playMode, bool random = false, bool quickMatch = false)
		{
			OtherMenuTests.Press(playMode.btnSelectCreateRoom.gameObject);
			RoomConfigPopup config = QuestPlayTests.TopPopup<RoomConfigPopup>();
			if (quickMatch)
			{
				GameObject box = config.checkQuickMatch.gameObject;
				box.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
				box.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
				box.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
			OtherMenuTests.Press((random ? config.btnRandomMatch : config.btnFriendMatch).gameObject);
			OtherMenuTests.Press(OtherMenuTests.Shown<DungeonSelectionScreen>().GetComponentInChildren<DungeonSelectionRow>().button.gameObject);
			OtherMenuTests.Press(OtherMenuTests.Shown<QuestSelectionScreen>().GetComponentInChildren<UISimpleGridCell>().transform.Find("Background").gameObject);
			OtherMenuTests.Press(OtherMenuTests.Shown<MultiPlayPartySelectScreen>().GetComponentInChildren<MultiPlayPartySelectRow>().confirmButton.gameObject);
			return OtherMenuTests.Shown<MatchingRoomScreen>().GetComponentInChildren<MatchingRoomMenu>();
		}

		[Fact]
		public void ARoomCreatedFromThePlayModeReachesTheMatchingRoomShowingItsCode()
		{
			PlayModeMenu playMode = PlayMode(server, true);
			var log = ShopTests.Logged;
			MatchingRoomMenu room = CreateRoom(playMode);
			Assert.True(room.inviteRoot.activeSelf);
			string code = room.inviteRoot.transform.Find("Number").GetComponent<UISysFontLabel>().Text;
			var find = new MultiPlayFindRoomAPI(new MultiPlayFindRoomRequest { shareId = code });
			Assert.Null(QuestPlayTests.Run(find));
			Assert.Equal(PhotonNetwork.room.name, find.Response.roomId);
			// A player in the lobby is listed the room's mode, not its code.
			int actor = (int)System.Text.Json.Nodes.JsonNode.Parse(server.Rooms.Call("/connect", new byte[0]).Body)["actor"];
			string listing = System.Text.Encoding.UTF8.GetString(server.Rooms.Call("/poll", System.Text.Encoding.UTF8.GetBytes("{\"actor\":" + actor + ",\"after\":0}")).Body);
			Assert.Contains("\"matchingMode\":[\"i\",1]", listing);
			Assert.DoesNotContain(code, listing);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// The join button's party select refuses a party of three; with four its OK opens the room search, whose code
		// input's code that no room has is refused by the server.
		[Fact]
		public void AJoinNeedsFourInThePartyAndACodeNoRoomHasIsRefused()
		{
			PlayModeMenu playMode = PlayMode(server, false);
			var log = ShopTests.Logged;
			OtherMenuTests.Press(playMode.btnSelectJoinRoom.gameObject);
			SimpleButton ok = OtherMenuTests.Shown<MultiPlayPartySelectScreen>().GetComponentInChildren<MultiPlayPartySelectRow>().confirmButton;
			OtherMenuTests.Press(ok.gameObject);
			MenuUser.Until(() => Phone.Message() == "popup.main.multiplay_error.character_shortage");
			OtherMenuTests.Press(QuestPlayTests.TopPopup<SimpleMessagePopup>().middleButton);
			Assert.False(UnityEngine.Object.FindObjectOfType(typeof(RoomSearchScreen)));
			FullParty();
			OtherMenuTests.Press(ok.gameObject);
			OtherMenuTests.Press(OtherMenuTests.Shown<RoomSearchScreen>().btnSearch.gameObject);
			UnitedFrontCodeInputPopup input = QuestPlayTests.TopPopup<UnitedFrontCodeInputPopup>();
			input.GetComponentInChildren<UIFormattedSysInput>().SendMessage("OnInput", "NOROOM", SendMessageOptions.DontRequireReceiver);
			OtherMenuTests.Press(input.transform.Find("Participation").gameObject);
			SimpleMessageWithDetailPopup refused = QuestPlayTests.TopPopup<SimpleMessageWithDetailPopup>();
			// The error's detail ends with the start of its code's hash.
			Assert.EndsWith("-" + MD5.Hash("not_found").Substring(0, 5), (string)refused.localizedDetail.I18nParameters[0]);
			Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(MatchingRoomScreen)));
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// The two players' meeting, quest and results: the host here, the guest in its own process (tests/Guest, which runs Guest).
		[Fact]
		public void TwoPlayersMeetInTheLobbyAndBothWinTheMultiplayQuestTheHostKicksOff()
		{
			using (var guest = new GuestRun(server))
			{
				PlayModeMenu playMode = PlayMode(server, true);
				var log = ShopTests.Logged;
				string guestToken = guest.Expect("token ");
				Arrange(server, guestToken, "Aki");
				guest.Say("go");
				MatchingRoomMenu room = CreateRoom(playMode, true, true);
				SimpleButton kickoff = room.transform.Find("Kickoff/Button").GetComponent<SimpleButton>();
				Assert.False(kickoff.enabled);
				guest.Say(PhotonNetwork.room.name);
				Wait(() => kickoff.enabled && Members(room).Contains("Aki"));
				guest.Expect("joined");
				guest.Say("leave");
				Wait(() => !kickoff.enabled && !Members(room).Contains("Aki"));
				guest.Say("again");
				Wait(() => kickoff.enabled && Members(room).Contains("Aki"));
				OtherMenuTests.Press(kickoff.gameObject);
				// The sub-leader choice, on both sides (the game closes it before its show: it takes no touches but its kick-off).
				var subLeader = (SelectLeaderSkillPopup)ScreenController.Instance.TopPopup;
				guest.Expect("sub-leader");
				// The kick-off; this player waits (a slower device) until the guest's download shows: the guest's start reopens
				// the sub-leader choice (over its own start's loading popup) on a change of this player's properties until then.
				OtherMenuTests.Press(subLeader.kickOffButton.gameObject);
				guest.Expect("download");
				Wait(() => Application.loadedLevelName == "Quest", 60);
				guest.Expect("quest");
				UserCurrentQuestParticipationData played = SG2Instance.User.Data.currentQuestParticipation;
				Assert.Equal(QuestPlayMode.Multiplay, played.playMode);
				Assert.Equal(new[] { "Mika", "Aki" }, played.multiplayNicknames);
				// Both started it at the server: the dragon's nest takes five.
				Assert.Equal(15u, server.Api.User(guestToken).stamina.lastUpdatedStamina);
				Assert.Equal(15u, server.Api.User(SG2Instance.UserAccount.AuthToken).stamina.lastUpdatedStamina);
				// The battle: each player's finger plays the board on its turn; the guest's turns reach this player's battle as
				// its allies' attacks (sent to the others only; the receiver's, once the quest has set it up), and both win.
				QuestSocketReceiver receiver = QuestController.Instance.gameRoomManager.Receiver;
				Wait(() => receiver.onRecvAllyAttackHandler != null);
				var attacks = new List<SocketAllyAttackData>();
				receiver.onRecvAllyAttackHandler += attacks.Add;
				string[] luck, friends = Won(out luck, () => { guest.Say("cleared"); guest.Expect("cleared"); });
				Assert.NotEmpty(attacks);
				Assert.Equal(new[] { "Mika", "Aki" }, luck);
				Assert.Equal(new[] { "Aki" }, friends);
				Assert.Equal("won Mika", guest.Expect(""));
				// The win merged into the user data as the server holds it.
				UserData user = SG2Instance.User.Data, served = server.Api.User(SG2Instance.UserAccount.AuthToken);
				Assert.True(user.questParticipations[played.request.questId].isCleared);
				Assert.Equal(served.score.coins, user.score.coins);
				Assert.Equal(served.deck.Keys.OrderBy(id => id), user.deck.Keys.OrderBy(id => id));
				string[] thrown = Exceptions(log).Concat(Exceptions(guest.Errors)).ToArray();
				Assert.True(thrown.Length == 0, string.Join("\n", thrown));
			}
		}

		// The exceptions logged (a line and the stack under it), less the game's own one as a quest leaves for the Menu: its
		// UnloadAll (at a tween's end) drops the puzzle before the frame's other updates, and GameRoomManager.CountThinkingTime
		// reads it once more (a NullReferenceException in its first frame).
		internal static string[] Exceptions(IEnumerable<string> log)
		{
			return System.Text.RegularExpressions.Regex.Split(string.Join("\n", log), "\n(?! )")
				.Where(e => e.Contains("Exception: ") && !System.Text.RegularExpressions.Regex.IsMatch(e, "NullReferenceException: [^\n]*\n +at GameRoomManager\\.CountThinkingTime\\(\\)")).ToArray();
		}

		// The guest's part, in its own process: a user of its own registered at the test's server (which arranges it
		// when told its token), then what the test says: the room to join from the room search, a leave, a join again by
		// the search's quick match; then the quest to its win and the results.
		public static int Guest(string[] args)
		{
			var said = new System.Collections.Concurrent.BlockingCollection<string>();
			new System.Threading.Thread(() => { for (string line; (line = Console.ReadLine()) != null;) said.Add(line); }) { IsBackground = true }.Start();
			Func<string> heard = () => { string line = null; Wait(() => said.TryTake(out line), 120); return line; };
			PlayModeMenu playMode = PlayMode(token => { Console.WriteLine("guest: token " + token); heard(); }, true);
			string room = heard();
			OtherMenuTests.Press(playMode.btnSelectJoinRoom.gameObject);
			OtherMenuTests.Press(OtherMenuTests.Shown<MultiPlayPartySelectScreen>().GetComponentInChildren<MultiPlayPartySelectRow>().confirmButton.gameObject);
			RoomSearchScreen search = OtherMenuTests.Shown<RoomSearchScreen>();
			Join(search, room);
			Console.WriteLine("guest: joined");
			Assert.Equal("leave", heard());
			OtherMenuTests.Press(OtherMenuTests.Shown<MatchingRoomScreen>().transform.Find("Contents/TopPanel/Bar/BackButton").gameObject);
			Assert.Equal("again", heard());
			Join(OtherMenuTests.Shown<RoomSearchScreen>(), room, true);
			Wait(() => ScreenController.Instance.TopPopup is SelectLeaderSkillPopup, 60);
			Console.WriteLine("guest: sub-leader");
			Wait(() => ScreenController.Instance.TopPopup is MatchingSyncDownloadPopup, 60);
			Console.WriteLine("guest: download");
			Wait(() => Application.loadedLevelName == "Quest", 60);
			Console.WriteLine("guest: quest");
			string[] luck, friends = Won(out luck, () => {
				Console.WriteLine("guest: cleared");
				string line;
				Assert.True(said.TryTake(out line, 60000) && line == "cleared", "the host's clear did not show");
			});
			Console.WriteLine("guest: won " + string.Join(",", friends));
			return 0;
		}

		// The finger plays the quest to its win and taps the results on in the menu; the luck bonus's players (its screen
		// tapped), then those the friend request after the results offers. At its quest's clear this player's engine waits
		// (a slower device) until the other's clear shows (cleared): the quest leaves the room as its clear ends, and one that
		// leaves before the other has won drops it (a guest left by its room's owner loses the quest).
		static string[] Won(out string[] luck, Action cleared)
		{
			var finger = new GameObject("Finger").AddComponent<Player.Finger>();
			Wait(() => UnityEngine.Object.FindObjectOfType(typeof(QuestClearBanner)) != null, 120);
			cleared();
			LuckBonusScreen bonus = null;
			Wait(() => (bonus = UnityEngine.Object.FindObjectOfType(typeof(LuckBonusScreen)) as LuckBonusScreen) != null && bonus.enabled, 120);
			luck = Names(bonus, "MiddlePanel/UserParam/NickName");
			OtherMenuTests.Press(bonus.transform.Find("Button").gameObject);
			FriendRequstScreen friend = null;
			Wait(() => (friend = UnityEngine.Object.FindObjectOfType(typeof(FriendRequstScreen)) as FriendRequstScreen) != null && friend.enabled);
			UnityEngine.Object.Destroy(finger.gameObject);
			return Names(friend, "UserParam/NickName");
		}

		static string[] Names(SimpleScreen screen, string label)
		{
			return screen.GetComponentsInChildren<UISimpleGridCell>().Select(row => row.transform.Find(label).GetComponent<UISysFontLabel>().Text).ToArray();
		}

		// The names the matching room's player rows show.
		static string[] Members(MatchingRoomMenu room)
		{
			return room.GetComponentsInChildren<MatchingPlayerRow>().Select(row => row.transform.Find("JoinedRoot")).Where(joined => joined.gameObject.activeSelf)
				.Select(joined => joined.Find("PlayerName").GetComponent<UISysFontLabel>().Text).ToArray();
		}

		// The room search's row of the room named (the update pressed until it is listed), or then the search's quick
		// match; its yes: the matching room.
		static void Join(RoomSearchScreen search, string room, bool quickMatch = false)
		{
			RoomInfoRow row = null;
			Wait(() =>
			{
				row = search.GetComponentsInChildren<RoomInfoRow>().FirstOrDefault(r => r.RoomData.name == room);
				if (row == null && search.enabled) OtherMenuTests.Press(search.btnUpdate.gameObject);
				return row != null;
			});
			OtherMenuTests.Press((quickMatch ? search.btnQuickMatch : row.contentButton).gameObject);
			OtherMenuTests.Press(QuestPlayTests.TopPopup<SimpleMessageWithDetailPopup>().rightButton);
			OtherMenuTests.Shown<MatchingRoomScreen>();
		}

		// Steps the engine until done, its game time paced to the clock as a player's is (Engine.Run): the other player's
		// process keeps its own time, and the game's waits for it (a turn's hand-over, a player's thinking) count game time.
		static void Wait(Func<bool> done, float seconds = 30)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for (float elapsed = 0f; !done(); elapsed += 1f / 30f)
			{
				Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
				int ahead = (int)((elapsed - clock.Elapsed.TotalSeconds) * 1000);
				if (ahead > 0) System.Threading.Thread.Sleep(ahead);
				Engine.Step(1f / 30f);
			}
		}

		// The guest's process, reached through the proxy setting at the test's server; its lines are read as they come and
		// it is killed at the end whatever happened.
		sealed class GuestRun : IDisposable
		{
			readonly System.Diagnostics.Process process;
			readonly System.Collections.Concurrent.ConcurrentQueue<string> lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
			readonly System.Collections.Concurrent.ConcurrentQueue<string> said = new System.Collections.Concurrent.ConcurrentQueue<string>();
			public readonly System.Collections.Concurrent.ConcurrentQueue<string> Errors = new System.Collections.Concurrent.ConcurrentQueue<string>();

			public GuestRun(GameServer.Server server)
			{
				var start = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + System.IO.Path.Combine(AppContext.BaseDirectory, "Guest.dll") + "\"")
				{
					RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
				};
				start.Environment["http_proxy"] = start.Environment["https_proxy"] = "http://127.0.0.1:" + server.Port;
				process = System.Diagnostics.Process.Start(start);
				process.OutputDataReceived += (sender, e) => {
					if (e.Data != null) said.Enqueue(e.Data);
					if (e.Data != null && e.Data.StartsWith("guest: ")) lines.Enqueue(e.Data.Substring(7));
				};
				process.ErrorDataReceived += (sender, e) => { if (e.Data != null) { Errors.Enqueue(e.Data); said.Enqueue(e.Data); } };
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
			}

			// The guest's next line, which starts as given; the rest of it. This player's engine waits meanwhile. A guest that
			// has ended may have lines not yet read: its output is read to its end first.
			public string Expect(string start)
			{
				string line = null;
				System.Threading.SpinWait.SpinUntil(() => lines.TryDequeue(out line) || process.HasExited, 60000);
				if (line == null && process.HasExited)
				{
					process.WaitForExit();
					lines.TryDequeue(out line);
				}
				Assert.True(line != null, (process.HasExited ? "the guest ended" : "the guest said nothing for 60 s") + "; its last lines:\n"
					+ string.Join("\n", said.Skip(Math.Max(0, said.Count - 40))));
				Assert.StartsWith(start, line);
				return line.Substring(start.Length);
			}

			public void Say(string line)
			{
				process.StandardInput.WriteLine(line);
				process.StandardInput.Flush();
			}

			// This player leaves the room too, so that no event of it reaches a later test's scene.
			public void Dispose()
			{
				PhotonNetwork.Disconnect();
				MenuUser.Until(() => PhotonNetwork.connectionStateDetailed == PeerState.PeerCreated);
				if (!process.HasExited) process.Kill(true);
				process.Dispose();
			}
		}

		// The party select's edit button opens the formation on its party; the formation's back returns to the party select.
		// The formation's load logs the game's own NullReferenceException (PartyTests): no other.
		[Fact]
		public void ThePartySelectsEditButtonOpensTheFormation()
		{
			PlayModeMenu playMode = PlayMode(server, false);
			var log = ShopTests.Logged;
			OtherMenuTests.Press(playMode.btnSelectJoinRoom.gameObject);
			MultiPlayPartySelectScreen select = OtherMenuTests.Shown<MultiPlayPartySelectScreen>();
			OtherMenuTests.Press(select.GetComponentInChildren<MultiPlayPartySelectRow>().partyEditButton.gameObject);
			PartyFormationScreen formation = PartyTests.Shown<PartyFormationScreen>(null);
			OtherMenuTests.Press(formation.backButton.gameObject);
			MenuUser.Until(() => formation == null && select.enabled);
			Assert.Empty(PartyTests.Others(Exceptions(log)));
		}
	}
}
