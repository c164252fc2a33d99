using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

		// The quest tutorial at its step, at subStep or past it.
		static bool At(uint step, uint subStep)
		{
			QuestController quest = QuestController.Instance;
			return quest != null && quest.tutorial.StepIndex == step && quest.tutorial.SubStepIndex >= subStep;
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

		// Jobs 24-26 and the tutorial from the start: the finger plays the first tutorial quest in the Player's own Quest
		// scene (the board, its chains, the allies' and enemies' turns) to its win; back in the Menu the win is merged and
		// shown; then the menu tutorial's lessons as the Player's Menu scene shows them: fortify, the helper choice and
		// the second quest, the nickname (an empty one first, refused by the game), to the tutorial's end; then the next boot's
		// Menu for the returning user.
		[Fact]
		public void TheFingerPlaysTheTutorialFromTheStartToItsEnd()
		{
			string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			var calls = new StringWriter();
			server.Log = calls;
			Boot(data);
			var log = OtherMenuTests.Log();
			Player.Finger finger = new GameObject("Finger").AddComponent<Player.Finger>();
			finger.emptyNickname = true;
			Assert.True(StepUntil(() => Application.loadedLevelName == "Quest"));
			string token = SG2Instance.UserAccount.AuthToken;
			Assert.True(StepUntil(() => Application.loadedLevelName == "Menu" && Object.FindObjectOfType(typeof(MissionClearWindow)) != null));
			Assert.True(finger.chains > 0);
			SG2.UserData user = server.Api.User(token);
			Assert.Contains(user.questParticipations.Values, p => p.isCleared);   // quests/win
			Assert.Equal(user.score.coins, SG2Instance.User.Data.score.coins);
			Assert.Equal(user.deck.Count, SG2Instance.User.Data.deck.Count);   // the drop

			// Fortify (the leader with the drop), then the second quest with the NPC helper.
			Assert.True(StepUntil(() => Application.loadedLevelName == "Quest"));
			Assert.Contains("characters/fortify 200", calls.ToString());
			Assert.Contains("POST https://api.game-server.example:3002/api/characters/fortify 200", calls.ToString());   // the API through TLS
			Assert.True(new UserPartyProxy().GetLeaderUserCharacterFromPartyIndex(0).level > 1);
			UserQuestStartRequest start = SG2Instance.User.Data.currentQuestParticipation.request;
			Assert.Equal(2u, start.questId);
			Assert.True(start.useHelperNpc);
			Assert.Equal(1u, start.helperNpcId);
			// Its lessons: the weakness (step 2), the skill (3), the super chain (4). When the lesson moves on from the skill
			// (3.2, its end) each of its hits (as many as its data says) has landed; step 4 starts with the last battle.
			Assert.True(StepUntil(() => At(3, 2)));
			BattleController battle = QuestController.Instance.battle;
			BattleController.DamageInformation[] hits = battle.SkillAlliesPlan.PlanInfo.executePlan.damageInfos;
			Assert.Equal(SG2Instance.Master.Data.characterSkills[1].effectValue2, hits.Length);
			Assert.All(hits, hit => Assert.Equal(hit.damageCount, hit.attackCount));
			Assert.True(StepUntil(() => At(4, 1)));
			Assert.Equal(battle.TotalCount, battle.Count);

			// Its win and mission clear (the achievements' alert), then the nickname: the empty one is refused before any call.
			Assert.True(StepUntil(() => Object.FindObjectOfType(typeof(MissionClearAchievementContents)) != null));
			Assert.Equal(2, server.Api.User(token).questParticipations.Values.Count(p => p.isCleared));
			Assert.True(StepUntil(() => Phone.Message() == "popup.main.user_nickname.syntax_invalid"));
			Assert.DoesNotContain("users/nickname", calls.ToString());
			Assert.True(StepUntil(() => SG2Instance.User.Data.profile.nickName == "Mika"));
			Assert.Equal("Mika", server.Api.User(token).profile.nickName);
			Assert.True(new UserDungeonParticipationListProxy(0, true).IsTutorialCleared);
			Assert.True(StepUntil(() => Object.FindObjectOfType(typeof(DungeonSelectionScreen)) != null));
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
			server.Log = null;

			// The next boot on its folder (the same day): the saved user's login bonus, tapped through by the finger (the
			// day's reward on its popup), then the cumulative login popup and the play mode select, whose solo row opens the
			// dungeon list; the Menu's next entry shows no login bonus again.
			UserContLoginRewardData bonus = SG2Instance.User.Data.contLoginRewards;
			Assert.Equal(1u, bonus.loginRepeatCount);
			Boot(data);
			log = OtherMenuTests.Log();
			new GameObject("Finger").AddComponent<Player.Finger>();
			LoginBonusCurrentPopup today = null;
			Assert.True(StepUntil(() => (today = Object.FindObjectOfType(typeof(LoginBonusCurrentPopup)) as LoginBonusCurrentPopup) != null));
			Assert.Equal(UserRewardFormatUtils.GetIconSpriteName(bonus.rewards[1][0]), today.bonusIcon.iconSprite.GetComponent<UISprite>().spriteName);
			Assert.True(StepUntil(() => Object.FindObjectOfType(typeof(CumulativeLoginPopup)) != null));
			PlayModeSelectScreen playMode = null;
			Assert.True(StepUntil(() => (playMode = Object.FindObjectOfType(typeof(PlayModeSelectScreen)) as PlayModeSelectScreen) != null && playMode.enabled));
			Assert.Null(Object.FindObjectOfType(typeof(LoginBonusScreen)));
			Assert.Null(SG2Instance.User.Data.contLoginRewards);
			OtherMenuTests.Press(playMode.GetComponentInChildren<PlayModeMenu>().btnSelectSolo.gameObject);
			Assert.True(StepUntil(() => Object.FindObjectOfType(typeof(DungeonSelectionScreen)) != null));
			Engine.LoadScene("Menu");
			Assert.True(StepUntil(() => (playMode = Object.FindObjectOfType(typeof(PlayModeSelectScreen)) as PlayModeSelectScreen) != null && playMode.enabled));
			Assert.Single(log, line => line.StartsWith("Countly: cont_login.open"));

			// Then a quest as a user chooses it (solo, the special dungeons, the first, its quest, a player's helper, start), played
			// by the finger to its win; the friend request screen then offers the helper: its request reaches the server and
			// its OK closes it back to the Menu.
			server.Log = calls = new StringWriter();
			OtherMenuTests.Press(playMode.GetComponentInChildren<PlayModeMenu>().btnSelectSolo.gameObject);
			Assert.True(StepUntil(() => Object.FindObjectOfType(typeof(DungeonSelectionScreen)) != null));
			OtherMenuTests.Press(((DungeonSelectionScreen)Object.FindObjectOfType(typeof(DungeonSelectionScreen))).specialModeButton);
			Func<DungeonSelectionRow, bool> cave = row => row.Participation.questParticipations.Any(q => q.questId == 11);
			Func<SimpleButton, bool> quest = b => b.Data is UserDungeonParticipationListProxy.QuestParticipation && ((UserDungeonParticipationListProxy.QuestParticipation)b.Data).questId == 11;
			Assert.True(StepUntil(() => Row(cave) != null));
			OtherMenuTests.Press(Row(cave).button.gameObject);
			Assert.True(StepUntil(() => Row(quest) != null));
			OtherMenuTests.Press(Row(quest).gameObject);
			Assert.True(StepUntil(() => Row<HelperThumbRowContents>(row => row.enabled) != null));
			OtherMenuTests.Press(Row<HelperThumbRowContents>(row => true).transform.Find("Background").gameObject);
			Assert.True(StepUntil(() => Row<QuestConfirmationRow>(row => row.confirmButton.enabled) != null));
			uint coins = server.Api.User(token).score.coins;
			OtherMenuTests.Press(Row<QuestConfirmationRow>(row => true).confirmButton.gameObject);
			Assert.True(StepUntil(() => Application.loadedLevelName == "Quest"));
			string helper = SG2Instance.User.Data.currentQuestParticipation.request.helperUserId;
			Assert.False(string.IsNullOrEmpty(helper));
			FriendRequstScreen friend = null;
			Assert.True(StepUntil(() => (friend = Object.FindObjectOfType(typeof(FriendRequstScreen)) as FriendRequstScreen) != null && friend.enabled));
			// The cave's 200 coins, doubled by its event, on both sides.
			Assert.Equal(coins + 400, server.Api.User(token).score.coins);
			Assert.Equal(coins + 400, SG2Instance.User.Data.score.coins);
			OtherMenuTests.Press(friend.GetComponentInChildren<FriendRequestRow>().transform.Find("Request/Button").gameObject);
			SimpleMessagePopup sent = QuestPlayTests.TopPopup<SimpleMessagePopup>();
			Assert.Contains("friends/requests/send 200", calls.ToString());
			OtherMenuTests.Press(sent.middleButton);
			Assert.True(StepUntil(() => friend.enabled));
			OtherMenuTests.Press(friend.transform.Find("Button").gameObject);
			Assert.True(StepUntil(() => friend == null && Object.FindObjectOfType(typeof(SimpleScreen)) != null));
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
			server.Log = null;
		}

		// The first shown row of a kind that fits.
		static T Row<T>(Func<T, bool> fits) where T : Component
		{
			return Object.FindObjectsOfType(typeof(T)).Cast<T>().FirstOrDefault(row => row.gameObject.activeInHierarchy && fits(row));
		}
	}
}
