/*
 * Finds an ordinal string in three steps: an exact key for the number, then a key for its last
 * digit with the number as a parameter, then a generic key.
 */
using UnityEngine;

/// <summary>
/// I18n関連処理
/// </summary>
public class I18nUtils
{
	/// <summary>
	/// 数値から序数(1st,2nd,3rdなど)を取得する
	/// (未対応の数値の場合は「Xth」形式で返す)
	/// </summary>
	/// <param name="number">対象数値</param>
	/// <returns>序数文字列</returns>
	public static string ToOrdinal(uint number)
	{
		//! フルキー指定
		string locale_key = "ordinal.times_" + number;
		if (I18nInstance.HasTranslation(locale_key))
		{
			return I18nInstance.Translate(locale_key);
		}

		//! キー+モジュロ値
		locale_key = "ordinal.times_mod_" + (number % 10);
		// For example, 23 uses "ordinal.times_23" if it exists, otherwise "ordinal.times_mod_3";
		// 13 also falls to "ordinal.times_mod_3" unless an exact key exists.
		object[] param = { number };
		if (I18nInstance.HasTranslation(locale_key))
		{
			return I18nInstance.Translate(locale_key, param);
		}

		//! キー+大値
		return I18nInstance.Translate("ordinal.times_n", param);
	}
}
