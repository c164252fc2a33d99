// The scenes the game loads by name, as the Unity player would build them: the root objects and components that
// the game's code finds by name or by type. No art, no layout: a prefab or field the code needs gets a blank object
// carrying only the components and named children the code reads from it.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using SG2;

namespace Player
{
	public static partial class Scenes
	{
		public static void Register()
		{
			Engine.RegisterScene("Entrance", Entrance);
			Engine.RegisterScene("Menu", Menu);
			Engine.RegisterScene("Quest", Quest);
			// The game's own resources: the tutorial boards (Resources/<path>.txt, shipped inside the Player).
			Assembly player = typeof(Scenes).Assembly;
			foreach (string name in player.GetManifestResourceNames())
				using (Stream stream = player.GetManifestResourceStream(name))
				using (MemoryStream bytes = new MemoryStream())
				{
					stream.CopyTo(bytes);
					Engine.RegisterResource(name, new TextAsset(bytes.ToArray()));
				}
		}

		// The objects the first scene carries and the game keeps across loads (DontDestroyOnLoad): made once.
		// SG2Instance goes last: its Awake looks up the others.
		public static void Managers()
		{
			if (GameObject.Find("SG2Instance") != null) return;
			GameObject instance = new GameObject("SG2Instance", typeof(SG2Client), typeof(ClientResourceManager), typeof(PurchaseManager), typeof(UserHelperHistoryManager), typeof(SG2Instance));
			// The header the API server reads the auth token from (a field set in the scene).
			instance.GetComponent<SG2Client>().authHeaderName = "X-Auth-Token";
			new GameObject("UserDeckManager", typeof(UserDeckManager));
			new GameObject("UserDeckSettingsManager", typeof(UserDeckSettingsManager));
		}

		static void Entrance()
		{
			Managers();
			Transform prefabs = Prefabs();
			Singletons(prefabs);
			EntranceController controller = Controller<EntranceController>("Entrance", prefabs);
			controller.entrancePrefab = EntranceScreen(prefabs);
			controller.SupportFAQPopupPrefab = WebPopup<SupportFAQPopup>(prefabs, "SupportFAQ");
			Defaults(controller, prefabs);
		}

		static void Menu()
		{
			Managers();
			Transform prefabs = Prefabs();
			Singletons(prefabs);
			MenuController controller = Controller<MenuController>("Menu", prefabs);
			Transform t = controller.gameObject.transform;
			controller.backgroundTexture = Node(t, "Background", typeof(UITexture), typeof(UIStretchEx), typeof(BackgroundTexture)).GetComponent<BackgroundTexture>();
			controller.tutorial = Part<MenuTutorialController>(t, "Tutorial");
			controller.tutorial.storyPrefab = StoryScreen(prefabs);
			controller.headerPrefab = HeaderPrefab(prefabs);
			controller.footerPrefab = FooterPrefab(prefabs);
			controller.initialPartyPrefab = InitialPartyScreen(prefabs);
			controller.partyPrefab = PartyScreen(prefabs);
			controller.scaleFadePrefab = ScaleFade(prefabs);
			controller.downloadPrefab = DownloadPopup(prefabs);
			controller.simpleMessageWithDetailPrefab = DetailPopup(prefabs);
			controller.missionClearPrefab = MissionClear(prefabs);
			controller.requestReviewPrefab = RequestReview(prefabs);
			controller.questPrefab = QuestChoice(prefabs);
			Serialized(controller.tutorial, "nameInputPrefab", NameInput(prefabs));
			controller.informationAlertPrefab = WebPopup<InformationAlertPopup>(prefabs, "InformationAlert");
			controller.missionFriendPrefab = FriendRequest(prefabs);
			// A returning user's first screens: the day's login bonus (its stage and running leader go under the object that
			// does not follow the screens; the leader is the bundles' blank character), the cumulative login popup, the play
			// mode select.
			controller.dontFollowObject = Node(t, "DontFollow");
			controller.loginBonusPrefab = LoginBonus(prefabs);
			controller.cumulativeLoginBonusPrefab = CumulativeLogin(prefabs);
			controller.playModePrefab = PlayMode(prefabs, controller.questPrefab);
			Other(controller, prefabs);
			controller.shopPrefab = Shop(controller, prefabs, controller.partyPrefab);
			controller.buyStonesPrefab = BuyStones(prefabs);
			Achievements(prefabs, controller.questPrefab);
			controller.gachaPrefab = Gacha(prefabs, controller);
			controller.huntQuestPrefab = Hunt(prefabs, controller.questPrefab);
			Friends(controller, prefabs);
			// A multiplay quest's start (its download with the room's players) and win (the luck bonus).
			controller.matchingDownLoadPrefab = MatchingDownload(prefabs);
			controller.luckBonusPrefab = LuckBonus(prefabs, controller.questPrefab);
			Bundles.Register();
			Tutorial(controller, prefabs);
			Defaults(controller, prefabs);
		}

		static void Quest()
		{
			Managers();
			Transform prefabs = Prefabs();
			Singletons(prefabs);
			// The parts wake before the controller: its Awake sets them up.
			Transform t = Screen("Quest");
			new GameObject("BattleEventNotifier", typeof(BattleEventNotifier));
			// CharObjes finds the battle by path: UIRoot/Battle with its controllers, and the stage's layers.
			GameObject battle = Node(t.root, "Battle", typeof(BattleController), typeof(BattleUIController), typeof(AlliesController), typeof(EnemiesController));
			foreach (string anchor in new string[] { "TopLeft", "BottomRight", "MiddleCenter", "ScreenTopLeft", "ScreenBottomRight" })
				Node(battle.transform, anchor, typeof(UIAnchorEx));
			Transform stage = Node(battle.transform.Find("BottomRight"), "Stage").transform;
			foreach (string layer in new string[] { "BottomLayer", "MiddleLayer", "TopLayer", "UILayer", "ScreenLeft" })
				Node(stage, layer);
			QuestMenuBarController menuBar = MenuBar(t, prefabs);
			PuzzleController puzzle = Puzzle(t, prefabs, battle.GetComponent<BattleController>());
			SuperChainController superChain = SuperChain(t);
			ChabanController chaban = Part<ChabanController>(t, "Chaban");
			chaban.questMenuBarCtrl = menuBar;
			chaban.battleCtrl = battle.GetComponent<BattleController>();
			chaban.battleUICtrl = battle.GetComponent<BattleUIController>();
			chaban.cameraObject = t.parent.gameObject;
			chaban.characterTalkPrefab = Node(prefabs, "CharacterTalk");
			chaban.nextButton = Button(Node(chaban.transform, "Next").transform);
			chaban.skipChabanButton = Button(Node(chaban.transform, "Skip").transform);
			EmoWindow emo = Node(t, "EmoWindow", typeof(UIAnchorEx), typeof(UIAnchorExAnimator), typeof(EmoWindow)).GetComponent<EmoWindow>();
			emo.openButton = Button(emo.transform);
			emo.emoRoot = Node(emo.transform, "Emo");
			emo.balloonRoot = Node(emo.transform, "Balloon");
			Emotes(emo, prefabs);

			QuestTutorialController tutorial = Part<QuestTutorialController>(t, "Tutorial");
			QuestContinueController continueController = Part<QuestContinueController>(t, "Continue");
			GimmickController gimmick = Part<GimmickController>(t, "Gimmick");
			GameRoomManager gameRoomManager = Node(t, "GameRoomManager", typeof(PhotonView), typeof(QuestSocketReceiver), typeof(QuestSocketSender), typeof(GameRoomManager)).GetComponent<GameRoomManager>();
			// Its serialized (private) receiver and sender, as the scene sets them.
			Serialized(gameRoomManager, "_receiver", gameRoomManager.GetComponent<QuestSocketReceiver>());
			Serialized(gameRoomManager, "_sender", gameRoomManager.GetComponent<QuestSocketSender>());
			BattleAchievementController battleAchievement = Part<BattleAchievementController>(t, "BattleAchievement");
			StageCamera stageCam = Part<StageCamera>(t, "StageCamera");
			UISprite guide = Node(t, "ElementsAffinityGuide", typeof(UISprite), typeof(TweenAlpha)).GetComponent<UISprite>();

			QuestController controller = Controller<QuestController>(t, prefabs);
			chaban.questCtrl = controller;
			controller.scaleFadePrefab = ScaleFade(prefabs);
			controller.battle = battle.GetComponent<BattleController>();
			controller.menuBar = menuBar;
			controller.puzzle = puzzle;
			controller.superChain = superChain;
			controller.chabanController = chaban;
			controller.emoWindow = emo;
			controller.tutorial = tutorial;
			controller.continueController = continueController;
			controller.gimmick = gimmick;
			controller.gameRoomManager = gameRoomManager;
			controller.battleAchievement = battleAchievement;
			controller.stageCam = stageCam;
			controller.elementsAffinityGuide = guide;
			controller.topPanel = Node(t, "TopPanel").transform;
			controller.bannerAnchor = Node(t, "BannerAnchor").transform;
			controller.superChainBannerAnchor = Node(t, "SuperChainBannerAnchor").transform;
			controller.bannerProgressAnchor = Node(t, "BannerProgressAnchor").transform;
			controller.progressAnchor = Node(t, "ProgressAnchor").transform;
			controller.gameOverAnchor = Node(t, "GameOverAnchor").transform;
			controller.bottomPopupAnchor = Node(t, "BottomPopupAnchor").transform;
			// A continue with too few stones: the game's popup saying so, and the buy-stones screen its "yes" opens over the
			// menu's background (the menu bar's).
			controller.simpleMessageWithDetailPrefab = DetailPopup(prefabs);
			continueController.buyStonesPrefab = BuyStones(prefabs);
			continueController.menuBackground = menuBar.menuBackground;
			Battle(battle, prefabs, puzzle);
			QuestPrefabs(controller, prefabs);
			Bundles.Register();
			Defaults(controller, prefabs);
		}

		// The fade between a scene's screens: a panel and its sprite.
		static GameObject ScaleFade(Transform prefabs)
		{
			GameObject fade = Node(prefabs, "ScaleFade", typeof(UIPanel), typeof(UISprite), typeof(ScaleFade));
			ScaleFade scaleFade = fade.GetComponent<ScaleFade>();
			scaleFade.panel = fade.GetComponent<UIPanel>();
			scaleFade.sprite = fade.GetComponent<UISprite>();
			scaleFade.fadeIn = new ScaleFade.Parameters();
			scaleFade.fadeOut = new ScaleFade.Parameters();
			return fade;
		}

		// Unity's defaults for what the scene and its prefabs serialize (Bundles.Defaults).
		static void Defaults(Component controller, Transform prefabs)
		{
			Bundles.Defaults(controller.gameObject.transform.root.gameObject);
			Bundles.Defaults(prefabs.gameObject);
		}

		// The quest's menu bar: the children its set-up finds by path, the multiplayer icons' root, and the menu its button
		// opens over the scene's menu background (hidden until then).
		static QuestMenuBarController MenuBar(Transform parent, Transform prefabs)
		{
			GameObject go = Node(parent, "MenuBar");
			Transform t = go.transform;
			Node(t, "Background", typeof(UIAnchorExAnimator));
			Node(Node(t, "Button").transform, "Background", typeof(BoxCollider), typeof(SimpleButton));
			foreach (string name in new string[] { "Characters", "Coins", "Achievements", "Hunts" })
				Node(Node(t, name).transform, "Label", typeof(UILabel), typeof(ChangingNumberLabel));
			Node(t.Find("Characters"), "Icon");
			Label(Node(t, "BattleCount").transform, "Label");
			QuestMenuBarController bar = go.AddComponent<QuestMenuBarController>();
			bar.multiplayRoot = Node(t, "Multiplay", typeof(UIPanel));
			Node(bar.multiplayRoot.transform, "back", typeof(UISprite));
			MultiplayerIcons(bar.multiplayRoot);
			bar.menuBackground = Node(parent, "MenuBackground");
			bar.menuBackground.SetActive(false);
			bar.menuPrefab = QuestMenu(prefabs);
			return bar;
		}

		// The quest's menu: its rows (the achievement list, the options, forfeit), the back mini row last, and the Menu's
		// game options and quest achievement list they open.
		static GameObject QuestMenu(Transform prefabs)
		{
			QuestMainMenuScreen screen = Node(prefabs, "QuestMainMenu").AddComponent<QuestMainMenuScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			screen.rowPrefab = MenuRow(prefabs, "QuestMenuRow");
			screen.miniRowPrefab = MiniRow(prefabs, "QuestMenuMiniRow");
			screen.optionPrefab = GameOptions(prefabs);
			screen.achievementListPrefab = QuestAchievements(prefabs).gameObject;
			return screen.gameObject;
		}

		// The review request after a dungeon's first clear: its popup with the image and the two buttons.
		public static GameObject RequestReview(Transform prefabs)
		{
			GameObject go = Node(prefabs, "RequestReview", typeof(RequestReviewScreen));
			RequestReviewPopup popup = MessagePopup<RequestReviewPopup>(prefabs, "RequestReviewPopup");
			Node(Node(popup.gameObject.transform, "Contents").transform, "Background", typeof(UISprite), typeof(UIStretchEx));
			popup.texture = Node(popup.gameObject.transform, "Image", typeof(UITexture), typeof(ResourceUITexture)).GetComponent<ResourceUITexture>();
			go.GetComponent<RequestReviewScreen>().contentsPrefab = popup.gameObject;
			return go;
		}

		// The new user's nickname: a message popup with the input field (its text shown on a label) above its buttons.
		static GameObject NameInput(Transform prefabs)
		{
			UserProfileNameInput popup = MessagePopup<UserProfileNameInput>(prefabs, "UserProfileNameInput");
			Input(popup.gameObject.transform, "Input", "Label");
			return popup.gameObject;
		}

		// The friend request after a quest with a player's helper (or a multiplay win): the party's other users, a row each
		// (the leader's thumb, the nickname and rank, the request button under its root), the first meeting's bonus and OK.
		static GameObject FriendRequest(Transform prefabs)
		{
			GameObject go = Node(prefabs, "FriendRequest");
			FriendRequstScreen screen = go.AddComponent<FriendRequstScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			GameObject row = Row(prefabs, "FriendRequestRow");
			Node(row.transform, "Thumbnail");
			Transform user = Node(row.transform, "UserParam").transform;
			Part<UISysFontLabel>(user, "NickName");
			Label(user, "Rank");
			FriendRequestRow contents = row.AddComponent<FriendRequestRow>();
			contents.thumbPrefab = Thumb(prefabs, null);
			GameObject request = Node(row.transform, "Request");
			Serialized(contents, "friendRequestBtnRoot", request);
			Serialized(contents, "friendRequestButton", Button(request.transform));
			Serialized(screen, "rowPrefab", row);
			Serialized(screen, "okButton", Button(go.transform));
			GameObject bonus = Node(go.transform, "FirstBonus");
			Serialized(screen, "firstBonusRoot", bonus);
			Serialized(screen, "firstMeetingDescription", SysFontLabel(bonus.transform, "Description"));
			return go;
		}

		// The result of a won quest: the screen, its window (the dungeon, coins, experience, rank, the drop's box) and alerts.
		static GameObject MissionClear(Transform prefabs)
		{
			GameObject go = Node(prefabs, "MissionClear");
			MissionClearScreen screen = go.AddComponent<MissionClearScreen>();
			Node(go.transform, "WindowContainer");
			screen.shadeScreen = Part<UISlicedSprite>(go.transform, "Shade");
			GameObject window = Node(prefabs, "MissionClearWindow", typeof(UIPanel), typeof(UIAnchorEx), typeof(UIAnchorExAnimator), typeof(MissionClearWindow));
			MissionClearWindow w = window.GetComponent<MissionClearWindow>();
			Parts(w);
			GameObject box = Node(prefabs, "GrantBox", typeof(GrantCharacterBox));
			GrantCharacterBoxCell cell = Node(prefabs, "GrantCell", typeof(UIAnchorEx), typeof(UIAnchorExAnimator), typeof(GrantCharacterBoxCell)).GetComponent<GrantCharacterBoxCell>();
			Parts(cell);
			Node(cell.backContainer, "Back", typeof(UISprite));
			cell.thumbPrefab = Thumb(prefabs, null);
			box.GetComponent<GrantCharacterBox>().cellPrefab = cell.gameObject;
			w.grantBoxPrefab = box;
			// The alerts' rows: an icon and labels.
			GameObject row = Node(prefabs, "AlertRow");
			Part<UISprite>(row.transform, "Icon");
			foreach (string label in new string[] { "Diff", "Result", "Label" }) Label(row.transform, label);
			MissionClearRankupContents rankUp = Node(prefabs, "RankUp", typeof(UIPanel), typeof(MissionClearRankupContents)).GetComponent<MissionClearRankupContents>();
			rankUp.rankUpTitleRowPrefab = rankUp.staminaMaxRowPrefab = rankUp.parameterRowPrefab = row;
			w.rankUpPrefab = Parts(rankUp);
			MissionClearFirstTimeContents firstTime = Node(prefabs, "FirstTime", typeof(UIPanel), typeof(MissionClearFirstTimeContents)).GetComponent<MissionClearFirstTimeContents>();
			firstTime.firstTimeTitlePrefab = firstTime.firstTimeBonusRowPrefab = row;
			w.firstTimePrefab = Parts(firstTime);
			// The achievements' alert, a step a tap: a banner with the goal's detail or the quest's or dungeon's complete
			// reward, over the quest's goals as medals (the dungeon's count at its last step).
			MissionClearAchievementContents achievement = Node(prefabs, "Achievement", typeof(UIPanel), typeof(MissionClearAchievementContents)).GetComponent<MissionClearAchievementContents>();
			achievement.getBunnerPrefab = achievement.completeBunnerPrefab = Node(prefabs, "AchievementBanner");
			GameObject goal = Node(prefabs, "AchievementGoal", typeof(MissionClearAchievementQuestDetail));
			Label(Node(goal.transform, "Title").transform, "Label");
			Label(Node(goal.transform, "Description").transform, "Label");
			Transform goalReward = Node(goal.transform, "Reward").transform;
			Reward(goalReward, Node(goalReward, "Detail").transform);
			achievement.questDetailPrefab = goal;
			achievement.questRewardPrefab = CompleteReward(prefabs, "QuestReward", typeof(MissionClearAchievementQuestCompleteReward));
			achievement.dungeonRewardPrefab = CompleteReward(prefabs, "DungeonReward", typeof(MissionClearAchievementDungeonCompleteReward));
			GameObject medal = Node(prefabs, "AchievementMedal", typeof(MissionClearAchievementQuestIcon));
			Part<UISprite>(medal.transform, "Background");
			Part<ParticleSystem>(medal.transform, "Effect");
			achievement.questIconPrefab = medal;
			achievement.dungeonIconPrefab = Node(prefabs, "AchievementCount", typeof(MissionClearAchievementDungeonIcon));
			Label(achievement.dungeonIconPrefab.transform, "Label");
			w.achievementPrefab = Parts(achievement);
			// The hunt points' alert: the counters, and a row for each reward tier passed (its icon, text and marks).
			MissionClearHuntPointRewardContents hunt = Node(prefabs, "HuntPointReward", typeof(UIPanel), typeof(MissionClearHuntPointRewardContents)).GetComponent<MissionClearHuntPointRewardContents>();
			hunt.rewardGetRowPrefab = Node(prefabs, "HuntRewardBanner");
			hunt.rewardRowPrefab = Parts(HuntRow<HuntPointRewardRow>(Node(prefabs, "HuntRewardRow")));
			w.huntPointRewardPrefab = Parts(hunt);
			screen.windowPrefab = window;
			return go;
		}

		// A complete reward of the achievements' alert: the quest's or dungeon's name and its reward.
		static GameObject CompleteReward(Transform prefabs, string name, Type type)
		{
			GameObject complete = Node(prefabs, name, type);
			Label(Node(complete.transform, "Stage").transform, "Label");
			Transform reward = Node(complete.transform, "Reward").transform;
			Reward(reward, reward);
			return complete;
		}

		// A reward's icon under "Contents" (a sprite, or a character's picture on its back) and its text, "Reward/Label".
		static void Reward(Transform reward, Transform parent)
		{
			AchievementRewardIcon icon = Node(parent, "Contents", typeof(AchievementRewardIcon)).GetComponent<AchievementRewardIcon>();
			icon.iconSprite = Node(icon.gameObject.transform, "iconSprite", typeof(UISprite));
			icon.unitIconSprite = Node(icon.gameObject.transform, "unitIconSprite", typeof(UITexture), typeof(CharacterSDTexture));
			icon.unitIconBgSprite = Node(icon.gameObject.transform, "unitIconBgSprite");
			Label(reward, "Label").gameObject.AddComponent<AchievementRewardTextHelper>();
		}

		// The buy-stones screen a continue without enough stones opens: its list (with the back button), a row for each stone
		// on sale (its counts, and its price on the buy button), the header with the stones had, the footer's two links and
		// the frame around them.
		static GameObject BuyStones(Transform prefabs)
		{
			ShopStoneScreen screen = Pushed<ShopStoneScreen>(prefabs, "BuyStones");
			screen.showHeader = screen.showFooter = false;
			screen.rowPrefab = Row(prefabs, "BuyStonesRow");
			Label(Node(screen.rowPrefab.transform, "Bonus").transform, "Label");
			Label(screen.rowPrefab.transform, "Label");
			screen.headerPrefab = Row(prefabs, "BuyStonesHeader");
			Label(Node(screen.headerPrefab.transform, "Point").transform, "Value");
			screen.footerPrefab = Row(prefabs, "BuyStonesFooter");
			Transform footer = screen.footerPrefab.transform;
			// A row's buy button and the footer's links: a label and the background that takes the press.
			foreach (Transform parent in new Transform[] { screen.rowPrefab.transform, Node(footer, "Rule").transform, Node(footer, "Detail").transform })
			{
				Transform button = Node(parent, "Button").transform;
				Label(button, "Label");
				Node(button, "Background", typeof(BoxCollider), typeof(SimpleButton));
			}
			screen.framePrefab = Node(prefabs, "BuyStonesFrame", typeof(UISprite), typeof(UIStretchEx));
			return screen.gameObject;
		}

		// The board: the grid the cells go in, a cell prefab and the chain counter's.
		public static PuzzleController Puzzle(Transform parent, Transform prefabs, BattleController battle)
		{
			GameObject go = Node(parent, "Puzzle", typeof(FingerDownDetector), typeof(FingerMotionDetector), typeof(FingerUpDetector));
			PuzzleController puzzle = go.AddComponent<PuzzleController>();
			puzzle.gridContainer = Node(go.transform, "Grid").transform;
			puzzle.cellPrefab = Node(prefabs, "Cell", typeof(UISprite), typeof(BoxCollider), typeof(UIPuzzleCell));
			UIPuzzleCell cell = puzzle.cellPrefab.GetComponent<UIPuzzleCell>();
			cell.lineOverlayPrefab = Node(prefabs, "CellLine", typeof(UISprite));
			cell.hoverOverlayPrefab = Node(prefabs, "CellHover", typeof(UISprite), typeof(TweenAlpha), typeof(UISpriteAnimator), typeof(UIPuzzleCellSync));
			Bundles.Animations(cell.hoverOverlayPrefab.GetComponent<UISpriteAnimator>(), new UIPuzzleCellOverlayLOD().animationName);
			cell.effectOverlayPrefab = Node(prefabs, "CellEffect", typeof(UISprite), typeof(UIPuzzleCellEffect));
			cell.clearEffectPrefabs = new GameObject[8];
			for (int i = 0; i < cell.clearEffectPrefabs.Length; i++)
			{
				cell.clearEffectPrefabs[i] = Node(prefabs, "CellClear" + i, typeof(UISprite), typeof(UISpriteAnimator));
				Bundles.Animations(cell.clearEffectPrefabs[i].GetComponent<UISpriteAnimator>(), "CellClear" + i);
			}
			puzzle.chainCountPrefab = Node(prefabs, "ChainCount", typeof(UIPuzzleChainCount));
			Node(puzzle.chainCountPrefab.transform, "Label", typeof(UILabel), typeof(LocalizedUILabelHelper), typeof(TweenAlpha)).GetComponent<UILabel>().font = Part<UIFont>(prefabs, "Font");
			puzzle.disabledCover = Node(go.transform, "DisabledCover", typeof(UISprite));
			puzzle.cellOverlayLOD = new UIPuzzleCellOverlayLOD[] { new UIPuzzleCellOverlayLOD { levelEffectPrefab = Node(prefabs, "ChainEffect", typeof(UISprite), typeof(UISpriteAnimator)) } };
			puzzle.battle = battle;
			return puzzle;
		}

		static SuperChainController SuperChain(Transform parent)
		{
			GameObject go = Node(parent, "SuperChain");
			SuperChainController chain = go.AddComponent<SuperChainController>();
			chain.gaugeSprite = Part<UISprite>(go.transform, "Gauge");
			chain.chargePointsLabel = Part<UILabel>(go.transform, "ChargePoints");
			chain.tapSprite = Part<UISprite>(go.transform, "Tap");
			chain.lightSprite = Part<UISprite>(go.transform, "Light");
			chain.shiningGaugeSprite = Node(go.transform, "ShiningGauge", typeof(UISprite), typeof(TweenAlpha)).GetComponent<UISprite>();
			chain.shiningGaugeTween = chain.shiningGaugeSprite.GetComponent<TweenAlpha>();
			chain.tapButton = Button(go.transform);
			chain.maxGaugeSpriteFillAmount = 1f;
			return chain;
		}

		// Each scene carries a SingletonInstantiator; the first one makes the services the game finds by name.
		static void Singletons(Transform prefabs)
		{
			// The unscaled clock the screens' real-time waits count on.
			new GameObject("RealTimeManager", typeof(RealTimeManager));
			SingletonInstantiator instantiator = new GameObject("SingletonInstantiator").AddComponent<SingletonInstantiator>();
			instantiator.prefabs = new GameObject[] {
				PartsCreator(prefabs),
				Node(prefabs, "TextureResourceManager", typeof(TextureResourceManager)),
				Node(prefabs, "AssetBundleManager", typeof(AssetBundleManager)),
				Node(prefabs, "ResourceLoader", typeof(ResourceLoader)),
				Node(prefabs, "LocalNotificationManager", typeof(LocalNotificationManager)),
				Node(prefabs, "IABManager", typeof(IABManager)),
				Node(prefabs, "BadgeCountManager", typeof(BadgeCountManager)),
				AgeManager(prefabs),
				Node(prefabs, "AGPManager", typeof(AGPManager)),
				Node(prefabs, "FiveRocks", typeof(FiveRocksContentController)),
			};
		}

		// UIRoot/Camera/<name>: the scene's ScreenController with its main and popup containers.
		static T Controller<T>(string name, Transform prefabs) where T : ScreenController
		{
			return Controller<T>(Screen(name), prefabs);
		}

		static Transform Screen(string name)
		{
			GameObject root = new GameObject("UIRoot", typeof(UIRoot), typeof(UIRootHelper));
			GameObject camera = Node(root.transform, "Camera", typeof(Camera), typeof(UICamera));
			camera.tag = "MainCamera";
			return Node(camera.transform, name).transform;
		}

		static T Controller<T>(Transform screen, Transform prefabs) where T : ScreenController
		{
			T controller = screen.gameObject.AddComponent<T>();
			// (MonoBehaviourBase.transform is set at Awake: the GameObject's is used here.)
			controller.mainContainer = Node(controller.gameObject.transform, "Main").transform;
			controller.topPopupContainer = Node(controller.gameObject.transform, "TopPopup").transform;
			Node(controller.topPopupContainer, "Shade", typeof(UISprite));
			controller.communicationsPrefab = Node(prefabs, "Communications", typeof(UIPanel), typeof(UIPanelAlphaEx), typeof(SimplePopup));
			controller.simpleMessagePrefab = MessagePopup<SimpleMessagePopup>(prefabs, "SimpleMessage").gameObject;
			controller.alertPrefab = WebPopup<AlertPopup>(prefabs, "Alert");
			Serialized(controller, "abilityDetailPopupPrefab", AbilityDetailPopup(prefabs));
			return controller;
		}

		// Prefabs are assets: kept under an inactive object, so only their copies wake.
		static Transform Prefabs()
		{
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			return prefabs.transform;
		}

		static GameObject EntranceScreen(Transform prefabs)
		{
			GameObject go = Node(prefabs, "EntranceScreen");
			Transform t = go.transform;
			EntranceScreen screen = go.AddComponent<EntranceScreen>();
			Node(t, "MiddlePanel");
			screen.topShade = Part<UISprite>(t, "TopShade");
			screen.logoSprite = Node(t, "Logo", typeof(UISprite), typeof(UIStretchEx)).GetComponent<UISprite>();
			screen.logoTarget = Part<UIAnchorEx>(t, "LogoTarget");
			screen.backgroundTexture = Node(t, "Background", typeof(UITexture), typeof(ResourceUITexture), typeof(TweenColor), typeof(UIAnchorEx), typeof(UIStretchEx)).GetComponent<ResourceUITexture>();
			screen.optionsButtonTarget = Part<UIAnchorEx>(t, "OptionsTarget");
			screen.loginButtonTarget = Part<UIAnchorEx>(t, "LoginTarget");
			screen.appVersionLabel = Node(t, "AppVersion", typeof(UILabel), typeof(TweenAlpha)).GetComponent<UILabel>();
			screen.appVersionTween = screen.appVersionLabel.GetComponent<TweenAlpha>();

			GameObject touch = Node(prefabs, "TouchToStart");
			GameObject panel = Node(touch.transform, "Panel", typeof(TweenAlpha));
			Node(panel.transform, "BG", typeof(UISprite));
			Node(panel.transform, "Word", typeof(UISprite));
			touch.AddComponent<TouchToStart>().button = Button(touch.transform);
			screen.touchToStartPrefab = touch;

			screen.optionsButtonPrefab = Node(prefabs, "OptionsButton");
			Button(screen.optionsButtonPrefab.transform);
			screen.loginButtonPrefab = Node(prefabs, "LoginButton");
			Button(screen.loginButtonPrefab.transform);
			Node(screen.loginButtonPrefab.transform, "Label", typeof(UISysFontLabel));
			screen.optionsPrefab = EntranceOptions(prefabs);
			screen.dataTransInputPrefab = DataTransferInput(prefabs);
			return go;
		}

		// The menu's header and footer prefabs: blank objects carrying what their controllers find.
		public static GameObject HeaderPrefab(Transform prefabs)
		{
			GameObject go = Node(prefabs, "Header");
			var header = go.AddComponent<HeaderController>();
			header.navigation = Navigation(go, "Other");
			header.localizedRank = Label(go.transform, "Rank");
			header.localizedCosmos = Label(go.transform, "Coins");
			header.localizedTickets = Label(go.transform, "Stones");
			header.experienceGauge = Part<UISprite>(go.transform, "Experience");
			header.experienceGaugeMinAmount = 0.1f;
			header.experienceGaugeMaxAmount = 0.9f;
			return go;
		}

		public static GameObject FooterPrefab(Transform prefabs)
		{
			GameObject go = Node(prefabs, "Footer");
			var footer = go.AddComponent<FooterController>();
			footer.navigation = Navigation(go, "Quest", "Party", "Shop", "Gacha", "Friends");
			footer.localizedStaminaTime = Label(go.transform, "StaminaTime");
			footer.localizedStamina = Label(go.transform, "Stamina");
			footer.localizedStaminaMax = Label(go.transform, "StaminaMax");
			footer.staminaGauge = Node(go.transform, "StaminaGauge", typeof(UISprite), typeof(ChangingFilledSprite)).GetComponent<ChangingFilledSprite>();
			return go;
		}

		// The new user's party choice: a list of leader rows, then the chosen leader's detail screen.
		static GameObject InitialPartyScreen(Transform prefabs)
		{
			GameObject go = Node(prefabs, "InitialPartySelection");
			InitialPartySelectionScreen screen = go.AddComponent<InitialPartySelectionScreen>();
			screen.showHeader = screen.showFooter = false;
			screen.listPrefab = ListPrefab(prefabs);
			GameObject row = Row(prefabs, "InitialPartyRow");
			Transform t = row.transform;
			InitialPartySelectionRowContents contents = row.AddComponent<InitialPartySelectionRowContents>();
			contents.texture = Node(t, "Texture", typeof(UITexture), typeof(InitialPartyTexture)).GetComponent<InitialPartyTexture>();
			contents.backgroundSprite = Part<UISprite>(t, "Background");
			contents.weaponSprite = Part<UISprite>(t, "Weapon");
			contents.nameLabel = Part<UISysFontLabel>(t, "Name");
			contents.localizedDescription = Label(t, "Description");
			contents.localizedWeaponType = SysFontLabel(t, "WeaponType");
			contents.button = Button(t);
			screen.rowPrefab = row;
			screen.infoPrefab = CharacterDetailScreen(prefabs);
			return go;
		}

		// A list screen's contents: the header label and the grid the rows go in.
		static GameObject ListPrefab(Transform prefabs)
		{
			GameObject go = Node(prefabs, "List");
			Label(Node(Node(Node(go.transform, "TopPanel").transform, "Bar").transform, "Caption").transform, "Label");
			Transform list = Node(Node(go.transform, "MiddlePanel").transform, "List").transform;
			Node(Node(list, "Container").transform, "Grid", typeof(UIPanel), typeof(UISimpleGrid));
			return go;
		}

		static GameObject CharacterDetailScreen(Transform prefabs)
		{
			GameObject go = Node(prefabs, "CharacterDetail");
			Transform t = go.transform;
			CharacterDetailSliderScreen screen = go.AddComponent<CharacterDetailSliderScreen>();
			screen.showHeader = screen.showFooter = false;
			Transform top = Node(t, "TopPanel").transform;
			screen.backButton = Node(Node(top, "BackButton", typeof(UIAnchorExAnimator)).transform, "Button", typeof(BoxCollider), typeof(SimpleButton)).GetComponent<SimpleButton>();
			Node(top, "BannerContainer");
			Node(top, "LowBannerContainer");
			Transform bottom = Node(t, "BottomPanel", typeof(UIAnchorExAnimator)).transform;
			Node(Node(bottom, "DraggablePanel", typeof(UIPanel), typeof(UIDraggablePanel)).transform, "Grid", typeof(UIGrid), typeof(UICenterOnChild));
			Node(bottom, "Outline", typeof(UIStretchEx));
			Node(t, "MiddlePanel");
			screen.prevButton = Node(t, "Prev", typeof(BoxCollider), typeof(SimpleButton), typeof(TweenPosition)).GetComponent<SimpleButton>();
			screen.prevButtonTweenPos = screen.prevButton.GetComponent<TweenPosition>();
			screen.nextButton = Node(t, "Next", typeof(BoxCollider), typeof(SimpleButton), typeof(TweenPosition)).GetComponent<SimpleButton>();
			screen.nextButtonTweenPos = screen.nextButton.GetComponent<TweenPosition>();
			screen.openInfoButton = Button(Node(t, "OpenInfo").transform);
			screen.actionButtonContainer = Node(t, "Action").transform;
			screen.actionButton = Button(screen.actionButtonContainer);
			screen.localizedActionButton = Label(screen.actionButtonContainer, "Label");
			screen.texturePrefab = Node(prefabs, "CharacterDetailTexture", typeof(CharacterDetailTexture));
			Node(screen.texturePrefab.transform, "Texture", typeof(UITexture), typeof(UIStretchEx), typeof(UIAnchorEx), typeof(UIAnchorExAnimator));
			screen.infoPrefab = CharacterDetailInfo(prefabs);
			DetailBanners(screen, prefabs);
			return go;
		}

		// The detail's banners as a fortify's or evolution's result reaches them: the level-up (or limit break) banner with its
		// backgrounds, texts and effect; the skill level-up and the fortify bonus (its rate) banners, each a panel and the
		// sprites they find by name.
		static void DetailBanners(CharacterDetailSliderScreen screen, Transform prefabs)
		{
			CharacterLevelUpBanner levelUp = Node(prefabs, "LevelUpBanner", typeof(UIPanel), typeof(CharacterLevelUpBanner)).GetComponent<CharacterLevelUpBanner>();
			levelUp._bg = Part<UISprite>(levelUp.gameObject.transform, "bg");
			levelUp._enphasizeBg = Part<UISprite>(levelUp.gameObject.transform, "enphasizeBg");
			levelUp.effectPrefab = Bundles.Particle(prefabs, "LevelUpEffect");
			screen.levelUpBannerPrefab = Parts(levelUp);
			screen.skillLevelUpBannerPrefab = Node(prefabs, "SkillLevelUpBanner", typeof(UIPanel), typeof(CharacterSkillLevelUpBanner));
			screen.fortifyBonusBannerPrefab = Node(prefabs, "FortifyBonusBanner", typeof(UIPanel), typeof(CharacterFortifyBonusBanner));
			Label(screen.fortifyBonusBannerPrefab.transform, "Rate");
			foreach (GameObject banner in new GameObject[] { screen.skillLevelUpBannerPrefab, screen.fortifyBonusBannerPrefab })
				foreach (string sprite in new string[] { "Sprite", "enphasizeSprite" })
					Node(banner.transform, sprite, typeof(UISprite), typeof(LocalizedStateUISpriteHelper));
		}

		// The detail's info panel: the animators its set-up finds by path, the status rows (title, points, the change that
		// floats up, max and first-level marks), the experience gauge, the SD picture, the material marks, the lock
		// buttons, its labels; and, serialized (private), the type and flavour text and the abilities' header and "none" text.
		static GameObject CharacterDetailInfo(Transform prefabs)
		{
			GameObject go = Node(prefabs, "CharacterDetailInfo");
			Transform t = go.transform;
			CharacterDetailInfo info = go.AddComponent<CharacterDetailInfo>();
			Node(t, "Background", typeof(UIAnchorExAnimator));
			Transform status = Node(t, "Status").transform;
			foreach (string anchor in new string[] { "ParameterAnchor", "TopLeftAnchor", "CenterLeftAnchor" }) Node(status, anchor, typeof(UIAnchorExAnimator));
			Transform flavor = Node(t, "FlavorText", typeof(UIAnchorExAnimator)).transform;
			foreach (string row in new string[] { "hitPoints", "attackPoints", "recoveryPoints", "partyCost", "luck" })
			{
				CharacterStatusLabel label = Part<CharacterStatusLabel>(status, row);
				Parts(label);
				label.diffStatusPointLabel.gameObject.AddComponent<TweenAlpha>();
				label.diffStatusPointLabel.gameObject.AddComponent<TweenPosition>();
				typeof(CharacterDetailInfo).GetField(row).SetValue(info, label);
			}
			info.experienceGauge = Node(status, "experienceGauge", typeof(UISprite), typeof(ChangingFilledSprite)).GetComponent<ChangingFilledSprite>();
			info.characterSD = Node(t, "characterSD", typeof(UITexture), typeof(CharacterSDTexture)).GetComponent<CharacterSDTexture>();
			foreach (string material in new string[] { "fortifyMaterial", "fortifySkillAllMaterial", "fortifySkillGunMaterial", "fortifySkillBitMaterial", "fortifySkillSwordMaterial", "fortifySkillShieldMaterial", "evolutionMaterial", "sellMaterial" })
				typeof(CharacterDetailInfo).GetField(material).SetValue(info, Node(status, material, typeof(UISprite), typeof(LocalizedUISpriteHelper)).GetComponent<LocalizedUISpriteHelper>());
			info.lockButton = Node(t, "lockButton");
			info.unlockButton = Node(t, "unlockButton");
			foreach (GameObject b in new GameObject[] { info.lockButton, info.unlockButton }) Node(b.transform, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			Parts(info);
			Serialized(info, "characterType", Label(status, "characterType"));
			Serialized(info, "flavorText", Label(flavor, "flavorText"));
			Serialized(info, "transAbilityHeader", Part<UISprite>(status, "AbilityHeader").transform);
			Serialized(info, "transAbilityNone", SysFontLabel(status, "AbilityNone").transform);
			return go;
		}

		// A private field the prefab serializes ([SerializeField]), set by name (its class's or a base class's).
		static void Serialized(Component c, string field, object value)
		{
			FieldInfo info = null;
			for (Type type = c.GetType(); info == null; type = type.BaseType) info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
			info.SetValue(c, value);
		}

		// The opening story: the clipped text panel, the skip button over the whole screen and the "tap to next" mark.
		static GameObject StoryScreen(Transform prefabs)
		{
			GameObject go = Node(prefabs, "TutorialStory");
			TutorialStoryScreen screen = go.AddComponent<TutorialStoryScreen>();
			screen.showHeader = screen.showFooter = false;
			screen.storyTextPanel = Part<UIPanel>(go.transform, "StoryPanel");
			GameObject text = Node(screen.storyTextPanel.transform, "Text", typeof(UILabel), typeof(LocalizedUILabelHelper), typeof(UIStretchEx));
			screen.localizedStoryText = text.GetComponent<LocalizedUILabelHelper>();
			screen.storyTextStretch = text.GetComponent<UIStretchEx>();
			screen.skipButton = Button(go.transform);
			screen.tapToNext = Node(go.transform, "TapToNext", typeof(UISprite));
			return go;
		}

		public static GameObject DownloadPopup(Transform prefabs)
		{
			GameObject go = Node(prefabs, "Download");
			Node(go.transform, "Panel", typeof(UIPanel), typeof(UIPanelAlphaEx));
			DownloadPopup popup = go.AddComponent<DownloadPopup>();
			popup.loadingLabel = Part<UILabel>(go.transform, "Loading");
			popup.percentLabel = Part<UILabel>(go.transform, "Percent");
			popup.progressBar = Part<UISprite>(go.transform, "Bar");
			popup.balloon = Node(go.transform, "Balloon");
			popup.localizedTime = Label(popup.balloon.transform, "Time");
			popup.localizedProgressCounter = popup.percentLabel.gameObject.AddComponent<LocalizedUILabelHelper>();
			return go;
		}

		// A message popup with its message label and the three buttons (each a label and a button).
		public static T MessagePopup<T>(Transform prefabs, string name) where T : SimpleMessagePopup
		{
			T popup = Popup<T>(prefabs, name);
			GameObject go = popup.gameObject;
			popup.localizedMessage = Label(go.transform, "Message");
			popup.leftButton = Node(go.transform, "Left");
			popup.middleButton = Node(go.transform, "Middle");
			popup.rightButton = Node(go.transform, "Right");
			foreach (GameObject b in new GameObject[] { popup.leftButton, popup.middleButton, popup.rightButton })
			{
				Label(b.transform, "Label");
				Button(b.transform);
			}
			return popup;
		}

		// A popup: its panel (the one it fades) and the popup's component.
		static T Popup<T>(Transform prefabs, string name) where T : SimplePopup
		{
			GameObject go = Node(prefabs, name);
			Node(go.transform, "Panel", typeof(UIPanel), typeof(UIPanelAlphaEx));
			return go.AddComponent<T>();
		}

		// An ability's detail, which a tap on its icon opens: the icon, the name and description, and the close button.
		static GameObject AbilityDetailPopup(Transform prefabs)
		{
			FlexiblePopup popup = Popup<FlexiblePopup>(prefabs, "AbilityDetail");
			Part<UISprite>(popup.gameObject.transform, "Icon");
			foreach (string label in new string[] { "AbilityName", "Description" }) Part<UISysFontLabel>(popup.gameObject.transform, label);
			Node(popup.gameObject.transform, "Close", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			return popup.gameObject;
		}

		// The message popup with a detail label under its message.
		public static GameObject DetailPopup(Transform prefabs)
		{
			SimpleMessageWithDetailPopup detail = MessagePopup<SimpleMessageWithDetailPopup>(prefabs, "SimpleMessageWithDetail");
			detail.localizedDetail = Label(detail.gameObject.transform, "Detail");
			return detail.gameObject;
		}

		// The tutorial's popup (a message popup with its detail, header and stretched background) and its arrow.
		static void Tutorial(ScreenController controller, Transform prefabs)
		{
			TutorialPopup popup = MessagePopup<TutorialPopup>(prefabs, "TutorialPopup");
			popup.anchor = popup.gameObject.AddComponent<UIAnchorEx>();
			popup.localizedDetail = Label(popup.gameObject.transform, "Detail");
			popup.backgroundStretch = Node(popup.gameObject.transform, "Background", typeof(UISprite), typeof(UIStretchEx)).GetComponent<UIStretchEx>();
			popup.header = Node(popup.gameObject.transform, "Header");
			controller.tutorialPopupPrefab = popup.gameObject;
			GameObject arrow = Node(prefabs, "TutorialArrow", typeof(TutorialArrow));
			arrow.GetComponent<TutorialArrow>().arrowSprite = Node(arrow.transform, "Arrow", typeof(UISprite), typeof(TweenPosition)).GetComponent<UISprite>();
			arrow.GetComponent<TutorialArrow>().arrowTween = arrow.GetComponent<TutorialArrow>().arrowSprite.GetComponent<TweenPosition>();
			controller.tutorialArrowPrefab = arrow;
		}

		static Transform Navigation(GameObject bar, params string[] buttons)
		{
			Transform navigation = Node(bar.transform, "Navigation").transform;
			foreach (string name in buttons)
				Node(Node(navigation, name, typeof(UIAnchorEx)).transform, "Background", typeof(BoxCollider), typeof(SimpleButton));
			bar.AddComponent<UIAnchorEx>();
			bar.AddComponent<UIAnchorExAnimator>();
			return navigation;
		}

		// Each part field of a blank prefab's component that has none gets a child named after it: a widget, label, button
		// or plain object (with the "Background" the code measures); prefab fields are left to the caller.
		static GameObject Parts(Component c)
		{
			Transform t = c.gameObject.transform;
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				Type type = f.FieldType;
				if (f.GetValue(c) != null && !f.GetValue(c).Equals(null)) continue;
				if (type == typeof(I18n.LocalizableBase) || type == typeof(LocalizedUILabelHelper)) f.SetValue(c, Label(t, f.Name));
				else if (type == typeof(LocalizedUISysFontLabelHelper)) f.SetValue(c, SysFontLabel(t, f.Name));
				else if (type == typeof(SimpleButton)) f.SetValue(c, Button(Node(t, f.Name).transform));
				else if (typeof(UIWidget).IsAssignableFrom(type)) f.SetValue(c, Node(t, f.Name, type).GetComponent(type));
				else if (type == typeof(Transform)) f.SetValue(c, Node(t, f.Name).transform);
				else if (type == typeof(GameObject) && !f.Name.EndsWith("Prefab"))
				{
					GameObject go = Node(t, f.Name, typeof(UIAnchorEx));
					Node(go.transform, "Background", typeof(UISprite));
					f.SetValue(c, go);
				}
			}
			return c.gameObject;
		}

		static LocalizedUILabelHelper Label(Transform parent, string name)
		{
			return Node(parent, name, typeof(UILabel), typeof(LocalizedUILabelHelper)).GetComponent<LocalizedUILabelHelper>();
		}

		static LocalizedUISysFontLabelHelper SysFontLabel(Transform parent, string name)
		{
			return Node(parent, name, typeof(UISysFontLabel), typeof(LocalizedUISysFontLabelHelper)).GetComponent<LocalizedUISysFontLabelHelper>();
		}

		static SimpleButton Button(Transform parent)
		{
			return Node(parent, "Button", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton)).GetComponent<SimpleButton>();
		}

		static T Part<T>(Transform parent, string name) where T : Component
		{
			return Node(parent, name, typeof(T)).GetComponent<T>();
		}

		internal static GameObject Node(Transform parent, string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}
	}
}
