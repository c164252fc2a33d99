using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// The Menu scene's controller without its own start (background, music, loading the user: MenuUser does that), and
	// the review request as its quest-win path calls it once the result and friend screens are done.
	class OtherMenuController : MenuController
	{
		new void Start()
		{
		}

		public void AfterWin(uint dungeonId, bool isFirstClear, System.Action done)
		{
			var participation = new UserCurrentQuestParticipationData { request = new UserQuestStartRequest { dungeonId = dungeonId, questId = 3 } };
			ShowRequestReviewScreenAfterQuestClear(participation, new UserQuestWinResponse { isFirstClear = isFirstClear }, done);
		}
	}

	// Job 22: the review request after a first clear; the help and the support FAQ (with its mail to support) through the
	// Player's Menu. Entrance, Other, Shown, Type, Press and Log serve the other classes' tests through the Player.
	[Collection("GameServer")]
	public class OtherMenuTests
	{
		readonly GameServer.Server server;

		public OtherMenuTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		internal static T Popup<T>(Transform prefabs, string name) where T : SimplePopup
		{
			GameObject go = Phone.Child(prefabs.gameObject, name);
			Phone.Child(go, "Panel").AddComponent<UIPanelAlphaEx>();
			T popup = go.AddComponent<T>();
			popup.fadeInTime = popup.fadeOutTime = 0f;
			return popup;
		}

		// The menu (QuestPlayTests.Menu), with the Player's review popup.
		static void Scene(Transform prefabs)
		{
			MenuController menu = QuestPlayTests.Menu(prefabs);
			new GameObject("TextureResourceManager").AddComponent<TextureResourceManager>();
			menu.requestReviewPrefab = Player.Scenes.RequestReview(prefabs);
		}

		// The Player's Entrance on a fresh folder, once its options and login buttons show.
		internal static EntranceScreen Entrance()
		{
			GameStart.NewData();
			Player.Scenes.Register();
			Engine.LoadScene("Entrance");
			EntranceScreen entrance = Shown<EntranceScreen>();
			MenuUser.Until(() => entrance.loginButtonTarget.GetComponentInChildren<SimpleButton>() != null);
			return entrance;
		}

		// The screen or popup of type T once it shows and takes touches.
		internal static T Shown<T>() where T : MonoBehaviour
		{
			T shown = null;
			MenuUser.Until(() => (shown = (T)Object.FindObjectOfType(typeof(T))) != null && shown.enabled);
			return shown;
		}

		// The header's other button (unless its tab shows), then the other tab's row of that title.
		internal static void Other(string row)
		{
			if (Object.FindObjectOfType(typeof(OtherMainScreen)) == null) Press(MenuController.Instance.Header.OtherButton.gameObject);
			OtherMainScreen other = Shown<OtherMainScreen>();
			Press(System.Array.Find(other.Menus, menu => menu.titleI18nKey == row).button.gameObject);
		}

		// Text typed into a box as the keyboard sends it.
		internal static void Type(Component box, string text)
		{
			box.GetComponentInChildren<UIFormattedSysInput>().SendMessage("OnInput", text);
		}

		// The log from here on, as the game writes it: a line each, with its stack under it but for a plain Debug.Log's.
		internal static ConcurrentQueue<string> Log()
		{
			var log = new ConcurrentQueue<string>();
			Application.RegisterLogCallback((text, stackTrace, type) => log.Enqueue(type == LogType.Log ? text : text + "\n" + stackTrace));
			return log;
		}

		internal static void Press(GameObject button)
		{
			SimpleButton simple = button.GetComponentInChildren<SimpleButton>();
			simple.OnPressDelegate(false, simple);
		}

		[Fact]
		public void ReviewIsAskedAfterTheFirstClearOfADungeonWithAnImageAndWriteOpensTheStore()
		{
			MenuUser.Start(server, Scene);
			ConcurrentQueue<string> log = Log();
			var menu = (OtherMenuController)MenuController.Instance;
			int resumed = 0;

			// Not a first clear, or no review image for the dungeon: the menu goes on without asking.
			menu.AfterWin(1, false, () => resumed++);
			MenuUser.Until(() => resumed == 1);
			menu.AfterWin(99, true, () => resumed++);
			MenuUser.Until(() => resumed == 2);
			Assert.False(ScreenController.IsBeta);   // the status page said "false"
			Assert.Empty(menu.Screens);

			// The beta status unreachable: asked again until it answers.
			IWebProxy proxy = HttpClient.DefaultProxy;
			HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");
			try
			{
				menu.AfterWin(1, false, () => resumed++);
				MenuUser.Until(() => ScreenController.BetaTestChkErrorCnt > 0);
			}
			finally
			{
				HttpClient.DefaultProxy = proxy;
			}
			MenuUser.Until(() => resumed == 3);

			// The first clear of dungeon 1, its image downloaded before: "write" opens the store, "later" only closes.
			bool fetched = false;
			SG2Instance.ClientResource.GetResource(RequestReviewScreen.GetResourceId(1), (request, error, path) => fetched = true);
			MenuUser.Until(() => fetched);
			foreach (bool write in new[] { true, false })
			{
				menu.AfterWin(1, true, () => resumed++);
				RequestReviewPopup popup = null;
				MenuUser.Until(() => (popup = menu.mainContainer.GetComponentInChildren<RequestReviewPopup>()) != null
					&& popup.texture.IsLoaded && popup.GetComponentInChildren<UIPanelAlphaEx>().alpha == 1f);   // shown once its image is in
				Assert.IsType<RequestReviewScreen>(menu.Screens.Peek());
				Press(write ? popup.leftButton : popup.rightButton);
				MenuUser.Until(() => menu.Screens.Count == 0);
			}
			Assert.Equal(5, resumed);
			Assert.Single(log, line => line == "Application.OpenURL: https://play.google.com/store/apps/details?id=com.example.puzzlegame&hl=ja");
		}

		// The help: the translation table's categories listed, a category's tips, a tip's page and its next (the first again).
		[Fact]
		public void HelpListsTheTableCategoriesAndOpensATipsPage()
		{
			ShopTests.Menu(server);
			ConcurrentQueue<string> log = ShopTests.Logged;
			Other("other.help");
			TipCategorySelectionScreen categories = Shown<TipCategorySelectionScreen>();
			Assert.Equal(new[] { "tips.category0", "tips.category1" }, System.Array.ConvertAll(categories.Menus, menu => menu.titleI18nKey));
			Press(categories.Menus[0].button.gameObject);
			TipSelectionScreen tips = Shown<TipSelectionScreen>();
			Assert.Equal(2, tips.Menus.Length);
			Press(tips.Menus[1].button.gameObject);
			TipPopup tip = Shown<TipPopup>();
			Assert.Equal("tips.category0.tip1.detail", tip.localizedDetail.I18nKey);
			Assert.Equal("長くつなぐほど大きなダメージになります。", tip.localizedDetail.GetComponent<UILabel>().text);
			Press(tip.rightButton);
			Assert.Equal("tips.category0.tip0.detail", tip.localizedDetail.I18nKey);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// The user status row: the profile screen shows the nickname and id; its button opens the nickname input, where the
		// unchanged name is refused and a new one is sent (users/nickname) and shown on the profile again.
		[Fact]
		public void UserStatusShowsTheProfileAndItsButtonChangesTheNickname()
		{
			string token = ShopTests.Menu(server);
			ConcurrentQueue<string> log = ShopTests.Logged;
			Other("other.user_status");
			UserProfileScreen profile = Shown<UserProfileScreen>();
			UISysFontLabel nickName = profile.localizedNickName.GetComponent<UISysFontLabel>();
			Assert.Equal("Tester", nickName.Text);
			Assert.Equal(FormatString.SeparateInviteIdBySpace(MenuUser.Data.registry.inviteId), profile.localizedUserId.GetComponent<UISysFontLabel>().Text);
			Press(profile.changeButton.gameObject);
			UserProfileNameInput input = Shown<UserProfileNameInput>();
			Press(input.rightButton);
			MenuUser.Until(() => Phone.Message() == "popup.main.user_nickname.unchanged");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.middleButton);
			Type(input, new string('\b', 6) + "Renamed");   // the old name erased first
			Press(input.rightButton);
			MenuUser.Until(() => profile.enabled && nickName.Text == "Renamed");
			Assert.Equal("Renamed", server.Api.User(token).profile.nickName);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// The support row's FAQ: its page in the web view; solved, it closes; not solved, it closes and mails support with the
		// user data attached in place of the earlier file.
		[Fact]
		public void SupportFaqClosesWhenSolvedAndMailsSupportWhenNot()
		{
			ShopTests.Menu(server);
			ConcurrentQueue<string> log = ShopTests.Logged;
			Other("other.support");
			WebViewField page = Shown<SupportFAQPopup>().webViewField;
			Assert.Equal("file:///android_asset/container.html", page.URL);
			page.Callback("changeScreen,resolved");
			MenuUser.Until(() => MenuController.Instance.TopPopup == null);

			string cache = Application.temporaryCachePath;
			File.WriteAllText(Path.Combine(cache, "userData1.dat"), "earlier");
			Other("other.support");
			Shown<SupportFAQPopup>().webViewField.Callback("changeScreen,unsolved");
			MenuUser.Until(() => MenuController.Instance.TopPopup == null);
			string attachment = Assert.Single(Directory.GetFiles(cache, "userData*.dat"));
			Assert.Contains(", attachment " + attachment, Assert.Single(log, line => line.StartsWith("AndroidMail:")));
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}

		// The theme song row: "yes" downloads the song and plays it; the row tapped again says it is already playing.
		[Fact]
		public void ThemeSongRowPlaysTheSongThenSaysItIsPlaying()
		{
			ShopTests.Menu(server);
			ConcurrentQueue<string> log = ShopTests.Logged;
			Other("other.thema_song_listen");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.rightButton, popup => popup.localizedMessage.I18nKey == "popup.main.thema_song_listen");
			MenuUser.Until(() => SoundManager.Instance.ThemaSongAudio != null);
			Assert.Equal(AudioSound.PlayingState.Playing, SoundManager.Instance.ThemaSongAudio.State);
			Other("other.thema_song_listen");
			QuestPlayTests.Press<SimpleMessagePopup>(popup => popup.middleButton, popup => popup.localizedMessage.I18nKey == "popup.main.already_play_thema_song");
			MenuUser.Until(() => MenuController.Instance.TopPopup == null);
			Assert.DoesNotContain(log, line => line.Contains("Exception: "));
		}
	}
}
