// The scenes the game loads by name, as the Unity player would build them: the root objects and components that
// the game's code finds by name or by type. No art, no layout: a prefab or field the code needs gets a blank object
// carrying only the components and named children the code reads from it.
using System;
using UnityEngine;
using SG2;

namespace Player
{
	public static class Scenes
	{
		public static void Register()
		{
			Engine.RegisterScene("Entrance", Entrance);
			Engine.RegisterScene("Menu", Menu);
			Engine.RegisterScene("Quest", Quest);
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
			controller.downloadPrefab = DownloadPopup(prefabs);
			SimpleMessageWithDetailPopup detail = MessagePopup<SimpleMessageWithDetailPopup>(prefabs, "SimpleMessageWithDetail");
			detail.localizedDetail = Label(detail.gameObject.transform, "Detail");
			controller.simpleMessageWithDetailPrefab = detail.gameObject;
		}

		static void Quest()
		{
			Managers();
			Transform prefabs = Prefabs();
			Singletons(prefabs);
			QuestController controller = Controller<QuestController>("Quest", prefabs);
			Transform t = controller.gameObject.transform;
			// CharObjes finds the battle by path: UIRoot/Battle with its controllers, and the stage's middle layer.
			GameObject battle = Node(t.root, "Battle", typeof(BattleController), typeof(AlliesController), typeof(EnemiesController));
			Node(Node(Node(battle.transform, "BottomRight").transform, "Stage").transform, "MiddleLayer");
			GameObject fade = Node(prefabs, "ScaleFade", typeof(UIPanel), typeof(UISprite), typeof(ScaleFade));
			fade.GetComponent<ScaleFade>().panel = fade.GetComponent<UIPanel>();
			fade.GetComponent<ScaleFade>().sprite = fade.GetComponent<UISprite>();
			controller.scaleFadePrefab = fade;
			controller.battle = battle.GetComponent<BattleController>();
			controller.tutorial = Part<QuestTutorialController>(t, "Tutorial");
			controller.continueController = Part<QuestContinueController>(t, "Continue");
			controller.menuBar = Part<QuestMenuBarController>(t, "MenuBar");
			controller.puzzle = Part<PuzzleController>(t, "Puzzle");
			controller.gimmick = Part<GimmickController>(t, "Gimmick");
			controller.gameRoomManager = Part<GameRoomManager>(t, "GameRoomManager");
			controller.battleAchievement = Part<BattleAchievementController>(t, "BattleAchievement");
			controller.superChain = Part<SuperChainController>(t, "SuperChain");
			controller.stageCam = Part<StageCamera>(t, "StageCamera");
			controller.chabanController = Part<ChabanController>(t, "Chaban");
			controller.emoWindow = Part<EmoWindow>(t, "EmoWindow");
			controller.elementsAffinityGuide = Node(t, "ElementsAffinityGuide", typeof(UISprite), typeof(TweenAlpha)).GetComponent<UISprite>();
			controller.topPanel = Node(t, "TopPanel").transform;
			controller.bannerAnchor = Node(t, "BannerAnchor").transform;
			controller.superChainBannerAnchor = Node(t, "SuperChainBannerAnchor").transform;
			controller.bannerProgressAnchor = Node(t, "BannerProgressAnchor").transform;
			controller.progressAnchor = Node(t, "ProgressAnchor").transform;
			controller.gameOverAnchor = Node(t, "GameOverAnchor").transform;
			controller.bottomPopupAnchor = Node(t, "BottomPopupAnchor").transform;
		}

		// Each scene carries a SingletonInstantiator; the first one makes the services the game finds by name.
		static void Singletons(Transform prefabs)
		{
			// The unscaled clock the screens' real-time waits count on.
			new GameObject("RealTimeManager", typeof(RealTimeManager));
			SingletonInstantiator instantiator = new GameObject("SingletonInstantiator").AddComponent<SingletonInstantiator>();
			instantiator.prefabs = new GameObject[] {
				Node(prefabs, "UIPartsCreator", typeof(UIPartsCreator)),
				Node(prefabs, "TextureResourceManager", typeof(TextureResourceManager)),
				Node(prefabs, "AssetBundleManager", typeof(AssetBundleManager)),
				Node(prefabs, "ResourceLoader", typeof(ResourceLoader)),
				Node(prefabs, "LocalNotificationManager", typeof(LocalNotificationManager)),
				Node(prefabs, "IABManager", typeof(IABManager)),
				Node(prefabs, "BadgeCountManager", typeof(BadgeCountManager)),
				Node(prefabs, "AgeAuthenticationManager", typeof(AgeAuthenticationManager)),
				Node(prefabs, "AGPManager", typeof(AGPManager)),
				Node(prefabs, "FiveRocks", typeof(FiveRocksContentController)),
			};
		}

		// UIRoot/Camera/<name>: the scene's ScreenController with its main and popup containers.
		static T Controller<T>(string name, Transform prefabs) where T : ScreenController
		{
			GameObject root = new GameObject("UIRoot", typeof(UIRoot));
			GameObject camera = Node(root.transform, "Camera", typeof(Camera), typeof(UICamera));
			camera.tag = "MainCamera";
			T controller = Part<T>(camera.transform, name);
			// (MonoBehaviourBase.transform is set at Awake: the GameObject's is used here.)
			controller.mainContainer = Node(controller.gameObject.transform, "Main").transform;
			controller.topPopupContainer = Node(controller.gameObject.transform, "TopPopup").transform;
			Node(controller.topPopupContainer, "Shade", typeof(UISprite));
			controller.communicationsPrefab = Node(prefabs, "Communications", typeof(UIPanel), typeof(UIPanelAlphaEx), typeof(SimplePopup));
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
			GameObject row = Node(prefabs, "InitialPartyRow", typeof(UISimpleGridCell), typeof(UIAnchorExAnimator));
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
			return go;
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

		static GameObject DownloadPopup(Transform prefabs)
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
		static T MessagePopup<T>(Transform prefabs, string name) where T : SimpleMessagePopup
		{
			GameObject go = Node(prefabs, name);
			Node(go.transform, "Panel", typeof(UIPanel), typeof(UIPanelAlphaEx));
			T popup = go.AddComponent<T>();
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

		static Transform Navigation(GameObject bar, params string[] buttons)
		{
			Transform navigation = Node(bar.transform, "Navigation").transform;
			foreach (string name in buttons)
				Node(Node(navigation, name, typeof(UIAnchorEx)).transform, "Background", typeof(BoxCollider), typeof(SimpleButton));
			bar.AddComponent<UIAnchorEx>();
			bar.AddComponent<UIAnchorExAnimator>();
			return navigation;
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

		static GameObject Node(Transform parent, string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}
	}
}
