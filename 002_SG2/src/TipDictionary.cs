/*
 * Counts loading-screen tips straight from the translation table. Categories are numbered from 0
 * as "tips.categoryN" and tips as "tips.categoryN.tipM". Counting stops at the first index whose
 * ".title" key has no translation.
 */
using System.Collections.Generic;

/// <summary>
/// ロード画面で使うTips辞書
/// </summary>
public class TipDictionary
{
	public static IEnumerable<int> GetCategories()
	{
		for (int i = 0, count = GetCategoryCount(); i < count; i++)
		{
			yield return i;
		}
	}

	public static int GetCategoryCount()
	{
		// A gap ends the count: if categories 0 and 2 have titles but 1 does not, the result is 1.
		int categoryId = 0;
		while (I18nInstance.HasTranslation(GetCategoryKey(categoryId) + ".title")) categoryId++;
		return categoryId;
	}

	public static IEnumerable<int> GetCategoryTips(int categoryId)
	{
		for (int i = 0, count = GetCategoryTipCount(categoryId); i < count; i++)
		{
			yield return i;
		}
	}

	public static int GetCategoryTipCount(int categoryId)
	{
		int tipId = 0;
		while (true)
		{
			string temp = GetTipKey(categoryId, tipId);
			string tip = temp + ".title";
			// A tip counts when either its plain title key or the platform-localized form of that
			// key has a translation.
			if (I18nInstance.HasTranslation(tip) == false && I18nInstance.HasTranslation(I18nInstance.LocalizeI18nKeyForPlatform(tip)) == false)
			{
				break;
			}
			++tipId;
		}
		return tipId;
	}

	public static string GetCategoryKey(int categoryId)
	{
		return "tips.category" + categoryId;
	}

	public static string GetTipKey(int categoryId, int tipId)
	{
		return GetCategoryKey(categoryId) + ".tip" + tipId;
	}

}
