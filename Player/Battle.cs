// The Quest scene's battle parts: the fields BattleUIController, AlliesController and EnemiesController read, each
// prefab a blank object carrying the components and named children the code finds; positions and motion patterns.
using System;
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		static void Battle(GameObject battle, Transform prefabs, PuzzleController puzzle)
		{
			BattleController controller = battle.GetComponent<BattleController>();
			controller.puzzleController = puzzle;
			BattleUIController ui = battle.GetComponent<BattleUIController>();
			GameObject hitPoints = Node(prefabs, "HitPoints", typeof(AnimatedHitPointsLabel));
			Part<UILabel>(hitPoints.transform, "Label");
			ui.hitPointsStringPrefab = hitPoints;
			ui.weakAndReducePrefab = Node(prefabs, "WeakAndReduce", typeof(WeakAndReduce));
			ui.coinsGrantPrefab = Node(prefabs, "CoinsGrant", typeof(ParticleController));
			ui.characterGrantPrefab = Node(prefabs, "CharacterGrant", typeof(ParticleController));
			GameObject pod = Node(prefabs, "Pod", typeof(Pod));
			foreach (string part in new string[] { "pod", "Shadow" }) Node(pod.transform, part, typeof(UISprite));
			Node(pod.transform, "GetTwinkle_UI_B_XX");
			Node(pod.transform, "Crash");
			ui.podPrefab = pod;
			ui.allySkillUIPrefab = Node(prefabs, "AllySkill", typeof(UIButtonMessage), typeof(UIAllySkill));
			GameObject ball = Node(prefabs, "CellBall", typeof(UISprite), typeof(UISpriteAnimator), typeof(CellBallEffect));
			ui.cellBallEffectPrefab = new CellBallEffectLOD[] { new CellBallEffectLOD { prefab = ball.GetComponent<CellBallEffect>() } };
			ui.cellBallEffectColors = new Color[] { Color.white, Color.white, Color.white, Color.white, Color.white, Color.white };
			GameObject charge = Node(battle.transform, "ChargeCounter", typeof(UIPanelAlphaEx));
			Part<UILabel>(charge.transform, "Counter");
			Label(charge.transform, "Chain");
			ui.chargeCounter = charge.AddComponent<UIAlliesChargeCounter>();
			ui.chargeCounter._parent = charge;

			AlliesController allies = battle.GetComponent<AlliesController>();
			GameObject status = Node(prefabs, "AllyStatus", typeof(UIAllyStatus));
			allies.statusPrefab = status;
			GameObject name = Node(prefabs, "SkillName", typeof(AllySkillName));
			name.GetComponent<AllySkillName>().goParent = Node(name.transform, "Parent");
			name.GetComponent<AllySkillName>().spriteBg = Part<UISlicedSprite>(name.transform, "Background");
			name.GetComponent<AllySkillName>().labelName = Part<UISysFontLabel>(name.transform, "Name");
			allies.skillNamePrefab = name;
			allies.chargePrefabs = Blanks(prefabs, "Charge", 4, typeof(ParticleController));
			allies.skillChargePrefabs = Blanks(prefabs, "SkillCharge", 4, typeof(ParticleController));
			allies.skillBootPrefabs = Blanks(prefabs, "SkillBoot", 4, typeof(ParticleController));
			allies.trailLineConfigs = new AllyTrailController.Config[4];
			for (int i = 0; i < 4; i++) allies.trailLineConfigs[i] = new AllyTrailController.Config { lines = 1, prefab = Node(prefabs, "Trail" + i, typeof(UISprite)) };
			allies.hpGauge = Node(battle.transform, "HitPointsGauge", typeof(UISprite), typeof(ChangingFilledSprite)).GetComponent<ChangingFilledSprite>();
			allies.hitPointsRedAlert = Part<UIAlliesRedAlert>(battle.transform, "RedAlert");
			allies.hitPointsRedAlert.up = Node(allies.hitPointsRedAlert.transform, "Up", typeof(UISprite), typeof(UIAnchorEx), typeof(UIStretchEx)).transform;
			allies.hitPointsRedAlert.down = Node(allies.hitPointsRedAlert.transform, "Down", typeof(UISprite), typeof(UIAnchorEx), typeof(UIStretchEx)).transform;
			allies.hpLabel = Part<UILabel>(battle.transform, "HitPoints");
			allies.maxHPLabel = Part<UILabel>(battle.transform, "MaxHitPoints");
			allies.chargeSE = new SimpleSE { clipName = "charge" };
			Team(allies, "knock_back", "win_pose", "die", "recover", "dodge", "attack_pose");

			EnemiesController enemies = battle.GetComponent<EnemiesController>();
			GameObject enemyStatus = Node(prefabs, "EnemyStatus", typeof(UIEnemyStatus));
			UIEnemyStatus es = enemyStatus.GetComponent<UIEnemyStatus>();
			es.hpforeground = Node(enemyStatus.transform, "HitPoints", typeof(UIFilledSprite), typeof(ChangingFilledSprite)).GetComponent<UIFilledSprite>();
			Transform turns = Node(enemyStatus.transform, "TurnsLeft").transform;
			Part<UISprite>(turns, "In");
			Part<UILabel>(turns, "Value");
			Part<UIEnemyStatusIcon>(enemyStatus.transform, "SkillStatusIcon");
			enemies.statusPrefab = enemies.bossStatusPrefab = enemyStatus;
			GameObject targeting = Node(prefabs, "Targeting", typeof(UIEnemyTargeting));
			targeting.GetComponent<UIEnemyTargeting>().buttonTarget = Node(targeting.transform, "Button", typeof(BoxCollider), typeof(UIButtonMessage)).GetComponent<UIButtonMessage>();
			targeting.GetComponent<UIEnemyTargeting>().uiTargetRoot = Node(targeting.transform, "Root").transform;
			enemies.targetingPrefab = targeting;
			Team(enemies);
		}

		// Where a team of n stands (group n-1, n places) and its motion patterns, each a step whose end completes.
		static void Team<T>(TeamController<T> team, params string[] patterns) where T : class, ITeamUnitController
		{
			team.teamPositionGroup = new TeamPositionGroup[6];
			for (int n = 0; n < 6; n++)
			{
				team.teamPositionGroup[n] = new TeamPositionGroup { idlePos = new BattleController.Position[n + 1] };
				for (int i = 0; i <= n; i++) team.teamPositionGroup[n].idlePos[i] = new BattleController.Position { relative = new Vector2(0.5f, 0.5f), pixel = new Vector2(i * 60, 0) };
			}
			team.hitPointsPos = new Vector2[6];
			team.motionPatterns = new HOTMotionSeqPattern[patterns.Length];
			for (int i = 0; i < patterns.Length; i++) team.motionPatterns[i] = Bundles.Pattern(patterns[i], null, "complete");
		}

		static GameObject[] Blanks(Transform prefabs, string name, int count, params Type[] components)
		{
			GameObject[] list = new GameObject[count];
			for (int i = 0; i < count; i++) list[i] = Node(prefabs, name + i, components);
			return list;
		}
	}
}
