// The Menu scene's shop, gacha and achievement screens, and the age popup the stone purchase asks first, each prefab a
// blank object carrying the components, named children and fields the code reads.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		// The shop: the party menu's list and rows (buy stones, recover stamina, expand the box); the buy-stones screen and
		// the two spend popups go on the scene's controller.
		static GameObject Shop(ScreenController controller, Transform prefabs, GameObject party)
		{
			GameObject go = Node(prefabs, "ShopMain");
			ShopMainScreen screen = go.AddComponent<ShopMainScreen>();
			screen.listPrefab = party.GetComponent<PartyMainScreen>().listPrefab;
			screen.rowPrefab = party.GetComponent<PartyMainScreen>().rowPrefab;
			controller.extendCharacterPopupPrefab = controller.staminaRecoverPopupPrefab = SpendPopupPrefab(prefabs);
			Part<UILabel>(Node(controller.staminaRecoverPopupPrefab.transform, "Character").transform, "Value");
			return go;
		}

		// The age manager the first scene makes (it lives on across the scenes), with its age popup kept under an inactive
		// child: its three buttons, one an age group.
		static GameObject AgeManager(Transform prefabs)
		{
			GameObject go = Node(prefabs, "AgeAuthenticationManager", typeof(AgeAuthenticationManager));
			GameObject kept = Node(go.transform, "Prefabs");
			kept.SetActive(false);
			FlexiblePopup popup = Popup<FlexiblePopup>(kept.transform, "AgeAuthentication");
			foreach (string age in new string[] { "FifteenOrLess", "SixteenToNineteen", "TwentyOrMore" })
				Node(Node(Node(popup.gameObject.transform, age).transform, "Button").transform, "Background", typeof(BoxCollider), typeof(SimpleButton));
			Serialized(go.GetComponent<AgeAuthenticationManager>(), "_ageAuthenticationPrefab", popup.gameObject);
			return go;
		}

		// The quest's and the dungeon's achievement lists, pushed by the quest row's and the dungeon row's achievement
		// buttons: the dungeon's shares the quest's list and window, its header (the stage's name and complete reward) and
		// a row a quest (its progress and the medal).
		static void Achievements(Transform prefabs, GameObject dungeons)
		{
			QuestAchievementMainScreen quest = QuestAchievements(prefabs);
			QuestSelectionScreen quests = dungeons.GetComponent<DungeonSelectionScreen>().selectQuestPrefab.GetComponent<QuestSelectionScreen>();
			quests.achievementListPrefab = quest.gameObject;

			DungeonAchievementMainScreen dungeon = Pushed<DungeonAchievementMainScreen>(prefabs, "DungeonAchievement", quest.listPrefab);
			dungeon.windowPrefab = quest.windowPrefab;
			dungeon.headerPrefab = dungeon.headerNoRewardPrefab = AchievementCell(prefabs, "DungeonAchievementHeader", typeof(DungeonAchievementHeader));
			Node(dungeon.headerPrefab.transform, "None");
			dungeon.rowPrefab = Row(prefabs, "DungeonAchievementRow", typeof(DungeonAchievementRow));
			Transform row = dungeon.rowPrefab.transform;
			Node(row, "Background", typeof(UISprite), typeof(UIStretchEx));
			Label(Node(row, "Title").transform, "Label");
			Transform count = Node(row, "Progress").transform;
			Part<UISprite>(count, "Icon");
			Label(count, "Label");
			dungeons.GetComponent<DungeonSelectionScreen>().dungeonAchievementPrefab = dungeon.gameObject;
		}

		// The quest's achievement list (also the quest menu's): a list with a back button, the window whose background the
		// rows stretch to, the header (the stage's name, its complete reward and the goals left) and a row a goal (its title
		// and description, and the medal).
		static QuestAchievementMainScreen QuestAchievements(Transform prefabs)
		{
			GameObject window = Node(prefabs, "AchievementWindow");
			Node(window.transform, "Background", typeof(UISprite), typeof(UIStretchEx));
			QuestAchievementMainScreen quest = Pushed<QuestAchievementMainScreen>(prefabs, "QuestAchievement", ClippedList(prefabs));
			quest.windowPrefab = window;
			quest.headerPrefab = quest.headerNoRewardPrefab = AchievementCell(prefabs, "QuestAchievementHeader", typeof(QuestAchievementHeader));
			Transform progress = Node(quest.headerPrefab.transform.Find("Reward"), "Progress").transform;
			Label(progress, "Label");
			Node(progress, "Complete");
			quest.rowPrefab = Row(prefabs, "QuestAchievementRow", typeof(QuestAchievementRow));
			Transform row = quest.rowPrefab.transform;
			Node(row, "Background", typeof(UISprite), typeof(UIStretchEx));
			Label(Node(row, "Title").transform, "Label");
			Label(Node(row, "Description").transform, "Label");
			Transform reward = Node(row, "Reward").transform;
			Reward(reward, Node(reward, "Detail").transform);
			Part<UISprite>(Node(row, "Icon").transform, "Background");
			return quest;
		}

		// An achievement list's header: the mission clear's complete reward (the stage's name, the reward) as a list cell.
		static GameObject AchievementCell(Transform prefabs, string name, System.Type type)
		{
			GameObject go = CompleteReward(prefabs, name, type);
			go.AddComponent<UISimpleGridCell>();
			go.AddComponent<UIAnchorExAnimator>();
			return go;
		}

		// The gacha: a header a kind of gacha (its price, the step-up's steps, the friend one's points and badge), a banner
		// slider a gacha (its first-free mark, step label and spin buttons; the rare one's rest time,
		// the friend one's points and badge), the confirmation popup whose "do" spins (its own GachaSpin), the pod animation,
		// the result's grant box (the mission clear's) and a new character's grant animation, which the mission clear's
		// window also shows.
		static GameObject Gacha(Transform prefabs, MenuController controller)
		{
			GameObject go = Node(prefabs, "GachaSelection", typeof(GachaSpin));
			GachaSelectionScreen screen = go.AddComponent<GachaSelectionScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			BadgeController shown = controller.questPrefab.GetComponent<DungeonSelectionScreen>().changeModeBadge;
			screen.rareHeaderPrefab = Parts(Row(prefabs, "GachaRareHeader", typeof(GachaBannerRareHeader)).GetComponent<GachaBannerRareHeader>());
			screen.stepUpHeaderPrefab = Parts(Row(prefabs, "GachaStepUpHeader", typeof(GachaBannerStepUpHeader)).GetComponent<GachaBannerStepUpHeader>());
			Label(Node(Node(screen.stepUpHeaderPrefab.transform, "Value").transform, "Remain").transform, "CountLabel");
			screen.friendHeaderPrefab = Parts(Row(prefabs, "GachaFriendHeader", typeof(GachaBannerFriendHeader)).GetComponent<GachaBannerFriendHeader>());
			Badge(Node(screen.friendHeaderPrefab.transform, "Header").transform, shown);
			GachaBannerSlider slider = Slider<GachaBannerSlider>(prefabs, "GachaBanner");
			Node(slider.gameObject.transform, "FirstFreeContainer", typeof(UIAnchorEx));
			Part<UISysFontLabel>(Node(slider.gameObject.transform, "CurrentStepContainer").transform, "StepLabel");
			slider.btnTexturePrefab = Node(prefabs, "ButtonTexture", typeof(UIAnchorEx), typeof(ButtonTexture));
			Node(slider.btnTexturePrefab.transform, "Texture", typeof(UITexture), typeof(UIStretchEx), typeof(BoxCollider), typeof(SimpleButton));
			screen.bannerPrefab = slider.gameObject;
			screen.restTimePrefab = Node(prefabs, "GachaRestTime", typeof(UIAnchorEx));
			SysFontLabel(screen.restTimePrefab.transform, "Label");
			screen.friendGachaInfoPrefab = Node(prefabs, "FriendGachaInfo", typeof(FriendGachaBannerInfo));
			Part<UILabel>(Node(screen.friendGachaInfoPrefab.transform, "Have", typeof(UIAnchorEx)).transform, "Value");
			Badge(screen.friendGachaInfoPrefab.transform, shown);

			GachaConfirmPopup confirm = Popup<GachaConfirmPopup>(prefabs, "GachaConfirm");
			Transform t = confirm.gameObject.transform;
			GachaPrice(t);
			foreach (string row in new string[] { "Cost", "Have" })
			{
				Part<UISprite>(t.Find(row), "Icon");
				Part<UISprite>(t.Find(row), "Background");
			}
			Part<UISysFontLabel>(t, "Description");
			Part<UIStretchEx>(t, "Background");
			Transform actions = Node(t, "Actions").transform;
			confirm.doButton = Node(Node(actions, "Do").transform, "Background", typeof(UIAnchorEx), typeof(BoxCollider), typeof(SimpleButton)).GetComponent<SimpleButton>();
			confirm.cancelButton = Node(Node(actions, "Cancel").transform, "Background", typeof(UIAnchorEx), typeof(BoxCollider), typeof(SimpleButton)).GetComponent<SimpleButton>();
			screen.gachaConfirmContentPrefab = confirm.gameObject;

			GachaPodAnimationScreen animation = Node(prefabs, "GachaPodAnimation").AddComponent<GachaPodAnimationScreen>();
			animation.showHeader = animation.showFooter = false;
			animation.podPrefab = Pod(prefabs);
			animation.bgTexture = Node(animation.gameObject.transform, "bgTexture", typeof(UITexture), typeof(ResourceUITexture), typeof(TweenAlpha), typeof(UIStretchEx)).GetComponent<ResourceUITexture>();
			animation.rareGachaBase = Node(animation.gameObject.transform, "rareGachaBase", typeof(UITexture), typeof(ResourceUITexture)).GetComponent<ResourceUITexture>();
			Label(Node(animation.gameObject.transform, "Skip").transform, "Label");
			animation.skipButton = Button(animation.gameObject.transform.Find("Skip"));
			animation.touchGuideLoopMotion = Bundles.Motion(null, "complete");
			Parts(animation);
			confirm.gameObject.AddComponent<GachaSpin>().animationPrefab = animation.gameObject;
			go.GetComponent<GachaSpin>().gachaInsufficientContentPrefab = confirm.GetComponent<GachaSpin>().gachaInsufficientContentPrefab = GachaInsufficient(prefabs);

			GachaResultScreen result = Node(prefabs, "GachaResult").AddComponent<GachaResultScreen>();
			result.showHeader = result.showFooter = false;
			MissionClearWindow window = controller.missionClearPrefab.GetComponent<MissionClearScreen>().windowPrefab.GetComponent<MissionClearWindow>();
			result.resultBoxPrefab = window.grantBoxPrefab;
			result.background = Part<UISprite>(result.gameObject.transform, "Background");
			CharacterGrantAnimationScreen grant = Node(prefabs, "CharacterGrantAnimation").AddComponent<CharacterGrantAnimationScreen>();
			grant.showHeader = grant.showFooter = false;
			grant.infoPrefab = CharacterDetailScreen(prefabs);
			grant.characterSDPrefab = Node(prefabs, "GrantSD", typeof(UITexture), typeof(CharacterSDTexture));
			grant.lightEffectPrefab = Bundles.Particle(prefabs, "GrantLight");
			window.animPrefab = result.animPrefab = Parts(grant);
			animation.resultPrefab = Parts(result);
			return go;
		}

		// A badge under the parent, drawn with the quest tab's badge parts.
		static void Badge(Transform parent, BadgeController shown)
		{
			BadgeController badge = Node(parent, "Badge", typeof(UIAnchorEx), typeof(BadgeController)).GetComponent<BadgeController>();
			badge._backgroundDigit1Prefab = badge._backgroundDigit2Prefab = badge._backgroundDigit3Prefab = badge._backgroundDigitOtherPrefab = shown._backgroundDigit1Prefab;
			badge._labelPrefab = shown._labelPrefab;
		}

		// A gacha's price: the title (its background and word), the cost and the stones had (each a title and a value).
		static void GachaPrice(Transform t)
		{
			Transform title = Node(t, "Title").transform;
			Part<UISprite>(title, "Background");
			Node(title, "Sprite", typeof(UISprite), typeof(LocalizedStateUISpriteHelper));
			foreach (string row in new string[] { "Cost", "Have" })
			{
				Transform r = Node(t, row).transform;
				Part<UISysFontLabel>(r, "Title");
				Label(r, "Value");
			}
		}

		// Too few stones for a rare spin: a list with one row, the price and its buy-stones (do) and cancel buttons.
		static GameObject GachaInsufficient(Transform prefabs)
		{
			GachaInsufficientScreen screen = Node(prefabs, "GachaInsufficient").AddComponent<GachaInsufficientScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			GachaInsufficientRowContents row = Row(prefabs, "GachaInsufficientRow", typeof(GachaInsufficientRowContents)).GetComponent<GachaInsufficientRowContents>();
			GachaPrice(row.gameObject.transform);
			row.doButton = Pressed(row.gameObject.transform, "Do");
			row.cancelButton = Pressed(row.gameObject.transform, "Cancel");
			screen.gachaInsufficientRowPrefab = row.gameObject;
			return screen.gameObject;
		}
	}
}
