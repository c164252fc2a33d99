/*
 * Checks which dungeons and quests the menu offers. Each of the first three tests builds master
 * data with MenuWorld.Master, adds dungeons whose events sit at offsets from MenuWorld.Now, starts
 * the world with MenuWorld.Start, then reads a UserDungeonParticipationListProxy for one dungeon
 * type. The last test instead drives the running menu on the shared server, pressing buttons and
 * checking the screens shown.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Job 7: which dungeons and quests the player may choose, by schedule, weekday and progress; their achievement lists.
	[Collection("GameServer")]
	public class QuestChoiceTests
	{
		readonly GameServer.Server server;

		public QuestChoiceTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		static readonly string[] weekDays = { "sun", "mon", "tue", "wed", "thu", "fri", "sat" };

		/// <summary>
		/// One quest, with number 1, is stored under questId, and each event under questId * 10
		/// plus its index. Dungeon 8 below, with quest 80 and two events, gets event ids 800 and
		/// 801, and the later check expects 801.
		/// </summary>
		static MasterDungeonData Dungeon(uint type, uint number, uint questId, params MasterDungeonEventData[] events)
		{
			var dungeon = new MasterDungeonData { type = type, number = number, quests = new MasterQuestDataMap(), events = new MasterDungeonEventDataMap() };
			dungeon.quests[questId] = new MasterQuestData { number = 1 };
			for (int i = 0; i < events.Length; i++)
			{
				dungeon.events[questId * 10 + (uint)i] = events[i];
			}
			return dungeon;
		}

		/// <summary>
		/// The dates are MenuWorld.Now plus the offsets, cast to uint. The day flag is a decimal
		/// number with one digit per weekday, and the default 1111111 sets every day.
		/// </summary>
		static MasterDungeonEventData Event(long from, long to, uint dayOfWeekFlg = 1111111)
		{
			return new MasterDungeonEventData { startDate = (uint)(MenuWorld.Now + from), endDate = (uint)(MenuWorld.Now + to), dayOfWeekFlg = dayOfWeekFlg };
		}

		/// <summary>
		/// The weekDays table starts at Sunday, matching DayOfWeek, where Sunday is 0.
		/// </summary>
		static MasterDungeonWeeklyScheduleData Weekly(DayOfWeek day, string from, string to)
		{
			return new MasterDungeonWeeklyScheduleData { weekDay = weekDays[(int)day], timeFrom = from, timeTo = to };
		}

		[Fact]
		public void SpecialMissionsListOnlyDungeonsOpenByDateWeekdayAndSchedule()
		{
			DayOfWeek today = DateTime.Now.DayOfWeek;
			DayOfWeek tomorrow = (DayOfWeek)(((int)today + 1) % 7);
			// This sets only tomorrow's digit, with Sunday leftmost, taken in UTC. On a UTC Friday
			// (5), (5 + 1) % 7 = 6 gives 10^0 = 1, that is 0000001, which is Saturday only.
			uint tomorrowFlag = (uint)Math.Pow(10, 6 - ((int)DateTime.UtcNow.DayOfWeek + 1) % 7);   // zone offset 0
			MasterData master = MenuWorld.Master();
			// The expected listing is as follows. Dungeon 1 is open by date alone; 2 is open all
			// today; 3 is scheduled only tomorrow; 4 is flagged only for tomorrow; 5 ended a
			// second ago; 6 is scheduled for today's date; 7 allows rank 1 at most; 8 has two
			// overlapping events. Hence 1, 2, 6 and 8 are expected.
			master.dungeons[1] = Dungeon(1, 1, 10, Event(-100, 1000));
			MasterDungeonEventData weekly = Event(-100, 1000);
			weekly.weeklyScheduleData = new[] { Weekly(today, "0000", "2359"), Weekly(tomorrow, "0000", "1200") };
			master.dungeons[2] = Dungeon(1, 2, 20, weekly);
			MasterDungeonEventData notToday = Event(-100, 1000);
			notToday.weeklyScheduleData = new[] { Weekly(tomorrow, "0000", "2359") };
			master.dungeons[3] = Dungeon(1, 3, 30, notToday);
			master.dungeons[4] = Dungeon(1, 4, 40, Event(-100, 1000, tomorrowFlag));
			master.dungeons[5] = Dungeon(1, 5, 50, Event(-1000, -1));
			MasterDungeonEventData dated = Event(-100, 1000);
			dated.scheduleData = new[] { new MasterDungeonScheduleData { publishAt = DateTime.Now.ToString("yyyyMMdd"), timeFrom = "0000", timeTo = "2359" } };
			master.dungeons[6] = Dungeon(1, 6, 60, dated);
			master.dungeons[7] = Dungeon(1, 7, 70, Event(-100, 1000));
			master.dungeons[7].quests[70].restriction = new MasterQuestRestrictionData { maxUserRank = 1 };
			master.dungeons[8] = Dungeon(1, 8, 80, Event(-200, 1000), Event(-100, 50));
			MenuWorld.Start(MenuWorld.User(), master);
			// At 09:30 this is 570, so the open time left is 2160 - 570 = 1590 minutes: 1440 to
			// midnight plus 720 to tomorrow's noon. The bound one lower allows for the clock
			// turning over before the list is built.
			int minuteOfDay = DateTime.Now.Hour * 60 + DateTime.Now.Minute;

			var list = new UserDungeonParticipationListProxy((uint)MasterDungeonProxy.DungeonType.SpecialMission);
			Assert.Equal(new uint[] { 1, 2, 6, 8 }, list.Participations.Select(p => p.proxy.DungeonId));
			// Today's schedule runs to midnight and joins tomorrow's morning: 12 hours more.
			Assert.InRange(list.Participations[1].proxy.RemainOpenTime, 2160 - minuteOfDay - 1, 2160 - minuteOfDay);
			// Index 3 is dungeon 8. Event 800 runs from 200 before now to 1000 after, and event
			// 801 from 100 before to 50 after, so its due time falls between 40 and 50.
			MasterDungeonProxy overlapping = list.Participations[3].proxy;
			Assert.Equal(801u, overlapping.CurrentEventId);   // of two running events the later started wins
			Assert.InRange(overlapping.DueInSeconds, 40u, 50u);
		}

		[Fact]
		public void NormalDungeonsListUpToTheNextNewQuestAndTheFirstClearedEndsTheTutorial()
		{
			MasterData master = MenuWorld.Master();
			master.dungeons[1] = Dungeon(0, 1, 11, Event(-100, 1000));
			master.dungeons[1].quests[12] = new MasterQuestData { number = 2 };
			master.dungeons[2] = Dungeon(0, 2, 21, Event(-100, 1000));
			master.dungeons[2].quests[22] = new MasterQuestData { number = 2, restriction = new MasterQuestRestrictionData { minUserRank = 3 } };
			master.dungeons[2].quests[23] = new MasterQuestData { number = 3 };
			master.dungeons[3] = Dungeon(0, 3, 31, Event(-100, 1000));
			// Quests 11 and 12 are cleared, which finishes dungeon 1. Quest 22 was tried but not
			// cleared, and 21, 23 and 31 have no record.
			UserData user = MenuWorld.User();
			user.questParticipations[11] = new UserQuestParticipationData { isCleared = true };
			user.questParticipations[12] = new UserQuestParticipationData { isCleared = true };
			user.questParticipations[22] = new UserQuestParticipationData { isCleared = false };
			MenuWorld.Start(user, master);

			var list = new UserDungeonParticipationListProxy((uint)MasterDungeonProxy.DungeonType.Normal);
			Assert.Equal(2, list.Participations.Count);   // no record reaches dungeon 3 and dungeon 2 is not cleared
			Assert.Equal(UserDungeonParticipationListProxy.ClearState.Cleared, list.Participations[0].clearState);
			var second = list.Participations[1];
			Assert.Equal(UserDungeonParticipationListProxy.ClearState.New, second.clearState);
			Assert.Equal(new uint[] { 21, 22 }, second.questParticipations.Select(q => q.questId));   // up to the last one tried
			Assert.Equal(UserDungeonParticipationListProxy.ClearState.Tried, second.questParticipations[1].clearState);
			Assert.False(second.questParticipations[1].canParticipate);   // rank 2 under the minimum 3
			Assert.True(list.IsTutorialCleared);
			// The expected count of 2 matches the two cleared quests of dungeon 1.
			Assert.Equal(2, list.TutorialQuestClearCount);
		}

		[Fact]
		public void HuntDungeonsStayListedBeforeAndAfterTheirEventWhilePublished()
		{
			MasterData master = MenuWorld.Master();
			master.dungeons[1] = Dungeon(3, 1, 10, Event(100, 200));
			master.dungeons[2] = Dungeon(3, 2, 20, Event(-300, -200));
			master.dungeons[3] = Dungeon(3, 3, 30, Event(-500, -400), Event(400, 500));
			master.dungeons[4] = Dungeon(3, 4, 40, Event(1000, 2000));
			uint now = MenuWorld.Now;
			// Dungeon 1 is published and its event is still ahead. Dungeon 2 is published and its
			// event is over. Dungeon 3 has no hunt data and sits between an event that ended 400
			// ago and one starting in 400. Dungeon 4 is not published until 500 from now, so it is
			// left out.
			master.dungeons[1].hunt = new MasterHuntDungeonData { publishStart = now - 100, publishEnd = now + 1000 };
			master.dungeons[2].hunt = new MasterHuntDungeonData { publishStart = now - 400, publishEnd = now + 100 };
			master.dungeons[4].hunt = new MasterHuntDungeonData { publishStart = now + 500, publishEnd = now + 3000 };
			MenuWorld.Start(MenuWorld.User(), master);

			var list = new UserDungeonParticipationListProxy((uint)MasterDungeonProxy.DungeonType.Hunt);
			Assert.Equal(new uint[] { 1, 2, 3 }, list.Participations.Select(p => p.proxy.DungeonId));
			Assert.Equal(new uint[] { 1, 3, 2 }, list.Participations.Select(p => p.proxy.GetPublishStatus()));   // before, after, and inside the gap of two events
			// The current hunt event is expected to be the very participation object of dungeon 1,
			// whose event is still to come.
			Assert.Same(list.Participations[0], list.GetCurrentPublishHuntEvent());
		}

		// In the Player's Menu the dungeon row's achievement button opens the dungeon's list, and the quest row's the
		// quest's: quest 3's header shows its complete reward over a row for its goal.
		[Fact]
		public void AchievementListsOpenFromTheDungeonAndQuestRows()
		{
			ShopTests.Menu(server);
			// This is quest 3 of dungeon 4, taken from the master data the running menu loaded
			// rather than from a MenuWorld-built set. It gives the expected titles.
			MasterQuestData dragon = SG2Instance.Master.Data.dungeons[4].quests[3];
			// Log lines are captured from here on, so the last check fails the test on any logged
			// exception.
			var log = OtherMenuTests.Log();
			OtherMenuTests.Press(OtherMenuTests.Shown<PlayModeSelectScreen>().GetComponentInChildren<PlayModeMenu>().btnSelectSolo.gameObject);
			DungeonSelectionRow row = Array.Find(OtherMenuTests.Shown<DungeonSelectionScreen>().GetComponentsInChildren<DungeonSelectionRow>(), r => r.Participation.proxy.DungeonId == 4);
			OtherMenuTests.Press(row.dungeonAchievementButton.gameObject);
			DungeonAchievementMainScreen dungeon = OtherMenuTests.Shown<DungeonAchievementMainScreen>();
			// This waits until the achievement list has built a row before asserting on it.
			MenuUser.Until(() => dungeon.GetComponentInChildren<DungeonAchievementRow>() != null);
			Assert.Equal(dragon.name.ToString(), Assert.Single(dungeon.GetComponentsInChildren<DungeonAchievementRow>()).transform.Find("Title/Label").GetComponent<UILabel>().text);
			OtherMenuTests.Press(dungeon.transform.Find("Contents/TopPanel/Bar/BackButton").gameObject);

			OtherMenuTests.Press(OtherMenuTests.Shown<DungeonSelectionScreen>().GetComponentsInChildren<DungeonSelectionRow>().First(r => r.Participation.proxy.DungeonId == 4).button.gameObject);
			// The quest row's achievement button is the SimpleButton whose parent is named
			// Achievement.
			OtherMenuTests.Press(OtherMenuTests.Shown<QuestSelectionScreen>().GetComponentsInChildren<SimpleButton>().First(b => b.transform.parent.name == "Achievement").gameObject);
			QuestAchievementMainScreen quest = OtherMenuTests.Shown<QuestAchievementMainScreen>();
			QuestAchievementHeader header = quest.GetComponentInChildren<QuestAchievementHeader>();
			// The header's reward contents must be shown, and the single row below must carry the
			// quest's first conditional achievement name.
			Assert.True(header.transform.Find("Reward/Contents").gameObject.activeInHierarchy);
			Assert.Equal(dragon.conditionalAchievements[0].name.ToString(), Assert.Single(quest.GetComponentsInChildren<QuestAchievementRow>()).transform.Find("Title/Label").GetComponent<UILabel>().text);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}
	}
}
