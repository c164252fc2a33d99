// The Menu scene's quest choice (MenuController.questPrefab): the dungeon list, then the dungeon's quests, its helpers and
// the confirmation with the party pages, as the footer's quest button and the helper lesson open them. Each screen is a
// list screen with blank rows carrying the components and named children the code finds.
using UnityEngine;
using SG2;

namespace Player
{
	public static partial class Scenes
	{
		public static GameObject QuestChoice(Transform prefabs)
		{
			GameObject description = Row(prefabs, "DescriptionRow");
			Label(description.transform, "Label");
			GameObject info = CharacterDetailScreen(prefabs);
			GameObject confirmation = QuestConfirmation(prefabs, description, info);
			GameObject helpers = HelperSelection(prefabs, description, info, confirmation);
			GameObject quests = QuestSelection(prefabs, description, helpers, confirmation);
			return DungeonSelection(prefabs, quests);
		}

		// The dungeons of a type: the mode switch (normal or special, each a button under "Background") with its badge.
		static GameObject DungeonSelection(Transform prefabs, GameObject quests)
		{
			GameObject go = Node(prefabs, "DungeonSelection", typeof(SyncBlinkAnimManager));
			DungeonSelectionScreen screen = go.AddComponent<DungeonSelectionScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			screen.normalModeButton = Node(go.transform, "NormalMode");
			screen.specialModeButton = Node(go.transform, "SpecialMode");
			foreach (GameObject mode in new GameObject[] { screen.normalModeButton, screen.specialModeButton })
				Node(mode.transform, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			BadgeController badge = Part<BadgeController>(go.transform, "Badge");
			badge._backgroundDigit1Prefab = badge._backgroundDigit2Prefab = badge._backgroundDigit3Prefab = badge._backgroundDigitOtherPrefab = Node(prefabs, "BadgeBackground", typeof(UISprite));
			badge._labelPrefab = Node(prefabs, "BadgeLabel", typeof(UILabel));
			screen.changeModeBadge = badge;
			// A row: the dungeon's icon, name (moved by its anchor), state, event and restriction texts and achievements.
			GameObject row = Row(prefabs, "DungeonRow");
			DungeonSelectionRow contents = row.AddComponent<DungeonSelectionRow>();
			contents.icon = Node(row.transform, "Icon", typeof(UITexture), typeof(ResourceUITexture)).GetComponent<ResourceUITexture>();
			contents.localizedTitle = SysFontLabel(row.transform, "Title");
			contents.localizedTitle.gameObject.AddComponent<UIAnchorEx>();
			screen.rowPrefab = Parts(contents);
			screen.selectQuestPrefab = quests;
			return go;
		}

		// The dungeon's quests: a row each (found by path), under the dungeon's restriction when it has one.
		static GameObject QuestSelection(Transform prefabs, GameObject description, GameObject helpers, GameObject confirmation)
		{
			QuestSelectionScreen screen = Pushed<QuestSelectionScreen>(prefabs, "QuestSelection", null, typeof(SyncBlinkAnimManager));
			GameObject row = Row(prefabs, "QuestRow");
			Transform t = row.transform;
			Node(t, "Background", typeof(BoxCollider), typeof(UISlicedSprite), typeof(SimpleButton));
			Part<UISprite>(t, "ClearState");
			SysFontLabel(t, "Name").gameObject.AddComponent<UIAnchorEx>();
			Part<UILabel>(Node(t, "Stamina").transform, "Label");
			Part<UISprite>(t, "RecommendWeaponType");
			Transform restriction = Node(t, "Restriction").transform;
			Label(restriction, "Label");
			Part<UISprite>(restriction, "Background");
			Part<UISprite>(t, "Arrow");
			Transform achievement = Node(t, "Achievement").transform;
			Node(achievement, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			Part<UISprite>(achievement, "Icon");
			Node(achievement, "Complete", typeof(UISprite));
			Label(achievement, "Label");
			screen.rowPrefab = row;
			screen.descriptionRowPrefab = description;
			screen.selectHelperPrefab = helpers;
			screen.confirmQuestPrefab = confirmation;
			return screen.gameObject;
		}

		// The helpers (the quest's NPCs, friends, others): a row each (ThumbRow) with the rank's icon, the time left and the
		// friend points; the sort button set by the caption's background.
		static GameObject HelperSelection(Transform prefabs, GameObject description, GameObject info, GameObject confirmation)
		{
			HelperSelectionScreen screen = Pushed<HelperSelectionScreen>(prefabs, "HelperSelection");
			Part<UISprite>(screen.listPrefab.transform.Find("TopPanel/Bar/Caption"), "Background");
			GameObject sort = Node(prefabs, "SortButton", typeof(UIAnchorEx));
			Button(sort.transform);
			Label(sort.transform, "TextLabel");
			screen.sortButtonPrefab = sort;
			GameObject row = ThumbRow(prefabs, "HelperRow", typeof(HelperThumbRowContents), info);
			Transform t = row.transform;
			Transform friend = Node(t, "Friend").transform;
			Label(friend, "FriendPoint");
			Part<UISprite>(friend, "Icon");
			Part<UISprite>(t, "IsFriend");
			screen.rowPrefab = row;
			screen.descriptionRowPrefab = description;
			screen.infoPrefab = info;
			screen.confirmQuestPrefab = confirmation;
			return screen.gameObject;
		}

		// The confirmation: one row with the titles, the parties as pages of slots (a slider with its paging icons), the
		// helper's slot and frame, the skills and the start and party edit buttons.
		static GameObject QuestConfirmation(Transform prefabs, GameObject description, GameObject info)
		{
			QuestConfirmationScreen screen = Pushed<QuestConfirmationScreen>(prefabs, "QuestConfirmation");
			GameObject row = Row(prefabs, "ConfirmationRow");
			Transform t = row.transform;
			QuestConfirmationRow contents = row.AddComponent<QuestConfirmationRow>();
			Part<UISprite>(t, "Background");
			Transform frame = Node(t, "FriendFrame").transform;
			Transform skillBase = Node(Node(frame, "Background").transform, "SkillBase").transform;
			Part<UISprite>(skillBase, "Left");
			Part<UISprite>(skillBase, "Right");
			Node(frame, "IsFriendLeaderSkillInfo");
			Part<UISprite>(frame, "FriendBadge");
			contents.thumbPrefab = Thumb(prefabs, info);
			contents.overlayPrefab = ThumbOverlay(prefabs);
			contents.slotsPrefab = Node(prefabs, "PartySlots");
			for (int i = 0; i < UserPartyData.SIZE; i++) Node(contents.slotsPrefab.transform, "Slot" + i);
			contents.slider = Slider(t, prefabs);
			screen.rowPrefab = Parts(contents);
			screen.descriptionRowPrefab = description;
			screen.formationPrefab = FormationScreen(prefabs, info);
			return screen.gameObject;
		}

		// A user's data under a row: the rank (its value and icon) and name, the time since the last play; the skills go
		// under it (Skills).
		static Transform UserData(Transform row)
		{
			Transform user = Node(row, "UserData").transform;
			Transform rankAndName = Node(user, "RankAndName").transform;
			Part<UISysFontLabel>(rankAndName, "NickName");
			Transform rank = Node(rankAndName, "Rank").transform;
			Label(rank, "Value");
			Node(rank, "Icon", typeof(UISprite), typeof(LocalizedUISpriteHelper));
			Transform remaining = Node(rankAndName, "RemainingTime").transform;
			Part<UISprite>(remaining, "Icon");
			Label(remaining, "Value");
			return user;
		}

		// A pushed list screen's contents: the list with a back button in its bar.
		static GameObject BackList(Transform prefabs)
		{
			GameObject list = ListPrefab(prefabs);
			Button(Node(list.transform.Find("TopPanel/Bar"), "BackButton").transform);
			return list;
		}
	}
}
