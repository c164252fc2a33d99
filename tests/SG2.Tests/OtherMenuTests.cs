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

	// Job 22: the review request after a first clear, the support FAQ with its mail to support, the serial code screen.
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

		// The menu (QuestPlayTests.Menu), with blank prefabs carrying what the FAQ and review popups use.
		static void Scene(Transform prefabs)
		{
			MenuController menu = QuestPlayTests.Menu(prefabs);
			new GameObject("TextureResourceManager").AddComponent<TextureResourceManager>();

			SupportFAQPopup faq = Popup<SupportFAQPopup>(prefabs, "SupportFAQ");
			faq.localizedMessage = Phone.Child(faq.gameObject, "Title").AddComponent<LocalizedUILabelHelper>();
			faq.localizedMessage.gameObject.AddComponent<UILabel>();
			faq.middleButton = Phone.Button(faq.gameObject, "Middle/Background").gameObject;
			faq.webViewField = Phone.Child(faq.gameObject, "WebView").AddComponent<WebViewField>();
			menu.SupportFAQPopupPrefab = faq.gameObject;

			menu.requestReviewPrefab = Player.Scenes.RequestReview(prefabs);
		}

		// The log from here on, as the game writes it.
		internal static ConcurrentQueue<string> Log()
		{
			var log = new ConcurrentQueue<string>();
			Application.RegisterLogCallback((text, stackTrace, type) => log.Enqueue(text));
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

		[Fact]
		public void SupportFaqShowsThePageForTheUserAndMailsSupportOnlyWhenUnsolved()
		{
			MenuUser.Start(server, Scene, user => user.profile.status = 3);
			Engine.RegisterResource("I18n/ja", new TextAsset(Encoding.UTF8.GetBytes(
				"support.address: support@game.example\nsupport.body_format: {0} {1} {2} {3}\nsupport.inviteId_format: ID {0}\n")));
			ConcurrentQueue<string> log = Log();
			MenuController menu = MenuController.Instance;
			bool closed = false;

			// As OtherMainScreen.OnSupportPressed: the web view loads its container page, which then asks for the FAQ.
			string url = "http://www.game-site.example/question/question.html" + WebViewUtils.GetStandardQueryParameters();
			menu.ShowSupportFAQPopup(url, "popup.main.loading_faq", "other", () => closed = true);
			var faq = (SupportFAQPopup)menu.TopPopup;
			WebViewField page = faq.webViewField;
			Assert.Equal("file:///android_asset/container.html", page.URL);
			page.Callback("onload");
			Assert.Contains(log, line => line.Contains("Unity.loadURL(\"" + url + "\")"));
			page.Callback("onloadjs,loadURL");
			Assert.True(page.Visible);
			Assert.Null(faq.localizedMessage);   // the loading title goes

			// Solved: the popup closes, no mail.
			page.Callback("changeScreen,resolved");
			Engine.Step(0.1f);
			Assert.Null(menu.TopPopup);

			// Not solved: a mail to support with the version, the device and the user's invite id, the user data attached
			// in place of the earlier file; the closing page's second request mails nothing more.
			string cache = Application.temporaryCachePath;
			File.WriteAllText(Path.Combine(cache, "userData1.dat"), "earlier");
			menu.ShowSupportFAQPopup(url, "popup.main.loading_faq", "other", () => closed = true);
			page = ((SupportFAQPopup)menu.TopPopup).webViewField;
			page.Callback("changeScreen,unsolved");
			page.Callback("openMailerForQA");
			Engine.Step(0.1f);
			Assert.Null(menu.TopPopup);
			string attachment = Assert.Single(Directory.GetFiles(cache, "userData*.dat"));
			string mail = Assert.Single(log, line => line.StartsWith("AndroidMail:"));
			Assert.StartsWith("AndroidMail: to support@game.example,", mail);
			Assert.Contains("body " + AppVersion.GetString() + " " + SystemInfo.deviceModel + " ", mail);
			Assert.Contains(" ID " + MenuUser.Data.registry.inviteId + ", attachment " + attachment, mail);
			Assert.False(closed);   // only the close button leads on to the support confirmation
		}

		[Fact]
		public void SerialCodeScreenOpensOnceItsImagesAreDownloaded()
		{
			GameObject serial = null;
			MenuUser.Start(server, prefabs => {
				Scene(prefabs);
				serial = Phone.Child(prefabs.gameObject, "SerialCode");
				serial.AddComponent<SimpleScreen>();
			});
			MenuController menu = MenuController.Instance;
			var other = new GameObject("OtherMain").AddComponent<OtherMainScreen>();
			other.serialCodePrefab = serial;

			// OtherMainScreen's serial code row: the screen's images first, then the screen.
			other.TransitionToSerialCodeScreen();
			MenuUser.Until(() => menu.Screens.Count == 1);
			Assert.Same(serial, menu.Screens.Peek().Prefab);
		}
	}
}
