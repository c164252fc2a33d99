using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Job 23: where the menu and quest tutorials start again and when they are over, on the server stand-in's tutorial dungeon.
	[Collection("GameServer")]
	public class TutorialTests
	{
		readonly GameServer.Server server;

		public TutorialTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// A new user of the server with the first `cleared` tutorial quests cleared; the party leader has `experience`.
		MenuTutorialController MenuTutorial(string nickName, uint cleared, uint experience)
		{
			MenuUser.Start(server, null, user => {
				if (nickName != null) user.profile.nickName = nickName;
				for (uint questId = 1; questId <= cleared; questId++)
					user.questParticipations[questId] = new UserQuestParticipationData { isCleared = true };
				user.deck[user.party[0]].experiencePoints = experience;
			});
			var tutorial = new GameObject("Tutorial").AddComponent<MenuTutorialController>();
			tutorial.Initialize();
			return tutorial;
		}

		[Fact]
		public void MenuTutorialResumesAtTheStageOfTheClearedTutorialQuests()
		{
			// A new user has no nickname yet and starts with the story; back from it, the tutorial counts it finished.
			MenuTutorialController tutorial = MenuTutorial(null, 0, 0);
			Assert.Null(MenuUser.Data.profile.nickName);
			Assert.True(tutorial.IsEnabled);
			Assert.Equal((int)TutorialController.State.STORY, tutorial.Index);
			var log = OtherMenuTests.Log();
			tutorial.RaiseEvent(MenuTutorialEvent.OnStoryDidFinish, null);   // as TutorialStoryScreen.StartTutorialQuest raises it
			Assert.Contains(log, line => line.StartsWith("Countly: tutorial.finish_story "));

			tutorial = MenuTutorial("Tester", 1, 0);
			Assert.Equal((int)TutorialController.State.MATERIAL, tutorial.Index);
			Assert.Equal(0u, tutorial.StepIndex);   // the leader is not fortified yet
			Assert.Equal(1u, MenuTutorial("Tester", 1, 30).StepIndex);

			// Both tutorial quests cleared: the nickname is asked while there is none, then the tutorial is over.
			Assert.Equal((int)TutorialController.State.NICKNAME, MenuTutorial(null, 2, 0).Index);
			tutorial = MenuTutorial("Tester", 2, 0);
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
