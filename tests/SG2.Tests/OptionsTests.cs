using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Options and notifications (job 21): the rows the option screens build, saved when they close, read at the next start.
	[Collection("GameServer")]
	public class OptionsTests
	{
		// A row as its prefab holds it: for each option a radio of two buttons, On (0) and Off (1).
		static T Row<T>(params string[] options) where T : GeneralOptionsPanel
		{
			var row = new GameObject("Row");
			foreach (string option in options)
			{
				var go = new GameObject(option);
				go.transform.parent = row.transform;
				go.AddComponent<RadioButtonController>().buttons = new[] { Button(go, "On"), Button(go, "Off") };
			}
			var panel = row.AddComponent<T>();
			panel.AnalyticsContext = "other";
			return panel;
		}

		static GameObject Button(GameObject radio, string name)
		{
			var button = new GameObject(name);
			button.transform.parent = radio.transform;
			var background = new GameObject("Background");
			background.transform.parent = button.transform;
			background.AddComponent<BoxCollider>();
			background.AddComponent<SimpleButton>();
			var check = new GameObject("Check");
			check.transform.parent = button.transform;
			check.AddComponent<UISprite>();
			return button;
		}

		static void Tap(Component row, string button)
		{
			row.gameObject.transform.Find(button + "/Background").gameObject.SendMessage("OnPress", true);
		}

		static uint Selected(Component row, string option)
		{
			return row.gameObject.transform.Find(option).GetComponent<RadioButtonController>().SelectedIndex;
		}

		// Leaving the screen destroys its rows.
		static void Close(Component row)
		{
			Object.Destroy(row.gameObject);
			Engine.Step(0.1f);
		}

		[Fact]
		public void GameOptionsAreSavedWhenTheRowClosesAndAppliedAtTheNextStart()
		{
			GameStart.NewData();
			GameStart.Boot();
			var row = Row<GameOptionsPanel>("BGM", "SE", "SaveDeckPosition");
			Assert.Equal(1u, Selected(row, "SaveDeckPosition"));
			Tap(row, "BGM/Off");
			Assert.True(SoundManager.Instance.IsBGMMuted);   // heard at once
			Tap(row, "SaveDeckPosition/On");
			Assert.Null(global::SG2Instance.GeneralPref.Data);   // saved only when the row closes
			Close(row);

			GameStart.Reboot();
			Assert.True(SoundManager.Instance.IsBGMMuted);
			Assert.False(SoundManager.Instance.IsSEMuted);
			Assert.True(UserDeckSettingsManager.ReadPreferences().isSaveDeckPosition);
			row = Row<GameOptionsPanel>("BGM", "SE", "SaveDeckPosition");
			Assert.Equal(1u, Selected(row, "BGM"));
			Assert.Equal(0u, Selected(row, "SE"));
			Assert.Equal(0u, Selected(row, "SaveDeckPosition"));
		}

		[Fact]
		public void NotificationOptionsAreSavedAndReadBackByTheNotificationManager()
		{
			GameStart.NewData();
			GameStart.Boot();
			var row = Row<NotificationOptionsPanel>("StaminaRecovery", "CumulativeLogin");
			Assert.Equal(0u, Selected(row, "StaminaRecovery"));   // both on until the user says otherwise
			Assert.Equal(0u, Selected(row, "CumulativeLogin"));
			Tap(row, "CumulativeLogin/Off");
			Close(row);

			GameStart.Reboot();
			NotificationPrefData prefs = LocalNotificationManager.ReadPreferences();
			Assert.True(prefs.isStaminaRecovery);
			Assert.False(prefs.isCumulativeLogin);

			row = Row<NotificationOptionsPanel>("StaminaRecovery", "CumulativeLogin");
			Assert.Equal(1u, Selected(row, "CumulativeLogin"));
			Tap(row, "StaminaRecovery/Off");
			Close(row);
			GameStart.Reboot();
			Assert.False(LocalNotificationManager.ReadPreferences().isStaminaRecovery);
			Assert.False(LocalNotificationManager.ReadPreferences().isCumulativeLogin);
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
			var row = Row<NotificationOptionsPanel>("StaminaRecovery", "CumulativeLogin");
			Tap(row, "StaminaRecovery/Off");
			Close(row);
			RunAndEnd();
			Assert.Equal("local_notifications.cumulative_login.title", Assert.Single(EtceteraAndroid.Scheduled.Values).title);
		}
	}
}
