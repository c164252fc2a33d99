// Stand-in for the AGP native overlay (a game-portal UI with balloons): calls are accepted and logged; the
// overlay's shown/hidden state is kept.
using UnityEngine;

public static class AGP
{
	static bool hidden = true;

	public static void SetCallbackObjectName(string objectName) { Debug.Log("AGP: callback object " + objectName); }

	public static void SetUserAgent(string userAgent) { Debug.Log("AGP: user agent " + userAgent); }

	public static void SetMaintainAspect(bool maintain) { Debug.Log("AGP: maintain aspect " + maintain); }

	public static void SetForceBitmapScale(float x, float y) { Debug.Log("AGP: bitmap scale " + x + "x" + y); }

	public static void InitAGP(string asId, string asUserId, string accessToken, string expireDate, string site,
		int x, int y, int interval, string streaming)
	{
		hidden = true;
		Debug.Log("AGP: init " + asId + " " + site + " " + streaming + " expires " + expireDate);
	}

	public static void UpdateAuthData(string asId, string asUserId, string accessToken, string expireDate) { Debug.Log("AGP: auth data, expires " + expireDate); }

	public static void CanAuthorize() { Debug.Log("AGP: can authorize"); }

	/// <summary>
	/// This stub shows no overlay; ShowUI and HideUI only change the kept flag that IsHiddenUI
	/// reports.
	/// </summary>
	public static void ShowUI() { hidden = false; }

	public static void HideUI() { hidden = true; }

	public static bool IsHiddenUI() { return hidden; }

	public static void ShowBalloon() { Debug.Log("AGP: balloon"); }

	public static void HideBalloon() { }

	public static void SetModalMode(bool modal) { Debug.Log("AGP: modal " + modal); }

	public static void Destroy()
	{
		hidden = true;
		Debug.Log("AGP: destroyed");
	}
}
