// The Quest scene's battle parts: the fields BattleUIController, AlliesController and EnemiesController read, each
// prefab a blank object carrying the components and named children the code finds; positions and motion patterns.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		public static void Battle(GameObject battle, Transform prefabs, PuzzleController puzzle)
		{
			BattleController controller = battle.GetComponent<BattleController>();
			controller.puzzleController = puzzle;
			BattleUIController ui = battle.GetComponent<BattleUIController>();
			GameObject hitPoints = Node(prefabs, "HitPoints", typeof(AnimatedHitPointsLabel));
			Part<UILabel>(hitPoints.transform, "Label");
			ui.hitPointsStringPrefab = hitPoints;
			// A hunt quest's points as an enemy dies: their label (an icon on a background) and the effects that fly to the menu bar.
			AnimatedHuntPointsLabel huntPoints = Node(prefabs, "HuntPoints", typeof(AnimatedHuntPointsLabel)).GetComponent<AnimatedHuntPointsLabel>();
			ui.huntPointsStringPrefab = Parts(huntPoints);
			huntPoints.labelPoint.font = Part<UIFont>(prefabs, "Font");
			ui.huntPointsEffectPrefab = Node(prefabs, "HuntPointsEffect", typeof(ParticleSystem), typeof(HuntPointsEffect));
			ui.huntPointsEffectPrefab.GetComponent<HuntPointsEffect>().particle = ui.huntPointsEffectPrefab.GetComponent<ParticleSystem>();
			ui.weakAndReducePrefab = Node(prefabs, "WeakAndReduce", typeof(WeakAndReduce));
			ui.coinsGrantPrefab = Bundles.Particle(prefabs, "CoinsGrant");
			ui.characterGrantPrefab = Bundles.Particle(prefabs, "CharacterGrant");
			ui.podPrefab = Pod(prefabs);
			ui.allySkillUIPrefab = Node(prefabs, "AllySkill", typeof(UIButtonMessage), typeof(UIAllySkill));
			// The popup a charged ally's tap opens: the skill's name, weapon, text, charge and gauge, the ally's picture, OK and cancel.
			SkillFirePopup skillPopup = Node(prefabs, "SkillFirePopup").AddComponent<SkillFirePopup>();
			Node(skillPopup.gameObject.transform, "Panel", typeof(UIPanel), typeof(UIPanelAlphaEx));
			ui.allySkillUIPrefab.GetComponent<UIAllySkill>().skillPopupPrefab = Parts(skillPopup);
			GameObject ball = Node(prefabs, "CellBall", typeof(UISprite), typeof(UISpriteAnimator), typeof(CellBallEffect));
			Bundles.Animations(ball.GetComponent<UISpriteAnimator>(), "sword", "gun", "bit", "shield");
			ui.cellBallEffectPrefab = new CellBallEffectLOD[] { new CellBallEffectLOD { prefab = ball.GetComponent<CellBallEffect>() } };
			ui.cellBallEffectColors = new Color[] { Color.white, Color.white, Color.white, Color.white, Color.white, Color.white };
			GameObject charge = Node(battle.transform, "ChargeCounter", typeof(UIPanelAlphaEx));
			Part<UILabel>(charge.transform, "Counter");
			Label(charge.transform, "Chain");
			ui.chargeCounter = charge.AddComponent<UIAlliesChargeCounter>();
			ui.chargeCounter._parent = charge;
			UIEnemySkillName enemySkillName = Part<UIEnemySkillName>(battle.transform, "EnemySkillName");
			enemySkillName.goParent = Node(enemySkillName.transform, "Parent");
			enemySkillName.spriteBg = Part<UISlicedSprite>(enemySkillName.transform, "Background");
			enemySkillName.labelName = Part<UISysFontLabel>(enemySkillName.transform, "Name");
			ui.enemySkillName = enemySkillName;
			// The super chain's total and grade (a label each) and the leader skill's banner, which the super chain's controller wraps.
			ui.superChainTotalLabel = Node(battle.transform, "SuperChainTotal", typeof(UILabel), typeof(UISuperChainTotalLabel)).GetComponent<UISuperChainTotalLabel>();
			ui.superChainGrade = Node(battle.transform, "SuperChainGrade", typeof(UILabel), typeof(UISuperChainGrade)).GetComponent<UISuperChainGrade>();
			GameObject leaderSkill = Node(battle.transform, "LeaderSkillBanner", typeof(UILeaderSkillBanner), typeof(SuperChainLeaderSkillController));
			ui.leaderSkillBanner = leaderSkill.GetComponent<UILeaderSkillBanner>();
			ui.superChainLeaderSkillBanner = leaderSkill.GetComponent<SuperChainLeaderSkillController>();

			AlliesController allies = battle.GetComponent<AlliesController>();
			allies.statusPrefab = Parts(Node(prefabs, "AllyStatus", typeof(UIAllyStatus)).GetComponent<UIAllyStatus>());
			GameObject name = Node(prefabs, "SkillName", typeof(AllySkillName));
			name.GetComponent<AllySkillName>().goParent = Node(name.transform, "Parent");
			name.GetComponent<AllySkillName>().spriteBg = Part<UISlicedSprite>(name.transform, "Background");
			name.GetComponent<AllySkillName>().labelName = Part<UISysFontLabel>(name.transform, "Name");
			allies.skillNamePrefab = name;
			allies.chargePrefabs = Particles(prefabs, "Charge", 4);
			allies.skillChargePrefabs = Particles(prefabs, "SkillCharge", 4);
			allies.skillBootPrefabs = Particles(prefabs, "SkillBoot", 4);
			allies.trailLineConfigs = new AllyTrailController.Config[4];
			for (int i = 0; i < 4; i++) allies.trailLineConfigs[i] = new AllyTrailController.Config { lines = 1, prefab = Bundles.Particle(prefabs, "Trail" + i, typeof(AllyTrailLineController)) };
			allies.hpGauge = Node(battle.transform, "HitPointsGauge", typeof(UISprite), typeof(ChangingFilledSprite)).GetComponent<ChangingFilledSprite>();
			allies.hitPointsRedAlert = Part<UIAlliesRedAlert>(battle.transform, "RedAlert");
			allies.hitPointsRedAlert.up = Node(allies.hitPointsRedAlert.transform, "Up", typeof(UISprite), typeof(UIAnchorEx), typeof(UIStretchEx)).transform;
			allies.hitPointsRedAlert.down = Node(allies.hitPointsRedAlert.transform, "Down", typeof(UISprite), typeof(UIAnchorEx), typeof(UIStretchEx)).transform;
			allies.hpLabel = Part<UILabel>(battle.transform, "HitPoints");
			allies.maxHPLabel = Part<UILabel>(battle.transform, "MaxHitPoints");
			allies.chargeSE = new SimpleSE { clipName = "charge" };
			// A heal's effect (a party heal, a continue's full heal), for any amount; a critical hit's boot and hit.
			allies.healPrefab = new AlliesHealPrefabLOD[] { new AlliesHealPrefabLOD { healProbability = 1f, healPrefab = Bundles.Particle(prefabs, "Heal") } };
			allies.criticalBootPrefab = Bundles.Particle(prefabs, "CriticalBoot");
			allies.criticalHitPrefab = Bundles.Particle(prefabs, "CriticalHit");
			allies.chargeCountTimer = allies.chargeCountTimerSuperChain = new AnimationCurve(new Keyframe(0f, 0.5f));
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
			// An enemy's target button: its tap is sent to the targeting's OnTargetTap.
			GameObject targeting = Node(prefabs, "Targeting", typeof(UIEnemyTargeting));
			UIButtonMessage targetTap = Node(targeting.transform, "Button", typeof(BoxCollider), typeof(UIButtonMessage)).GetComponent<UIButtonMessage>();
			targetTap.target = targeting;
			targetTap.functionName = "OnTargetTap";
			targeting.GetComponent<UIEnemyTargeting>().buttonTarget = targetTap;
			targeting.GetComponent<UIEnemyTargeting>().uiTargetRoot = Node(targeting.transform, "Root").transform;
			enemies.targetingPrefab = targeting;
			enemies.skillBootPrefabs = Particles(prefabs, "EnemySkillBoot", 4);
			Team(enemies);
		}

		// A dropped character's pod: its sprite and shadow, its twinkle and the crash's place, and the shadow it leaves.
		static GameObject Pod(Transform prefabs)
		{
			GameObject pod = Node(prefabs, "Pod", typeof(Pod));
			foreach (string part in new string[] { "pod", "Shadow" }) Node(pod.transform, part, typeof(UISprite));
			Node(pod.transform, "GetTwinkle_UI_B_XX");
			Node(pod.transform, "Crash");
			pod.GetComponent<Pod>().shadowPrefab = Node(prefabs, "PodShadow", typeof(UISprite));
			return pod;
		}

		// The quest's banners, the game over's continue offer, the tutorial's popup, arrow and tip, and the anchors the banners go under.
		static void QuestPrefabs(QuestController controller, Transform prefabs)
		{
			foreach (Transform anchor in new Transform[] { controller.bannerProgressAnchor, controller.progressAnchor }) anchor.gameObject.AddComponent<UIAnchorEx>();
			controller.questStartBannerPrefab = Banner<QuestStartBanner>(prefabs, "StartBanner");
			controller.questBossBannerPrefab = Banner<QuestBossBanner>(prefabs, "BossBanner");
			controller.questClearBannerPrefab = Banner<QuestClearBanner>(prefabs, "ClearBanner");
			controller.questClearBannerPrefab.GetComponent<QuestClearBanner>().effectPrefab = Bundles.Particle(prefabs, "ClearEffect");
			GameObject progress = Node(prefabs, "ProgressBanner", typeof(UIAnchorExAnimator), typeof(QuestProgressBanner));
			Node(progress.transform, "bg", typeof(UISprite), typeof(UIStretchEx));
			Node(progress.transform, "fg", typeof(UIFilledSprite), typeof(UIStretchEx));
			Part<UISprite>(progress.transform, "human");
			Label(progress.transform, "text");
			controller.questProgressBannerPrefab = progress;
			// The game over: its banner's appear and disappear motions, each ending with an event, and the continue offer.
			QuestGameOverBanner gameOver = Part<QuestGameOverBanner>(prefabs, "GameOverBanner");
			gameOver._gameOverAppearMotion = Bundles.Motion(null, "complete");
			gameOver._gameOverDisappearMotion = Bundles.Motion(null, "complete");
			controller.questGameOverBannerPrefab = gameOver.gameObject;
			controller.spendPopupPrefab = SpendPopupPrefab(prefabs);
			controller.bannerTurnChangePrefab = TurnChangeBanner(prefabs);
			controller.bannerLeavePrefab = LeaveBanner(prefabs);
			// The notice a player's quest shows while it waits for the others' turn (the same banner as the blood burst's wait).
			WaitBBBanner wait = Node(prefabs, "WaitBanner").AddComponent<WaitBBBanner>();
			wait.lblText = Part<UISysFontLabel>(wait.transform, "Label");
			controller.bannerWaitBBePrefab = wait.gameObject;

			Tutorial(controller, prefabs);
			controller.tipPrefab = TipPopup(prefabs);
		}

		// The spend popup (the continue offer, the give-up confirmation): a message popup with the title, the cost and the
		// stones had (a value, and the stone's and the ticket's icons the spend type shows or hides), the description and
		// the background it anchors.
		static GameObject SpendPopupPrefab(Transform prefabs)
		{
			SpendPopup popup = MessagePopup<SpendPopup>(prefabs, "SpendPopup");
			Transform t = popup.gameObject.transform;
			Part<UILabel>(Node(t, "Title").transform, "Label");
			foreach (string row in new string[] { "Cost", "Have" })
			{
				Transform r = Node(t, row).transform;
				Part<UILabel>(r, "Value");
				Node(r, "Icon");
				Node(r, "Ticket");
			}
			Part<UISysFontLabel>(t, "Description");
			Part<UISprite>(t, "Background");
			return popup.gameObject;
		}

		static GameObject Banner<T>(Transform prefabs, string name) where T : QuestStartBanner
		{
			GameObject go = Node(prefabs, name, typeof(T));
			Node(go.transform, "bg", typeof(UISprite));
			foreach (string line in new string[] { "upline", "downline", "line1", "line2" }) Node(go.transform, line, typeof(UISprite), typeof(UIAnchorEx), typeof(UIAnchorExAnimator));
			return go;
		}

		// Where a team of n stands (group n-1; the enemies' places by number in group 0) and its motion patterns, each a step whose end completes.
		static void Team<T>(TeamController<T> team, params string[] patterns) where T : class, ITeamUnitController
		{
			team.teamPositionGroup = new TeamPositionGroup[6];
			for (int n = 0; n < 6; n++)
			{
				team.teamPositionGroup[n] = new TeamPositionGroup { idlePos = new BattleController.Position[6] };
				for (int i = 0; i < 6; i++) team.teamPositionGroup[n].idlePos[i] = new BattleController.Position { relative = new Vector2(0.5f, 0.5f), pixel = new Vector2(i * 60, 0) };
			}
			team.hitPointsPos = new Vector2[6];
			team.motionPatterns = new HOTMotionSeqPattern[patterns.Length];
			for (int i = 0; i < patterns.Length; i++) team.motionPatterns[i] = Bundles.Pattern(patterns[i], null, "complete");
		}

		static GameObject[] Particles(Transform prefabs, string name, int count)
		{
			GameObject[] list = new GameObject[count];
			for (int i = 0; i < count; i++) list[i] = Bundles.Particle(prefabs, name + i);
			return list;
		}
	}
}
