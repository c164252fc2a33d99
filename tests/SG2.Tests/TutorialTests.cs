using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Job 23: where the menu and quest tutorials start again and when they are over.
	public class TutorialTests
	{
		// The tutorial dungeon of three quests, the first `cleared` of them cleared; the party leader has `experience`.
		static MenuTutorialController MenuTutorial(string nickName, int cleared, uint experience)
		{
			MasterData master = MenuWorld.Master();
			master.characters[101] = new MasterCharacterData { number = 1, maxLevel = 1 };
			var dungeon = new MasterDungeonData { type = 0, number = 1, quests = new MasterQuestDataMap(), events = new MasterDungeonEventDataMap() };
			dungeon.events[1] = new MasterDungeonEventData { startDate = MenuWorld.Now - 100, endDate = MenuWorld.Now + 1000, dayOfWeekFlg = 1111111 };
			master.dungeons[1] = dungeon;
			UserData user = MenuWorld.User();
			user.profile.nickName = nickName;
			for (uint i = 1; i <= 3; i++)
			{
				dungeon.quests[i] = new MasterQuestData { number = i };
				if (i <= cleared) user.questParticipations[i] = new UserQuestParticipationData { isCleared = true };
			}
			user.deck["a"] = new UserCharacterData { characterId = 101, level = 1, experiencePoints = experience };
			user.party.AddRange(new[] { "a", "", "", "" });
			MenuWorld.Start(user, master);
			var tutorial = new GameObject("Tutorial").AddComponent<MenuTutorialController>();
			tutorial.Initialize();
			return tutorial;
		}

		[Fact]
		public void MenuTutorialResumesAtTheStageOfTheClearedTutorialQuests()
		{
			MenuTutorialController tutorial = MenuTutorial(null, 0, 0);
			Assert.True(tutorial.IsEnabled);
			Assert.Equal((int)TutorialController.State.STORY, tutorial.Index);

			tutorial = MenuTutorial("Tester", 1, 0);
			Assert.Equal((int)TutorialController.State.MATERIAL, tutorial.Index);
			Assert.Equal(0u, tutorial.StepIndex);   // the leader is not fortified yet
			Assert.Equal(1u, MenuTutorial("Tester", 1, 30).StepIndex);

			tutorial = MenuTutorial("Tester", 3, 0);
			Assert.False(tutorial.IsEnabled);
			Assert.Equal(-1, tutorial.Index);
			Assert.False(tutorial.Resume());
			Assert.False(tutorial.RaiseEvent(MenuTutorialEvent.WHEN_BACK, null));
		}

		[Fact]
		public void QuestTutorialKeepsItsProgressInTheQuestParticipation()
		{
			Engine.Reset();
			var state = new UserQuestTutorialData { index = 1, stepIndex = 4, subStepIndex = 13 };
			var participation = new UserCurrentQuestParticipationData { battleStateData = new UserCurrentQuestBattleStateData { tutorialData = state } };
			var tutorial = new GameObject("QuestTutorial").AddComponent<QuestTutorialController>();
			tutorial.Initialize(participation);
			Assert.True(tutorial.IsEnabled);
			Assert.False(tutorial.IsComplete);
			state.subStepIndex = 14;
			Assert.True(tutorial.IsComplete);   // tutorial 1 ends past step 4.13
			state.index = 0;
			state.stepIndex = 5;
			state.subStepIndex = 2;
			Assert.False(tutorial.IsComplete);  // tutorial 0 ends past step 5.2

			state.index = 2;
			tutorial.Initialize(participation);
			Assert.False(tutorial.IsEnabled);
			Assert.Equal(-1, participation.battleStateData.tutorialData.index);
		}
	}
}
