// The header's other tab (MenuController.otherPrefab) and what its rows open: the user status, the game and notification
// options, the help (tips), the support FAQ, data transfer, the invite and serial codes; the static pages' popup every
// scene shows; the Entrance's options menu and its data transfer input. Each prefab a blank object carrying the
// components and named children the code finds.
using UnityEngine;

namespace Player
{
	public static partial class Scenes
	{
		// The other tab: a menu row a line, the "back to title" mini row (its background stretched) last; and the support
		// FAQ popup its support row opens.
		static void Other(MenuController controller, Transform prefabs)
		{
			GameObject row = MenuRow(prefabs, "OtherRow");
			OtherMainScreen screen = Node(prefabs, "OtherMain", typeof(OtherMainScreen)).GetComponent<OtherMainScreen>();
			screen.listPrefab = ListPrefab(prefabs);
			screen.rowPrefab = row;
			screen.miniRowPrefab = MiniRow(prefabs, "OtherMiniRow");
			screen.userProfilePrefab = UserProfile(prefabs);
			screen.optionPrefab = GameOptions(prefabs);
			screen.notificationPrefab = Options<NotificationOptionsScreen, NotificationOptionsPanel>(prefabs, "StaminaRecovery", "CumulativeLogin");
			screen.tipsPrefab = Tips(prefabs, row);
			screen.dataTransferPrefab = DataTransfer(prefabs);
			screen.inviteUersPrefab = Invite(prefabs);
			screen.serialCodePrefab = SerialCode(prefabs);
			controller.otherPrefab = screen.gameObject;
			controller.SupportFAQPopupPrefab = WebPopup<SupportFAQPopup>(prefabs, "SupportFAQ");
		}

		// The user status: the nickname, the id and the change button, which opens the nickname input (the tutorial's popup
		// on a screen of its own).
		static GameObject UserProfile(Transform prefabs)
		{
			UserProfileScreen screen = Node(prefabs, "UserProfile").AddComponent<UserProfileScreen>();
			screen.nameInputScreenPrefab = Node(prefabs, "UserProfileNameInputScreen", typeof(UserProfileNameInputScreen));
			screen.nameInputScreenPrefab.GetComponent<UserProfileNameInputScreen>().nameInputPrefab = NameInput(prefabs);
			return Parts(screen);
		}

		// A menu row: the title and explanation (moved by their anchors), the icon, the button on "Background".
		static GameObject MenuRow(Transform prefabs, string name)
		{
			GameObject row = Row(prefabs, name);
			foreach (string label in new string[] { "Title", "Explanation" }) Label(row.transform, label).gameObject.AddComponent<UIAnchorEx>();
			Part<UISprite>(row.transform, "Icon");
			Node(row.transform, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton));
			return row;
		}

		// A mini row (the other tab's and the quest menu's back): the title, the icon, the button on "Background" (stretched).
		static GameObject MiniRow(Transform prefabs, string name)
		{
			GameObject row = Row(prefabs, name);
			Label(row.transform, "Title");
			Part<UISprite>(row.transform, "Icon");
			Node(row.transform, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton), typeof(UIStretchEx));
			return row;
		}

		// A list row: the cell the grid places and the animator that fades it in, and the row's own components.
		static GameObject Row(Transform prefabs, string name, params System.Type[] components)
		{
			GameObject row = Node(prefabs, name, typeof(UISimpleGridCell), typeof(UIAnchorExAnimator));
			foreach (System.Type type in components) row.AddComponent(type);
			return row;
		}

		// A pushed list screen of type T on an object carrying the components given: its list (the list given, or one with
		// the back button) and its back button on.
		static T Pushed<T>(Transform prefabs, string name, GameObject list = null, params System.Type[] components) where T : SimpleListMenuScreen
		{
			T screen = Node(prefabs, name, components).AddComponent<T>();
			screen.listPrefab = list != null ? list : BackList(prefabs);
			screen.hasBackButton = true;
			return screen;
		}

		// An options screen: its one row carries the panel and a radio for each option, each radio's buttons On (0) and
		// Off (1) with the press on "Background" and the "Check" mark.
		static GameObject Options<TScreen, TPanel>(Transform prefabs, params string[] options) where TScreen : GeneralOptionsScreen where TPanel : GeneralOptionsPanel
		{
			TScreen screen = Pushed<TScreen>(prefabs, typeof(TScreen).Name);
			GameObject row = Row(prefabs, typeof(TPanel).Name);
			foreach (string option in options)
			{
				RadioButtonController radio = Part<RadioButtonController>(row.transform, option);
				radio.buttons = new GameObject[] { Node(radio.gameObject.transform, "On"), Node(radio.gameObject.transform, "Off") };
				foreach (GameObject button in radio.buttons)
				{
					Node(button.transform, "Background", typeof(BoxCollider), typeof(SimpleButton));
					Part<UISprite>(button.transform, "Check");
				}
			}
			row.AddComponent<TPanel>();
			screen.rowPrefab = row;
			return screen.gameObject;
		}

		// The game options (the other tab's, the Entrance's and the quest menu's): BGM, SE and the deck position kept.
		static GameObject GameOptions(Transform prefabs)
		{
			return Options<GameOptionsScreen, GameOptionsPanel>(prefabs, "BGM", "SE", "SaveDeckPosition");
		}

		// The help: the categories, a category's tips (menu rows), a tip's page (the tip popup in the list's place).
		static GameObject Tips(Transform prefabs, GameObject row)
		{
			TipDetailScreen detail = Pushed<TipDetailScreen>(prefabs, "TipDetail");
			detail.popupPrefab = TipPopup(prefabs);
			TipSelectionScreen tips = Pushed<TipSelectionScreen>(prefabs, "TipSelection");
			tips.rowPrefab = row;
			tips.tipsPopupPrefab = detail.gameObject;
			TipCategorySelectionScreen categories = Pushed<TipCategorySelectionScreen>(prefabs, "TipCategorySelection");
			categories.rowPrefab = row;
			categories.tipSelection = tips.gameObject;
			return categories.gameObject;
		}

		// A tip: a message popup with its detail; prev and next on its left and right buttons.
		static GameObject TipPopup(Transform prefabs)
		{
			TipPopup tip = MessagePopup<TipPopup>(prefabs, "Tip");
			tip.localizedDetail = Label(tip.gameObject.transform, "Detail");
			return tip.gameObject;
		}

		// A popup with a web view under its loading title (the notice, the support FAQ, the static pages).
		static GameObject WebPopup<T>(Transform prefabs, string name) where T : AlertPopup
		{
			T popup = MessagePopup<T>(prefabs, name);
			popup.webViewField = Part<WebViewField>(popup.gameObject.transform, "WebView");
			return popup.gameObject;
		}

		// A text box: the input the keyboard types into and the label under it that shows the text.
		static UIFormattedSysInput Input(Transform parent, string name, string label)
		{
			UIFormattedSysInput input = Part<UIFormattedSysInput>(parent, name);
			Part<UISysFontLabel>(input.transform, label);
			return input;
		}

		// A button pressed on its "Background", under a node of its own.
		static SimpleButton Pressed(Transform parent, string name)
		{
			return Node(Node(parent, name).transform, "Background", typeof(BoxCollider), typeof(UISprite), typeof(SimpleButton)).GetComponent<SimpleButton>();
		}

		// Data transfer prepared: the password typed twice and OK; the success window shows the code and password, and its
		// OK goes back.
		static GameObject DataTransfer(Transform prefabs)
		{
			DataTranserPanelScreen screen = Pushed<DataTranserPanelScreen>(prefabs, "DataTransferPanel");
			GameObject row = Row(prefabs, "DataTransferRow", typeof(DataTranserPanel));
			Pressed(row.transform, "Button");
			Input(row.transform, "Password", "lblPassword");
			Input(row.transform, "ConfirmPasswordBox", "lblConfirm");
			screen.contentsPrefab = row;
			DataTransferSuccessContentRow success = Popup<DataTransferSuccessContentRow>(prefabs, "DataTransferSuccessRow");
			Pressed(success.gameObject.transform, "Button");
			foreach (string label in new string[] { "transID", "password" }) Part<UISysFontLabel>(success.gameObject.transform, label);
			GameObject window = Node(prefabs, "DataTransferSuccess", typeof(DataTransferSuccessContent));
			window.GetComponent<DataTransferSuccessContent>().content = success.gameObject;
			row.GetComponent<DataTranserPanel>().successWindowPrefab = window;
			return screen.gameObject;
		}

		// Data transfer performed at the Entrance: the code and password typed, OK and cancel.
		static GameObject DataTransferInput(Transform prefabs)
		{
			DataTransferInputRowContent row = Popup<DataTransferInputRowContent>(prefabs, "DataTransferInputRow");
			Transform t = row.gameObject.transform;
			Transform actions = Node(t, "Actions").transform;
			Pressed(actions, "Right");
			Pressed(actions, "Left");
			Input(t, "transIDBox", "lblTransID");
			Input(t, "passwordBox", "lblPassword");
			GameObject go = Node(prefabs, "DataTransferInput", typeof(DataTransferInputContent));
			go.GetComponent<DataTransferInputContent>().content = row.gameObject;
			return go;
		}

		// The Entrance's options: menu rows (general options, support, terms, data reset, cache), the game options.
		static GameObject EntranceOptions(Transform prefabs)
		{
			EntranceOptionsMenuScreen screen = Pushed<EntranceOptionsMenuScreen>(prefabs, "EntranceOptions");
			screen.rowPrefab = MenuRow(prefabs, "EntranceOptionsRow");
			screen.optionPrefab = GameOptions(prefabs);
			return screen.gameObject;
		}

		// A code typed into a message popup (cancel and OK on its left and right): the field (digits only, up to max), its
		// placeholder and the guard over the screen while it is selected.
		static T CodeInput<T>(Transform prefabs, string name, int max) where T : SimpleMessagePopup
		{
			T popup = MessagePopup<T>(prefabs, name);
			Input(popup.gameObject.transform, "Foreground", "Label").maxChars = max;
			Node(popup.gameObject.transform, "Placeholder");
			Pressed(popup.gameObject.transform, "Guard");
			return popup;
		}

		// A row's banner: a texture the screen loads.
		static ResourceUITexture Banner(GameObject row)
		{
			return Node(row.transform, "Banner", typeof(UITexture), typeof(ResourceUITexture)).GetComponent<ResourceUITexture>();
		}

		// The invite: the row with the banner, the user's id and its copy and share buttons, the detail and the code input
		// (a screen with its popup, the code shown on the row's label).
		static GameObject Invite(Transform prefabs)
		{
			InviteUsersContent screen = Pushed<InviteUsersContent>(prefabs, "InviteUsers");
			InviteUsersRowContents row = Row(prefabs, "InviteUsersRow", typeof(InviteUsersRowContents)).GetComponent<InviteUsersRowContents>();
			row.texture = Banner(row.gameObject);
			Transform t = row.gameObject.transform;
			Part<UIStretchEx>(t, "Background");
			Transform id = Node(t, "ID").transform;
			Node(id, "InnerBackground");
			SysFontLabel(id, "UserId");
			Pressed(id, "CopyButton");
			foreach (string share in new string[] { "TwitterButton", "LineButton", "MailButton" }) Node(id, share, typeof(BoxCollider), typeof(SimpleButton), typeof(UIAnchorEx));
			Node(Node(t, "AdjustZ").transform, "DetailButton", typeof(BoxCollider), typeof(SimpleButton));
			Pressed(t, "SearchButton");
			InviteUsersCodeInputRowContents input = CodeInput<InviteUsersCodeInputRowContents>(prefabs, "InviteUsersCodeInputRow", 10);
			Part<UISysFontLabel>(input.gameObject.transform, "Label");
			row.inputScreenPrefab = Node(prefabs, "InviteUsersCodeInput", typeof(InviteUsersCodeInputScreen));
			row.inputScreenPrefab.GetComponent<InviteUsersCodeInputScreen>().codeInputPrefab = input.gameObject;
			screen.contentsPrefab = row.gameObject;
			InviteUsersDetailContent detail = Pushed<InviteUsersDetailContent>(prefabs, "InviteUsersDetail");
			InviteUsersDetailRowContent image = Row(prefabs, "InviteUsersDetailRow", typeof(InviteUsersDetailRowContent)).GetComponent<InviteUsersDetailRowContent>();
			image.texture = Banner(image.gameObject);
			Part<UIStretchEx>(image.gameObject.transform, "Background");
			detail.contentsPrefab = image.gameObject;
			screen.detailPrefab = detail.gameObject;
			return screen.gameObject;
		}

		// The serial code: the row with its banner and input button, the input screen with its popup.
		static GameObject SerialCode(Transform prefabs)
		{
			SerialCodeContent screen = Pushed<SerialCodeContent>(prefabs, "SerialCode");
			SerialCodeContentRow row = Row(prefabs, "SerialCodeRow", typeof(SerialCodeContentRow)).GetComponent<SerialCodeContentRow>();
			row.texture = Banner(row.gameObject);
			Pressed(row.gameObject.transform, "Button");
			row.inputScreenPrefab = Node(prefabs, "SerialCodeInput", typeof(SerialCodeInputContent));
			row.inputScreenPrefab.GetComponent<SerialCodeInputContent>().codeInputPrefab = CodeInput<SerialCodeInputContentRow>(prefabs, "SerialCodeInputRow", 12).gameObject;
			screen.contentsPrefab = row.gameObject;
			return screen.gameObject;
		}
	}
}
