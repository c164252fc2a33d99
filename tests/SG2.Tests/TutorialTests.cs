using System.Diagnostics;
using System.Threading;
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

		// Tutorial 1's lessons: the weakness (step 2), the skill (step 3) and the super chain (step 4), which starts as its quest's
		// last battle starts. Quest 2 is started as the menu starts it, its tutorial put at step 2 as the helper lesson leaves it,
		// and played in the Player's Quest scene by the Player's finger, which taps what each lesson waits on: the enemy to target,
		// the charged leader's skill and its popup's OK, the super chain. When the lesson moves on from the skill (3.2, its end),
		// each of its hits (as many as its data says) has landed. The finger wins the first battle (its enemies left a hit point
		// each); at the last one step 4 goes on to the quest's win and its mission clear.
		[Fact]
		public void SecondTutorialQuestGoesThroughItsLessonsToItsWin()
		{
			QuestPlayTests.Boot();
			Player.Scenes.Register();
			string token = QuestPlayTests.Register();
			server.Api.User(token).questParticipations[1] = new UserQuestParticipationData { isCleared = true };
			SG2Instance.User.Data.ForgetValuesUpdateTimes();
			QuestPlayTests.Status();
			MenuController menu = QuestPlayTests.Menu();
			menu.tutorial.Initialize();
			Assert.Equal(1, menu.tutorial.Index);
			bool started = false;
			menu.StartQuest(new QuestStartDetailInfo { dungeonId = 1, questId = 2 }, null, null, (apiError, resourceError) => {
				Assert.Null(apiError);
				Assert.Null(resourceError);
				UserQuestTutorialData state = SG2Instance.User.Data.currentQuestParticipation.battleStateData.tutorialData;
				Assert.Equal(1, state.index);
				state.stepIndex = 2;
				started = true;
			});
			var finger = new GameObject("Finger").AddComponent<Player.Finger>();
			var log = OtherMenuTests.Log();
			QuestTutorialController tutorial;
			BattleController.DamageInformation[] hits = null;
			int superChainBattle = 0;
			bool skillPopup = false, weakened = false;
			for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 90; Thread.Sleep(1))
			{
				Engine.Step(1f / 30f);
				if (Object.FindObjectOfType(typeof(MissionClearAchievementContents)) != null) break;
				tutorial = (QuestTutorialController)Object.FindObjectOfType(typeof(QuestTutorialController));
				QuestController quest = QuestController.Instance;
				if (tutorial == null || quest == null || quest.battle == null) continue;
				skillPopup |= ScreenController.Instance.TopPopup is SkillFirePopup;
				if (hits == null && tutorial.StepIndex == 3 && tutorial.SubStepIndex == 2)
				{
					hits = quest.battle.SkillAlliesPlan.PlanInfo.executePlan.damageInfos;
					Assert.All(hits, hit => Assert.Equal(hit.damageCount, hit.attackCount));
				}
				if (!weakened && tutorial.StepIndex == 4)
				{
					foreach (EnemyController enemy in quest.battle.Enemies.Units) if (enemy != null) enemy.ReplaceHitPoint(1);
					weakened = true;
				}
				if (superChainBattle == 0 && tutorial.StepIndex == 4 && tutorial.SubStepIndex > 0)
				{
					superChainBattle = quest.battle.Count;
					Assert.Equal(quest.battle.TotalCount, superChainBattle);
				}
			}
			Assert.True(started);
			Assert.True(skillPopup);
			Assert.Equal(SG2Instance.Master.Data.characterSkills[1].effectValue2, hits.Length);
			Assert.Equal(2, superChainBattle);   // not won at the first battle
			Assert.True(finger.chains > 0);
			Assert.True(server.Api.User(token).questParticipations[2].isCleared);   // quests/win
			Assert.Equal("Menu", Application.loadedLevelName);
			Assert.NotNull(Object.FindObjectOfType(typeof(MissionClearAchievementContents)));
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}
	}
}
