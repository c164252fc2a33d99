using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Jobs 26-29: the battle's turns, enemy skills, achievements and quest abilities, built as the quest scene builds them,
	// on the server stand-in's master data.
	[Collection("GameServer")]
	public class BattleTests
	{
		readonly MasterData master;

		public BattleTests(GameServerFixture fixture)
		{
			master = fixture.Server.Master.Read<MasterData>();
			master.commonDefinitions.luckToCriticalMultiplier = 0;   // no critical hits at random: each hit is the plan's plain damage
		}

		// The quest scene's controller (unawakened) and the game's SG2Instance, with this master data and a quest in progress.
		static QuestController Quest(MasterData master)
		{
			QuestController quest = PuzzleTests.Quest();
			GameStart.Boot();
			global::SG2Instance.Master.Data = master;
			global::SG2Instance.User.Data = new UserData {
				currentQuestParticipation = new UserCurrentQuestParticipationData { battleStateData = new UserCurrentQuestBattleStateData() },
			};
			return quest;
		}

		static MasterQuestConditionalAchievementData Achievement(uint id, uint type, uint value1, uint value2, bool hasLimit = false)
		{
			return new MasterQuestConditionalAchievementData { achievementId = id, hasLimit = hasLimit,
				condition = new MasterQuestAchievementConditionData { type = type, effectValue1 = value1, effectValue2 = value2 } };
		}

		// Fields that the quest scene's loaders set on objects the tests build without art (AllyController.Create,
		// EnemyController.Create, BattleController.Initialize and QuestController.Awake set them once the bundles are in).
		static void Set(object target, string field, object value)
		{
			FieldInfo info = null;
			for (Type type = target.GetType(); info == null; type = type.BaseType)
				info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			info.SetValue(target, value);
		}

		static void Call(object target, string method, params object[] args)
		{
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
		}

		static Transform Child(Transform parent, string path, params Type[] components)
		{
			foreach (string name in path.Split('/')) {
				Transform child = parent.Find(name);
				if (child == null) {
					child = new GameObject(name, components).transform;
					child.parent = parent;
				}
				parent = child;
			}
			return parent;
		}

		// A unit prefab reduced to the children its controller finds.
		static T Unit<T>(string name) where T : TeamUnitController
		{
			var go = new GameObject(name);
			go.SetActive(false);
			UISprite body = Child(go.transform, "Base/Body", typeof(UISprite), typeof(UISpriteAnimator)).GetComponent<UISprite>();
			body.atlas = new GameObject("Atlas").AddComponent<UIAtlas>();   // the code measures the body by its sprite
			body.atlas.spriteList.Add(new UIAtlas.Sprite { name = body.spriteName = "body" });
			Child(go.transform, "Base/Shadow");
			T unit = go.AddComponent<T>();
			go.SetActive(true);
			return unit;
		}

		// The quest's battle with its allies (first one leads) and enemies, at the start of the quest (on a saved board if given);
		// its displays, board and prefabs as the Player's quest scene builds them.
		static BattleController Battle(MasterData master, uint[] characters, uint[] enemies, UserQuestPuzzleData board = null)
		{
			QuestController quest = Quest(master);
			var participation = global::SG2Instance.User.Data.currentQuestParticipation;
			var state = participation.battleStateData;
			state.masterData = master;
			state.allyData = new List<UserQuestAllyData>();
			state.alliesData = new UserQuestAlliesData { alliesStateData = new UserQuestAlliesStateData() };
			state.progressData = new UserQuestProgressData { isEnableLeaderSkill = true };
			state.puzzleData = board ?? new UserQuestPuzzleData();
			Set(quest, "_participation", participation);

			var go = new GameObject("Battle");
			go.SetActive(false);
			foreach (string anchor in new string[] { "TopLeft", "BottomRight", "MiddleCenter", "ScreenTopLeft", "ScreenBottomRight" })
				Child(go.transform, anchor, typeof(UIAnchorEx));
			foreach (string layer in new string[] { "BottomLayer", "MiddleLayer", "TopLayer", "UILayer", "ScreenLeft" })
				Child(go.transform, "BottomRight/Stage/" + layer);
			BattleController battle = go.AddComponent<BattleController>();
			go.AddComponent<BattleUIController>();
			go.AddComponent<AlliesController>();
			go.AddComponent<EnemiesController>();
			var prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			Child(new GameObject("UIRoot", typeof(UIRoot), typeof(UIRootHelper)).transform, "Camera", typeof(Camera), typeof(UICamera));
			new GameObject("BattleEventNotifier", typeof(BattleEventNotifier));
			quest.puzzle = Player.Scenes.Puzzle(go.transform, prefabs.transform, battle);
			Player.Scenes.Battle(go, prefabs.transform, quest.puzzle);
			Player.Bundles.Defaults(go);
			Player.Bundles.Defaults(prefabs);
			go.SetActive(true);
			quest.puzzle.Initialize(Puzzle.ProducerType.Normal, -1, (uint)WeaponType.Bit, state);
			Set(battle, "_participation", participation);
			Set(battle, "_state", state.progressData);
			Set(battle, "_turn", new BattleTurn(0, 0));
			quest.battle = battle;
			quest.gimmick = new GameObject("Gimmick").AddComponent<GimmickController>();

			var allies = new AllyController[characters.Length];
			for (int i = 0; i < allies.Length; i++) {
				var data = new UserQuestAllyData { allyStateData = new UserQuestAllyStateData { skillTurns = 8 } };
				state.allyData.Add(data);
				allies[i] = Unit<AllyController>("Ally" + i);
				Set(allies[i], "allyIndex", i);
				Set(allies[i], "_proxy", new UserCharacterProxy(new UserPublicLeaderData { characterId = characters[i], level = 1 }, master));
				Set(allies[i], "_allyData", data);
				Set(allies[i], "_state", data.allyStateData);
				allies[i].InitializeState(battle);
				Call(allies[i], "createAbilityData");
				allies[i].attackMotion = new HOTMotionSeq { tweens = new HOTMotionTween[0] };
				allies[i].FixMotions(battle.Allies);
			}
			battle.Allies.TestCharacter_InitializeUnits(allies);
			Call(battle.Allies, "InitializeState", battle);

			var units = new EnemyController[enemies.Length];
			for (int i = 0; i < units.Length; i++) {
				var data = new UserQuestEnemyData { enemyStateData = new UserQuestEnemyStateData { hitPoints = 10000, maxHitPoints = 10000, previousHitPoints = 10000 },
					enemySkillStates = new UserQuestEnemySkillStateDataMap() };
				units[i] = Unit<EnemyController>("Enemy" + i);
				Set(units[i], "_proxy", new UserBattleEnemyProxy(new UserBattleEnemyData { enemyId = enemies[i], level = 1 }, master));
				Set(units[i], "_enemyData", data);
				Set(units[i], "_state", data.enemyStateData);
				Set(units[i], "_damageEffectWeapons", new List<WeaponController>());
				Set(units[i], "_enemySkillStates", data.enemySkillStates);
				units[i].InitializeState(battle);
				Call(units[i], "InitializeEnemySkill", battle.Enemies);
				units[i].CreateStatusUI(battle, battle.Enemies.statusPrefab);
			}
			Set(battle.Enemies, "_units", units);
			battle.CreateBattlePlan();
			return battle;
		}

		[Fact]
		public void AlliesPlanDoublesDamageOnAWeakEnemyHalvesItOnAStrongOneAndTheLeaderSkillBoostsGuns()
		{
			// The gunner leads (its leader skill: guns +50%) with the swordsman, against a bat (a bit).
			BattleController battle = Battle(master, new uint[] { 101, 301 }, new uint[] { 2 });
			AllyController gun = battle.Allies.Units[0], sword = battle.Allies.Units[1];
			Assert.Equal(master.characters[101].minAttackPoints * 3 / 2, gun.AttackPoints);   // level 1
			Assert.Equal(master.characters[301].minAttackPoints, sword.AttackPoints);
			Assert.Equal(master.characters[101].minHitPoints + master.characters[301].minHitPoints, battle.Allies.HitPoints);

			battle.Turn.AddChain((int)WeaponType.Gun, 3);
			battle.Turn.AddChain((int)WeaponType.Sword, 3);
			battle.BattlePlan.CreateBattlePlanInfomation(battle, battle.Turn, null);
			var plan = battle.BattlePlan.GetPlanInfomation();
			Assert.Equal(2, plan.allyPlan.Count);
			var hit = plan.allyPlan[0].damageInfo;
			Assert.Equal("Ally0", plan.allyPlan[0].attackAllyName);
			Assert.Equal(WeaponAffinity.Low, hit.attckerAffinity);
			Assert.InRange(hit.damagePoints, gun.AttackPoints / 2 * 95 / 100 - 1, gun.AttackPoints / 2 * 104 / 100);   // -5%..+4%, halved (the game truncates a float: 140 * 0.95f gives 132)
			hit = plan.allyPlan[1].damageInfo;
			Assert.Equal(WeaponAffinity.High, hit.attckerAffinity);
			Assert.InRange(hit.damagePoints, sword.AttackPoints * 2 * 95 / 100 - 1, sword.AttackPoints * 2 * 104 / 100);
		}

		[Fact]
		public void EnemiesPlanFiresSkillsWhenTheirConditionsHoldAndABarrierCutsTheHits()
		{
			// The dragon: the iron wall against swords before the first turn, a fixed-damage tackle every 2nd attack, mines every 3rd.
			BattleController battle = Battle(master, new uint[] { 101, 301 }, new uint[] { 9 });
			EnemyController dragon = battle.Enemies.Units[0];
			Assert.IsType<EnemySkillAbsoluteDamageAttack>(dragon.GetSkill(1));
			Assert.IsType<EnemySkillMine>(dragon.GetSkill(3));

			// As the battle's start plans the preemptive skills and runs them before the allies' first turn.
			battle.BattlePlan.CreatePreemptivePlanInfomation(battle);
			Assert.Equal(2, Assert.Single(battle.BattlePlan.GetEnemiesPreemtiveAttack()).skillIdx);
			bool done = false;
			battle.Enemies.PreemptiveAttack(battle, () => done = true);
			for (int i = 0; i < 100 && !done; i++) Engine.Step(1f / 30f);
			Assert.True(done);

			// Each turn the gun and the sword chain three; the dragon's 1st attack is plain, its 2nd the tackle, its 3rd the mines.
			var plans = new List<BattleTurnAlliesPlan.PlanEnemyInfomation>();
			List<BattleTurnAlliesPlan.PlanAllyInfomation> hits = null;
			for (int turn = 1; turn <= 3; turn++)
			{
				if (turn > 1) battle.Turn.Next();
				battle.Turn.AddChain((int)WeaponType.Gun, 3);
				battle.Turn.AddChain((int)WeaponType.Sword, 3);
				battle.BattlePlan.CreateBattlePlanInfomation(battle, battle.Turn, null);
				plans.Add(Assert.Single(battle.BattlePlan.GetPlanInfomation().enemyPlan));
				hits = hits ?? battle.BattlePlan.GetPlanInfomation().allyPlan;
			}
			uint gun = battle.Allies.Units[0].AttackPoints, sword = battle.Allies.Units[1].AttackPoints;
			Assert.InRange(hits[0].damageInfo.damagePoints, gun * 2 * 95 / 100 - 1, gun * 2 * 104 / 100);   // doubled on the dragon, a sword
			Assert.InRange(hits[1].damageInfo.damagePoints, sword / 2 * 95 / 100 - 1, sword / 2 * 104 / 100);   // halved by the barrier
			Assert.False(plans[0].IsSkill);
			int attack = (int)master.enemyParamLevelTypes[master.enemies[9].enemyParamTypeId][0].attackPoints;
			Assert.InRange(plans[0].damagePoint, attack * 95 / 100 - 1, attack * 104 / 100);
			Assert.Equal((int)battle.Allies.HitPoints - plans[0].damagePoint, plans[0].damageAfterHP);
			Assert.True(plans[1].IsSkill);
			Assert.Equal(1, plans[1].skillIdx);
			Assert.True(plans[2].IsSkill);
			Assert.Equal(3, plans[2].skillIdx);
			Assert.Matches("^\\{\"enable\":true,\"x\":\\[\\d,\\d\\],\"y\":\\[\\d,\\d\\]\\}$", plans[2].skillEffectJson);   // two cells become mines
		}

		// The enemies' turn: mines planned on a priority that names a cell twice still end, and an attack with a skill the
		// enemy lacks still completes.
		[Fact]
		public void EnemiesPlanMinesOnARepeatedPriorityAndFinishTheirAttackPastASkillTheyLack()
		{
			// The dragon lays mines on every attack, swords first and swords again (33), more of them than the board has cells:
			// the plan stops once every sword is taken (the planning runs on its own thread, so that a hang fails here).
			master.enemySkillConditions[3].effectValue2 = 1;
			master.enemySkillMetas[3].effectValue3 = 33;
			master.enemySkillMetas[3].effectValue4 = 40;
			BattleController battle = Battle(master, new uint[] { 101, 301 }, new uint[] { 9 });
			var planning = new Thread(() => battle.BattlePlan.CreateBattlePlanInfomation(battle, battle.Turn, null)) { IsBackground = true };
			planning.Start();
			Assert.True(planning.Join(5000));
			var plan = Assert.Single(battle.BattlePlan.GetPlanInfomation().enemyPlan);
			Assert.Equal(3, plan.skillIdx);
			Assert.StartsWith("{\"enable\":true,", plan.skillEffectJson);

			// A planned skill the dragon lacks (as a multiplay plan may name one): the enemies' attack still completes.
			plan.skillIdx = 4;
			bool done = false;
			battle.Enemies.Attack(battle, () => done = true);
			for (int i = 0; i < 100 && !done; i++) Engine.Step(1f / 30f);
			Assert.True(done);
		}

		// The allies' turn: a chain goes to the enemy with the least HP left, and a skill that shaves a share of the enemies'
		// HP takes that share.
		[Fact]
		public void AlliesAimAtTheEnemyWithTheLeastHitPointsAndTheShavingSkillTakesItsShare()
		{
			// The gunner alone against three bats (not weak to guns) at 1000, 500 and 800 HP: its chain goes to the 500 one.
			master.characterSkills[1].skillType = 5;   // its skill shaves 30% off each enemy's HP
			master.characterSkills[1].effectValue3 = 30;
			I18nInstance.GetLanguage();   // the translator, as the game's boot sets it up: a skill without a name is none
			BattleController battle = Battle(master, new uint[] { 101 }, new uint[] { 2, 2, 2 });
			uint[] hitPoints = { 1000, 500, 800 };
			for (int i = 0; i < 3; i++)
				Set(battle.Enemies.Units[i], "_state", new UserQuestEnemyStateData { hitPoints = hitPoints[i], maxHitPoints = 1000, previousHitPoints = hitPoints[i] });
			battle.Turn.AddChain((int)WeaponType.Gun, 3);
			battle.BattlePlan.CreateBattlePlanInfomation(battle, battle.Turn, null);
			Assert.Equal("Enemy1", Assert.Single(battle.BattlePlan.GetPlanInfomation().allyPlan).targetEnemyName);

			// As the quest plans the skill when its button is pressed: 300 off the 1000 one.
			battle.CreateSkillPlan(battle.Allies.Units[0]);
			Assert.Equal(300u, battle.SkillAlliesPlan.PlanInfo.executePlan.damageInfos[0].damagePoints);
		}

		[Fact]
		public void BattleAchievementsAreMetOrMissedFromTheBattleEvents()
		{
			// The quest's own "chain of 5", with more conditions to meet or miss.
			MasterQuestData quest = master.dungeons[1].quests[2];
			uint chainOf5 = quest.conditionalAchievements[0].achievementId;
			quest.conditionalAchievements.AddRange(new[] {
				Achievement(1, 1, 2, 3),                   // erase swords at least twice
				Achievement(2, 6, 4, 0),                   // never connect more than 4 panels
				Achievement(3, 17, 100, 0),                // take at most 100 damage in all
				Achievement(4, 1, 1, 0, true),             // already earned, and only once
			});
			Quest(master);
			global::SG2Instance.User.Data.achievements = new UserAchievementDataMap();
			global::SG2Instance.User.Data.achievements[4] = new UserAchievementData();

			// As QuestController joins the controller to the battle's notifier.
			var achievements = new GameObject("BattleAchievement").AddComponent<BattleAchievementController>();
			achievements.Initialize(1, 2);
			var notifier = new GameObject("BattleEventNotifier").AddComponent<BattleEventNotifier>();
			notifier.OnDidErasePanel += achievements.OnDidErasePanel;
			notifier.OnDidAllyDamage += achievements.OnDidAllyDamage;
			notifier.OnDidClearQuest += achievements.OnDidClearQuest;

			var state = global::SG2Instance.User.Data.currentQuestParticipation.battleStateData.battleAchievementData.conditionState;
			Assert.False(state.ContainsKey(4));
			notifier.OnErasePanel(3, 3, 3);
			notifier.OnErasePanel(1, 4, 4);
			Assert.False(state[1].isCleared);
			notifier.OnErasePanel(3, 4, 4);
			Assert.True(state[1].isCleared);
			notifier.OnAllyDamage(60);
			notifier.OnErasePanel(1, 5, 5);
			notifier.OnClearQuest(40, 100, new List<UserCharacterProxy>());
			Assert.True(state[chainOf5].isCleared);
			Assert.False(state[2].isCleared);                          // a chain of 5 was connected
			Assert.True(state[3].isCleared);
		}

		[Fact]
		public void MineSweeperAndFootworkAlliesAnswerTheMinesAChainSetsOff()
		{
			// The shield bearer sweeps mines and has footwork; the gunner has neither. Three swords at the end of row 0, two mines
			// (30 and 50) beside the first of them only; guns elsewhere.
			var board = new UserQuestPuzzleData { gridCellValue = new int[36], gridCellGimmickValue = new int[36] };
			for (int i = 0; i < 36; i++) board.gridCellValue[i] = i / 6 % 2 == 1 && i % 6 == 5 ? 0 : i >= 3 && i <= 5 ? 1 : 2;
			board.gridCellValue[2] = board.gridCellValue[8] = (int)WeaponType.Mine;
			board.gridCellGimmickValue[2] = 30;
			board.gridCellGimmickValue[8] = 50;
			BattleController battle = Battle(master, new uint[] { 401, 101 }, new uint[0], board);
			AllyController shield = battle.Allies.Units[0];
			uint hitPoints = battle.Allies.HitPoints;

			// As QuestController starts the gimmicks (their effects load through the scene's loaders; none here) and joins the
			// puzzle's to them; then the finger draws the chain and lifts.
			QuestController quest = QuestController.Instance;
			new GameObject("ResourceLoader", typeof(ResourceLoader));
			new GameObject("AssetBundleManager", typeof(AssetBundleManager));
			quest.gimmick.Initialize();
			PuzzleController puzzle = battle.puzzleController;
			puzzle.OnDidActiveGimmick += (PuzzleController.OnDidActiveGimmickHandler)Delegate.CreateDelegate(typeof(PuzzleController.OnDidActiveGimmickHandler), quest, "OnPuzzleDidActiveGimmick");
			puzzle.EnableGestures();
			for (int column = 3; column <= 5; column++) Call(puzzle, "ConnectToChain", puzzle.GetPuzzleCellAt(0, column));
			Call(puzzle, "OnFingerUp", new FingerUpEvent { Finger = new Finger() });

			// The sweeper takes no damage and gets the gauge buff (5 points a mine); its footwork is not counted again.
			var buff = Assert.Single(shield.Buff.GetBuffStates((uint)SkillTypeData.CATEGORY.COMBINE_BATTLE_START, true, true)).state;
			Assert.Equal(10, buff.combineSkill.effectValue3);
			Assert.Equal(3, buff.turnLeft);
			Assert.Equal(hitPoints - (30 + 50), battle.Allies.HitPoints);   // the mines' average times their count, on the gunner alone
		}
	}
}
