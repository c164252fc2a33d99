// The Menu scene's multiplay lobby: the room config popup and the party select that the play mode's create and join
// buttons open (the quest list pushes the same party select), the room search with its code input, the matching room
// with its player rows and the sub-leader popup, the download with the room's players, the luck bonus after a multiplay
// win, and the multiplay quest's emote tray, player icons and turn change banner; each prefab a blank object carrying
// the components and named children the code finds. The thumbs, overlays, party slots and the party select's formation
// are the quest confirmation's.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		// The quest confirmation, whose formation and whose row's thumb, overlay and slots prefabs the lobby's screens share.
		static QuestConfirmationScreen Confirmation(GameObject dungeons)
		{
			GameObject quests = dungeons.GetComponent<DungeonSelectionScreen>().selectQuestPrefab;
			return quests.GetComponent<QuestSelectionScreen>().confirmQuestPrefab.GetComponent<QuestConfirmationScreen>();
		}

		// The create-room popup: random or friend match, cancel, and the quick-match check (a tap turns it over and tells the
		// popup).
		static GameObject RoomConfig(Transform prefabs)
		{
			RoomConfigPopup popup = Popup<RoomConfigPopup>(prefabs, "RoomConfig");
			Transform t = popup.gameObject.transform;
			popup.btnRandomMatch = Button(Node(t, "RandomMatch").transform);
			popup.btnFriendMatch = Button(Node(t, "FriendMatch").transform);
			popup.btnCancel = Button(Node(t, "Cancel").transform);
			popup.checkQuickMatch = Node(t, "QuickMatch", typeof(BoxCollider), typeof(UICheckbox)).GetComponent<UICheckbox>();
			popup.checkQuickMatch.eventReceiver = popup.gameObject;
			popup.checkQuickMatch.functionName = "OnChangeCheckMark";
			return popup.gameObject;
		}

		// The party select (a lobby on it): one row with the parties as pages of slots, the titles, the leader skill and the
		// OK and edit buttons; OK goes on to the matching room (the owner) or the room search (a guest), edit to the quest
		// confirmation's formation. The quest list of the dungeons given pushes it too.
		static GameObject PartySelect(Transform prefabs, GameObject dungeons)
		{
			QuestConfirmationScreen quest = Confirmation(dungeons);
			QuestConfirmationRow confirmation = quest.rowPrefab.GetComponent<QuestConfirmationRow>();
			MultiPlayPartySelectScreen screen = Pushed<MultiPlayPartySelectScreen>(prefabs, "MultiPlayPartySelect", null, typeof(LobbyManager));
			screen.formationPrefab = quest.formationPrefab;
			GameObject row = Row(prefabs, "MultiPlayPartySelectRow");
			MultiPlayPartySelectRow contents = row.AddComponent<MultiPlayPartySelectRow>();
			contents.thumbPrefab = confirmation.thumbPrefab;
			contents.overlayPrefab = confirmation.overlayPrefab;
			contents.slotsPrefab = confirmation.slotsPrefab;
			contents.slider = Slider(row.transform, prefabs);
			screen.rowPrefab = Parts(contents);
			screen.matchingRoomPrefab = MatchingRoom(prefabs, confirmation.thumbPrefab);
			screen.searchRoomPrefab = RoomSearch(prefabs, screen.matchingRoomPrefab, confirmation.thumbPrefab);
			return dungeons.GetComponent<DungeonSelectionScreen>().selectQuestPrefab.GetComponent<QuestSelectionScreen>().multiPlayPartySelectPrefab = screen.gameObject;
		}

		// The room search (a lobby on it): the listed rooms, the update, quick match and code buttons, the code input popup.
		static GameObject RoomSearch(Transform prefabs, GameObject matchingRoom, GameObject thumb)
		{
			RoomSearchScreen screen = Pushed<RoomSearchScreen>(prefabs, "RoomSearch", null, typeof(LobbyManager));
			Transform t = screen.gameObject.transform;
			screen.matchingRoomPrefab = matchingRoom;
			screen.btnUpdate = Button(Node(t, "Update").transform);
			screen.btnQuickMatch = Button(Node(t, "QuickMatch").transform);
			screen.btnSearch = Button(Node(t, "Search").transform);
			UnitedFrontCodeInputPopup code = Popup<UnitedFrontCodeInputPopup>(prefabs, "UnitedFrontCodeInput");
			Serialized(code, "btnParticipation", Button(Node(code.gameObject.transform, "Participation").transform));
			Serialized(code, "btnClose", Button(Node(code.gameObject.transform, "Close").transform));
			Serialized(code, "lblUnitedFrontCode", Input(code.gameObject.transform, "Input", "Label").gameObject.transform.Find("Label").GetComponent<UISysFontLabel>());
			Serialized(screen, "unitedFrontCodeInputPopup", code.gameObject);
			// A listed room: its quest's icon and titles, the owner's leader, name and rank, the members and the comment; its
			// button a child of the row.
			GameObject row = Row(prefabs, "RoomInfoRow");
			Node(row.transform, "Thumbnail");
			Part<UISprite>(Node(Node(row.transform, "UserData").transform, "QuestInfo").transform, "RecommendWeaponType");
			RoomInfoRow info = row.AddComponent<RoomInfoRow>();
			info.questIcon = Node(row.transform, "QuestIcon", typeof(UITexture), typeof(ResourceUITexture)).GetComponent<ResourceUITexture>();
			info.rankLabel = Label(row.transform, "Rank").GetComponent<UILabel>();
			info.contentButton = Button(row.transform);
			info.thumbPrefab = thumb;
			Serialized(screen, "roomInfoRowPrefab", Parts(info));
			return screen.gameObject;
		}

		// The matching room (its manager on it): one menu row with a row a player, the kick-off (under its panel) and dissolve
		// buttons, the battle code, the invite's code, the message of a room update and the sub-leader popup.
		static GameObject MatchingRoom(Transform prefabs, GameObject thumb)
		{
			MatchingRoomScreen screen = Pushed<MatchingRoomScreen>(prefabs, "MatchingRoom", null, typeof(MatchingManager));
			GameObject row = Row(prefabs, "MatchingRoomMenu");
			Transform t = row.transform;
			MatchingRoomMenu menu = row.AddComponent<MatchingRoomMenu>();
			Serialized(menu, "playerInfoPrefab", MatchingPlayer(prefabs, thumb));
			Serialized(menu, "memberRootObject", Node(t, "Members"));
			Serialized(menu, "btnKickoff", Button(Node(t, "Kickoff", typeof(UIPanel)).transform));
			Serialized(menu, "btnDissolution", Button(Node(t, "Dissolution").transform));
			Serialized(menu, "multiBattleCode", Node(t, "BattleCode"));
			Serialized(menu, "matchingInfoUpdatePrefab", Node(prefabs, "MatchingInfoUpdate"));
			menu.inviteRoot = Node(t, "Invite");
			Part<UISysFontLabel>(menu.inviteRoot.transform, "Number");
			menu.selLeaderSkillPopupPrefab = SubLeader(prefabs, thumb);
			Serialized(screen, "menuPrefab", row);
			return screen.gameObject;
		}

		// A player's row and a sub-leader popup's row: the thumb's place (an anchor) and the name over the joined player's part.
		static Transform Member(GameObject row, GameObject thumb)
		{
			row.GetComponent<CharacterThumbRowContents>().thumbPrefab = thumb;
			Part<UIAnchorEx>(row.transform, "Thumbnail");
			Transform joined = Node(row.transform, "JoinedRoot").transform;
			Part<UISysFontLabel>(joined, "PlayerName");
			return joined;
		}

		// A player in the matching room: its number, background, ready mark, the helper row's user data, or the empty part.
		static GameObject MatchingPlayer(Transform prefabs, GameObject thumb)
		{
			GameObject row = Node(prefabs, "MatchingPlayerRow", typeof(MatchingPlayerRow));
			Transform joined = Member(row, thumb);
			Skills(row.GetComponent<MatchingPlayerRow>(), UserData(joined));
			Node(joined, "readyOK");
			Node(row.transform, "NotJoinedRoot");
			Part<UISlicedSprite>(row.transform, "Background");
			Part<UISprite>(row.transform, "PlayerIndex");
			return row;
		}

		// The sub-leader choice after the kick-off: the list (its grid), the kick-off under its parent, and a row a player
		// (the leader's skill, the red frame of the chosen one, the background that chooses it) after a description row.
		static GameObject SubLeader(Transform prefabs, GameObject thumb)
		{
			SelectLeaderSkillPopup popup = Popup<SelectLeaderSkillPopup>(prefabs, "SelectLeaderSkill");
			popup.listPrefab = ListPrefab(prefabs);
			popup.kickOffButton = Button(Node(popup.gameObject.transform, "KickOff").transform);
			popup.descriptionPrefab = Row(prefabs, "SelectLeaderSkillDescription");
			GameObject row = Row(prefabs, "SelectLeaderSkillRow", typeof(SelectLeaderSkillThumbRow));
			Transform skill = Node(Node(Member(row, thumb), "UserData").transform, "LeaderSkill", typeof(UIAnchorEx)).transform;
			Part<UISysFontLabel>(skill, "Title");
			Part<UISysFontLabel>(skill, "Explanation");
			Node(row.transform, "RedFrame");
			Node(row.transform, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			popup.playerThumbPrefab = popup.helperThumbPrefab = row;
			return popup.gameObject;
		}

		// The download before a multiplay quest: the quest's titles and a row a player (name, number, own or other's gauge).
		static GameObject MatchingDownload(Transform prefabs)
		{
			MatchingSyncDownloadPopup popup = Popup<MatchingSyncDownloadPopup>(prefabs, "MatchingSyncDownload");
			Transform contents = Node(popup.gameObject.transform, "Contents").transform;
			Node(contents, "List");
			Transform title = Node(contents, "QuestTitle").transform;
			Part<UISysFontLabel>(title, "Title");
			Part<UISysFontLabel>(title, "SubTitle");
			GameObject row = Node(prefabs, "MatchingSyncDownloadRow");
			MatchingSyncDownloadListContents cell = row.AddComponent<MatchingSyncDownloadListContents>();
			cell.myGauge = Node(row.transform, "MyGauge");
			cell.memberGauge = Node(row.transform, "MemberGauge");
			foreach (GameObject gauge in new GameObject[] { cell.myGauge, cell.memberGauge })
			{
				Transform bar = Node(gauge.transform, "Gauge").transform;
				Part<UISprite>(bar, "fg");
				Part<UISprite>(bar, "bg");
			}
			cell.percentLabel = Node(row.transform, "Percent", typeof(UISysFontLabel), typeof(UIAnchorEx)).GetComponent<UISysFontLabel>();
			// The ready mark, shown once the download is done.
			cell.readyOk = Node(row.transform, "ReadyOk");
			cell.readyOk.SetActive(false);
			Part<UISysFontLabel>(row.transform, "Name");
			Part<UISprite>(row.transform, "Namber");
			popup.contentsPrefab = row;
			Node(popup.gameObject.transform, "Banner");
			popup.bannerLeavePrefab = LeaveBanner(prefabs);
			return popup.gameObject;
		}

		// The notice that a player left (or that a turn was skipped): its text (under "textRoot", which the download finds),
		// which slides away as the banner closes.
		static GameObject LeaveBanner(Transform prefabs)
		{
			LeaveBanner banner = Node(prefabs, "LeaveBanner").AddComponent<LeaveBanner>();
			banner.txtRoot = Node(banner.gameObject.transform, "textRoot");
			banner.lblText = Node(banner.txtRoot.transform, "Label", typeof(UISysFontLabel), typeof(TweenPosition)).GetComponent<UISysFontLabel>();
			banner.textTween = banner.lblText.GetComponent<TweenPosition>();
			return banner.gameObject;
		}

		// The luck bonus: a row a player (the leader's thumb, name, rank, number, luck, the gifts' tags and their arrows) and
		// the button over the screen that closes it.
		static GameObject LuckBonus(Transform prefabs, GameObject dungeons)
		{
			GameObject go = Node(prefabs, "LuckBonus");
			LuckBonusScreen screen = go.AddComponent<LuckBonusScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			Serialized(screen, "outlineButton", Button(go.transform));
			GameObject row = Row(prefabs, "LuckBonusRow");
			Transform t = row.transform;
			Transform middle = Node(t, "MiddlePanel").transform;
			Node(middle, "Thumbnail");
			Transform user = Node(middle, "UserParam").transform;
			Part<UISysFontLabel>(user, "NickName");
			Label(user, "Rank");
			LuckBonusRow contents = row.AddComponent<LuckBonusRow>();
			contents.thumbPrefab = Confirmation(dungeons).rowPrefab.GetComponent<QuestConfirmationRow>().thumbPrefab;
			Serialized(contents, "_dogtagPrefab", Node(prefabs, "Dogtag", typeof(UISprite)));
			Serialized(contents, "dogtagRoot", Node(t, "Dogtags").transform);
			Serialized(contents, "_luckLabel", Part<UISysFontLabel>(t, "Luck"));
			Serialized(contents, "_spriteUserIndex", Part<UISprite>(t, "UserIndex"));
			AnimationArrowManager arrows = Part<AnimationArrowManager>(t, "Arrows");
			Serialized(arrows, "arrowPrefab", Node(prefabs, "Arrow", typeof(UISprite), typeof(AnimationArrow)));
			Serialized(contents, "arrowManager", arrows.gameObject);
			Serialized(screen, "rowPrefab", row);
			return go;
		}

		// A multiplay quest's emote tray: an icon (its button, animator and the texture it loads) and a balloon (the texture
		// under its root).
		static void Emotes(EmoWindow emo, Transform prefabs)
		{
			GameObject icon = Node(prefabs, "EmoWindowIcon", typeof(Animator));
			Node(icon.transform, "icon", typeof(UITexture), typeof(ResourceUITexture));
			EmoWindowIcon contents = icon.AddComponent<EmoWindowIcon>();
			contents.btnIcon = Button(icon.transform);
			contents.animator = icon.GetComponent<Animator>();
			emo.windowIconPrefab = icon;
			GameObject balloon = Node(prefabs, "EmoBalloonIcon");
			EmoBalloonIcon shown = balloon.AddComponent<EmoBalloonIcon>();
			shown.iconRoot = Node(balloon.transform, "Root");
			Node(shown.iconRoot.transform, "icon", typeof(UITexture), typeof(ResourceUITexture));
			emo.balloonIconPrefab = balloon;
		}

		// A multiplay quest's player icons on the menu bar: the activity label and an icon a player (its face, texture, turn
		// marks, think limit and number).
		static void MultiplayerIcons(GameObject root)
		{
			MultiplayerIconManager icons = root.AddComponent<MultiplayerIconManager>();
			icons.lblActivity = Part<UISysFontLabel>(root.transform, "Activity");
			GameObject icon = Node(Prefabs(), "MultiplayerIcon", typeof(UIAnchorEx));
			Transform face = Node(icon.transform, "face").transform;
			Node(face, "icon", typeof(UITexture), typeof(ResourceUITexture));
			foreach (string mark in new string[] { "myTurnEffect", "memberTurn", "nowBB" }) Node(face, mark);
			Label(Node(face, "thinkLimit").transform, "num");
			Part<UISprite>(Node(face, "playerNum").transform, "num");
			icons.playerIconPrefab = icon;
			icon.AddComponent<MultiplayerIcon>();
		}

		// The banner a multiplay quest's turn change shows: the title and its slide, the other's turns left under the sub
		// text and its slide, the player's thumb (its tween) and texture, and the background.
		static GameObject TurnChangeBanner(Transform prefabs)
		{
			TurnChangeBanner banner = Node(prefabs, "TurnChangeBanner").AddComponent<TurnChangeBanner>();
			Transform t = banner.gameObject.transform;
			banner.spriteMainTitle = Node(t, "Title", typeof(UISprite), typeof(TweenPosition)).GetComponent<UISprite>();
			banner.subTextObj = Node(t, "SubText", typeof(TweenPosition));
			banner.spriteNumTurn = Part<UISprite>(banner.subTextObj.transform, "Turns");
			banner.thumbRoot = Node(t, "Thumb", typeof(TweenScale));
			banner.texture = Part<UITexture>(banner.thumbRoot.transform, "Texture");
			Part<UISprite>(t, "back");
			return banner.gameObject;
		}
	}
}
