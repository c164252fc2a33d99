// Stand-in for the iOS StoreKit plug-in (StoreKitBinding calls, StoreKitManager events): nothing is paid, so
// a purchase answers cancelled unless a test sets TestPurchaseSucceeds; then the transaction awaits
// confirmation, and succeeds too when autoConfirmTransactions is set. Events come on the engine loop's next Update.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class StoreKitProduct
{
	public string productIdentifier;
}

public class StoreKitTransaction
{
	public string productIdentifier;
	public string transactionIdentifier;
	public string base64EncodedTransactionReceipt;

	public override string ToString() { return "StoreKitTransaction(" + productIdentifier + ", " + transactionIdentifier + ")"; }
}

public static class StoreKitBinding
{
	// Only a test sets this: purchaseProduct then answers paid.
	public static bool TestPurchaseSucceeds;

	public static void purchaseProduct(string productIdentifier, int quantity) { StoreKitManager.Purchase(productIdentifier, quantity); }
}

public static class StoreKitManager
{
	public static bool autoConfirmTransactions = true;

	public static event Action<List<StoreKitProduct>> productListReceivedEvent;
	public static event Action<string> productListRequestFailedEvent;
	public static event Action<StoreKitTransaction> productPurchaseAwaitingConfirmationEvent;
	public static event Action<StoreKitTransaction> purchaseSuccessfulEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<string> purchaseCancelledEvent;
	public static event Action<string> restoreTransactionsFailedEvent;
	public static event Action restoreTransactionsFinishedEvent;

	internal static void Purchase(string productIdentifier, int quantity)
	{
		Debug.Log("StoreKit: purchase " + quantity + " x " + productIdentifier + (StoreKitBinding.TestPurchaseSucceeds ? ": paid" : ": not paid"));
		if (!StoreKitBinding.TestPurchaseSucceeds)
		{
			PluginCallbacks.Post(() => { if (purchaseCancelledEvent != null) purchaseCancelledEvent("Payment cancelled: nothing is paid in this stand-in"); });
			return;
		}
		var transaction = new StoreKitTransaction { productIdentifier = productIdentifier, transactionIdentifier = Guid.NewGuid().ToString("N") };
		transaction.base64EncodedTransactionReceipt = Convert.ToBase64String(Encoding.UTF8.GetBytes(productIdentifier + ":" + transaction.transactionIdentifier));
		bool confirm = autoConfirmTransactions;
		PluginCallbacks.Post(() =>
		{
			if (productPurchaseAwaitingConfirmationEvent != null) productPurchaseAwaitingConfirmationEvent(transaction);
			if (confirm && purchaseSuccessfulEvent != null) purchaseSuccessfulEvent(transaction);
		});
	}
}
