using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Job 7's helpers: the list HelperSelectionScreen.LoadHelpers shows, the help history MenuController.StartQuest counts and
	// the helper reward.
	[Collection("GameServer")]
	public class HelperTests
	{
		readonly GameServer.Server server;

		public HelperTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		static UserPublicProfileData Profile(uint characterId, uint secondsAgo, string nickName = "Player")
		{
			return new UserPublicProfileData { nickName = nickName, rank = 2, lastAccessAt = MenuWorld.Now - secondsAgo,
				leader = new UserPublicLeaderData { characterId = characterId, level = 1 } };
		}

		MasterData Master()
		{
			return server.Master.Read<MasterData>();
		}

		// The Player's HelperSelectionScreen (its list, rows, description row and sort button), as the quest screen pushes it.
		// The screen's OnWillAddHelper hook takes each helper the grid would show, in order, and leaves its row out.
		static HelperSelectionScreen Screen(List<UserPublicProfileProxy> rows)
		{
			var prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject quests = Player.Scenes.QuestChoice(prefabs.transform).GetComponent<DungeonSelectionScreen>().selectQuestPrefab;
			var screen = (HelperSelectionScreen)SimpleScreen.Instantiate(quests.GetComponent<QuestSelectionScreen>().selectHelperPrefab, new GameObject("Main").transform);
			screen.OnWillAddHelper = helper => { rows.Add(helper); return null; };
			return screen;
		}

		static string[] Ids(List<UserPublicProfileProxy> list) { return list.Select(h => h.userId).ToArray(); }

		[Fact]
		public void ListShowsAllowedNpcsThenDrawnFriendsAndOthersByLastAccess()
		{
			MasterData master = Master();
			UserData user = MenuWorld.User();
			user.helpers = new UserPublicProfileDataMap { { "h1", Profile(101, 50) }, { "f1", Profile(101, 100) }, { "bad", Profile(101, 5, "") } };
			user.friends = new UserPublicProfileDataMap { { "f1", Profile(101, 100) }, { "f2", Profile(301, 200) }, { "f3", Profile(101, 150) },
				{ "f4", Profile(101, 25 * 3600) } };
			MenuWorld.Start(user, master);
			for (uint help = 0; help < master.commonDefinitions.maxHelpCount; help++)
				SG2Instance.UserHelperHistory.AddHelperCount("f3");

			// The tutorial's second quest, with its sword NPC helper.
			MasterQuestData quest = master.dungeons[1].quests[2];
			var shown = new List<UserPublicProfileProxy>();
			HelperSelectionScreen screen = Screen(shown);
			screen.LoadHelpers(new QuestStartDetailInfo { quest = quest });
			Assert.Equal(Ids(screen.Helpers), Ids(shown));
			// f3 has used its helps, f4 is out of time, "bad" has no name; h1 is the one other drawn.
			Assert.Equal(new[] { "1", "h1", "f1", "f2" }, Ids(shown));
			Assert.True(shown[0].IsNpc);
			Assert.Equal(quest.npcHelpers[1].profile.nickName.ToString(), shown[0].nickName);
			Assert.Same(quest.npcHelpers[1], ((UserNpcHelperProxy)shown[0]).NpcData);
			Assert.True(shown[2].IsFriend);
			Assert.False(shown[1].IsFriend);

			// A quest without swords leaves out the NPC and f2.
			quest.restriction.allowSwordCharacter = false;
			shown.Clear();
			Screen(shown).LoadHelpers(new QuestStartDetailInfo { quest = quest });
			Assert.Equal(new[] { "h1", "f1" }, Ids(shown));
		}

		[Fact]
		public void HelpCountIsKeptUntilTheFriendIsOnlineAgainOrAWeekOld()
		{
			MasterData master = Master();
			UserData user = MenuWorld.User();
			user.friends = new UserPublicProfileDataMap { { "f1", Profile(101, 100) }, { "old", Profile(101, 8 * 24 * 3600) } };
			MenuWorld.Start(user, master);
			UserHelperHistoryManager history = SG2Instance.UserHelperHistory;
			uint helps = master.commonDefinitions.maxHelpCount;
			for (uint help = 0; help < helps; help++)
				history.AddHelperCount("f1");
			history.AddHelperCount("old");
			history.AddHelperCount("nobody");   // not a helper nor a friend: not counted
			Assert.Equal(0u, history.GetHelpCount("nobody"));
			Assert.Empty(new UserHelperListProxy().All);

			// The next run of the game reads the counts back.
			GameStart.Reboot();
			SG2Instance.Master.Data = master;
			SG2Instance.User.Data = user;
			history = SG2Instance.UserHelperHistory;
			Assert.Equal(helps, history.GetHelpCount("f1"));

			// A status brings f1's newer access: its count starts over; the week-old entry is dropped.
			UserPublicProfileDataMap friends = new UserPublicProfileDataMap { { "f1", Profile(101, 10) }, { "old", user.friends["old"] } };
			Assert.Null(SG2Instance.User.UpdateData((prev, cur, now) => cur.ReadFriends(friends, now)));
			Assert.Equal(new[] { "f1" }, Ids(new UserHelperListProxy().All));
			Assert.Equal(0u, history.GetHelpCount("f1"));
			Assert.Equal(0u, history.GetHelpCount("old"));
		}

		// Job 7's helper reward: another user wins a quest with this user's leader as helper (started and won as the menu
		// does it); this user's next start shows the helper reward popup in the Player's Menu (the help counted as a
		// stranger's, its points added) and its OK goes on to the play mode select.
		[Fact]
		public void HelpInAnothersWonQuestShowsTheHelperRewardOnTheNextStart()
		{
			string first = FriendTests.Saved(server, "Aki");
			string helper = SG2Instance.User.Data.registry.userId;
			uint points = SG2Instance.User.Data.score.friendPoints;
			FriendTests.Saved(server, "Ben");
			bool loaded = false;
			Engine.RegisterScene("Quest", () => loaded = true);
			QuestPlayTests.Menu().StartQuest(new QuestStartDetailInfo { dungeonId = 1, questId = 1, helperId = helper }, null, null, (apiError, resourceError) => { });
			MenuUser.Until(() => loaded);
			HuntTests.Win(() => SG2Instance.User.Data.currentQuestParticipation == null);

			FriendTests.Menu(first);
			var log = OtherMenuTests.Log();
			HelperRewardPopup popup = null;
			MenuUser.Until(() => (popup = (HelperRewardPopup)Object.FindObjectOfType(typeof(HelperRewardPopup))) != null && popup.enabled);
			uint help = Master().commonDefinitions.isNotFriendPoints;
			Assert.Equal(new object[] { 1u }, popup.transform.Find("Point/NotFriend/Count").GetComponent<LocalizedUILabelHelper>().I18nParameters);
			Assert.Equal(help.ToString(), popup.transform.Find("Point/NotFriend/Value").GetComponent<UILabel>().text);
			Assert.Equal(points + help, SG2Instance.User.Data.score.friendPoints);
			OtherMenuTests.Press(popup.middleButton);
			FriendTests.Top<PlayModeSelectScreen>();
			Assert.Null(SG2Instance.User.Data.helperReward);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}
	}
}
