using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// The game's own UI helpers: the translator and localized labels, the effects pool.
	public class UiHelperTests : IDisposable
	{
		// The translator keeps the tables it has read for the whole run, as the game runs once: each test starts it anew.
		class Translator : I18nInstance
		{
			public static void Restart()
			{
				_instance = new I18nInstance();
				TranslatedString.sharedTranslator = _instance;
			}
		}

		public UiHelperTests() { Translator.Restart(); }

		public void Dispose() { Translator.Restart(); }

		static void RegisterTables()
		{
			Engine.RegisterResource("I18n/ja", new TextAsset(Encoding.UTF8.GetBytes(
				"test.ui.greeting: こんにちは {0}\ntest.ui.only_ja: 日本語だけ\ntest.ui.title: タイトル\ntest.ui.title_android: タイトル (Android)\n")));
			Engine.RegisterResource("I18n/en", new TextAsset(Encoding.UTF8.GetBytes("test.ui.greeting: \"Hello {0}\"\n")));
		}

		[Fact]
		public void TranslatorPicksTheUserLanguageThenJapaneseThenTheKey()
		{
			GameStart.NewData();
			RegisterTables();
			CultureInfo culture = CultureInfo.CurrentUICulture;
			try
			{
				CultureInfo.CurrentUICulture = new CultureInfo("en-US");
				Assert.Equal("Hello Alice", I18nInstance.Translate("test.ui.greeting", "Alice"));
				Assert.Equal("日本語だけ", I18nInstance.Translate("test.ui.only_ja"));
				Assert.Equal("test.ui.missing", I18nInstance.Translate("test.ui.missing"));
				var name = new TranslatedString { { "ja", "ガンナー" }, { "en", "Gunner" } };
				Assert.Equal("Gunner", (string)name);

				CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
				Assert.Equal("こんにちは Alice", I18nInstance.Translate("test.ui.greeting", "Alice"));
				Assert.Equal("ガンナー", name.ToString());
				Assert.Equal("Gunner", new TranslatedString { { "en", "Gunner" } }.ToString());
			}
			finally
			{
				CultureInfo.CurrentUICulture = culture;
			}
		}

		[Fact]
		public void LocalizedLabelShowsTheTextOfItsKeyAtStartAndWhenTheScreenChangesIt()
		{
			GameStart.NewData();
			RegisterTables();
			var go = new GameObject("Title");
			var label = go.AddComponent<UILabel>();
			var helper = go.AddComponent<LocalizedUILabelHelper>();
			helper.i18nKey = "test.ui.title";
			Engine.Step(0.1f);
			Assert.Equal("タイトル", label.text);

			helper.needsPlatformLocalize = true;
			helper.UpdateTranslation();
			Assert.Equal("タイトル (Android)", label.text);

			helper.needsPlatformLocalize = false;
			helper.I18nKey = "test.ui.greeting";
			helper.I18nParameters = new object[] { 3 };
			helper.UpdateTranslation();
			Assert.EndsWith(" 3", label.text);
		}

		[Fact]
		public void PoolHandsBackARecycledInstanceBeforeMakingANewOneAndKeepsNoMoreThanItsMax()
		{
			GameStart.NewData();
			Transform layer = new GameObject("UILayer").transform;
			var prefab = new GameObject("HitPointsString");
			ObjectPool pool = ObjectPool.Instance;
			pool.Register(prefab, 1, 2, BattleUIController.CreateEffectInstantiator(layer), null);
			Assert.Equal(1, layer.childCount);   // made beforehand

			GameObject first = pool.Instantiate(prefab, true);
			GameObject second = pool.Instantiate(prefab, true);
			Assert.Equal(2, layer.childCount);
			ObjectPool.SafeRecycle(first);
			Assert.False(first.activeSelf);
			Assert.Same(first, pool.Instantiate(prefab, true));
			Assert.True(first.activeSelf);
			Assert.Equal(2, layer.childCount);

			GameObject third = pool.Instantiate(prefab, true);
			ObjectPool.SafeRecycle(first);
			ObjectPool.SafeRecycle(second);
			ObjectPool.SafeRecycle(third);   // past the max: destroyed
			var loose = new GameObject("NotPooled");
			ObjectPool.SafeRecycle(loose);
			Engine.Step(0.1f);
			Assert.True(third == null);
			Assert.True(loose == null);
			Assert.False(first == null);
			ObjectPool.SafeClear(prefab);
		}
	}
}
