/*
 * Builds the query string shared by web view requests from the server time, a platform code of 2,
 * the escaped app and OS versions and, when a profile is loaded, the user's status and rank.
 */
using SG2;
using UnityEngine;

public class WebViewUtils
{
	public static string GetStandardQueryParameters()
	{
		string result;
		long num = SG2Instance.Client.CurrentRemoteTime;
		uint num2 = 2u;
		string text = HTMLUtils.EscapeURL(AppVersion.GetShortString());
		string text2 = HTMLUtils.EscapeURL(DeviceInfo.OSVersion);
		// A null escape result becomes empty so the format leaves that field blank.
		if (text == null)
		{
			text = string.Empty;
		}
		if (text2 == null)
		{
			text2 = string.Empty;
		}
		result = string.Format("?time={0}&platform={1}&version={2}&os={3}", num, num2, text, text2);
		UserData userData = SG2Instance.User.Data;
		if (userData != null && userData.profile != null)
		{
			uint num3 = userData.profile.rank;
			uint num4 = userData.profile.status;
			result += string.Format("&status={0}&rank={1}", num4, num3);
		}
		return result;
	}
}
