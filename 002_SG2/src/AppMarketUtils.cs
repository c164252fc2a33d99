/*
 * Logs the URL as a warning and then opens the app's store page. In beta builds, OpenAppTopURL
 * opens a different link instead, while OpenAppReviewURL always opens the store page.
 */
using UnityEngine;


public class AppMarketUtils
{
	public static void OpenAppTopURL()
	{
		string text = string.Empty;
		if (ScreenController.IsBeta)
		{
			text = "http://app-adforce.jp/ad/p/r?_site=YOUR_SITE_ID&_article=YOUR_ARTICLE_ID&_link=YOUR_LINK_ID&_image=YOUR_IMAGE_ID";
		}
		else
		{
			text = "https://play.google.com/store/apps/details?id=com.example.puzzlegame&hl=ja";
		}
		Dbg.Warning("Opening url: " + text);
		Application.OpenURL(text);
	}

	public static void OpenAppReviewURL()
	{
		string text = string.Empty;
		text = "https://play.google.com/store/apps/details?id=com.example.puzzlegame&hl=ja";
		Dbg.Warning("Opening url: " + text);
		Application.OpenURL(text);
	}
}
