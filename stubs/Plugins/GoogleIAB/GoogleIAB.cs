// Stand-in for the Google Play in-app billing plug-in (GoogleIAB calls, GoogleIABManager events): billing is
// there but nothing is paid, so a purchase answers "User canceled" unless a test sets TestPurchaseSucceeds.
// An inventory query answers the ids asked for; events come on the engine loop's next Update.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class GooglePurchase
{
	public string productId;
	public string developerPayload;
	public string originalJson;
	public string signature;
}

public class GoogleSkuInfo
{
	public string productId;
}

public static class GoogleIAB
{
	// Only a test sets this: purchaseProduct then answers paid.
	public static bool TestPurchaseSucceeds;

	/// <summary>
	/// publicKey is ignored, and purchases carry an empty signature; the plug-in uses this key to
	/// check the signatures Google Play puts on purchases.
	/// </summary>
	public static void init(string publicKey) { GoogleIABManager.Init(); }

	public static void enableLogging(bool shouldEnable) { GoogleIABManager.logging = shouldEnable; }

	/// <summary>
	/// Every id asked for comes back as a product with only its id filled, even ids that don't
	/// exist; Google Play lists only known products, with their price and title.
	/// </summary>
	public static void queryInventory(string[] skus) { GoogleIABManager.QueryInventory(skus); }

	public static void purchaseProduct(string sku, string developerPayload) { GoogleIABManager.Purchase(sku, developerPayload); }

	public static void consumeProduct(string sku) { GoogleIABManager.Consume(sku); }

	public static void unbindService() { GoogleIABManager.Log("unbind service"); }
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static bool logging;
	static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

	internal static void Log(string message)
	{
		if (logging) Debug.Log("GoogleIAB: " + message);
	}

	internal static void Init()
	{
		Log("init");
		PluginCallbacks.Post(() => { if (billingSupportedEvent != null) billingSupportedEvent(); });
	}

	internal static void QueryInventory(string[] skus)
	{
		var purchases = owned.FindAll(p => Array.IndexOf(skus, p.productId) >= 0);
		var infos = new List<GoogleSkuInfo>();
		foreach (string sku in skus) infos.Add(new GoogleSkuInfo { productId = sku });
		Log("query inventory: " + string.Join(", ", skus));
		PluginCallbacks.Post(() => { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, infos); });
	}

	internal static void Purchase(string sku, string developerPayload)
	{
		Log("purchase " + sku + (GoogleIAB.TestPurchaseSucceeds ? ": paid" : ": not paid"));
		if (!GoogleIAB.TestPurchaseSucceeds)
		{
			PluginCallbacks.Post(() => { if (purchaseFailedEvent != null) purchaseFailedEvent("User canceled: nothing is paid in this stand-in"); });
			return;
		}
		var purchase = new GooglePurchase { productId = sku, developerPayload = developerPayload, signature = string.Empty };
		purchase.originalJson = JsonSerializer.Serialize(new Dictionary<string, string> { { "orderId", Guid.NewGuid().ToString("N") }, { "productId", sku }, { "developerPayload", developerPayload } });
		owned.Add(purchase);
		PluginCallbacks.Post(() => { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); });
	}

	internal static void Consume(string sku)
	{
		GooglePurchase purchase = owned.Find(p => p.productId == sku);
		Log("consume " + sku + (purchase == null ? ": not owned" : string.Empty));
		if (purchase == null)
		{
			PluginCallbacks.Post(() => { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent("Item not owned: " + sku); });
			return;
		}
		owned.Remove(purchase);
		PluginCallbacks.Post(() => { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); });
	}
}
