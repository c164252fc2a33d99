/*
 * Runs the in-game purchase of stone products through the game server's shop stone create, process
 * and delete calls. It keeps a local purchase history in an AESCrypt-backed PurchaseDataManager,
 * so an interrupted purchase can be resumed or cleaned up later. One purchase is pending at a
 * time: Purchase fills _userId, _purchaseProductId and _onPurchaseHandler, ContinuePurchase opens
 * a server transaction and starts the Android store purchase through IABManager, and
 * OnPurchaseComplete clears that state and calls the handler. The iOS side reacts to
 * StoreKitManager events subscribed in Initialize and moves each UserPurchaseData through
 * CreateTransaction, CreateReceiptData and CleanUp, saving each state before the next server or
 * store call. A separate CRA-based flow (StartAndroidPurchase, RecoveryPurchase) checks the
 * logged-in account, buys, and retries unconsumed purchases one by one, with retry popups and
 * re-login.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

namespace SG2
{
    /// <summary>
    /// The component hosts the coroutine started by ProcessUnresolved, and its OnDestroy detaches
    /// the static StoreKitManager handlers that Initialize attached.
    /// </summary>
    public class PurchaseManager : MonoBehaviourBase
    {
        /// <summary>
        /// IsCraftUnauthorizedStatusCode reads both 400 and 401 from CRA calls as a lost login,
        /// which sends the CRA flows into LoginWithSameAccount instead of straight to the failure
        /// popup.
        /// </summary>
        protected const int HTTP_STATUS_CODE_BAD_REQUEST    = 400;
        protected const int HTTP_STATUS_CODE_UNAUTHORIZED   = 401;
        /// <summary>
        /// StartAndroidPurchase compares CRA.Controller.StartPurchase errors with this code and
        /// sends a match to onCancel, while any other error code goes to RecoveryPurchase.
        /// </summary>
        public const int PURCHASE_CANCEL_BY_USER            = 8002;
        
        /// <summary>
        /// This is the local purchase history. It stays null until Initialize or InitializeAndroid
        /// runs, and the purchase, cleanup and recovery entry points test it before they use it.
        /// </summary>
        protected PurchaseDataManager _database;
        /// <summary>
        /// RequestProductData sets this flag and either product-list event clears it. While it is
        /// true, ShouldRequestProducts refuses to allow another request.
        /// </summary>
        protected bool _requestingProductData;
        /// <summary>
        /// Holds the product ids from the last StoreKit product list. They are sorted with the same
        /// case-insensitive comparer as CreateProductIdentifierList, so ShouldRequestProducts can
        /// compare the two lists directly.
        /// </summary>
        protected List<string> _receivedProductIds;
        /// <summary>
        /// The user of the pending purchase. Purchase sets it and OnPurchaseComplete clears it.
        /// ContinuePurchase and IsUserPurchaseReady both need it to be non-empty.
        /// </summary>
        protected string _userId;
        /// <summary>
        /// A non-null value means a purchase is pending. Purchase and CleanUpPurchase refuse to
        /// start while it is set, and OnPurchaseComplete clears it before invoking it.
        /// </summary>
        protected OnPurchaseHandler _onPurchaseHandler;
        /// <summary>
        /// The product of the pending purchase. The Android store purchase, the inventory lookup
        /// and Consume all read this field rather than the product id held in AndroidPurchaseData.
        /// </summary>
        protected string _purchaseProductId;
        /// <summary>
        /// True while RecoverPurchase drives the purchase. Only ShopStoneCreateTransaction reads
        /// it, to delete a fresh transaction instead of starting a StoreKit purchase.
        /// OnPurchaseComplete resets it.
        /// </summary>
        protected bool _recoverPurchase;
        
        /// <summary>
        /// The internal completion signal that is passed down the server call chain.
        /// OnPurchaseComplete is the usual target, and the leftover Android path uses
        /// OnOldTransactionDeleteComplete.
        /// </summary>
        protected delegate void OnPurchaseCompleteDelegate(bool success, bool cancelled, string error);
        /// <summary>
        /// The public result. It carries the product id, whether the stones were granted, whether
        /// the flow ended as a cancel, and an error code that is null, empty, or a string such as
        /// save_error or receipt_invalid.
        /// </summary>
        public delegate void OnPurchaseHandler(string productIdentifier, bool success, bool cancelled, string error);

        /// <summary>
        /// Holds the server transaction and the store result of the current Android purchase. It is
        /// created when the create call succeeds, completed by OnSucceededPurchaseForAndroid, and
        /// set to null by OnPurchaseComplete.
        /// </summary>
        protected AndroidPurchaseData _androidPurchaseData;
        // Google Play側でずっと保持してるデータなので、各種エンドポイントでnon_granted_itemに引っかかった消費を試すデータもプロパティとして持たせておく
        protected AndroidPurchaseData _oldPurchaseData;

        public static void TODO()
        {
            Dbg.Error("Not supported Android.");
        }
        
        public PurchaseDataManager DataBase
        {
            get {
                return this._database;
            }
        }
        
        /// <summary>
        /// This property is a constant true, so the CanMakePayments test in Purchase never rejects
        /// a purchase.
        /// </summary>
        public bool CanMakePayments
        {
            get {
                return true;
            }
        }

        /// <summary>
        /// iOS setup. It replaces any existing PurchaseDataManager with a new one over
        /// storageCrypt, resets the product-list state and subscribes to StoreKitManager events. It
        /// returns true in every case.
        /// </summary>
        public bool Initialize(AESCrypt storageCrypt)
        {
            Dbg.Warning("PurchaseManager(iOS): Initialize");
            
            this._database = new PurchaseDataManager(storageCrypt);
            this._requestingProductData = false;
            this._receivedProductIds = null;

            // The handlers are detached before they are attached so that a second Initialize does
            // not add each handler twice. Removing a C# event handler that isn't attached does
            // nothing.
            this.DisableEvents();
            
            // NOTE: iOSプラグインの自動処理のキューに積んでるとおかしな動きになるので自動処理をやめ、明示的に自動処理をかけるようにした.
            StoreKitManager.autoConfirmTransactions = false;
	        // Each StoreKit outcome is routed to a handler here. The success, failure and cancel
	        // handlers read the pending fields set by Purchase. If an event arrives with nothing
	        // pending, they end in OnPurchaseComplete, which has no callback to call.
	        StoreKitManager.productListReceivedEvent += this.OnProductListReceived;
	        StoreKitManager.productListRequestFailedEvent += this.OnProductListRequestFailed;
	        StoreKitManager.productPurchaseAwaitingConfirmationEvent += this.OnProductPurchaseAwaitingConfirmation;
	        StoreKitManager.purchaseSuccessfulEvent += this.OnPurchaseSuccessful;
	        StoreKitManager.purchaseFailedEvent += this.OnPurchaseFailed;
	        StoreKitManager.purchaseCancelledEvent += this.OnPurchaseCancelled; 
	        StoreKitManager.restoreTransactionsFailedEvent += this.OnRestoreTransactionsFailed;
	        StoreKitManager.restoreTransactionsFinishedEvent += this.OnRestoreTransactionsFinished;
		
            return true;
        }

        /// <summary>
        /// Android setup. It resets the store and product-list state the same way Initialize does,
        /// but subscribes to no StoreKit events. The Android store handlers are set on IABManager
        /// for each purchase instead.
        /// </summary>
        public void InitializeAndroid(AESCrypt storageCrypt)
        {
            Dbg.Warning("PurchaseManager(Android): Initialize");
            
            this._database = new PurchaseDataManager(storageCrypt);
            this._requestingProductData = false;
            this._receivedProductIds = null;
        }
        
        /// <summary>
        /// Unity calls this when the component is destroyed. Detaching from the static
        /// StoreKitManager events stops them from keeping and calling this destroyed instance.
        /// </summary>
        protected void OnDestroy()
        {
            Dbg.Warning("PurchaseManager: OnDestroy");
            
            this.DisableEvents();
        }
        
        /// <summary>
        /// Removes each handler that Initialize attaches. This list must stay in step with the
        /// subscriptions in Initialize.
        /// </summary>
        protected void DisableEvents()
        {
	        StoreKitManager.productListReceivedEvent -= this.OnProductListReceived;
	        StoreKitManager.productListRequestFailedEvent -= this.OnProductListRequestFailed;
	        StoreKitManager.productPurchaseAwaitingConfirmationEvent -= this.OnProductPurchaseAwaitingConfirmation;
	        StoreKitManager.purchaseSuccessfulEvent -= this.OnPurchaseSuccessful;
	        StoreKitManager.purchaseFailedEvent -= this.OnPurchaseFailed;
	        StoreKitManager.purchaseCancelledEvent -= this.OnPurchaseCancelled; 
	        StoreKitManager.restoreTransactionsFailedEvent -= this.OnRestoreTransactionsFailed;
	        StoreKitManager.restoreTransactionsFinishedEvent -= this.OnRestoreTransactionsFinished;
        }
        
        // MEMO: 販売可能な商品IDの一覧を作成する関数
        protected List<string> CreateProductIdentifierList()
        {
            Dbg.Warning("PurchaseManager: CreateProductIdentifierList");
            
            // Returns null, rather than an empty list, when the store, master data or user data
            // isn't loaded yet. Callers of RequestProducts get that null as it is.
            if (this._database == null || SG2Instance.Master == null || SG2Instance.Master.Data == null || SG2Instance.User == null || SG2Instance.User.Data == null) {
                Dbg.Error("PurchaseManager: CreateProductIdentifierList (could not initialize)");
                return null;
            }
            
            List<string> productIds = new List<string>();
            
            IMasterShopStoneDataMap stonePurchases = SG2Instance.Master.Data.stones;
            // Only products whose platforms map has key 2 are listed, and under that key they need
            // a price entry for the literal currency key "JPY".
            uint platformKey = 2;
            string country = "JPY";
            // Example: stones A, b and c, where c has no key 2 entry, give [A, b]. When no product
            // matches, the result is an empty list, not null.
            foreach (string productId in stonePurchases.Keys) {
                if (stonePurchases[productId].platforms == null || !stonePurchases[productId].platforms.ContainsKey(platformKey)) {
                    continue;
                }
                IMasterShopCurrencyPriceDataMap platformPurchase = stonePurchases[productId].platforms[platformKey];
                if (platformPurchase == null || !platformPurchase.ContainsKey(country)) {
                    continue;
                }
                
                productIds.Add(productId);
            }
            
            // The list is sorted with the comparer used for _receivedProductIds, so both lists
            // reach ShouldRequestProducts in the same order.
            productIds.Sort(StringComparer.InvariantCultureIgnoreCase);
            
            return productIds;
        }
        
        // MEMO: Store Kit(?)で取得してる値と、新規・更新が必要な値を比較して要求する必要があるか確認する関数
        protected bool ShouldRequestProducts(List<string> productIds)
        {
            // A request already in flight blocks a new one until a product-list event clears the
            // flag.
            if (this._requestingProductData) {
                Dbg.Warning("PurchaseManager: CanRequestProducts (RequestProducts in progress)");
                return false;
            }
            
            // A null or empty id list never triggers a request.
            if (productIds == null || productIds.Count == 0) {
                Dbg.Warning("PurchaseManager: CanRequestProducts (no products specified)");
                return false;
            }
            
            // Lists of different lengths are known to differ without a full comparison. Lists of
            // equal length go to CollectionUtils.ListsAreEqual with the case-insensitive comparer,
            // and a match means there is nothing new to ask for.
            if (this._receivedProductIds != null && this._receivedProductIds.Count == productIds.Count) {
                if (CollectionUtils.ListsAreEqual(this._receivedProductIds, productIds, StringComparer.InvariantCultureIgnoreCase)) {
                    Dbg.Warning("PurchaseManager: CanRequestProducts (same product ids)");
                    return false;
                }
            }
            
            return true;
        }
        
        /// <summary>
        /// Returns CreateProductIdentifierList's result unchanged, null included when the data
        /// isn't loaded.
        /// </summary>
        public List<string> RequestProducts(bool nullOnIgnore = false)
        {
            Dbg.Warning("PurchaseManager: RequestProducts");
            
            List<string> productIds = this.CreateProductIdentifierList();
            
            return productIds;
        }
        
        protected void RequestProductData(List<string> productIds)
        {
            Dbg.Warning("PurchaseManager: RequestProductData");
            
            this._requestingProductData = true;
        }
        
        // MEMO: 消費型アイテム(イベントガチャチケット、スタミナチョコなど)購入時のゲーム内処理
        public bool Purchase(string userId, string productId, OnPurchaseHandler callback)
        {
            Dbg.Warning("PurchaseManager: Purchase userId:" + userId + " procudtId:" + productId);
            
            // Returns false and calls no callback when the store isn't initialized, another
            // purchase is pending, or productId is empty. userId isn't checked here, but
            // ContinuePurchase needs it to be non-empty before it does anything.
            if (this._database == null || this._onPurchaseHandler != null || !this.CanMakePayments || string.IsNullOrEmpty(productId)) {
                return false;
            }
            
            // The pending fields are set before ContinuePurchase because it, and every later
            // handler in the flow, reads them instead of taking parameters.
            this._userId = userId;
            this._onPurchaseHandler = callback;
            this._purchaseProductId = productId;
            
            this.ContinuePurchase();
            
            // True only means the flow has started. The outcome arrives later through callback, by
            // way of OnPurchaseComplete.
            return true;
        }
        
        // MEMO: 購入処理を続行する関数
        protected void ContinuePurchase()
        {
            // Does nothing unless a purchase is pending with user, handler and product all set.
            // This lets the product-list events and the expired-transaction paths call it without
            // checking first.
            if (string.IsNullOrEmpty(this._userId) || this._onPurchaseHandler == null || string.IsNullOrEmpty(this._purchaseProductId)) {
                return;
            }

            Dbg.Warning("PurchaseManager: purchaseProduct");
            
            // Each call opens a new server transaction for _purchaseProductId. OnPurchaseComplete
            // is the end point, so its result reaches the handler that Purchase stored.
            this.ShopStoneCreateTransactionForAndroid(_purchaseProductId, new OnPurchaseCompleteDelegate(this.OnPurchaseComplete));
        }
        
        // MEMO: クリーンアップの購入数を取得する関数
        public int CleanUpPurchaseCount(string userId)
        {
            // Returns 0 when the store or its data isn't loaded. Otherwise it returns the count
            // that PurchaseHistoryData reports for this user's cleanup entries.
            if (this._database == null || this._database.Data == null) {
                return 0;
            }
            return this._database.Data.GetCleanUpUserPurchaseCount(userId);
        }
        
        // MEMO: クリーンアップの購入処理を行う関数
        public void CleanUpPurchase(string userId, OnPurchaseHandler callback)
        {
            // Refuses while a purchase is pending and reports (null, false, false, null) at once.
            // It never sets _onPurchaseHandler itself, so callback is called directly rather than
            // through OnPurchaseComplete.
            if (this._database == null || this._onPurchaseHandler != null) {
                callback(null, false, false, null);
                return;
            }
            
            // The entry chosen by GetCleanUpUserPurchase is closed on the server and dropped
            // locally. On success the callback gets that entry's productId with success set to
            // true.
            UserPurchaseData userPurchase = this._database.Data.GetCleanUpUserPurchase(userId);
            this.RemoveTransactionAndUserPurchase(userPurchase, 
                () => { // onSuccess
                    callback(userPurchase.productId, true, false, null);
                }, 
                () => { // onFail
                    // When the server delete fails, the entry stays in the history and is
                    // reordered in the user's list. The reorder save then decides between a plain
                    // failure and save_error.
                    this.UpdatePurchaseHistoryData(userPurchase, 
                        (PurchaseHistoryData curData) => { 
                            UserPurchaseDataList userPurchases = curData.userPurchases[userId];
                            // Remove returns false when the entry is no longer in the list, and in
                            // that case nothing is reinserted.
                            if (userPurchases.Remove(userPurchase)) {
                                userPurchases.Insert(0, userPurchase); // 先頭に積み直す (次回のクリーンアップは後回し)
                            }
                        }, 
                        () => { // onSuccess
                            callback(userPurchase.productId, false, false, null);
                        },
                        () => { // onSaveError
                            callback(userPurchase.productId, false, false, "save_error");
                        }
                    );
                }, 
                () => { // onSaveError
                    callback(userPurchase.productId, false, false, "save_error");
                }
            );
        }

        // MEMO: リカバリー用の購入データを作成し、その数を返す関数
        public int CreateRecoverUserPurchaseData(string userId)
        {
            Dbg.Warning("PurchaseManager:CreateRecoverUserPurchaseData Start");

            // An empty userId returns 0 without touching the store.
            if (string.IsNullOrEmpty(userId))
            {
                Dbg.Error("PurchaseManager:CreateRecoverUserPurchaseData userId error");
                return 0;
            }

            // With no stored receipts there is nothing to recover, so the method returns 0.
            // Recovery entries from an earlier call are left in place on this path.
            if (this._database == null || this._database.Data == null || this._database.Data.purchases == null || this._database.Data.purchases.Count == 0) 
            {
                Dbg.Warning("PurchaseManager:CreateRecoverUserPurchaseData skip");
                return 0;
            }

            // The count is incremented inside the update callback and returned after the call. It
            // matches the entries added only if the store has run that callback by the time
            // UpdatePurchaseHistoryData returns. It also counts entries when the later save fails.
            int createCount = 0;

            // The process callback returns true on every path through it.
            this._database.UpdatePurchaseHistoryData(userId, (curData) =>
            {
                Dbg.Warning("PurchaseManager:CreateRecoverUserPurchaseData onProcess");

                //サーバに処理が登録されていないUserPurchaseDataを削除
                if(curData.userPurchases != null && curData.userPurchases.ContainsKey(userId))
                {
                    UserPurchaseDataList userPurchases = curData.userPurchases[userId];
                    if(userPurchases != null)
                    {
                        // Entries left by an earlier run (null or RecoverCreateTransaction) are removed first.
                        // Repeated calls therefore rebuild the recovery list instead of piling up
                        // duplicates.
                        userPurchases.RemoveAll((item) =>
                        {
                            return 
                                item == null ||
                                item.state == (uint)UserPurchaseData.State.RecoverCreateTransaction;
                        });
                    }
                }
                PurchaseDataList purchases = curData.purchases;
                // With no receipt list, the callback stops after the cleanup of old recovery
                // entries and still returns true.
                if (purchases == null)
                {
                    return true;
                }
                
                // MEMO: 決済完了近くまで進んでるデータ(クリーンアップ用データ)から、リカバリー用のデータを作成
                foreach (PurchaseData purchase in purchases)
                {
                    // Entries without a receipt or product id are skipped but are left in
                    // purchases.
                    if (purchase == null || string.IsNullOrEmpty(purchase.transactionReceipt) || string.IsNullOrEmpty(purchase.productIdentifier))
                    {
                        Dbg.Warning("PurchaseManager:CreateRecoverUserPurchaseData inValid purchaseData");
                        continue;
                    }

                    Dbg.Warning("PurchaseManager:CreateRecoverUserPurchaseData productId:" + purchase.productIdentifier);
                    Dbg.Warning("PurchaseManager:CreateRecoverUserPurchaseData transactionReceipt --");
                    Dbg.Warning(purchase.transactionReceipt);
                    Dbg.Warning("--------------");

                    // Only userId, productId and state are filled in here. Transaction and credit
                    // ids are written when ShopStoneCreateTransaction saves a create response for
                    // the entry.
                    UserPurchaseData newUserPurchase = new UserPurchaseData();
                    newUserPurchase.userId = userId;
                    newUserPurchase.productId = purchase.productIdentifier;
                    // New recovery entries start in RecoverCreateTransaction, the same state the cleanup at 279
                    // removes on the next call.
                    newUserPurchase.state = (uint)UserPurchaseData.State.RecoverCreateTransaction;
                    curData.AddUserPurchase(userId, newUserPurchase);
                    createCount++;
                }
                return true;
            },
            () => // onSuccess
            {
                Dbg.Warning("PurchaseManager:CreateRecoverUserPurchaseData onSuccess");
            },
            () => // onProcessError
            {
                Dbg.Warning("PurchaseManager:CreateRecoverUserPurchaseData onProcessError");
            },
            () => // onSaveError
            {
                Dbg.Warning("PurchaseManager:CreateRecoverUserPurchaseData onSaveError");
            });

            Dbg.Warning("PurchaseManager:CreateRecoverUserPurchaseData createCount:" + createCount);
            return createCount;
        }
        
        // MEMO: リカバリーの購入数を取得する関数
        public int GetRecoverPurchaseCount(string userId)
        {
            // Returns 0 when the store or its data isn't loaded. Otherwise it returns the count
            // that PurchaseHistoryData gives for this user's entries.
            if (this._database == null || this._database.Data == null) {
                return 0;
            }
            return this._database.Data.GetUserPurchaseCount(userId);
        }
        
        // MEMO: リカバリーの購入処理を行う関数
        public bool RecoverPurchase(string userId, OnPurchaseHandler callback)
        {
            Dbg.Warning("PurchaseManager: RecoverPurchase");
            
            // Only the store is checked here. GetUserPurchase picks the entry to retry, and that
            // entry's productId is handed to Purchase.
            if (this._database == null) {
                return false;
            }
            
            UserPurchaseData userPurchase = this._database.Data.GetUserPurchase(userId);
            
            // The flag is set before Purchase so that ShopStoneCreateTransaction can see it. It is
            // cleared below if Purchase refuses, and on the normal path OnPurchaseComplete clears
            // it.
            this._recoverPurchase = true;
            // Wraps callback. A failed retry reorders the entry in the user's list before it
            // reports, while a success goes straight through. The wrapper becomes the pending
            // handler, so OnPurchaseComplete is what calls it.
            OnPurchaseHandler purchaseCallback = delegate(string productIdentifier, bool success, bool cancelled, string error) {
                if (!success)
                {
                    Dbg.Warning("PurchaseManager: RecoverPurchase success==false");
                    // The original success, cancelled and error values are passed on once the
                    // reorder is saved. If that save fails, the caller sees save_error instead.
                    UpdatePurchaseHistoryData(userPurchase,
                        (PurchaseHistoryData curData) => { 
                            UserPurchaseDataList userPurchases = curData.userPurchases[userId];
                            // Nothing is reinserted when the entry has already left the list, for
                            // example after a successful server delete removed it.
                            if (userPurchases.Remove(userPurchase)) {
                                Dbg.Warning("PurchaseManager: RecoverPurchase move head userPurchase");
                                userPurchases.Insert(0, userPurchase); // 先頭に積み直す (次回のリカバリーは後回し)
                            }
                        },
                        () => { // onSuccess
                            callback(productIdentifier, success, cancelled, error);
                        },
                        () => { // onSaveError
                            callback(productIdentifier, false, false, "save_error");
                        }
                    );
                    return;
                }

                Dbg.Warning("PurchaseManager: RecoverPurchase success");
                callback(productIdentifier, success, cancelled, error);
            };                   
            
            // Purchase refuses when another purchase is pending or the product id is empty. The
            // flag is reset then so it doesn't carry over into the next purchase.
            if (!this.Purchase(userId, userPurchase.productId, purchaseCallback)) {
                this._recoverPurchase = false;
                return false;
            }
            
            return true;
        }
        
        // MEMO: 商品リストを受信した際の処理
        private void OnProductListReceived(List<StoreKitProduct> products)
        {
            Dbg.Warning("PurchaseManager: OnProductListReceived " + products.Count);
            
            // Replaces the known ids with the ones StoreKit returned, sorted case-insensitively,
            // and then clears the in-flight flag.
            this._receivedProductIds = new List<string>(products.Count);
            foreach (StoreKitProduct product in products) {
                this._receivedProductIds.Add(product.productIdentifier);
            }
            this._receivedProductIds.Sort(StringComparer.InvariantCultureIgnoreCase);
            
            this._requestingProductData = false;
            // With a purchase pending, ContinuePurchase starts its server transaction. With
            // nothing pending, it returns at once.
            this.ContinuePurchase();
        }
        
        // MEMO: 商品リストの取得に失敗した際の処理
        private void OnProductListRequestFailed(string error)
        {
            Dbg.Warning("PurchaseManager: OnProductListRequestFailed " + error);
            
            // A failed list request still clears the flag and still lets a pending purchase go on,
            // so one failure doesn't block later requests.
            this._requestingProductData = false;
            this.ContinuePurchase();
        }
        
        // MEMO: 購入が確認待ちになった際の処理
        private void OnProductPurchaseAwaitingConfirmation(StoreKitTransaction transaction)
        {
            Dbg.Warning("PurchaseManager: OnProductPurchaseAwaitingConfirmation " + transaction);
            
            Dbg.Warning("---- base64EncodedTransactionReceipt ----");
            Dbg.Warning(transaction.base64EncodedTransactionReceipt);
            Dbg.Warning("-----------------------------------------");
            
            // Without a store there is nowhere to keep the receipt, so the pending purchase ends
            // with initialization_error.
            if (this._database == null) {
                Dbg.Error("PurchaseManager: OnProductPurchaseAwaitingConfirmation (database not initialized)");
                OnPurchaseComplete(false, false, "initialization_error");
                return;
            }

            bool success = true;
            // The receipt is stored only when no record exists for this transaction and product,
            // so a transaction reported twice leaves a single entry. confirmedAt is the storing
            // time in seconds since the epoch.
            if (this._database.Data == null || !this._database.Data.HasPurchase(transaction.transactionIdentifier, transaction.productIdentifier)) {
                UpdatePurchaseHistoryData(null,
                    (PurchaseHistoryData curData) => {
                        PurchaseData purchase = new PurchaseData();
                        purchase.confirmedAt = TimeUtils.SecondsSinceEpoch();
                        purchase.transactionIdentifier = transaction.transactionIdentifier;
                        purchase.productIdentifier = transaction.productIdentifier;
                        purchase.transactionReceipt = transaction.base64EncodedTransactionReceipt;
                        curData.purchases.Add(purchase);
                    },
                    () => { // onSuccess
                        success = true;
                    }, () => { // onSaveError
                        success = false;
                        OnPurchaseComplete(false, false, "save_error");
                    });
            }                
			
            if (success)
            {
                TODO();
            }
        }

        // MEMO: 購入が確認待ちになった際の処理(現状、この処理は走っていない)
        private void DummyOnProductPurchaseAwaitingConfirmation(StoreKitTransaction transaction)
        {
            Debug.LogError("DummyOnProductPurchaseAwaitingConfirmation start");

            if (this._database.Data == null || !this._database.Data.HasPurchase(transaction.transactionIdentifier, transaction.productIdentifier)) {
                UpdatePurchaseHistoryData(null,
                    (PurchaseHistoryData curData) => {
                        Debug.LogError("DummyOnProductPurchaseAwaitingConfirmation onProcess");
                        PurchaseData purchase = new PurchaseData();
                        purchase.confirmedAt = TimeUtils.SecondsSinceEpoch();
                        purchase.transactionIdentifier = transaction.transactionIdentifier;
                        purchase.productIdentifier = transaction.productIdentifier;
                        purchase.transactionReceipt = transaction.base64EncodedTransactionReceipt;
                        curData.purchases.Add(purchase);
                    },
                    () => {
                        Debug.LogError("DummyOnProductPurchaseAwaitingConfirmation onSuccess");
                        OnPurchaseSuccessful(transaction);
                    }, () => {
                        OnPurchaseComplete(false, false, "save_error");
                    }
                );
            }
            Debug.LogError("DummyOnProductPurchaseAwaitingConfirmation end");
        }
        
        /// <summary>
        /// True only when a purchase is pending (user, product and handler all set) and the history
        /// is loaded. The StoreKit handlers use it to tell a live purchase from a stray event.
        /// </summary>
        private bool IsUserPurchaseReady()
        {
            return (!string.IsNullOrEmpty(this._userId) && !string.IsNullOrEmpty(this._purchaseProductId) && this._onPurchaseHandler != null && this._database != null && this._database.Data != null);
        }

        // MEMO: ショップ画面で購入成功した場合の処理.
        private void OnPurchaseSuccessful(StoreKitTransaction transaction)
        {
            Dbg.Warning("PurchaseManager: OnPurchaseSuccessful " + transaction);
			
            // This runs before the readiness check, so the spent amount is recorded even when the
            // event is skipped afterwards.
            AgeAuthenticationManager.Instance.UpdateUsedMoney (transaction.productIdentifier);

            // With nothing pending, the event ends as skip. OnPurchaseComplete then finds no
            // handler and only clears state.
            if (!this.IsUserPurchaseReady()) {
                Dbg.Warning("PurchaseManager: OnPurchaseSuccessful Skip");
                this.OnPurchaseComplete(false, false, "skip");
                return; // NOTE: リトライ中にキャンセルしてしまった場合、このルートがあるらしく... その時はApp再起動時にやる
            }
            
            // The entry is found by user, and the stored receipt by that entry's product. If
            // either one is missing, the purchase ends as not_found.
            UserPurchaseData userPurchase = this._database.Data.GetUserPurchase(this._userId);
            if (userPurchase == null) {
                Dbg.Error("PurchaseManager: OnPurchaseSuccessful UserPurchaseData is null");
                this.OnPurchaseComplete(false, false, "not_found");
                return;
            }
            
            PurchaseData purchase = this._database.Data.GetPurchase(userPurchase.productId);
            if (purchase == null) {
                Dbg.Error("PurchaseManager: OnPurchaseSuccessful PurchaseData is null");
                this.OnPurchaseComplete(false, false, "not_found");
                return;
            }
            
            // When the state is not CreateTransaction, this returns without any completion
            // callback. The pending handler stays set.
            if ((UserPurchaseData.State)userPurchase.state != UserPurchaseData.State.CreateTransaction) {
                Dbg.Warning("PurchaseManager: OnPurchaseSuccessful state error state=" + userPurchase.state);
                return;
            }
            
            // CreateReceiptData and the moved receipt are saved before ShopStoneProcess runs, so
            // after a restart the entry already holds its receipt.
            this.UpdatePurchaseHistoryData(
                userPurchase,
                (PurchaseHistoryData curData) => { 
                    userPurchase.state = (uint)UserPurchaseData.State.CreateReceiptData;
                    
                    userPurchase.purchaseData = curData.GetAndRemovePurchase(userPurchase.productId); // NOTE: purchasesからuserPurshaseに移動させる.
                },
                () => { // onSuccess
                    // ShopStoneProcess gets OnPurchaseComplete as its end point, so its results
                    // reach the handler stored by Purchase.
                    this.ShopStoneProcess(userPurchase, this.OnPurchaseComplete);
                    return;
                },
                () => { // onSaveError
                    this.OnPurchaseComplete(false, false, "save_error");
                }
            );
        }

        // MEMO: ショップ画面で購入成功した場合の処理.
        private void OnPurchaseSuccessfulForAndroid()
        {
            Debug.Log("OnPurchaseSuccessfulForAndroid");
            // Sends the receipt and signature held in _androidPurchaseData to the process call.
            // Passing false marks this as the current purchase rather than a leftover found in the
            // inventory.
            this.ShopStoneProcessForAndroid(this._androidPurchaseData, this.OnPurchaseComplete, false);
            
        }
        
        // MEMO: ショップ画面で購入失敗した場合の処理
        private void OnPurchaseFailed(string error)
        {
            Dbg.Error("PurchaseManager: OnPurchaseFailed " + error);
            
            // With nothing pending, the purchase ends with the store's error text and no local
            // entry is touched.
            if (!this.IsUserPurchaseReady()) {
                Dbg.Warning("PurchaseManager: OnPurchaseFailed Skip");
                this.OnPurchaseComplete(false, false, error);
                return; // NOTE: リトライ中にキャンセルしてしまった場合、このルートがあるらしく... その時はApp再起動時にやる
            }
            
            UserPurchaseData userPurchase = this._database.Data.GetUserPurchase(this._userId);
            if (userPurchase == null) {
                this.OnPurchaseComplete(false, false, error);
                return;
            }
            
            // As in OnPurchaseSuccessful, a state other than CreateTransaction returns without
            // completing.
            if ((UserPurchaseData.State)userPurchase.state != UserPurchaseData.State.CreateTransaction) {
                Dbg.Warning("PurchaseManager: OnPurchaseFailed state error state=" + userPurchase.state);
                return;
            }
            
            // One action serves all three outcomes of the removal, so the caller always sees the
            // store's error, even when the save fails.
            Action onCompleteError = delegate {
                this.OnPurchaseComplete(false, false, error);
            };
            
            // The server transaction opened before the store purchase is deleted and the local
            // entry is dropped, because no stones were bought.
            this.RemoveTransactionAndUserPurchase(userPurchase, onCompleteError, onCompleteError, onCompleteError);
        }
        
        // MEMO: ショップ画面で購入失敗した場合の処理
        private void OnPurchaseFailedForAndroid(string error, bool isCanceled)
        {
            Dbg.Error("PurchaseManager: OnPurchaseFailed " + error);
            
            if(_androidPurchaseData == null)
            {
                this.OnPurchaseComplete(false, false, error);
                return; // NOTE: リトライ中にキャンセルしてしまった場合、このルートがあるらしく... その時はApp再起動時にやる
            }
            
            if (_androidPurchaseData.State != (uint)UserPurchaseData.State.CreateTransaction) {
                Dbg.Warning("PurchaseManager: OnPurchaseFailed state error state=" + _androidPurchaseData.State);
                return;
            }
            
            Action onCompleteError = delegate {
                this.OnPurchaseComplete(false, isCanceled, error);
            };

            RemoveTransactionAndUserPurchaseForAndroid(_androidPurchaseData.TransactionId, onCompleteError, onCompleteError);
        }
        
        // MEMO: 課金中にキャンセルした際の処理
        private void OnPurchaseCancelled(string error)
        {
            Dbg.Error("PurchaseManager: OnPurchaseCancelled " + error);
            
            // The steps match OnPurchaseFailed, but each completion here is flagged as cancelled.
            if (!this.IsUserPurchaseReady()) {
                Dbg.Warning("PurchaseManager: OnPurchaseCancelled Skip");
                this.OnPurchaseComplete(false, true, error);
                return; // NOTE: リトライ中にキャンセルしてしまった場合、このルートがあるらしく... その時はApp再起動時にやる
            }
            
            UserPurchaseData userPurchase = this._database.Data.GetUserPurchase(this._userId);
            if (userPurchase == null) {
                this.OnPurchaseComplete(false, true, error);
                return;
            }
            
            if ((UserPurchaseData.State)userPurchase.state != UserPurchaseData.State.CreateTransaction) {
                Dbg.Warning("PurchaseManager: OnPurchaseCancelled state error state=" + userPurchase.state);
                return;
            }
            
            // Every removal outcome, save error included, reports cancelled with the store's text.
            Action onCompleteError = delegate {
                this.OnPurchaseComplete(false, true, error);
            };
            
            this.RemoveTransactionAndUserPurchase(userPurchase, onCompleteError, onCompleteError, onCompleteError);
        }
        
        // MEMO: 課金中にキャンセルした際の処理
        private void OnPurchaseCancelledForAndroid(string error)
        {
            Dbg.Error("PurchaseManager: OnPurchaseCancelled " + error);
            
            if (_androidPurchaseData == null) {
                this.OnPurchaseComplete(false, true, error);
                return; // NOTE: リトライ中にキャンセルしてしまった場合、このルートがあるらしく... その時はApp再起動時にやる
            }

            if (_androidPurchaseData.State != (uint)UserPurchaseData.State.CreateTransaction) {
                Dbg.Warning("PurchaseManager: OnPurchaseCancelled state error state=" + _androidPurchaseData.State);
                return;
            }
            
            Action onCompleteError = delegate {
                this.OnPurchaseComplete(false, true, error);
            };
            
            this.RemoveTransactionAndUserPurchaseForAndroid(_androidPurchaseData.TransactionId, onCompleteError, onCompleteError);
        }
        
        // MEMO: 課金の復元に失敗した際の処理
        private void OnRestoreTransactionsFailed(string error)
        {
            // The restore events only log, and neither one changes purchase state.
            Dbg.Error("PurchaseManager: OnRestoreTransactionsFailed " + error);            
        }
        
        // MEMO: 課金の復元を終了した際の処理
        private void OnRestoreTransactionsFinished()
        {
            Dbg.Warning("PurchaseManager: OnRestoreTransactionsFinished");            
        }
        
        // MEMO: 購入フローを完了する関数
        private void OnPurchaseComplete(bool success, bool cancelled, string error)
        {
            // The handler and product are read first, and each pending field is cleared before the
            // call. This lets the handler start a new Purchase at once. A second completion with
            // nothing pending calls nothing.
            OnPurchaseHandler callback = this._onPurchaseHandler;
            string productId = this._purchaseProductId;
            
            this._userId = null;
            this._onPurchaseHandler = null;
            this._purchaseProductId = null;
            this._recoverPurchase = false;
            // _androidPurchaseData is cleared here, while _oldPurchaseData keeps its value.
            this._androidPurchaseData = null;
            
            if (callback != null) {
                callback(productId, success, cancelled, error);
            }
        }
        
        // MEMO: ShopStoneCreateAPI(購入処理)を行う関数
        protected void ShopStoneCreateTransaction(UserPurchaseData userPurchase, OnPurchaseCompleteDelegate onComplete)
        {
            Dbg.Warning("ShopStoneCreateTransaction productId:" + userPurchase.productId);
            
            this.ShopStoneCreate(userPurchase.productId, (req, res, error) => {                
                if (error != null) {
                    string errorCode = error.Code;
                    // not_found and master_invalid are both reported as master_update_required.
                    // Any other code passes through unchanged.
                    switch (error.Code) {
                    case "not_found":
                    case "master_invalid":
                        errorCode = "master_update_required";
                        break;
                    }
                    // Any create error removes the local entry, and on the server too if the entry
                    // has a transactionId, before onComplete runs.
                    this.ShopStoneTransactionCreateError(userPurchase, errorCode, onComplete);
                    return false;
                }
                
                PurchaseData purchase = this._database.Data.GetPurchase(userPurchase.productId);
                // If a receipt for this product is already stored locally, the store purchase is
                // skipped and the flow goes straight to processing as CreateReceiptData. Otherwise the
                // state is CreateTransaction and the store purchase is started after the save.
                UserPurchaseData.State nextState = (purchase == null) ? UserPurchaseData.State.CreateTransaction : UserPurchaseData.State.CreateReceiptData;
                
                // The state, transactionId and creditId from the response are saved before the
                // next step, so the server transaction can be found and deleted later.
                this.UpdatePurchaseHistoryData(userPurchase, 
                    (PurchaseHistoryData curData) => { 
                        Dbg.Warning("ShopStoneCreateTransaction: UpdatePurchaseHistoryData onProcess");
                        userPurchase.state = (uint)nextState;
                        userPurchase.transactionId = res.transactionId;
                        userPurchase.creditId = res.creditId;
                        if (nextState == UserPurchaseData.State.CreateReceiptData) {
                            userPurchase.purchaseData = curData.GetAndRemovePurchase(userPurchase.productId); // NOTE: purchasesからuserPurshaseに移動させる.
                        }
                    }, 
                    () => { // onSuccess
                        Dbg.Warning("ShopStoneCreateTransaction: UpdatePurchaseHistoryData onSuccess");
                        // Without a stored receipt the store purchase must still happen. Outside
                        // recovery, one unit of the product is bought, and the StoreKit events
                        // continue the flow from there.
                        if (nextState == UserPurchaseData.State.CreateTransaction) {
                            // During recovery there is no receipt to resubmit, so the fresh
                            // transaction is deleted and the result is receipt_invalid. cancelled
                            // is true only when that server delete went through.
                            if (this._recoverPurchase) {
                                this.RemoveTransactionAndUserPurchase(userPurchase, 
                                    () => { // onSuccess
                                        Dbg.Warning("ShopStoneCreateTransaction: RemoveTransactionAndUserPurchase onSuccess");
                                        onComplete(false, true, "receipt_invalid");
                                    }, 
                                    () => { // onFail
                                        Dbg.Warning("ShopStoneCreateTransaction: RemoveTransactionAndUserPurchase onFail");
                                        onComplete(false, false, "receipt_invalid");
                                    }, 
                                    () => { // onSaveError
                                        Dbg.Warning("ShopStoneCreateTransaction: RemoveTransactionAndUserPurchase onSaveError");
                                        onComplete(false, false, "save_error");
                                    }
                                );
                                return;
                            }
                            
                            // NOTE: 登録したアイテム受け取りへ移行
                            StoreKitBinding.purchaseProduct(userPurchase.productId, 1);
                        }
                        else {
                            // A receipt already moved in from purchases goes straight to the
                            // process call, without buying again.
                            this.ShopStoneProcess(userPurchase, onComplete);
                        }
                    }, 
                    () => { // onSaveError
                        Dbg.Warning("ShopStoneCreateTransaction: UpdatePurchaseHistoryData onSaveError");
                        onComplete(false, false, "save_error");
                    }
                    );
                return false;
            });
        }
        
        // MEMO: ShopStoneCreateAPI(購入処理)を行う関数
        protected void ShopStoneCreateTransactionForAndroid(string productId, OnPurchaseCompleteDelegate onComplete)
        {
            Dbg.Warning("ShopStoneCreateTransaction productId:" + productId);

            this.ShopStoneCreate(productId, (req, res, error) => {
                if (error != null) {
                    UnityEngine.Debug.Log("shop stone create transaction error");
                    string errorCode = error.Code;
                    // Uses the same error mapping as the iOS create. Here no local entry exists,
                    // so nothing is removed before the error is reported.
                    switch (error.Code) {
                    case "not_found":
                    case "master_invalid":
                        errorCode = "master_update_required";
                        break;
                    }
                    this.ShopStoneTransactionCreateErrorForAndroid(productId, errorCode, onComplete);
                    return false;
                }

                // The server's transaction and credit ids are held for this purchase. The store
                // result later replaces TransactionId with the id from the developer payload.
                _androidPurchaseData = new AndroidPurchaseData(res.transactionId, res.creditId);

                // The handlers are set before Purchase so the result of this store call reaches
                // this instance.
                IABManager.Instance.SetPurchaseSucceededEventHandler(OnSucceededPurchaseForAndroid);
                IABManager.Instance.SetPurchaseFailedEventHandler(OnPurchaseFailedEventForAndroid);

                // The pending product is bought with the server transaction id as the second
                // argument. OnSucceededPurchaseForAndroid later reads transactionId and productId
                // from the purchase's developerPayload.
                IABManager.Instance.Purchase(_purchaseProductId, _androidPurchaseData.TransactionId);

                return false;
            });
        }
        
#region IABManagerEventメソッド
        // MEMO: 購入イベント - 成功(IABmanager.Instance.Purchaseメソッドの内部で実行されている)
        protected void OnSucceededPurchaseForAndroid(GooglePurchase resultPurcase)
        {
            DeveloperPayloadData purchaseData = new DeveloperPayloadData();
            // developerPayload is JSON that is read as DeveloperPayloadData. Its transactionId and
            // productId replace the values held from the create call.
            purchaseData = JsonReader.Deserialize<DeveloperPayloadData>(resultPurcase.developerPayload);
            
            _androidPurchaseData.TransactionId = purchaseData.transactionId;
            _androidPurchaseData.Signature = resultPurcase.signature;
            _androidPurchaseData.ProductId = purchaseData.productId;
            // originalJson is later sent as the receipt, and signature as its signature, in the
            // process request.
            _androidPurchaseData.Receipt = resultPurcase.originalJson;

            OnPurchaseSuccessfulForAndroid();
        }

        // MEMO: 購入イベント - 失敗(IABmanager.Instance.Purchaseメソッドの内部で実行されている)
        protected void OnPurchaseFailedEventForAndroid(string error, bool isCanceled)
        {
            // A user cancel ends the purchase with an empty error. Any other failure looks in the
            // inventory for an unconsumed purchase of the same product.
            if (isCanceled) {
                this.OnPurchaseComplete(false, true, string.Empty);
            } else {
                // The handlers are set before QueryInventory so its result reaches
                // OnQueryInventorySucceeded or OnQueryInventoryFailed.
                IABManager.Instance.SetQueryInventorySucceededEventHandler(OnQueryInventorySucceeded);
                IABManager.Instance.SetQueryInventoryFailedEventHandler(OnQueryInventoryFailed);
                IABManager.Instance.QueryInventory(_purchaseProductId);
            }
        }
        
        // MEMO: 旧トランザクションの購入イベント - 失敗
        protected void OnPurchaseFailedForOldTransaction(string error, bool isCanceled)
        {
            // Used for the repeated purchase after a leftover was handled. Either way the pending
            // purchase ends with an empty error, flagged as cancelled only when the user
            // cancelled.
            if (isCanceled) {
                this.OnPurchaseComplete(false, true, string.Empty);
            } else {
                this.OnPurchaseComplete(false, false, string.Empty);
            }
        }
        
        // MEMO: non_grantリトライ - ShopStoneProcessAPI処理を実行する
        protected void ExecuteOldTransactionShopStoneProcessAPI()
        {
            // Sends the leftover purchase to the process call, with true marking it as old. Its
            // result goes to OnOldTransactionDeleteComplete and not to the pending handler.
            this.ShopStoneProcessForAndroid(this._oldPurchaseData, this.OnOldTransactionDeleteComplete, true);
        }
        
        // MEMO: 消費されてないCRAアイテムを確認して、購入イベントを実行するメソッド - 成功
        protected void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos)
        {
            Debug.Log(string.Format("OnQueryInventorySucceeded : purchases count = {0}", purchases.Count));
            
            GooglePurchase purchase = null;
            // Takes the first inventory entry whose productId equals the pending product and
            // ignores other products. If nothing matches, the purchase ends with
            // transaction_not_found.
            for (var i = 0; i < purchases.Count; i++) {
                if (purchases[i].productId == _purchaseProductId) {
                    purchase = purchases[i];
                    break;
                }
            }
            
            if (purchase == null) {
                this.OnPurchaseComplete(false, false, "transaction_not_found");
                return;
            }

            // The leftover's transaction id comes from its own developer payload. Its creditId is
            // empty, so the process request for it carries an empty credit id.
            var itemData = JsonReader.Deserialize<DeveloperPayloadData>(purchase.developerPayload);

            _oldPurchaseData = new AndroidPurchaseData(itemData.transactionId, string.Empty);
            _oldPurchaseData.Signature = purchase.signature;
            _oldPurchaseData.ProductId = itemData.productId; 
            _oldPurchaseData.Receipt = purchase.originalJson;

            // エラーとは言えないので、文字列リソースを改めて作成した
            SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("grant_non_grant_item", null);
            // The leftover is processed only after the user presses OK, and until then the
            // purchase stays pending. The button acts on release, and only while the popup is
            // enabled.
            popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
                if (!isDown && popup.enabled) {
                    popup.Close();
                    ExecuteOldTransactionShopStoneProcessAPI();
                }
            });
            popup.Show();
        }
        
        // MEMO: 消費されてないCRAアイテムを確認して、購入イベントを実行するメソッド - 失敗
        protected void OnQueryInventoryFailed(string error)
        {
            // 魔法文
            if (error.Contains("there are no purchases available to consume")) {
                // An error text that contains the no-purchases phrase ends as
                // transaction_not_found. Any other failure ends with an empty error.
                this.OnPurchaseComplete(false, false, "transaction_not_found");
            } else {
                this.OnPurchaseComplete(false, false, string.Empty);
            }
        }
        
        // MEMO: ShopStoneProcessAPI処理 - onSucceededProcessAPI
        protected void OnOldTransactionDeleteComplete(bool success, bool cancelled, string error)
        {
            // 購入復元(:orderIdの購入確認)
            IABManager.Instance.SetPurchaseSucceededEventHandler(OnSucceededPurchaseForAndroid);
            // The success, cancelled and error arguments aren't read. Whatever happened to the
            // leftover, the pending product is bought again with the current transaction id, and a
            // success runs the normal OnSucceededPurchaseForAndroid path.
            IABManager.Instance.SetPurchaseFailedEventHandler(OnPurchaseFailedForOldTransaction);
            // Needs _androidPurchaseData to still be set. OnPurchaseComplete sets it to null, so
            // this must run before any completion of the pending purchase.
            IABManager.Instance.Purchase(_purchaseProductId, _androidPurchaseData.TransactionId);
        }
#endregion
        
        // MEMO: ShopStoneProcessAPIを行う関数
        protected void ShopStoneProcess(UserPurchaseData userPurchase, OnPurchaseCompleteDelegate onComplete)
        {
            Dbg.Warning(string.Format("ShopStoneProcess productId:{0} transactionId:{1} creditId:{2} provisionId:{3}", userPurchase.productId, userPurchase.transactionId, userPurchase.creditId, userPurchase.provisionId));
            
            string receiptData = null;
            string provisionId = null;
            // Exactly one of the receipt and the provisionId is sent. A saved provisionId wins;
            // otherwise the receipt that was moved into purchaseData is used.
            if (!string.IsNullOrEmpty(userPurchase.provisionId)) {
                receiptData = null;
                provisionId = userPurchase.provisionId;
            }
            else {
                receiptData = userPurchase.purchaseData.transactionReceipt;
                provisionId = null;
            }
            
            ShopStoneProcessRequest req = this.CreateShopProcessRequest(userPurchase.transactionId, userPurchase.creditId, receiptData, provisionId, null);
            this.ShopStoneProcess(req, (req2, res, error) => {                
                // stones_not_confirmed and already_executed aren't treated as failures here, and
                // the flow goes on to the next step as if the call had succeeded.
                if (error != null && error.Code != "stones_not_confirmed" && error.Code != "already_executed") {
                    switch (error.Code) {
                    case "receipt_invalid":
                        // receipt_invalid deletes the transaction and ends as cancelled.
                        // transaction_expired deletes it and returns the receipt to purchases. Any
                        // other code ends with that code and leaves the entry as it was last
                        // saved.
                        this.ShopStoneReceiptInvalidError(userPurchase, onComplete);
                        break;
                    case "transaction_expired":
                        this.ShopStoneTransactionExpiredError(userPurchase, onComplete);
                        break;
                    default:
                        onComplete(false, false, error.Code);
                        break;
                    }
                    return false;
                }
                
                // Only stones_not_confirmed or already_executed can reach this point with a
                // non-null error.
                if (error != null) {
                    // NOTE: ユーザーのステータスのstonesは最新でないので最終取得時間をクリアしてクライアント側で強制的に取得させる.
                    SG2Instance.User.Data.SetValueUpdateTime("stones", 0);
                }
                
                ShopStoneFunc nextFunc = null;
                UserPurchaseData.State nextState;
                // A provisionId in the response means another process step is needed. The state
                // becomes CreateReceiptData, and the next call sends the provisionId in place of the
                // receipt (see the branch at 878). Without a provisionId the state becomes
                // CleanUp and the transaction is deleted.
                if (!string.IsNullOrEmpty(res.provisionId)) {
                    nextState = UserPurchaseData.State.CreateReceiptData;
                    nextFunc = this.ShopStoneProcess;
                }
                else {
                    nextState = UserPurchaseData.State.CleanUp;
                    nextFunc = this.ShopStoneDelete;
                }
                
                // The new state, and for another round the provisionId, are saved before nextFunc
                // runs, so a restart can pick up at the matching step.
                this.UpdatePurchaseHistoryData(userPurchase, 
                    (PurchaseHistoryData curData) => { 
                        Dbg.Warning("ShopStoneProcess: UpdatePurchaseHistoryData onProcess");
                        if (nextState == UserPurchaseData.State.CreateReceiptData) {
                            userPurchase.provisionId = res.provisionId;
                        }
                        userPurchase.state = (uint)nextState;
                    }, 
                    () => { // onSuccess
                        Dbg.Warning("ShopStoneProcess: UpdatePurchaseHistoryData onSuccess");
                        nextFunc(userPurchase, onComplete);
                    }, 
                    () => { // onSaveError
                        Dbg.Warning("ShopStoneProcess: UpdatePurchaseHistoryData onSaveError");
                        onComplete(false, false, "save_error");
                    }
                    );
                return false;
            });
        }
        
        /// <summary>
        /// ShopStoneProcess and ShopStoneDelete share this signature, so either one can be chosen
        /// as the next step.
        /// </summary>
        protected delegate void ShopStoneFunc(UserPurchaseData userPurchaseData, OnPurchaseCompleteDelegate onComplete);
        protected delegate void ShopStoneFuncForAndroid(AndroidPurchaseData userPurchaseData, OnPurchaseCompleteDelegate onComplete);

        
        // MEMO: ShopStoneProcessAPIを行う関数
        protected void ShopStoneProcessForAndroid(AndroidPurchaseData userPurchase, OnPurchaseCompleteDelegate onComplete, bool isOldTransaction)
        {
            Dbg.Warning(string.Format("ShopStoneProcess productId:{0} transactionId:{1} creditId:{2} provisionId:{3}", _purchaseProductId, userPurchase.TransactionId, userPurchase.CreditId, userPurchase.ProvisionId));
            
            // Android never sends a provisionId. The receipt goes with the store signature, and
            // there is no second process round.
            string nullProvisionId = null;
            ShopStoneProcessRequest req = this.CreateShopProcessRequest(userPurchase.TransactionId, userPurchase.CreditId, userPurchase.Receipt, nullProvisionId, userPurchase.Signature);
            this.ShopStoneProcess(req, (req2, res, error) => {                
                // Uses the same tolerated codes as the iOS path. They fall through to consume and
                // delete, with the stones update time reset.
                if (error != null && error.Code != "stones_not_confirmed" && error.Code != "already_executed") {
                    switch (error.Code) {
                    case "receipt_invalid":
                        // receipt_invalid and transaction_expired act on _androidPurchaseData, the
                        // current purchase, even when userPurchase is the leftover.
                        this.ShopStoneReceiptInvalidErrorForAndroid(onComplete);
                        break;
                    case "transaction_expired":
                        this.ShopStoneTransactionExpiredErrorForAndroid(onComplete);
                        break;
                    case "transaction_not_found":
                        // transaction_not_found ends the pending purchase directly instead of
                        // through onComplete, so for a leftover OnOldTransactionDeleteComplete is
                        // not reached.
                        this.OnPurchaseComplete(false, false, error.Code);
                        break;
                    default:
                        onComplete(false, false, error.Code);
                        break;
                    }
                    return false;
                }
                
                // NOTE: iOSから変更なし(no change)
                if (error != null) {
                    SG2Instance.User.Data.SetValueUpdateTime("stones", 0);
                }
                
                // After processing, the store purchase is consumed first, and the server
                // transaction is deleted after that.
                this.ShopStoneDeleteForAndroid(userPurchase, onComplete, isOldTransaction);
                return false;
            });
        }
        
        // MEMO: ShopStoneDeleteAPIを行う関数
        protected void ShopStoneDelete(UserPurchaseData userPurchase, OnPurchaseCompleteDelegate onComplete)
        {
            Dbg.Warning(string.Format("ShopStoneDelete productId:{0} transactionId:{1} creditId:{2} provisionId:{3}", userPurchase.productId, userPurchase.transactionId, userPurchase.creditId, userPurchase.provisionId));
            
            // The entry is marked CleanUp whatever the delete returns, and it is dropped from the
            // history only when there is no error. onComplete reports success either way, since
            // this runs only after a process call succeeded or returned a tolerated code.
            this.ShopStoneDelete(userPurchase.transactionId, (req, res, error) => {
                this.UpdatePurchaseHistoryData(userPurchase, 
                    (PurchaseHistoryData curData) => { 
                        Dbg.Warning("ShopStoneDelete: UpdatePurchaseHistoryData onProcess");
                        userPurchase.state = (uint)UserPurchaseData.State.CleanUp;
                        if (error == null) {
                            curData.RemoveUserPurchase(userPurchase);
                        }
                    }, 
                    () => { // onSuccess
                        Dbg.Warning("ShopStoneDelete: UpdatePurchaseHistoryData onSuccess");
                        onComplete(true, false, null);
                    }, 
                    () => { // onSaveError
                        Dbg.Warning("ShopStoneDelete: UpdatePurchaseHistoryData onSaveError");
                        onComplete(false, false, "save_error");
                    }
                    );
                return false;
            });
        }
        
        // MEMO: ShopStoneDeleteAPIを実行する関数
        protected void ShopStoneDeleteForAndroid(AndroidPurchaseData userPurchase, OnPurchaseCompleteDelegate onComplete, bool isOldTransaction)
        {
            // A successful consume deletes the server transaction and then reports success,
            // whatever that delete returns.
            IABManager.SucceededEventDelegate onSucceededConsume = delegate {
                this.ShopStoneDelete(userPurchase.TransactionId, (req, res, error) => {
                    onComplete(true, false, null);
                    return false;
                });
            };
            
            // A failed consume skips the server delete. For a leftover it ends the pending
            // purchase with the error; otherwise it ends with success.
            IABManager.FailedEventDelegate onFailedConsume = delegate(string error) {
                if (isOldTransaction) {
                    // 購入復元(:orderIdの購入確認 - No.2)
                    this.OnPurchaseComplete(false, false, error);
                } else {
                    // 消費の失敗であっても購入完了しているため、成功時と同じように処理する
                    this.OnPurchaseComplete(true, false, null);
                }
            };
            
            // The handlers are set before Consume so its result reaches these delegates.
            IABManager.Instance.SetSucceededEventHandler(onSucceededConsume);
            IABManager.Instance.SetFailedEventHandler(onFailedConsume);
            
            // Consumes by the pending product id, so this same call serves both the leftover and
            // the current purchase.
            IABManager.Instance.Consume(this._purchaseProductId);
        }
        
        // MEMO: ShopStoneCreateAPI処理失敗時の処理
        protected void ShopStoneTransactionCreateError(UserPurchaseData userPurchase, string error, OnPurchaseCompleteDelegate onComplete)
        {
            Dbg.Warning(string.Format("ShopStoneTransactionCreateError productId:{0}", userPurchase.productId));
            
            // The entry for the failed create is dropped, on the server too if it already has a
            // transactionId. Success and server failure both pass the create error on, and a save
            // failure reports save_error.
            this.RemoveTransactionAndUserPurchase(userPurchase, 
                () => { // onSuccess
                    Dbg.Warning("ShopStoneTransactionCreateError: RemoveTransactionAndUserPurchase onSuccess");
                    onComplete(false, false, error);
                }, 
                () => { // onFail
                    Dbg.Warning("ShopStoneTransactionCreateError: RemoveTransactionAndUserPurchase onFail");
                    onComplete(false, false, error);
                }, 
                () => { // onSaveError
                    Dbg.Warning("ShopStoneTransactionCreateError: RemoveTransactionAndUserPurchase onSaveError");
                    onComplete(false, false, "save_error");
                }
                );
        }
        
        // MEMO: ShopStoneCreateAPI処理失敗時の処理
        protected void ShopStoneTransactionCreateErrorForAndroid(string productId, string error, OnPurchaseCompleteDelegate onComplete)
        {
            Dbg.Warning(string.Format("ShopStoneTransactionCreateError productId:{0}", productId));
            
            // Nothing was stored locally for the Android purchase, so the error is reported at
            // once.
            onComplete(false, false, error);
        }
        
        // MEMO: ShopStoneProcessAPI処理失敗時の処理
        protected void ShopStoneReceiptInvalidError(UserPurchaseData userPurchase, OnPurchaseCompleteDelegate onComplete)
        {
            Dbg.Warning(string.Format("ShopStoneReceiptInvalidError productId:{0} transactionId:{1} creditId:{2} provisionId:{3}", userPurchase.productId, userPurchase.transactionId, userPurchase.creditId, userPurchase.provisionId));
            
            // All three removal outcomes report cancelled with an empty error, so a rejected
            // receipt ends the same way as a user cancel.
            this.RemoveTransactionAndUserPurchase(userPurchase, 
                () => { // onSuccess
                    Dbg.Warning("ShopStoneReceiptInvalidError: RemoveTransactionAndUserPurchase onSuccess");
                    onComplete(false, true, string.Empty);
                }, 
                () => { // onFail
                    Dbg.Warning("ShopStoneReceiptInvalidError: RemoveTransactionAndUserPurchase onFail");
                    onComplete(false, true, string.Empty);
                },
                () => { // onSaveError
                    Dbg.Warning("ShopStoneReceiptInvalidError: RemoveTransactionAndUserPurchase onSaveError");
                    onComplete(false, true, string.Empty);
                }
                );
        }
        
        // MEMO: ShopStoneProcessAPI処理失敗時の処理
        protected void ShopStoneReceiptInvalidErrorForAndroid(OnPurchaseCompleteDelegate onComplete)
        {
            // Deletes the current purchase's server transaction and reports receipt_invalid, not
            // cancelled, whether or not the delete succeeds.
            RemoveTransactionAndUserPurchaseForAndroid(_androidPurchaseData.TransactionId, () => { onComplete(false, false, "receipt_invalid"); }, () => { onComplete(false, false, "receipt_invalid"); });
        }
        
        // MEMO: ShopStoneProcessAPI処理失敗時の処理
        protected void ShopStoneTransactionExpiredError(UserPurchaseData userPurchase, OnPurchaseCompleteDelegate onComplete)
        {
            Dbg.Warning(string.Format("ShopStoneTransactionExpiredError productId:{0} transactionId:{1} creditId:{2} provisionId:{3}", userPurchase.productId, userPurchase.transactionId, userPurchase.creditId, userPurchase.provisionId));
            
            // After the delete, the receipt goes back into purchases so a new transaction can use
            // it. The entry becomes CleanUp and is removed if the delete succeeded.
            this.ShopStoneDelete(userPurchase.transactionId, (req, res, error) => {
                this.UpdatePurchaseHistoryData(userPurchase, 
                    (PurchaseHistoryData curData) => { 
                        Dbg.Warning("ShopStoneTransactionExpiredError: UpdatePurchaseHistoryData onProcess");
                        curData.purchases.Add(userPurchase.purchaseData);
                        userPurchase.purchaseData = null;
                        userPurchase.state = (uint)UserPurchaseData.State.CleanUp;
                        if (error == null) {
                            curData.RemoveUserPurchase(userPurchase);
                        }
                    }, 
                    () => { // onSuccess
                        Dbg.Warning("ShopStoneTransactionExpiredError: UpdatePurchaseHistoryData onSuccess");
                        // On success onComplete isn't called here. ContinuePurchase opens a new
                        // transaction for the pending product, and that new attempt later reaches
                        // the pending handler.
                        this.ContinuePurchase(); // 次のトランザクション実施へ
                    }, 
                    () => { // onSaveError
                        Dbg.Warning("ShopStoneTransactionExpiredError: UpdatePurchaseHistoryData onSaveError");
                        onComplete(false, false, "save_error");
                    }
                    );
                return false;
            });
        }
        
        // MEMO: ShopStoneProcessAPI処理失敗時の処理
        protected void ShopStoneTransactionExpiredErrorForAndroid(OnPurchaseCompleteDelegate onComplete)
        {
            // The expired server transaction is deleted, and whatever the delete returns,
            // ContinuePurchase starts a new one for the pending product. onComplete is not called
            // here.
            ShopStoneDelete(_androidPurchaseData.TransactionId, (req, res, error) => {
                // 次のトランザクション実施へ
                this.ContinuePurchase();
                return false;
            });
        }


        // MEMO: トランザクション生成状態のリカバリーの処理
        protected void RecoverCreateTransaction(UserPurchaseData userPurchase, OnPurchaseCompleteDelegate onComplete)
        {
            // The server delete's result doesn't change the reported outcome: success and failure
            // both report cancelled with a null error.
            this.RemoveTransactionAndUserPurchase(userPurchase, 
                () => { // onSuccess
                    Dbg.Warning("RecoverCreateTransaction: RemoveTransactionAndUserPurchase onSuccess");
                    // A leftover CreateTransaction entry is closed and reported as cancelled,
                    // unless saving fails.
                    onComplete(false, true, null);
                }, 
                () => { // onFail
                    Dbg.Warning("RecoverCreateTransaction: RemoveTransactionAndUserPurchase onFail");
                    onComplete(false, true, null);
                }, 
                () => { // onSaveError
                    Dbg.Warning("RecoverCreateTransaction: RemoveTransactionAndUserPurchase onSaveError");
                    onComplete(false, false, "save_error");
                }
                );
        }
        
        // MEMO: CreateReceiptData状態のリカバリーの処理
        protected void RecoverCreateReceiptData(UserPurchaseData userPurchase, OnPurchaseCompleteDelegate onComplete)
        {
            // A CreateReceiptData entry needs a stored receipt. Without one the transaction is removed as
            // cancelled; with one, the receipt is attached and processing resumes.
            PurchaseData purchase = this._database.Data.GetPurchase(userPurchase.productId);
            if (purchase == null) {
                this.RemoveTransactionAndUserPurchase(userPurchase, 
                    () => { // onSuccess
                        Dbg.Warning("RecoverCreateReceiptData: RemoveTransactionAndUserPurchase onSuccess");
                        onComplete(false, true, null);
                    }, 
                    () => { // onFail
                        Dbg.Warning("RecoverCreateReceiptData: RemoveTransactionAndUserPurchase onFail");
                        onComplete(false, true, null);
                    }, 
                    () => { // onSaveError
                        Dbg.Warning("RecoverCreateReceiptData: RemoveTransactionAndUserPurchase onSaveError");
                        onComplete(false, false, "save_error");
                    }
                    );
                
                return;
            }
            
            // The receipt is moved into the entry and saved before the process call, in the same
            // order as OnPurchaseSuccessful.
            this.UpdatePurchaseHistoryData(userPurchase, 
                (PurchaseHistoryData curData) => { 
                    Dbg.Warning("RecoverCreateReceiptData: UpdatePurchaseHistoryData onProcess");
                    userPurchase.purchaseData = curData.GetAndRemovePurchase(userPurchase.productId); // NOTE: purchasesからuserPurshaseに移動させる.
                    userPurchase.state = (uint)UserPurchaseData.State.CreateReceiptData;
                }, 
                () => { // onSuccess
                    Dbg.Warning("RecoverCreateReceiptData: UpdatePurchaseHistoryData onSuccess");
                    this.ShopStoneProcess(userPurchase, onComplete);
                }, 
                () => { // onSaveError
                    Dbg.Warning("RecoverCreateReceiptData: UpdatePurchaseHistoryData onSaveError");
                    onComplete(false, false, "save_error");
                }
                );
        }
        
        // MEMO: parm{userPurchase}の消費がショップステーション上で完了できてないときに、ショップステーションから次に進むための処理を実行する関数
        protected void RemoveTransactionAndUserPurchase(UserPurchaseData userPurchase, Action onSuccess, Action onFail, Action onSaveError)
        {
            // With no server transaction there is nothing to delete, so the entry is only removed
            // locally. onFail is never called on this path.
            if (string.IsNullOrEmpty(userPurchase.transactionId)) {
                this.UpdatePurchaseHistoryData(userPurchase, 
                    (PurchaseHistoryData curData) => { 
                        Dbg.Warning("RemoveTransactionAndUserPurchase: UpdatePurchaseHistoryData onProcess");
                        curData.RemoveUserPurchase(userPurchase);
                    }, 
                    () => { // onSuccess
                        Dbg.Warning("RemoveTransactionAndUserPurchase: UpdatePurchaseHistoryData onSuccess");
                        // Each callback is optional, and a null callback is skipped.
                        if (onSuccess != null) {
                            onSuccess();
                        }
                    }, 
                    () => { // onSaveError
                        Dbg.Warning("RemoveTransactionAndUserPurchase: UpdatePurchaseHistoryData onSaveError");
                        if (onSaveError != null) {
                            onSaveError();
                        }
                    }
                    );
                return;
            }

            // CleanUp is saved locally before the server delete is sent. If the app stops during
            // the delete, the record still shows the transaction was already being closed.
            this.UpdatePurchaseHistoryData(userPurchase, 
                (PurchaseHistoryData curData) => { 
                    Dbg.Warning("RemoveTransactionAndUserPurchase: UpdatePurchaseHistoryData onProcess");
                    userPurchase.state = (uint)UserPurchaseData.State.CleanUp;
                }, 
                () => { // onSuccess
                    // The result of this first save is only logged. What the caller hears comes
                    // from the save that follows the delete.
                    Dbg.Warning("RemoveTransactionAndUserPurchase: UpdatePurchaseHistoryData onSuccess");
                },
                () => { // onSaveError
                    Dbg.Warning("RemoveTransactionAndUserPurchase: UpdatePurchaseHistoryData onSaveError");
                }
                );

            // The entry is dropped from the history only when the delete returns no error. On
            // error it stays in CleanUp and onFail runs instead of onSuccess.
            ShopStoneDelete(userPurchase.transactionId, (req, res, error) => {
                // The delete wrapper turns not_found into no error, so a transaction that is
                // already gone on the server counts as deleted and the entry is removed.
                this.UpdatePurchaseHistoryData(userPurchase, 
                    (PurchaseHistoryData curData) => { 
                        Dbg.Warning("RemoveTransactionAndUserPurchase:ShopStoneDelete UpdatePurchaseHistoryData onProcess");
                        userPurchase.state = (uint)UserPurchaseData.State.CleanUp;
                        if (error == null) {
                            curData.RemoveUserPurchase(userPurchase);
                        }
                    }, 
                    () => { // onSuccess
                        Dbg.Warning("RemoveTransactionAndUserPurchase:ShopStoneDelete UpdatePurchaseHistoryData onSuccess");
                        // If the save after the delete fails, onSaveError runs and neither
                        // onSuccess nor onFail does.
                        if (error == null) {
                            if (onSuccess != null) {
                                onSuccess();
                            }
                        }
                        else {
                            if (onFail != null) {
                                onFail();
                            }
                        }
                    }, 
                    () => { // onSaveError
                        Dbg.Warning("RemoveTransactionAndUserPurchase:ShopStoneDelete UpdatePurchaseHistoryData onSaveError");
                        if (onSaveError != null) {
                            onSaveError();
                        }
                    }
                    );
                return false;
            });
        }
        
        // MEMO: androidに移植 
        protected void RemoveTransactionAndUserPurchaseForAndroid(string transactionId, Action onSuccess, Action onFail)
        {
            // Deletes on the server only, and no local history is touched. Through
            // ShopStoneDelete, not_found counts as success.
            ShopStoneDelete(transactionId, (req, res, error) => {
                if (error == null) {
                    if (onSuccess != null) {
                        onSuccess();
                    }
                } else {
                    if (onFail != null) {
                        onFail();
                    }
                }
                return false;
            });
        }
        
        protected void UpdatePurchaseHistoryData(UserPurchaseData userPurchase, Action<PurchaseHistoryData> onProcess, Action onSuccess, Action onSaveError)
        {
            // The history section is picked by the entry's userId, or by null when no entry is
            // given, as for a freshly stored receipt.
            string userId = (userPurchase != null) ? userPurchase.userId : null;
            this._database.UpdatePurchaseHistoryData(userId, 
                (PurchaseHistoryData curData) => {
                    if (onProcess != null) {
                        onProcess(curData);
                    }
                    // The process callback always returns true, so onProcess can't stop the save.
                    // The store's process-error callback is passed as null.
                    return true;
                }, onSuccess, null, onSaveError
                );
        }
        
        protected void ShopStoneCreate(string productId, Func<ShopStoneCreateRequest, ShopStoneCreateResponse, APIError, bool> onFinish)
        {
            // An unknown product fails locally with purchase_data_checks, and no request is sent.
            IMasterShopStoneData masterStone = GetShopStoneData(productId);
            if (masterStone == null) {
                APIError error = new APIClientError("purchase_data_checks", 0);
                onFinish(null, null, error);
                return;
            }
            
            ShopStoneCreateRequest request = new ShopStoneCreateRequest();
            request.productId = productId;
            request.purchase = masterStone.purchase; // 獲得基礎石数
            request.provision = masterStone.provision;
            // The price is looked up for the current currency code under platform key 2 of the
            // product's master entry.
            request.currencyCode = I18nInstance.GetCurrencyCode();
            request.price = GetShopPriceData(request.currencyCode, productId).price;
            
            ShopStoneCreateAPI api = new ShopStoneCreateAPI(request);
            string context = "shop_stone_create";
            // The request, the response and the error are handed to onFinish. Errors are shown
            // with the shared dialog mapping under the context shop_stone_create.
            ScreenController.Instance.ExecuteClientAPI(api, context, (error) => {
                return onFinish(request, api.Response, error);
            }, APIErrorDialogTypeHandler, true, false
            );
        }
        
        /// <summary>
        /// Fills the process request exactly as given. The callers pass either a receipt or a
        /// provisionId, and a signature only on Android.
        /// </summary>
        protected ShopStoneProcessRequest CreateShopProcessRequest(string transactionId, string creditId, string receiptData, string provisionId, string signature)
        {
            ShopStoneProcessRequest request = new ShopStoneProcessRequest();
            request.transactionId = transactionId;
            request.creditId = creditId;
            request.receiptData = receiptData;
            request.provisionId = provisionId;
            request.signature = signature;
            return request;
        }

        /// <summary>
        /// Runs the process API with the shared dialog mapping under the context
        /// shop_stone_process, then passes the request, response and error to onFinish.
        /// </summary>
        protected void ShopStoneProcess(ShopStoneProcessRequest req, Func<ShopStoneProcessRequest, ShopStoneProcessResponse, APIError, bool> onFinish)
        {
            ShopStoneProcessAPI api = new ShopStoneProcessAPI(req);
            string context = "shop_stone_process";
            ScreenController.Instance.ExecuteClientAPI(api, context, (error) => {
                return onFinish(req, api.Response, error);
            }, APIErrorDialogTypeHandler, true, false
            );
        }

        /// <summary>
        /// Runs the delete API with no error dialog and treats not_found as no error before
        /// onFinish sees it.
        /// </summary>
        protected void ShopStoneDelete(string transactionId, Func<ShopStoneDeleteRequest, ShopStoneDeleteResponse, APIError, bool> onFinish)
        {
            ShopStoneDeleteRequest request = new ShopStoneDeleteRequest();
            request.transactionId = transactionId;
            
            ShopStoneDeleteAPI api = new ShopStoneDeleteAPI(request);
            string context = "shop_stone_delete";
            ScreenController.Instance.ExecuteClientAPI(api, context, (error) => {
                if (error != null && error.Code == "not_found") { // 成功扱いにしてしまい、重複して付与しないように.
                    error = null;
                }
                return onFinish(request, api.Response, error);
            }, (error, context2) => 
            {
                    return ScreenController.APIErrorDialogType.HIDE; // NOTE: エラー時にダイアログを出さない
            }, true, false
            );
        }

        // MEMO: 各ショップAPIで使用されているエラーダイアログの表示タイプのデフォルトを定義
        public static ScreenController.APIErrorDialogType APIErrorDialogTypeHandler(APIError error, string context)
        {
            // Codes that aren't listed get CANCEL_RETRY, both from this starting value and from
            // the default case.
            ScreenController.APIErrorDialogType dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
            switch (error.Code) {
            // not_found is hidden only for the context shop_stone_delete, and any other context
            // shows OK. ShopStoneDelete passes its own handler, so this branch applies only to
            // callers that use this mapping with that context.
            case "not_found":
                if (context == "shop_stone_delete") {
                    dialogType = ScreenController.APIErrorDialogType.HIDE;
                }
                else {
                    dialogType = ScreenController.APIErrorDialogType.OK;
                }
                break;
            
            // Master and status problems, limits, account and receipt rejections, pending
            // transactions and syntax errors show a single OK button.
            case "status_invalid":
            case "master_invalid":
                dialogType = ScreenController.APIErrorDialogType.OK;
                break;

            case "stones_limit":
            case "purchase_limit":
            case "account_invalid":
            case "receipt_invalid":
            case "transaction_pending":
            case "syntax_invalid":
                dialogType = ScreenController.APIErrorDialogType.OK;
                break;

            case "system_timeout":
            case "system_failure":
            case "unspecified":
                dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                break;

            // The codes the process flows handle themselves (transaction_expired,
            // already_executed, stones_not_confirmed) show no dialog.
            case "transaction_expired":
            case "already_executed":
                dialogType = ScreenController.APIErrorDialogType.HIDE;
                break;
            case "stones_not_confirmed":
                dialogType = ScreenController.APIErrorDialogType.HIDE;
                break;
                
            // Network and transport failures offer only RETRY. Example: a connection error returns
            // RETRY, while system_failure returns CANCEL_RETRY.
            case "request_timeout":
            case "internet_unreachable":
            case "connection":
            case "response_read":
            case "response_parse":
                dialogType = ScreenController.APIErrorDialogType.RETRY;
                break;
                
            default:
                dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                break;
            }
            
            return dialogType;
        }
        
        // MEMO: 購入後のユーザーステータスAPIのエラーは再試行ダイアログにする
        public static ScreenController.APIErrorDialogType UserStatusAPIAfterPurchaseErrorDialogTypeHandler(APIError error, string context)
        {
            // Every error gets the retry-only dialog, whatever its code or context.
            return ScreenController.APIErrorDialogType.RETRY;
        }
        
        // MEMO: マスター情報を取得する関数
        public static IMasterShopStoneData GetShopStoneData(string productId)
        {
            // Returns null for a null or empty id, and for ids that aren't in the master stones
            // map.
            if (string.IsNullOrEmpty(productId)) {
                return null;
            }
            
            // Expects the master data to be loaded. CreateProductIdentifierList checks for that,
            // but this method does not.
            IMasterShopStoneDataMap shopStones = SG2Instance.Master.Data.stones;
            MasterShopStoneData productData = null;
            shopStones.TryGetValue(productId, out productData);

            return productData;
        }

        // MEMO: マスター情報を取得する関数
        public static IMasterShopPriceData GetShopPriceData(string currency, string productId)
        {
            // Returns null when the product, its platform key 2 entry or the currency entry is
            // missing. Example: a product priced only for "JPY" returns null for any other
            // currency code.
            IMasterShopStoneData productData = GetShopStoneData(productId);
            if (productData == null) {
                return null;
            }
            
            uint platform = 2;
            MasterShopCurrencyPriceDataMap platformData = null;
            MasterShopPriceData priceData = null;
            if (productData.platforms.TryGetValue(platform, out platformData)) {
                platformData.TryGetValue(currency, out priceData);
            }
            
            return priceData;
        }
    
        // CRAフロー
        public void StartAndroidPurchase(Action onSuccess, Action onCancel, Action<bool> onRecovery, Action<bool> onFailed)
        {
            Dbg.Warning("PurchaseManager: StartAndroidPurchase");

            // The account is checked first, and only a CRA user that matches the local profile
            // goes on to buy.
            CheckCRAAuth(
                () => {
                    CRA.Controller.StartPurchase(new Action<CRA.PurchaseResult>((purchaseResult) => {
                        // No error means success, and the cancel code goes to onCancel. Any other
                        // error runs RecoveryPurchase and reports through onRecovery whether the
                        // recovery finished.
                        if (purchaseResult.error == null) {
                            Dbg.Warning("PurchaseManager: StartAndroidPurchase onSuccess");
                            onSuccess();
                        }
                        else {
                            if (purchaseResult.error.code == PURCHASE_CANCEL_BY_USER) {
                                Dbg.Warning("PurchaseManager: StartAndroidPurchase onCancel");
                                onCancel();
                            }
                            else {
                                Dbg.Error(string.Format("PurchaseManager: StartAndroidPurchase error: {0}", purchaseResult.error));
                                
                                RecoveryPurchase(() => {
                                    onRecovery(true);
                                }, () => {
                                    onRecovery(false);
                                });
                            }
                        }
                    }), null);
                },
                () => {
                    Dbg.Error("PurchaseManager: StartAndroidPurchase CheckCRAAuth failed");
                    // In the failure popup, Cancel calls onFailed(false) and Retry calls
                    // onFailed(true). The flow itself isn't restarted here.
                    ShowPurchaseFailedPopup(delegate {
                        onFailed(false);
                    },delegate {
                        onFailed(true);
                    });
                },
                () => {
                    Dbg.Error("PurchaseManager: StartAndroidPurchase CheckCRAAuth unauthorized");
                    // A lost login triggers a re-login. If it succeeds, the whole purchase flow
                    // starts again from the account check.
                    LoginWithSameAccount((isSuccess) => {
                        if (isSuccess) {
                            Dbg.Warning("PurchaseManager: StartAndroidPurchase LoginWithSameAccount with retry");
                            StartAndroidPurchase(onSuccess, onCancel, onRecovery, onFailed);
                        }
                        else { // 万が一、アカウント再ログイン失敗したらショップ画面を操作できるようにする(ユーザは課金しているのにstoneが増えてないままになる恐れがある. アプリ再起動で増える.)
                            ShowPurchaseFailedPopup(
                                delegate {
                                    Dbg.Warning("PurchaseManager: StartAndroidPurchase LoginWithSameAccount with onFailed: false");
                                    onFailed(false);
                                },
                                delegate {
                                    Dbg.Warning("PurchaseManager: StartAndroidPurchase LoginWithSameAccount with onFailed: true");
                                    onFailed(true);
                                }
                            );
                        }
                    });
                }
            );
        }
        
        // CRAの認証状態の確認
        public void CheckCRAAuth(Action success, Action failed, Action unauthorized)
        {
            Dbg.Warning("PurchaseManager: CheckCRAAuth");
            
            // Exactly one of the three callbacks runs for each answer from CRA.Controller.GetUser.
            CRA.Controller.GetUser(new Action<CRA.UserResult>((result) => {
                if (result.error == null) {
                    // A CRA id that is empty or differs from the profile's dekaId, or missing
                    // local user data, is treated as unauthorized so that the re-login path runs.
                    if (string.IsNullOrEmpty(result.id) || 
                        SG2Instance.User == null || SG2Instance.User.Data == null || SG2Instance.User.Data.profile == null ||
                        SG2Instance.User.Data.profile.dekaId != result.id
                    ) {
                        Dbg.Error("PurchaseManager: CheckCRAAuth returned an invalid user id :" + result.id);
                        unauthorized();
                    }
                    else {
                        Dbg.Warning("PurchaseManager: CheckCRAAuth success");
                        success();
                    }
                }
                else {
                    // Error answers are split by HTTP status: 400 or 401 go to unauthorized, and
                    // anything else goes to failed.
                    if (IsCraftUnauthorizedStatusCode(result.error.httpStatusCode)) {
                        Dbg.Error(string.Format("PurchaseManager: CheckCRAAuth unauthorized: {0}", result.error));
                        unauthorized();
                    }
                    else {
                        Dbg.Error(string.Format("PurchaseManager: CheckCRAAuth failed: {0}", result.error));
                        failed();
                    }
                }
            }), null);
        }

        /// <summary>
        /// True for 400 and 401 only. For example, 403 or 500 return false and lead to the plain
        /// failure path.
        /// </summary>
        protected static bool IsCraftUnauthorizedStatusCode(int httpStatusCode)
        {
            if (httpStatusCode == HTTP_STATUS_CODE_BAD_REQUEST || httpStatusCode == HTTP_STATUS_CODE_UNAUTHORIZED) {
                return true;
            }
            return false;
        }

        // 未消費の購入のリカバリー
        protected void CheckUnresolved(Action onSuccess, Action<bool> onFailed)
        {
            Dbg.Warning("PurchaseManager: CheckUnresolved");
            
            // Fetches the product ids that CRA reports as not yet consumed and hands them to
            // ProcessUnresolved.
            CRA.Controller.GetUnConsumePurchaseList(new Action<CRA.UnConsumePurchaseListResult>((result) => {
                if (result.error == null) {
                    Dbg.Warning("PurchaseManager: CraftAPI.GetUnConsumePurchaseList success");
                    ProcessUnresolved(result.unConsumePurchaseList, onSuccess, onFailed);
                    return;
                }
                
                Dbg.Error(string.Format("PurchaseManager: CraftAPI.GetUnConsumePurchaseList failed: {0}", result.error));
                // An unauthorized error re-logs in and runs the whole check again. Other errors
                // show the failure popup, whose buttons map to onFailed(false) or onFailed(true).
                if (IsCraftUnauthorizedStatusCode(result.error.httpStatusCode)) {                    
                    LoginWithSameAccount((isSuccess) => {
                        if (isSuccess) {
                            Dbg.Warning("PurchaseManager: CheckUnresolved LoginWithSameAccount with retry");
                            CheckUnresolved(onSuccess, onFailed);
                        }
                        else { // 万が一、アカウント再ログイン失敗したらショップ画面を操作できるようにする(ユーザは課金しているのにstoneが増えてないままになる恐れがある. アプリ再起動で増える.)
                            ShowPurchaseFailedPopup(
                                delegate {
                                    Dbg.Warning("PurchaseManager: CraftAPI.GetUnConsumePurchaseList LoginWithSameAccount with onFailed: false");
                                    onFailed(false);
                                },
                                delegate {
                                    Dbg.Warning("PurchaseManager: CraftAPI.GetUnConsumePurchaseList LoginWithSameAccount with onFailed: true");
                                    onFailed(true);
                                }
                            );
                        }
                    });
                    return;
                }
                
                ShowPurchaseFailedPopup(
                    delegate {
                        Dbg.Warning("PurchaseManager: CraftAPI.GetUnConsumePurchaseList onFailed: false");
                        onFailed(false);
                    },
                    delegate {
                        Dbg.Warning("PurchaseManager: CraftAPI.GetUnConsumePurchaseList onFailed: true");
                        onFailed(true);
                    }
                );
            }), null);
        }
        
        /// <summary>
        /// An empty or null list succeeds at once, without starting a coroutine.
        /// </summary>
        protected void ProcessUnresolved(List<string> unConsumePurchaseList, Action onSuccess, Action<bool> onFailed)
        {
            if (unConsumePurchaseList == null || unConsumePurchaseList.Count == 0) {
                Dbg.Warning("PurchaseManager: ProcessUnresolved success(None unConsumePurchaseList)");
                onSuccess();
                return;
            }
            
            base.StartCoroutine(ProcessUnConsumePurchaseList(unConsumePurchaseList, onSuccess, onFailed));
        }
        
        /// <summary>
        /// Retries each unconsumed product in order, one at a time, and waits for each result
        /// before the next. It stops at the first failure. Example: with three ids where the second
        /// fails (not unauthorized), it retries the first two, shows the popup and never tries the
        /// third.
        /// </summary>
        protected IEnumerator ProcessUnConsumePurchaseList(List<string> unConsumePurchaseList, Action onSuccess, Action<bool> onFailed)
        {
            int count = unConsumePurchaseList.Count;
            Dbg.Warning(string.Format("PurchaseManager: ProcessUnConsumePurchaseList unConsumePurchaseListNum: {0}", count));
            
            bool finishOfOne = false;
            bool retryResult = false;
            bool unauthorized = false;
            for (int i = 0; i < count; i++) {
                // The flags are reset every round because the previous round's callbacks set them.
                finishOfOne = false;
                retryResult = false;
                unauthorized = false;
                InternalRetryPurchase(unConsumePurchaseList[i], () => {
                    finishOfOne = true;
                    retryResult = true;
                    unauthorized = false;
                }, 
                    (bool craunauthorized) => {
                        finishOfOne = true;
                        retryResult = false;
                        unauthorized = craunauthorized;
                    }
                );
                // Polls once per frame until one of the two callbacks sets finishOfOne.
                while (!finishOfOne) {
                    yield return 0;
                }
                
                if (!retryResult) {
                    if (unauthorized) {
                        // After a successful re-login, a new coroutine starts again from the first
                        // id, so ids already retried in this run are retried again.
                        LoginWithSameAccount((isSuccess) => {
                            if (isSuccess) {
                                Dbg.Warning("PurchaseManager: ProcessUnConsumePurchaseList LoginWithSameAccount with retry");
                                base.StartCoroutine(ProcessUnConsumePurchaseList(unConsumePurchaseList, onSuccess, onFailed));
                            }
                            else { // 万が一、アカウント再ログイン失敗したらショップ画面を操作できるようにする(ユーザは課金しているのにstoneが増えてないままになる恐れがある. アプリ再起動で増える.)
                                ShowPurchaseFailedPopup(
                                    delegate {
                                        Dbg.Warning("PurchaseManager: ProcessUnConsumePurchaseList LoginWithSameAccount with onFailed: false");
                                        onFailed(false);
                                    },
                                    delegate {
                                        Dbg.Warning("PurchaseManager: ProcessUnConsumePurchaseList LoginWithSameAccount with onFailed: true");
                                        onFailed(true);
                                    }
                                );
                            }
                        });
                    }
                    else {
                        ShowPurchaseFailedPopup(
                            delegate {
                                Dbg.Warning("PurchaseManager: ProcessUnConsumePurchaseList onFailed: false");
                                onFailed(false);
                            },
                            delegate {
                                Dbg.Warning("PurchaseManager: ProcessUnConsumePurchaseList onFailed: true");
                                onFailed(true);
                            }
                        );
                    }
                    // This run ends here in every failure case. Any restart happens in a new
                    // coroutine.
                    yield break;
                }
            }
            
            Dbg.Warning("PurchaseManager: ProcessUnConsumePurchaseList onSuccess");
            onSuccess();
        }

        // 未消費の購入を再処理する
        protected void InternalRetryPurchase(string productId, Action onRetrySuccess, Action<bool> onRetryFailed)
        {
            Dbg.Warning("PurchaseManager: InternalRetryPurchase: " + productId);
            
            // An empty id fails without calling CRA and isn't treated as unauthorized.
            if (string.IsNullOrEmpty(productId)) {
                onRetryFailed(false);
                return;
            }
            
            CRA.Controller.RetryPurchase(productId, new Action<CRA.PurchaseResult>((result) => {
                if (result.error == null) {
                    Dbg.Warning("PurchaseManager: CraftAPI.RetryPurchase success: " + productId);
                    onRetrySuccess();
                }
                else {
                    Dbg.Error(string.Format("PurchaseManager: CraftAPI.RetryPurchase failed: {0}: {1}", productId, result.error));
                    // The unauthorized flag tells ProcessUnConsumePurchaseList whether to re-login
                    // or to show the failure popup.
                    bool isUnauthorized = IsCraftUnauthorizedStatusCode(result.error.httpStatusCode);
                    onRetryFailed(isUnauthorized);
                }
            }), null);
        }

        public void RecoveryPurchase(Action onSuccess, Action onFailed)
        {
            Dbg.Warning("PurchaseManager: RecoveryPurchase");
            
            // Retry in the failure popup (isRetry true) starts the whole recovery again, and
            // Cancel ends it with onFailed.
            CheckUnresolved(() => {
                Dbg.Warning("PurchaseManager: RecoveryPurchase onSuccess");
                onSuccess();
            }, (bool isRetry) => {
                Dbg.Error(string.Format("PurchaseManager: RecoveryPurchase onFailed: {0}", isRetry));
                if (isRetry) {
                    RecoveryPurchase(onSuccess, onFailed);
                }
                else {
                    onFailed();
                }
            });
        }
        
        public void ShowPurchaseFailedPopup(Action onCancel, Action onRetry)
        {
            Dbg.Warning("PurchaseManager: ShowPurchaseFailedPopup");
            
            SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("purchase_failed", null);
            // Each button acts on release and only while the popup is enabled, and it closes the
            // popup before it calls its action.
            popup.SetupLeftButton("cancel", delegate(bool isDown, SimpleButton button) {
                if (!isDown && popup.enabled) {
                    Dbg.Warning("PurchaseManager: ShowPurchaseFailedPopup cancel");
                    popup.Close();
                    onCancel();
                }
            });
            popup.SetupRightButton("retry", delegate(bool isDown, SimpleButton button) {
                if (!isDown && popup.enabled) {
                    Dbg.Warning("PurchaseManager: ShowPurchaseFailedPopup retry");
                    popup.Close();
                    onRetry();
                }
            });
            popup.Show();
        }
        
        protected void LoginWithSameAccount(Action<bool> onComplete)
        {
            Dbg.Warning("PurchaseManager: LoginWithSameAccount");
            
            // Logs the login result and passes it unchanged to onComplete.
            ScreenController.Instance.ForceUserLogin(
                false,
                true,
                (bool success) => {
                    if (success) {
                        Dbg.Warning("PurchaseManager: LoginWithSameAccount success");
                    }
                    else {
                        Dbg.Error("PurchaseManager: LoginWithSameAccount failed");
                    }
                    onComplete(success);
                }
            );
        }
        
        public void UpdateCurrency(Action onComplete)
        {
            // For an unregistered account nothing is fetched, and onComplete runs at once.
            if (!SG2Instance.UserAccount.IsRegistered) {
                if (onComplete != null) {
                    onComplete();
                }
                return;
            }
            
            // onComplete runs only when the stone update succeeds, and it runs before the header
            // is redrawn. On failure neither one runs.
            ScreenController.Instance.ContinueUpdateStones((bool success) => {
                if (success) {
                    if (onComplete != null) {
                        onComplete();
                    }
                    
                    MenuController menu = MenuController.Instance;
                    // The header is refreshed only when a menu exists.
                    if (menu != null) {
                        menu.Header.Update();
                    }
                }
            });
        }

        /// <summary>
        /// Mutable holder for one Android purchase. It starts with the server's transaction and
        /// credit ids, and later receives the store's signature, product id and receipt.
        /// ProvisionId stays empty, and Receipt is null until it is set.
        /// </summary>
        public class AndroidPurchaseData
        {
            private string _transactionId;
            private string _creditId;
            private string _provisionId;
            private uint _state;
            private string _signature;
            private string _productId;
            private string _receipt;

            public AndroidPurchaseData(string transactionId, string creditId)
            {
                this._transactionId = transactionId;
                this._creditId = creditId;
                this._provisionId = string.Empty;
                // State has no setter and is set only here, so it always stays
                // CreateTransaction. The state checks in the Android failure and cancel handlers
                // always pass for a non-null object.
                this._state = (uint)UserPurchaseData.State.CreateTransaction;
                this._signature = string.Empty;
                this._productId = string.Empty;
            }

            /// <summary>
            /// This property has a setter because the developer payload's transactionId replaces
            /// the id from the create response.
            /// </summary>
            public string TransactionId
            {
                get {
                    return this._transactionId;
                }
                set {
                    this._transactionId = value;
                }
            }

            public string CreditId
            {
                get {
                    return this._creditId;
                }
            }

            public string ProvisionId
            {
                get {
                    return this._provisionId;
                }
            }

            public uint State
            {
                get {
                    return this._state;
                }
            }

            public string Signature
            {
                get {
                    return this._signature;
                }
                set {
                    this._signature = value;
                }
            }

            public string ProductId
            {
                get {
                    return this._productId;
                }
                set {
                    this._productId = value;
                }
            }

            public string Receipt
            {
                get {
                    return this._receipt;
                }
                set {
                    this._receipt = value;
                }
            }
        }
    }
}
