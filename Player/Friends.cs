// The Menu scene's friends tab (MenuController.friendsPrefab): its menu's five rows and the screens they push (the friend
// list, the requests, delete, the search by id, the service mail inbox with its preview), the popups they open
// (ScreenController's three-button message and friend request popups) and the helper reward (helperRewardPrefab). Each
// prefab is a blank object carrying the components and named children the code finds.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		// The tab's menu rows are the party menu's; one detail screen serves every friend row's thumb.
		static void Friends(MenuController controller, Transform prefabs)
		{
			GameObject info = CharacterDetailScreen(prefabs);
			GameObject description = Row(prefabs, "FriendsDescriptionRow");
			Part<UISysFontLabel>(description.transform, "Label");
			GameObject row = ThumbRow(prefabs, "FriendRow", typeof(FriendThumbRowContents), info);
			Transform lastPlay = Node(row.transform.Find("UserData/RankAndName"), "LastPlay").transform;
			foreach (string label in new string[] { "Title", "Value" }) Part<UISysFontLabel>(lastPlay, label);

			GameObject go = Node(prefabs, "FriendsMain");
			FriendsMainScreen screen = go.AddComponent<FriendsMainScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			screen.rowPrefab = controller.partyPrefab.GetComponent<PartyMainScreen>().rowPrefab;
			screen.friendsListPrefab = FriendList<FriendsListScreen>(prefabs, "FriendsList", description, row, info);
			screen.friendsDeletePrefab = FriendList<FriendsDeleteScreen>(prefabs, "FriendsDelete", description, row, info);
			FriendsRequestsScreen requests = Pushed<FriendsRequestsScreen>(prefabs, "FriendsRequests", ClippedList(prefabs));
			requests.descriptionPrefab = description;
			requests.rowPrefab = row;
			requests.infoPrefab = info;
			screen.friendsRequestsPrefab = requests.gameObject;
			screen.friendsSearchPrefab = FriendsSearch(prefabs);
			screen.friendsPresentPrefab = ServiceMailInbox(prefabs, description);
			controller.friendsPrefab = go;
			// The requests' accept, refuse or close: the message popup's three buttons.
			controller.threeButtonMessagePrefab = controller.simpleMessagePrefab;
			FriendRequestPopupContents request = MessagePopup<FriendRequestPopupContents>(prefabs, "FriendRequest");
			Profile(request.gameObject.transform, "Helper");
			controller.friendRequestPrefab = request.gameObject;
			controller.helperRewardPrefab = HelperReward(prefabs);
		}

		// A row with a user's leader (a thumb under "Thumbnail") and the user's rank, name and the leader's skills under
		// "UserData", the ability icons' header and "none" text, and the button on "Background": the helper and friend rows.
		static GameObject ThumbRow(Transform prefabs, string name, System.Type type, GameObject info)
		{
			GameObject row = Row(prefabs, name, type);
			Transform t = row.transform;
			Node(t, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			Node(t, "Thumbnail");
			CharacterThumbRowContents contents = row.GetComponent<CharacterThumbRowContents>();
			contents.thumbPrefab = Thumb(prefabs, info);
			Skills(contents, UserData(t));
			return row;
		}

		// A pushed list whose grid shows a screen's height (its panel's clip range): the rows it builds as they come into
		// sight, blank and of no height, all come in at once.
		static GameObject ClippedList(Transform prefabs)
		{
			GameObject list = BackList(prefabs);
			list.transform.Find("MiddlePanel/List/Container/Grid").GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, 640f, 960f);
			return list;
		}

		// The friend list and delete screens: the list (with its back button), the count's row, a row a friend.
		static GameObject FriendList<T>(Transform prefabs, string name, GameObject description, GameObject row, GameObject info) where T : FriendsListScreen
		{
			T screen = Pushed<T>(prefabs, name, ClippedList(prefabs));
			screen.descriptionPrefab = description;
			screen.rowPrefab = row;
			screen.infoPrefab = info;
			return screen.gameObject;
		}

		// A user's profile as the search window and the friend request popup show it: the leader's thumb (found by path, its
		// detail not opened), the name and rank, the leader's skills.
		static void Profile(Transform parent, string name)
		{
			Transform helper = Node(parent, name).transform;
			Thumb(Node(helper, "Thumbnail").transform, null);
			Transform profile = Node(helper, "Profile").transform;
			Label(profile, "Name");
			Label(profile, "Rank");
			Transform leaderSkill = Node(helper, "LeaderSkill").transform;
			foreach (string label in new string[] { "Name", "Effect", "NameNone" }) Label(leaderSkill, label);
			Transform skill = Node(helper, "Skill").transform;
			Label(skill, "Name");
			Label(skill, "Effect");
		}

		// The search by id: one cell with the user's own id (and its copy button), the user's profile, the id's field (ten
		// digits, the ids' length) with its hint and the guard around it, the search button and the review link.
		static GameObject FriendsSearch(Transform prefabs)
		{
			FriendsSearchContents screen = Pushed<FriendsSearchContents>(prefabs, "FriendsSearch");
			GameObject window = Row(prefabs, "FriendsSearchWindow", typeof(FriendsSearchWindowContents));
			Transform t = window.transform;
			Transform search = Node(t, "Search").transform;
			Transform id = Node(search, "ID").transform;
			Part<UISysFontLabel>(id, "Label");
			Node(Node(id, "Button").transform, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			Profile(search, "Helper");
			Transform box = Node(search, "Search_Box").transform;
			UIFormattedSysInput field = Part<UIFormattedSysInput>(box, "ID_bg");
			field.maxChars = 10;
			Part<UISysFontLabel>(field.transform, "Label");
			Node(box, "Hint");
			Node(Node(t, "Guard").transform, "Background", typeof(BoxCollider));
			foreach (Transform button in new Transform[] { Node(Node(t, "Actions").transform, "Right").transform, Node(Node(t, "Review").transform, "Review_Button").transform })
				Node(button, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			screen.contentsPrefab = window;
			return screen.gameObject;
		}

		// The service mail inbox (its unread marks blink together): the count's row, a row a mail (its sender, date, new and
		// read marks) and the preview screen a row opens.
		static GameObject ServiceMailInbox(Transform prefabs, GameObject description)
		{
			ServiceMailInboxScreen screen = Pushed<ServiceMailInboxScreen>(prefabs, "ServiceMailInbox", ClippedList(prefabs), typeof(SyncBlinkAnimManager));
			screen.descriptionPrefab = description;
			GameObject row = Row(prefabs, "ServiceMailRow", typeof(ServiceMailThumbRowContents));
			Node(row.transform, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			foreach (string label in new string[] { "Name", "Date" }) Label(row.transform, label);
			Part<UISprite>(row.transform, "Icon");
			foreach (string mark in new string[] { "New", "Read", "IconKara" }) Node(row.transform, mark);
			screen.rowPrefab = row;
			screen.mailPopupPrefab = ServiceMailPreview(prefabs);
			return screen.gameObject;
		}

		// The preview: the mail's text in a web view on a message popup (unread: back and receive; read: delete and back), and
		// the reward's popup with its icon (an item's sprite or the character's SD picture, on their backgrounds).
		static GameObject ServiceMailPreview(Transform prefabs)
		{
			ServiceMailPreviewScreen screen = Node(prefabs, "ServiceMailPreview").AddComponent<ServiceMailPreviewScreen>();
			foreach (string read in new string[] { "Unread", "AlreadyRead" })
			{
				ServiceMailPreview preview = MessagePopup<ServiceMailPreview>(prefabs, "ServiceMailPreview" + read);
				preview.webViewField = Part<WebViewField>(preview.gameObject.transform, "WebView");
				typeof(ServiceMailPreviewScreen).GetField("mailPreview" + read + "Prefab").SetValue(screen, preview.gameObject);
			}
			ServiceMailRewardPopup reward = MessagePopup<ServiceMailRewardPopup>(prefabs, "ServiceMailReward");
			ServiceMailRewardIcon icon = Part<ServiceMailRewardIcon>(reward.gameObject.transform, "BonusIcon");
			Transform t = icon.gameObject.transform;
			icon.contentsBackground = Part<UIStretchEx>(t, "ContentsBackground");
			icon.iconBackground = Part<UIStretchEx>(t, "IconBackground");
			icon.iconSprite = Node(t, "Icon", typeof(UISprite));
			icon.iconBgSprite = Node(t, "IconBg");
			icon.iconLabelSprite = Node(t, "IconLabel");
			icon.unitIconSprite = Node(t, "Unit", typeof(UITexture), typeof(CharacterSDTexture));
			icon.unitIconBgSprite = Node(t, "UnitBg");
			reward.bonusIcon = icon;
			screen.rewardPopupPrefab = reward.gameObject;
			return screen.gameObject;
		}

		// The helper reward: the screen and its popup with the helps' counts and points (friends', others'), the total and
		// the message under them.
		static GameObject HelperReward(Transform prefabs)
		{
			HelperRewardScreen screen = Node(prefabs, "HelperReward").AddComponent<HelperRewardScreen>();
			HelperRewardPopup popup = MessagePopup<HelperRewardPopup>(prefabs, "HelperRewardPopup");
			Transform point = Node(popup.gameObject.transform, "Point").transform;
			foreach (string who in new string[] { "Friend", "NotFriend" })
			{
				Transform t = Node(point, who).transform;
				Label(t, "Count");
				Label(t, "Value");
			}
			Label(Node(point, "Total").transform, "Value");
			Label(popup.gameObject.transform, "BottomMessage");
			screen.helperRewardPrefab = popup.gameObject;
			return screen.gameObject;
		}
	}
}
