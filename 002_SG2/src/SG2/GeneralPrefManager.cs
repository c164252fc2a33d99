/*
 * Loads the general preference record from an encrypted protobuf store and pushes it onto runtime
 * singletons. ApplyPreferences reads Data once, sets the sound mute flags only when sound data
 * exists, and cancels local notifications whatever the data holds.
 */
using UnityEngine;

namespace SG2
{
	public class GeneralPrefManager : DataManager<GeneralPrefData>
	{
		public GeneralPrefManager(AESCrypt crypt)
		{
			string path_ = BuildPathToDatabase("fcw4sx84wu2ewcc");

			_database = new SecureProtoBufDatabase<GeneralPrefData>("GeneralPref", path_, crypt);
		}

		public void ApplyPreferences()
		{
			GeneralPrefData data = Data;

			// サウンド設定を適用する
			if (data != null && data.sound != null)
			{
				ApplySoundPrefs(data.sound);
			}

			// 通知設定を適用する
			ApplyNotificationSettings();

			// Deck設定を適用する
			ApplyUserDeckSettings();
		}

		protected void ApplySoundPrefs(SoundPrefData data)
		{
			SoundManager manager_ = SoundManager.Instance;

			// With no SoundManager instance the stored mute flags are skipped, not retried.
			if (manager_ != null)
			{
				manager_.IsBGMMuted = data.isBGMMuted;
				manager_.IsSEMuted  = data.isSEMuted;
			}
		}

		protected void ApplyNotificationSettings()
		{
			LocalNotificationManager manager_ = LocalNotificationManager.Instance;
		
			if (manager_ != null)
			{
				// Nothing from the stored data is read here; every call simply cancels
				// notifications.
				manager_.CancelNotifications();
			}
		}

		protected void ApplyUserDeckSettings()
		{
		}
	}
}
