// Stand-in for the FiveRocks (5Rocks) analytics and campaign plug-in: calls are accepted and logged; a
// placement request answers that there is no content, on the engine loop's next Update.
using System;
using UnityEngine;

namespace FiveRocksUnity
{
	public interface FiveRocksActionRequestHandler
	{
		void OnPurchaseRequest(string campaignId, string productId);
		void OnRewardRequest(string id, string name, int quantity, string token);
	}

	public class FiveRocksActionRequest
	{
	}

	public static class FiveRocks
	{
		public static event Action<string> OnPlacementContentNone;
		public static event Action<string> OnPlacementContentReady;
		public static event Action<string> OnPlacementContentShow;
		public static event Action<string> OnPlacementContentClose;
		public static event Action<string, FiveRocksActionRequest> OnPlacementContentClick;
		public static event Action<string, FiveRocksActionRequest> OnPlacementContentDismiss;

		/// <summary>
		/// Always answers that there is no content, and Ready, Show, Close, Click and Dismiss never
		/// fire; the FiveRocks plug-in asks its service for the placement and fires Ready when
		/// content comes.
		/// </summary>
		public static void RequestPlacementContent(string placement)
		{
			Debug.Log("FiveRocks: request placement " + placement + ": no content");
			PluginCallbacks.Post(() => { if (OnPlacementContentNone != null) OnPlacementContentNone(placement); });
		}

		public static void ShowPlacementContent(string placement) { Debug.Log("FiveRocks: show placement " + placement); }

		public static void TrackEvent(string category, string name, string parameter1, string parameter2, string value1Name, long value1)
		{
			TrackEvent(category, name, parameter1, parameter2, value1Name, value1, null, 0, null, 0);
		}

		public static void TrackEvent(string category, string name, string parameter1, string parameter2,
			string value1Name, long value1, string value2Name, long value2, string value3Name, long value3)
		{
			Debug.Log("FiveRocks: event " + category + "/" + name + " " + parameter1 + " " + parameter2 + " "
				+ value1Name + "=" + value1 + " " + value2Name + "=" + value2 + " " + value3Name + "=" + value3);
		}

		public static void TrackPurchase(string productId, string currencyCode, double price, string campaignId)
		{
			Debug.Log("FiveRocks: purchase " + productId + " " + price + " " + currencyCode + " " + campaignId);
		}

		public static void SetUserId(string userId) { Debug.Log("FiveRocks: user id " + userId); }

		public static void SetUserLevel(int level) { Debug.Log("FiveRocks: user level " + level); }

		public static void SetUserFriendCount(int friendCount) { Debug.Log("FiveRocks: friend count " + friendCount); }

		public static void SetUserCohortVariable(int index, string value) { Debug.Log("FiveRocks: cohort " + index + " = " + value); }
	}
}
