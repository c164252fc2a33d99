using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// A fresh engine and data folder, and the SG2Instance object with the components the Entrance scene gives it.
	static class GameStart
	{
		public static string NewData()
		{
			Engine.Reset();
			string dir = Path.Combine(Path.GetTempPath(), "SG2Tests", Guid.NewGuid().ToString("N"));
			Engine.SetPersistentDataPath(dir);
			return dir;
		}

		public static void Boot()
		{
			Player.Scenes.Managers();
		}

		// The next run of the game on the same device: the engine starts anew, the files stay.
		public static void Reboot()
		{
			Engine.Reset();
			Boot();
		}
	}

	// Local storage (jobs 1, 3): the encrypted stores and keychain files, the battle's tamper check, the log files (job 32).
	public class StorageTests
	{
		// SysLog looks for its object once per run, as the game starts once; a test starts it again.
		class SysLogRestart : SysLog
		{
			public static void Forget() { _instance = null; _initialized = false; }
		}

		[Fact]
		public void UserDataIsSavedEncryptedReadBackAndATamperedFileIsRefused()
		{
			string dir = GameStart.NewData();
			var crypt = new AESCrypt(global::SG2Instance.GetSharedStorageSecret());
			var user = new UserDataManager(crypt);
			Assert.Null(user.Data);
			Assert.Null(user.UpdateData((prev, cur, now) =>
				cur.ReadRegistry(new UserRegistryData { userId = "u1" }, now) && cur.ReadProfile(new UserProfileData { nickName = "Alice", rank = 3 }, now)));
			Assert.Equal("user_data_checks", user.UpdateData((prev, cur, now) => cur.ReadRegistry(new UserRegistryData(), now)).Code);
			Assert.Equal("user_change_check", user.UpdateData((prev, cur, now) => cur.ReadRegistry(new UserRegistryData { userId = "u2" }, now)).Code);
			Assert.Equal("u1", user.Data.registry.userId);

			string file = Assert.Single(Directory.GetFiles(dir));
			byte[] bytes = File.ReadAllBytes(file);
			Assert.DoesNotContain("Alice", Encoding.UTF8.GetString(bytes));
			UserData back = new UserDataManager(crypt).Data;
			Assert.Equal("u1", back.registry.userId);
			Assert.Equal("Alice", back.profile.nickName);
			Assert.Equal(3u, back.profile.rank);
			Assert.Null(new UserDataManager(new AESCrypt("another secret")).Data);

			// the nickname changed in the payload and encrypted again: only its MD5 tells
			byte[] plain = crypt.DecryptBytes(bytes);
			plain[Encoding.Latin1.GetString(plain).IndexOf("Alice")] = (byte)'E';
			File.WriteAllBytes(file, crypt.Encrypt(plain));
			Assert.Null(new UserDataManager(crypt).Data);
		}

		[Fact]
		public void GuestTokenOutlivesAClearedKeychainThroughItsBackupFile()
		{
			string dir = GameStart.NewData();
			GameStart.Boot();
			global::SG2Instance.UserAccount.SetGuestAuthToken("guest-token");

			GameStart.Reboot();
			Assert.Equal("guest-token", global::SG2Instance.UserAccount.GuestKeyValueManager.Data);

			string keychain = Path.Combine(dir, KeyChainValueManager.KeychainGetCFBundleVersion());
			Directory.Delete(keychain, true);
			GameStart.Reboot();
			Assert.Equal("guest-token", global::SG2Instance.UserAccount.GuestKeyValueManager.Data);
			Assert.NotEmpty(Directory.GetFiles(keychain));   // written back to the keychain

			global::SG2Instance.UserAccount.DeleteGuestAuthToken();
			GameStart.Reboot();
			Assert.Null(global::SG2Instance.UserAccount.GuestKeyValueManager.Data);
		}

		// An enemy as EnemyController.Create leaves it once its bundle is in (its art, and so its Awake, left out here),
		// registered with the quest's checksum by InitializeState.
		static EnemyController Enemy(UserQuestEnemyStateData state, MasterData master)
		{
			var go = new GameObject("Enemy");
			go.SetActive(false);
			var enemy = go.AddComponent<EnemyController>();
			typeof(EnemyController).GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(enemy, state);
			typeof(EnemyController).GetField("_proxy", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(enemy, new UserBattleEnemyProxy(new UserBattleEnemyData { enemyId = 9, level = 1 }, master));
			enemy.InitializeState(null);
			return enemy;
		}

		[Fact]
		public void ChecksumCatchesAnEnemyValueChangedBehindItsBackAndStaysFailed()
		{
			QuestController quest = PuzzleTests.Quest();
			MasterData master = new GameServer.Master(GameServer.Master.BuiltIn()).Data;
			var first = new UserQuestEnemyStateData { hitPoints = 100, maxHitPoints = 100, turnsLeft = 2 };
			var second = new UserQuestEnemyStateData { hitPoints = 100, maxHitPoints = 100, turnsLeft = 2 };
			EnemyController enemy = Enemy(first, master);
			Enemy(second, master);

			enemy.InflictDamage(60);   // a legal write, bracketed by the check and the update
			Assert.Equal(40u, enemy.HitPoints);
			Assert.True(quest.ChecksumableManager.CheckSum());

			second.hitPoints = 2;      // behind its back: two values swapped, their plain sum the same
			second.turnsLeft = 100;
			Assert.False(quest.ChecksumableManager.CheckSum());
			quest.ChecksumableManager.UpdateCheckSum();
			Assert.False(quest.ChecksumableManager.CheckSum());
		}

		[Fact]
		public void LogGoesEncryptedIntoADailyFileUnderThePersistentPathAndIsCollectedBack()
		{
			string dir = GameStart.NewData();
			SysLogRestart.Forget();
			new GeneralPrefManager(new AESCrypt("k"));   // its database logs a warning through Dbg
			SysLog.Debug("dropped debug");
			UnityEngine.Debug.LogError("engine error");
			SysLog.Unfilter(SysLog.Level.Debug);
			SysLog.Debug("kept debug");

			string file = Assert.Single(SysLog.Instance.LogFiles);
			Assert.Equal(Path.Combine(dir, "log", "log-" + DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + ".log"), file);
			using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				Assert.DoesNotContain("kept debug", new StreamReader(stream).ReadToEnd());
			string log = SysLog.CollectLog();
			Assert.Contains("Log file created", log);
			Assert.Contains("[Warning] Constructing database GeneralPref", log);
			Assert.Contains("[Error] engine error", log);
			Assert.Contains("[Debug] kept debug", log);
			Assert.DoesNotContain("dropped debug", log);

			var menu = new GameObject("DebugMenu").AddComponent<DebugMenuApp>();
			Engine.Step(0.1f);
			Assert.False(menu.enabled);   // the debug menu stays off in this build
		}

		// A regular file where the log folder should be: an error logged is dropped and the call returns (the open's
		// failure, reported as an error itself, is not taken for another message to write).
		[Fact]
		public void LogErrorReturnsWhenTheLogFolderIsAFile()
		{
			string dir = GameStart.NewData();
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "log"), "");
			SysLogRestart.Forget();
			SysLog.Error("lost error");
			Assert.Empty(SysLog.Instance.LogFiles);
		}
	}
}
