using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Options and notifications (job 21): set on the Player's option screens, saved when they close, read at the next start.
	[Collection("GameServer")]
	public class OptionsTests
	{
		readonly GameServer.Server server;

		public OptionsTests(GameServerFixture fixture)
		{
			server = fixture.Server;
		}

		// The option screen's row once it shows: its radios' buttons pressed by name, e.g. "BGM/Off"; then the screen's back.
		static void Set<T>(params string[] buttons) where T : GeneralOptionsPanel
		{
			T row = OtherMenuTests.Shown<T>();
			foreach (string button in buttons) OtherMenuTests.Press(row.gameObject.transform.Find(button).gameObject);
			OtherMenuTests.Press(OtherMenuTests.Shown<GeneralOptionsScreen>().gameObject.transform.Find("Contents/TopPanel/Bar/BackButton").gameObject);
			MenuUser.Until(() => row == null);
		}

		// The Entrance's options button, its game options row: BGM off is heard at once; saved when the screen closes,
		// applied at the next start.
		[Fact]
		public void GameOptionsSetAtTheEntranceAreSavedWhenTheScreenClosesAndAppliedAtTheNextStart()
		{
			EntranceScreen entrance = OtherMenuTests.Entrance();
			OtherMenuTests.Press(entrance.optionsButtonTarget.gameObject);
			OtherMenuTests.Press(OtherMenuTests.Shown<EntranceOptionsMenuScreen>().Menus[0].button.gameObject);
			var row = OtherMenuTests.Shown<GameOptionsPanel>();
			Assert.Equal(1u, row.gameObject.transform.Find("SaveDeckPosition").GetComponent<RadioButtonController>().SelectedIndex);
			OtherMenuTests.Press(row.gameObject.transform.Find("BGM/Off").gameObject);
			Assert.True(SoundManager.Instance.IsBGMMuted);   // heard at once
			Assert.Null(global::SG2Instance.GeneralPref.Data);   // saved only when the screen closes
			Set<GameOptionsPanel>("SaveDeckPosition/On");

			GameStart.Reboot();
			Assert.True(SoundManager.Instance.IsBGMMuted);
			Assert.False(SoundManager.Instance.IsSEMuted);
			Assert.True(UserDeckSettingsManager.ReadPreferences().isSaveDeckPosition);
		}

		// The Menu's other tab, its notification options row: stamina recovery off, read back by the notification manager.
		[Fact]
		public void NotificationOptionSetInTheMenuIsReadBackByTheNotificationManager()
		{
			ShopTests.Menu(server);
			OtherMenuTests.Other("other.notification_options");
			Set<NotificationOptionsPanel>("StaminaRecovery/Off");
			Assert.False(LocalNotificationManager.ReadPreferences().isStaminaRecovery);
			Assert.True(LocalNotificationManager.ReadPreferences().isCumulativeLogin);
		}

		// The scene's notification manager, then a run of the game that ends (OnApplicationQuit).
		static void RunAndEnd()
		{
			new GameObject("LocalNotificationManager").AddComponent<LocalNotificationManager>();
			Engine.Run(0.1f);
		}

		[Fact]
		public void ARunEndsWithTheNotificationsTheOptionsAllowScheduled()
		{
			Phone.Start();
			Phone.Register();
			// A quest start spends stamina (MenuController.StartQuest); the run's end schedules the wait for it.
			Assert.Null(Phone.Execute(new UserQuestStartAPI(new UserQuestStartRequest { dungeonId = 1, questId = 1 }), "quests_start"));
			RunAndEnd();
			// The stamina wait, and the cumulative login a day after this one (the master rewards login 2).
			Assert.Equal(2, EtceteraAndroid.Scheduled.Count);
			uint full = new UserProxy().StaminaFullTimeRemaining;
			Assert.Contains(EtceteraAndroid.Scheduled.Values, n => n.seconds >= full && n.seconds <= full + 1);
			Assert.Contains(EtceteraAndroid.Scheduled.Values, n => n.title == "local_notifications.cumulative_login.title" && n.seconds > 86000 && n.seconds <= 86400);

			// The next start cancels them; with stamina recovery turned off, the end schedules the login one only.
			Phone.Start(Phone.DataPath);
			Assert.True(Phone.LoadUser());
			global::SG2Instance.GeneralPref.Data = new GeneralPrefData { notification = new NotificationPrefData { isStaminaRecovery = false, isCumulativeLogin = true } };
			RunAndEnd();
			Assert.Equal("local_notifications.cumulative_login.title", Assert.Single(EtceteraAndroid.Scheduled.Values).title);
		}
	}
}
