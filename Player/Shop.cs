// The Menu scene's shop, gacha, hunt event and achievement screens, and the age popup the stone purchase asks first,
// each prefab a blank object carrying the components, named children and fields the code reads.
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
		// buttons: a list with a back button, the window whose background the rows stretch to, the header (the stage's
		// name, its complete reward and the goals left) and a row a goal (its title and description, or the quest's
		// progress, and the medal).
		static void Achievements(Transform prefabs, GameObject dungeons)
		{
			GameObject window = Node(prefabs, "AchievementWindow");
			Node(window.transform, "Background", typeof(UISprite), typeof(UIStretchEx));
			QuestAchievementMainScreen quest = Node(prefabs, "QuestAchievement").AddComponent<QuestAchievementMainScreen>();
			quest.listPrefab = BackList(prefabs);
			// The clip range the grid shows (the list builds its rows as far down as it shows).
			quest.listPrefab.transform.Find("MiddlePanel/List/Container/Grid").GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 640f, 960f);
			quest.hasBackButton = true;
			quest.windowPrefab = window;
			quest.headerPrefab = quest.headerNoRewardPrefab = AchievementCell(prefabs, "QuestAchievementHeader", typeof(QuestAchievementHeader));
			Transform progress = Node(quest.headerPrefab.transform.Find("Reward"), "Progress").transform;
			Label(progress, "Label");
			Node(progress, "Complete");
			quest.rowPrefab = Node(prefabs, "QuestAchievementRow", typeof(UISimpleGridCell), typeof(UIAnchorExAnimator), typeof(QuestAchievementRow));
			Transform row = quest.rowPrefab.transform;
			Node(row, "Background", typeof(UISprite), typeof(UIStretchEx));
			Label(Node(row, "Title").transform, "Label");
			Label(Node(row, "Description").transform, "Label");
			Transform reward = Node(row, "Reward").transform;
			Reward(reward, Node(reward, "Detail").transform);
			Part<UISprite>(Node(row, "Icon").transform, "Background");
			QuestSelectionScreen quests = dungeons.GetComponent<DungeonSelectionScreen>().selectQuestPrefab.GetComponent<QuestSelectionScreen>();
			quests.achievementListPrefab = quest.gameObject;

			DungeonAchievementMainScreen dungeon = Node(prefabs, "DungeonAchievement").AddComponent<DungeonAchievementMainScreen>();
			dungeon.listPrefab = quest.listPrefab;
			dungeon.hasBackButton = true;
			dungeon.windowPrefab = window;
			dungeon.headerPrefab = dungeon.headerNoRewardPrefab = AchievementCell(prefabs, "DungeonAchievementHeader", typeof(DungeonAchievementHeader));
			Node(dungeon.headerPrefab.transform, "None");
			dungeon.rowPrefab = Node(prefabs, "DungeonAchievementRow", typeof(UISimpleGridCell), typeof(UIAnchorExAnimator), typeof(DungeonAchievementRow));
			row = dungeon.rowPrefab.transform;
			Node(row, "Background", typeof(UISprite), typeof(UIStretchEx));
			Label(Node(row, "Title").transform, "Label");
			Transform count = Node(row, "Progress").transform;
			Part<UISprite>(count, "Icon");
			Label(count, "Label");
			dungeons.GetComponent<DungeonSelectionScreen>().dungeonAchievementPrefab = dungeon.gameObject;
		}

		// An achievement list's header: the mission clear's complete reward (the stage's name, the reward) as a list cell.
		static GameObject AchievementCell(Transform prefabs, string name, System.Type type)
		{
			GameObject go = CompleteReward(prefabs, name, type);
			go.AddComponent<UISimpleGridCell>();
			go.AddComponent<UIAnchorExAnimator>();
			return go;
		}
	}
}
