/*
 * Translates keys and per-language string dictionaries, using the device's UI language when it is
 * supported and the default language otherwise. Static Translate and HasTranslation go through the
 * one shared instance's Find. Find checks the device-language table, then the default-language
 * table. GetTable parses each table once from a text resource and caches it in _tables. The static
 * constructor hands the same instance to TranslatedString, whose dictionaries come back through
 * TranslateString. Both paths end in Format, which fills {0}-style placeholders only when
 * arguments are given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using SG2;

/// <summary>
/// 翻訳テーブルの窓口。テーブルは言語ごとに Resources の "I18n/{言語}" (TextAsset) から読む。
/// 1行1件の "key: text" 形式で、text 中の {0} などに引数が入る。
/// テーブルに無いキーはキーそのものを返す。TranslatedString の翻訳もここが受け持つ。
/// </summary>
public class I18nInstance : II18nTranslator
{
	// 日本向け配信: 既定の言語・国・通貨 (ショップのマスターは JPY、プラットフォームは 2 固定)
	public const string DEFAULT_LANGUAGE = "ja";
	public const string COUNTRY_CODE = "JP";
	public const string CURRENCY_CODE = "JPY";
	public const int PLATFORM = 2;
	public const string PLATFORM_SUFFIX = "_android";
	public const string RESOURCE_PATH = "I18n/";

	protected static readonly string[] _languages = { "ja", "en" };
	protected static I18nInstance _instance = new I18nInstance();

	protected Dictionary<string, Dictionary<string, string>> _tables = new Dictionary<string, Dictionary<string, string>>();

	static I18nInstance()
	{
		// Runs before any static member is first used, so TranslatedString gets this translator as
		// soon as the class is touched; _instance is already built by its field initializer by
		// then.
		TranslatedString.sharedTranslator = _instance;
	}

	/// <summary>
	/// 端末の言語が対応言語ならそれ、それ以外は既定の言語
	/// </summary>
	public static string GetLanguage()
	{
		string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
		// For example, a device set to French gives "fr", which is not in _languages, so "ja" is
		// used.
		return Array.IndexOf(_languages, lang) >= 0 ? lang : DEFAULT_LANGUAGE;
	}

	public static string GetCountryCode()
	{
		return COUNTRY_CODE;
	}

	public static string GetCurrencyCode()
	{
		return CURRENCY_CODE;
	}

	public static int GetPlatform()
	{
		return PLATFORM;
	}

	public static string LocalizeI18nKeyForPlatform(string key)
	{
		return key + PLATFORM_SUFFIX;
	}

	public static string LocalizeRegularNameForPlatform(string name)
	{
		return name + PLATFORM_SUFFIX;
	}

	public static bool HasTranslation(string key)
	{
		return _instance.Find(key) != null;
	}

	public static string Translate(string key, params object[] args)
	{
		string text = _instance.Find(key);
		// A key with no entry in either table is shown as the key itself, still passed through
		// Format.
		return Format(text ?? key, args);
	}

	/// <summary>
	/// TranslatedString (言語 → 文字列) から端末の言語を選ぶ。無ければ既定の言語、それも無ければ最初の訳。
	/// </summary>
	public string TranslateString(IDictionary dict, params object[] objects)
	{
		if (dict == null || dict.Count == 0) {
			return string.Empty;
		}
		string text = dict[GetLanguage()] as string;
		if (string.IsNullOrEmpty(text)) {
			text = dict[DEFAULT_LANGUAGE] as string;
		}
		if (string.IsNullOrEmpty(text)) {
			foreach (DictionaryEntry entry in dict) {
				text = entry.Value as string;
				if (!string.IsNullOrEmpty(text)) break;
			}
		}
		return Format(text ?? string.Empty, objects);
	}

	protected static string Format(string text, object[] args)
	{
		// Without arguments the text is returned untouched, so literal braces in it are never
		// parsed.
		if (args == null || args.Length == 0) {
			return text;
		}
		try {
			return string.Format(text, args);
		} catch (FormatException) {
			return text;
		}
	}

	/// <summary>
	/// 端末の言語のテーブル、次に既定の言語のテーブルから探す
	/// </summary>
	protected string Find(string key)
	{
		if (string.IsNullOrEmpty(key)) {
			return null;
		}
		string text;
		if (GetTable(GetLanguage()).TryGetValue(key, out text)) {
			return text;
		}
		if (GetTable(DEFAULT_LANGUAGE).TryGetValue(key, out text)) {
			return text;
		}
		return null;
	}

	protected Dictionary<string, string> GetTable(string language)
	{
		Dictionary<string, string> table;
		if (_tables.TryGetValue(language, out table)) {
			return table;
		}
		table = new Dictionary<string, string>();
		TextAsset asset = Resources.Load(RESOURCE_PATH + language, typeof(TextAsset)) as TextAsset;
		// 読めなかった場合は空のテーブルを覚えず、後で登録されたら読み直す
		if (asset == null) {
			return table;
		}
		foreach (string line in asset.text.Split('\n')) {
			int colon = line.IndexOf(':');
			// Only the first colon splits, so values may contain colons; lines with no colon, a
			// leading colon or a leading # are skipped.
			if (colon <= 0 || line.TrimStart().StartsWith("#")) continue;
			string value = line.Substring(colon + 1).Trim();
			if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"') {
				value = value.Substring(1, value.Length - 2);
			}
			// Key and value are trimmed, which also drops a CR from CRLF files. A later duplicate
			// key overwrites the earlier one, and a literal backslash-n becomes a newline; e.g.
			// greet: "Hi, {0}" stores greet → Hi, {0}.
			table[line.Substring(0, colon).Trim()] = value.Replace("\\n", "\n");
		}
		_tables[language] = table;
		return table;
	}
}
