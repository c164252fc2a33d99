using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Jobs 26-29: the battle's turns, enemy skills, achievements and quest abilities, built as the quest scene builds them.
	public class BattleTests
	{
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

		static MasterData Master()
		{
			return new MasterData {
				commonDefinitions = new MasterCommonDefinitionsData(), dungeons = new MasterDungeonDataMap(),
				characters = new MasterCharacterDataMap(), characterParamTypes = new MasterCharacterParamTypeDataMap(),
				characterGrowthTypes = new MasterCharacterGrowthTypeDataMap(), characterSkills = new MasterCharacterSkillDataMap(),
				characterLeaderSkills = new MasterCharacterLeaderSkillDataMap(), characterAbility = new MasterCharacterAbilityDataMap(),
				enemies = new MasterEnemyDataMap(), enemyParamLevelTypes = new MasterEnemyParamLevelTypeDataMap(),
				enemySkills = new MasterEnemySkillDataMap(), enemySkillMetas = new MasterEnemySkillMetaDataMap(),
				enemySkillConditions = new MasterEnemySkillConditionDataMap(),
			};
		}

		static void Character(MasterData master, uint id, uint weaponType, uint attack, uint leaderSkillId = 0, params string[] abilities)
		{
			master.characters[id] = new MasterCharacterData { weaponType = weaponType, maxLevel = 10, characterLeaderSkillId = leaderSkillId,
				minAttackPoints = attack, maxAttackPoints = attack, minHitPoints = 1000, maxHitPoints = 1000,
				minRecoveryPoints = 100, maxRecoveryPoints = 100, criticalDamageMultiplier = 1500, abilities = abilities };
		}

		static void Enemy(MasterData master, uint id, uint weaponType, uint attack, params uint[] skillIds)
		{
			master.enemies[id] = new MasterEnemyData { weaponType = weaponType, enemyParamTypeId = id, turnsRequired = 1 };
			var level = new MasterEnemyParamLevelTypeData { hitPoints = 10000, attackPoints = attack, skills = new MasterEnemyParamLevelSkillDataMap() };
			foreach (uint skillId in skillIds)
				level.skills[skillId] = new MasterEnemyParamLevelSkillData { weight = 1 };
			master.enemyParamLevelTypes[id] = new MasterEnemyParamLevelTypeData[] { level };
		}

		static void EnemySkill(MasterData master, uint id, uint skillType, int effectValue5, uint conditionType, int condition1, int condition2, int condition3)
		{
			master.enemySkills[id] = new MasterEnemySkillData { enemySkillMetaId = id };
			master.enemySkillMetas[id] = new MasterEnemySkillMetaData { skillType = skillType, conditionId = id, effectValue5 = effectValue5 };
			master.enemySkillConditions[id] = new MasterEnemySkillConditionData { conditionType = conditionType, effectValue1 = condition1, effectValue2 = condition2, effectValue3 = condition3 };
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
			Child(go.transform, "Base/Body", typeof(UISprite), typeof(UISpriteAnimator));
			Child(go.transform, "Base/Shadow");
			T unit = go.AddComponent<T>();
			go.SetActive(true);
			return unit;
		}

		// The quest's battle with its allies (first one leads) and enemies, at the start of the quest.
		static BattleController Battle(MasterData master, uint[] characters, uint[] enemies)
		{
			QuestController quest = Quest(master);
			var participation = global::SG2Instance.User.Data.currentQuestParticipation;
			var state = participation.battleStateData;
			state.masterData = master;
			state.allyData = new List<UserQuestAllyData>();
			state.alliesData = new UserQuestAlliesData { alliesStateData = new UserQuestAlliesStateData() };
			state.progressData = new UserQuestProgressData { isEnableLeaderSkill = true };
			Set(quest, "_participation", participation);

			var go = new GameObject("Battle");
			go.SetActive(false);
			foreach (string anchor in new string[] { "TopLeft", "BottomRight", "MiddleCenter", "ScreenTopLeft", "ScreenBottomRight" })
				Child(go.transform, anchor, typeof(UIAnchorEx));
			foreach (string layer in new string[] { "BottomLayer", "MiddleLayer", "TopLayer", "UILayer", "ScreenLeft" })
				Child(go.transform, "BottomRight/Stage/" + layer);
			go.AddComponent<BattleUIController>();
			go.AddComponent<AlliesController>();
			go.AddComponent<EnemiesController>();
			BattleController battle = go.AddComponent<BattleController>();
			go.SetActive(true);
			battle.puzzleController = PuzzleTests.PuzzleOnStage();
			Set(battle, "_participation", participation);
			Set(battle, "_state", state.progressData);
			Set(battle, "_turn", new BattleTurn(0, 0));
			quest.battle = battle;
			quest.gimmick = new GameObject("Gimmick").AddComponent<GimmickController>();
			// The allies' motions as the prefabs hold them, here without steps.
			battle.Allies.motionPatterns = new HOTMotionSeqPattern[] {
				new HOTMotionSeqPattern { id = "knock_back", motion = new HOTMotionSeq { tweens = new HOTMotionTween[0] } },
				new HOTMotionSeqPattern { id = "dodge", motion = new HOTMotionSeq { tweens = new HOTMotionTween[0] } },
			};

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
			}
			Set(battle.Enemies, "_units", units);
			battle.CreateBattlePlan();
			return battle;
		}

		[Fact]
		public void AlliesPlanDoublesDamageOnAWeakEnemyHalvesItOnAStrongOneAndTheLeaderSkillBoostsSwords()
		{
			MasterData master = Master();
			master.characterLeaderSkills[1] = new MasterCharacterLeaderSkillData { leaderSkillId = 1, skillType = 19, effectValue1 = 3, effectValue2 = 100, effectValue3 = 50 };
			Character(master, 1, (uint)WeaponType.Sword, 1000, 1);
			Character(master, 2, (uint)WeaponType.Gun, 1000);
			Enemy(master, 1, (uint)WeaponType.Bit, 100);
			BattleController battle = Battle(master, new uint[] { 1, 2 }, new uint[] { 1 });
			AllyController sword = battle.Allies.Units[0], gun = battle.Allies.Units[1];
			Assert.Equal(1500u, sword.AttackPoints);                  // swords +50% at full hit points
			Assert.Equal(1000u, gun.AttackPoints);
			Assert.Equal(2000u, battle.Allies.HitPoints);

			battle.Turn.AddChain((int)WeaponType.Sword, 3);
			battle.Turn.AddChain((int)WeaponType.Gun, 3);
			battle.BattlePlan.CreateBattlePlanInfomation(battle, battle.Turn, null);
			var plan = battle.BattlePlan.GetPlanInfomation();
			Assert.Equal(2, plan.allyPlan.Count);
			var hit = plan.allyPlan[0].damageInfo;
			Assert.Equal("Ally0", plan.allyPlan[0].attackAllyName);
			Assert.Equal(WeaponAffinity.High, hit.attckerAffinity);
			Assert.InRange(hit.damagePoints, 2850u, 3120u);           // 1500 -5%..+4%, doubled
			hit = plan.allyPlan[1].damageInfo;
			Assert.Equal(WeaponAffinity.Low, hit.attckerAffinity);
			Assert.InRange(hit.damagePoints, 475u, 520u);
		}

		[Fact]
		public void EnemiesPlanFiresSkillsWhenTheirConditionsHoldAndABarrierCutsTheHits()
		{
			MasterData master = Master();
			Character(master, 1, (uint)WeaponType.Sword, 1000);
			Character(master, 2, (uint)WeaponType.Gun, 1000);
			EnemySkill(master, 1, 2, 50, 3, 0, 2, 0);    // every 2nd attack: the allies' skill gauges lose 50%
			EnemySkill(master, 2, 4, 0, 4, 1, 0, 50);    // counterattack once the planned hits take it below 50% hit points
			EnemySkill(master, 3, 10, 0, 3, 0, 1, 0);    // a skill type the game has no class for
			Enemy(master, 1, (uint)WeaponType.Bit, 100, 1, 2, 3);
			BattleController battle = Battle(master, new uint[] { 1, 2 }, new uint[] { 1 });
			EnemyController enemy = battle.Enemies.Units[0];
			Assert.IsType<EnemySkillSkillGaugeDecriment>(enemy.GetSkill(1));
			Assert.IsType<EnemySkillAbsoluteDamageAttack>(enemy.FindCounterattackConditionSkill());
			Assert.Null(enemy.GetSkill(3));

			battle.Turn.AddChain((int)WeaponType.Sword, 3);
			battle.Turn.AddChain((int)WeaponType.Gun, 3);
			battle.BattlePlan.CreateBattlePlanInfomation(battle, battle.Turn, null);
			var attack = Assert.Single(battle.BattlePlan.GetPlanInfomation().enemyPlan);
			Assert.False(attack.IsSkill);
			Assert.InRange(attack.damagePoint, 95, 104);
			Assert.Equal(2000 - attack.damagePoint, attack.damageAfterHP);

			battle.Turn.Next();
			battle.Turn.AddChain((int)WeaponType.Sword, 9);
			battle.Turn.AddChain((int)WeaponType.Gun, 3);
			battle.BattlePlan.CreateBattlePlanInfomation(battle, battle.Turn, null);
			var plans = battle.BattlePlan.GetPlanInfomation().enemyPlan;
			Assert.Equal(2, plans.Count);
			Assert.True(plans[0].IsCounter);
			Assert.Equal(2, plans[0].skillIdx);
			Assert.True(plans[1].IsSkill);
			Assert.Equal("{\"enable\":true,\"ally\":[\"Ally0\",\"Ally1\"],\"gauge\":[4,4]}", plans[1].skillEffectJson);

			// A barrier against swords, as the enemy's damage reduction skill puts up; its passive action shows it on each hit.
			UserQuestSkillBuffData barrier = EnemySkillUtils.CreateReductionDamageBuff(3, (uint)WeaponType.Sword, 50, -1, -1);
			enemy.EnemySkillBuff.Add(barrier);
			Assert.IsType<EnemyPassiveSkillReductionDamageAction>(EnemyPassiveSkillActionFactory.CreateSkill(barrier.skillType));
			battle.Turn.Next();
			battle.Turn.AddChain((int)WeaponType.Sword, 3);
			battle.Turn.AddChain((int)WeaponType.Gun, 3);
			battle.BattlePlan.CreateBattlePlanInfomation(battle, battle.Turn, null);
			var hits = battle.BattlePlan.GetPlanInfomation().allyPlan;
			Assert.InRange(hits[0].damageInfo.damagePoints, 950u, 1040u);   // doubled for the weak enemy, then halved
			Assert.InRange(hits[1].damageInfo.damagePoints, 475u, 520u);
		}

		[Fact]
		public void BattleAchievementsAreMetOrMissedFromTheBattleEvents()
		{
			var quest = new MasterQuestData { conditionalAchievements = new List<MasterQuestConditionalAchievementData> {
				Achievement(1, 1, 2, 3),                   // erase swords at least twice
				Achievement(2, 6, 4, 0),                   // never connect more than 4 panels
				Achievement(3, 17, 100, 0),                // take at most 100 damage in all
				Achievement(4, 1, 1, 0, true),             // already earned, and only once
			} };
			MasterData master = Master();
			master.dungeons[5] = new MasterDungeonData { quests = new MasterQuestDataMap() };
			master.dungeons[5].quests[7] = quest;
			Quest(master);
			global::SG2Instance.User.Data.achievements = new UserAchievementDataMap();
			global::SG2Instance.User.Data.achievements[4] = new UserAchievementData();

			// As QuestController joins the controller to the battle's notifier.
			var achievements = new GameObject("BattleAchievement").AddComponent<BattleAchievementController>();
			achievements.Initialize(5, 7);
			var notifier = new GameObject("BattleEventNotifier").AddComponent<BattleEventNotifier>();
			notifier.OnDidErasePanel += achievements.OnDidErasePanel;
			notifier.OnDidAllyDamage += achievements.OnDidAllyDamage;
			notifier.OnDidClearQuest += achievements.OnDidClearQuest;

			var state = global::SG2Instance.User.Data.currentQuestParticipation.battleStateData.battleAchievementData.conditionState;
			Assert.False(state.ContainsKey(4));
			notifier.OnErasePanel(3, 3, 3);
			notifier.OnErasePanel(1, 5, 5);
			Assert.False(state[1].isCleared);
			notifier.OnErasePanel(3, 4, 4);
			Assert.True(state[1].isCleared);
			notifier.OnAllyDamage(60);
			notifier.OnClearQuest(40, 100, new List<UserCharacterProxy>());
			Assert.False(state[2].isCleared);                          // a chain of 5 was connected
			Assert.True(state[3].isCleared);
		}

		[Fact]
		public void MineSweeperAndFootworkAlliesAnswerTheMinesAChainSetsOff()
		{
			MasterData master = Master();
			master.characterAbility["mine_sweeper"] = new MasterCharacterAbility { abilityId = "mine_sweeper" };
			master.characterAbility["footwork"] = new MasterCharacterAbility { abilityId = "footwork" };
			master.characterAbility["jump"] = new MasterCharacterAbility { abilityId = "jump" };   // no quest ability of that name
			Character(master, 1, (uint)WeaponType.Sword, 1000, 0, "mine_sweeper", "footwork");
			Character(master, 2, (uint)WeaponType.Gun, 1000, 0, "footwork", "jump");
			Character(master, 3, (uint)WeaponType.Bit, 1000);
			BattleController battle = Battle(master, new uint[] { 1, 2, 3 }, new uint[0]);
			AllyController sweeper = battle.Allies.Units[0], dancer = battle.Allies.Units[1];

			var producer = new Puzzle.MapCellProducer(new Puzzle.CellProducer.CellPop[] { new Puzzle.CellProducer.CellPop { cellValue = 1, probability = 1f } }, battle.puzzleController);
			producer.Load(new string[] { "2,2,2", "1,1,7,7", "3,3,3", "7,7,7,7" });
			var grid = new Puzzle.Grid(4, 4, producer);
			grid.ProduceCells();
			var chain = new Puzzle.Chain(grid);
			Puzzle.CellList mines = null;
			chain.OnDidActiveGimmickCell += (type, cells) => { mines = cells; return true; };
			for (int column = 0; column < 3; column++)
				Assert.True(chain.ConnectCell(grid.GetCellAt(1, column)));
			chain.Complete();
			Assert.Equal(6, mines.Count);   // every mine next to the chain, above and below

			// As the gimmick's mine logic wakes the allies' abilities.
			var param = new QuestAbilityParam { effectValue1 = mines.Count };
			List<QuestAbility> sweepers = battle.Allies.GetAbilities("mine_sweeper"), footwork = battle.Allies.GetAbilities("footwork");
			Assert.Same(sweeper, Assert.Single(sweepers).Ally);
			Assert.Equal(new AllyController[] { sweeper, dancer }, footwork.ConvertAll(a => a.Ally));
			bool answered = false;
			footwork[1].Active(param, () => answered = true);
			Assert.True(answered);
			Assert.Null(dancer.Buff.GetBuffStates((uint)SkillTypeData.CATEGORY.COMBINE_BATTLE_START, true, true));
			sweepers[0].Active(param);
			var buff = Assert.Single(sweeper.Buff.GetBuffStates((uint)SkillTypeData.CATEGORY.COMBINE_BATTLE_START, true, true)).state;
			Assert.Equal(20, buff.combineSkill.effectValue3);   // 5 gauge points a mine, at most 20
			Assert.Equal(3, buff.turnLeft);
		}
	}
}
