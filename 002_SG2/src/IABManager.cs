/*
 * Wraps the Google Play in-app billing plugin as a scene singleton. The Instance getter finds the
 * IABManager object, constructs it and keeps it across scene loads. Construction subscribes
 * private methods to the plugin's static GoogleIABManager events. Callers send requests through
 * Init, Purchase, Consume and QueryInventory, and the results come back asynchronously on those
 * events. Each event method forwards to one caller-supplied handler field, and a handler left null
 * means that result is dropped. Availability and consume results share the same success and
 * failure handlers, and a successful purchase records its product ID for the parameterless
 * Consume.
 */
#define SYSLOG_ERROR
#define SYSLOG_WARNING
#define SYSLOG_EXCEPTION

using UnityEngine;
using JsonFx.Json;
using SG2;

/// <summary>
/// IABマネージャー。
/// </summary>
public class IABManager : MonoConstructable {
	
	#region Class, Enum, Struct, Interface
    
    public delegate void SucceededEventDelegate();
    /// <summary>
    /// The optional error defaults to an empty string, so a failure can be reported with no
    /// message.
    /// </summary>
    public delegate void FailedEventDelegate(string error = "");
    public delegate void PurchaseSucceededEventDelegate(GooglePurchase purchase);
    /// <summary>
    /// isCanceled is true only when the failure text marks a user cancellation, as decided in
    /// OnPurchaseFailed.
    /// </summary>
    public delegate void PurchaseFailedEventDelegate(string error, bool isCanceled);
    /// <summary>
    /// Receives both the owned purchases and the product details returned by one inventory query.
    /// </summary>
    public delegate void QueryInventorySucceededEventDelegat(System.Collections.Generic.List<GooglePurchase>purchases, System.Collections.Generic.List<GoogleSkuInfo> skuInfos);
    public delegate void QueryInventoryFailedEventDelegate(string error);
    
    #endregion
    
    /// <summary>
    /// トランザクション情報ファイル名。
    /// </summary>
	private const string TRANSACTION_INFO_FILE_NAME = "AndroidTransaction";
	
    protected static IABManager _instance = null;
    
    /// <summary>
    /// Gate for Init: while false, Init asks the plugin to initialize; while true, Init reports
    /// success at once without calling the plugin. Initialize resets it to false on every
    /// construction.
    /// </summary>
    protected bool _isSupportBilling;
    
    private GooglePurchase _purchaseResult;
    /// <summary>
    /// Product ID of the most recent successful purchase, used by the parameterless Consume; it is
    /// null until a purchase succeeds.
    /// </summary>
    private string _productId;
    
    /// <summary>
    /// Google Play Storeの支払いが利用可能な場合に送信するイベントハンドラ。
    /// </summary>
    private SucceededEventDelegate _onSucceededHandler;
    /// <summary>
    /// Google Play Storeの支払いが利用不可の場合に送信するイベントハンドラ。
    /// </summary>
    private FailedEventDelegate _onFailedHandler;
    
    /// <summary>
    /// 購入成功した場合に送信するイベントハンドラ。
    /// </summary>
    private PurchaseSucceededEventDelegate _onPurchaseSucceededHandler;
    /// <summary>
    /// 購入失敗した場合に送信するイベントハンドラ。
    /// </summary>
    private PurchaseFailedEventDelegate _onPurchaseFailedHandler;
    
    /// <summary>
    /// 商品データの取得に成功した場合に送信するイベントハンドラ。
    /// </summary>
    private QueryInventorySucceededEventDelegat _onQueryInventorySucceededHandler;
    /// <summary>
    /// 商品データの取得に失敗した場合に送信するイベントハンドラ。
    /// </summary>
    private QueryInventoryFailedEventDelegate _onQueryInventoryFailedHandler;
    
    public static IABManager Instance
    {
        get
        {
            // The lookup is by GameObject name. If no object named IABManager exists or it lacks
            // this component, the getter returns null and retries the lookup on the next access.
            if (_instance == null)
            {
                var gameObject = GameObject.Find("IABManager");
                if (gameObject)
                {
                    _instance = gameObject.GetComponent<IABManager>();
                    
                    //この時点でConstructしておかないと、Constructable.IsConstructedでいつまでたってもtrueにならない。
                    if (_instance != null) {
                        _instance.Construct();
                        // Keeps the manager and its plugin event subscriptions alive across scene
                        // changes.
                        DontDestroyOnLoad(gameObject);
                    }
                }
            }
            
            return _instance;
        }
    }

    /// <summary>
    /// 初期化。
    /// </summary>
    protected override bool OnConstruct()
    {
        base.OnConstruct();
        
        // Resets the billing flag and subscribes to the plugin events as part of construction.
        Initialize();
        
        return true;
    }
	
	/// <summary>
	/// Google Play Store の初期化呼び出し。
	/// </summary>
	public void Init()
    {
		if (!_isSupportBilling) {
            _isSupportBilling = false;
	        // Initialization is asynchronous: the outcome arrives as billingSupportedEvent or
	        // billingNotSupportedEvent, which reach the success or failure handler.
	        GoogleIAB.init(SG2.Client.GooglePublicKey);
		} else {
			ExecuteOnSucceededEvent();
		}
	}
    
	/// <summary>
	/// Google Play Store の支払い開始メソッド。
	/// </summary>
    /// <param name="productId">プロダクトID。</param>
    /// <param name="transactionId">トランザクションID。</param>
    public void Purchase(string productId, string transactionId)
    {
        // The payload bundles the transaction and product IDs as JSON, so they travel with the
        // purchase request to the store.
        var json = CreatingDeveloperPayload(transactionId, productId);
        
	    GoogleIAB.purchaseProduct(productId, json);
	}
    
    /// <summary>
	/// Google Play Store の支払い消化呼び出し。
	/// </summary>
	public void Consume()
    {
        // Uses the product from the last successful purchase. The result arrives through the
        // consume events, which reuse the availability handlers.
        Consume(_productId);
	}
    
    public void Consume(string productId)
    {
        GoogleIAB.consumeProduct(productId);
    }
    
    public void QueryInventory(string productId)
    {
        // The plugin takes an array of SKUs, so the single ID is wrapped in a one-element array;
        // results arrive on the inventory events.
        string[] item = { productId };
        GoogleIAB.queryInventory(item);
    }
    
    /// <summary>
    /// Google Play Storeの支払いが利用可能な場合のイベントハンドラを設定する。
    /// </summary>
    /// <param name="succeededEvent">イベントハンドラ</param>
    public void SetSucceededEventHandler(SucceededEventDelegate succeededEvent)
    {
        // Each setter replaces the previous handler rather than adding to it, so only the latest
        // listener is called; passing null silences that result.
        _onSucceededHandler = null;
        _onSucceededHandler = succeededEvent;
    }
    
    /// <summary>
    /// Google Play Storeの支払いが利用不可の場合のイベントハンドラを設定する。
    /// </summary>
    /// <param name="failedEvent">イベントハンドラ</param>
    public void SetFailedEventHandler(FailedEventDelegate failedEvent)
    {
        _onFailedHandler = null;
        _onFailedHandler = failedEvent;
    }
    
    /// <summary>
    /// 購入が成功した場合のイベントハンドラを設定する。
    /// </summary>
    /// <param name="succeededEvent">イベントハンドラ</param>
    public void SetPurchaseSucceededEventHandler(PurchaseSucceededEventDelegate succeededEvent)
    {
        _onPurchaseSucceededHandler = null;
        _onPurchaseSucceededHandler = succeededEvent;
    }
    
    /// <summary>
    /// 購入が失敗した場合のイベントハンドラを設定する。
    /// </summary>
    /// <param name="failedEvent">イベントハンドラ</param>
    public void SetPurchaseFailedEventHandler(PurchaseFailedEventDelegate failedEvent)
    {
        _onPurchaseFailedHandler = null;
        _onPurchaseFailedHandler = failedEvent;
    }
    
    /// <summary>
    /// 在庫データを取得に成功した場合のイベントハンドラを設定する。
    /// </summary>
    /// <param name="succeededEvent">イベントハンドラ</param>
    public void SetQueryInventorySucceededEventHandler(QueryInventorySucceededEventDelegat succeededEvent)
    {
        _onQueryInventorySucceededHandler = null;
        _onQueryInventorySucceededHandler = succeededEvent;
    }
    
    /// <summary>
    /// 在庫データを取得に失敗した場合のイベントハンドラを設定する。
    /// </summary>
    /// <param name="failedEvent">イベントハンドラ</param>
    public void SetQueryInventoryFailedEventHandler(QueryInventoryFailedEventDelegate failedEvent)
    {
        _onQueryInventoryFailedHandler = null;
        _onQueryInventoryFailedHandler = failedEvent;
    }
    
    /// <summary>
    /// イベントを有効にする。
    /// </summary>
    protected void EnableEvent()
    {
		// The plugin events are static and outlive this object, so these subscriptions stay until
		// DisableEvent removes them.
		GoogleIABManager.billingSupportedEvent += OnBillingSupported;
		GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
		GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
		GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
		GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
	    GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
	    GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;
    }
    
    /// <summary>
    /// イベントを無効にする。
    /// </summary>
    protected void DisableEvent()
    {
		GoogleIABManager.billingSupportedEvent -= OnBillingSupported;
		GoogleIABManager.billingNotSupportedEvent -= OnBillingNotSupported;
		GoogleIABManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
		GoogleIABManager.queryInventoryFailedEvent -= OnQueryInventoryFailed;
		GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
	    GoogleIABManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceeded;
	    GoogleIABManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailed;
    }
    
    #region Private function
    
    /// <summary>
    /// 再読み込みのテストのためにフラグをオフに。
    /// </summary>
    private void Initialize()
    {
        _isSupportBilling = false;
        // Unsubscribing before subscribing keeps exactly one subscription per event even if
        // Initialize runs again. Removing a method that is not subscribed does nothing, so the
        // first run is unaffected.
        DisableEvent();
        EnableEvent();
        
        GoogleIAB.enableLogging(true);
    }
    
    /// <summary>
    /// Google Play Storeの支払い利用可能時に実行されるイベントメソッド。
    /// </summary>
    private void OnBillingSupported()
    {
        ExecuteOnSucceededEvent();
    }

    /// <summary>
    /// Google Play Storeの支払い未利用時に実行されるイベントメソッド。
    /// </summary>
    /// <param name="error">エラー。</param>
    private void OnBillingNotSupported(string error)
    {
        ExecuteOnFailedEvent(error);
    }

    /// <summary>
    /// 商品情報取得成功時に実行されるイベントメソッド。
    /// </summary>
    /// <param name='purchases'>購入情報。</param>
    /// <param name="skuInfo">商品情報。</param>
    private void OnQueryInventorySucceeded(System.Collections.Generic.List<GooglePurchase> purchases,
        System.Collections.Generic.List<GoogleSkuInfo> skuInfo)
    {
        ExecuteOnQueryInventorySucceededEvent(purchases, skuInfo);
    }

    /// <summary>
    /// 商品情報取得失敗時に実行されるイベントメソッド。
    /// </summary>
    private void OnQueryInventoryFailed(string error)
    {
        ExecuteOnQueryInventoryFailedEvent(error);
    }

    /// <summary>
    /// Google Play Storeの購入成功時に実行されるイベントメソッド。
    /// </summary>
    /// <param name="purchase">購入時に生成されたオブジェクト。</param>
    private void OnPurchaseSucceeded(GooglePurchase purchase)
    {
		// Usage is recorded for the product first, so it is counted even when no purchase handler
		// is set.
		AgeAuthenticationManager.Instance.UpdateUsedMoney(purchase.productId);
        
		// Stored for the parameterless Consume, which then consumes the most recently purchased
		// product.
		_productId = purchase.productId;
		ExecuteOnPurchaseSucceededEvent(purchase);
    }
    
    /// <summary>
    /// Google Play Storeの購入失敗時に実行されるイベントメソッド。
    /// </summary>
    /// <param name="error">エラー。</param>
    private void OnPurchaseFailed(string error)
    {
		// 購入キャンセルの場合だけ、デベロッパ・ペイロードは見れないっぽい。
	    var isCanceled = false;
	    // string.Contains is an ordinal, case-sensitive test, so only text containing exactly
	    // "User canceled" marks a cancellation. Every other failure, including "user canceled", is
	    // reported with isCanceled false.
	    if (error.Contains("User canceled")) {
		    // デベロッパ・ペイロード中身は取れないけど、userしか中止できないので明示的にフラグをオン。
		    isCanceled = true;
	    }
        ExecuteOnPurchaseFailedEvent(error, isCanceled);
    }

    /// <summary>
    /// アプリケーションを終了時に実行されるイベントメソッド。
    /// </summary>
    private void OnApplicationQuit()
    {
        // Unity calls this on application quit; releasing the billing service binding here ends
        // the plugin's connection.
        GoogleIAB.unbindService();
    }
    
    /// <summary>
    /// 消費成功時に実行されるイベントメソッド。
    /// </summary>
    private void OnConsumePurchaseSucceeded(GooglePurchase purchase)
    {
        // Consume outcomes go to the same handlers as billing availability, so a caller listening
        // for Init's result also receives consume results.
        ExecuteOnSucceededEvent();
    }
    
    /// <summary>
    /// 消費失敗時に実行されるイベントメソッド。
    /// </summary>
    private void OnConsumePurchaseFailed(string error)
    {
        ExecuteOnFailedEvent(error);
    }
    /// <summary>
    /// Google Play Storeの支払いが利用可能な場合を送信するイベントを実行する。
    /// </summary>
    private void ExecuteOnSucceededEvent()
    {
        // Every Execute method checks for null first, because invoking an unset delegate would
        // throw NullReferenceException.
        if (_onSucceededHandler != null) {
            _onSucceededHandler();
        }
    }
    
    /// <summary>
    /// Google Play Storeの支払いが利用不可の場合を送信するイベントを実行する。
    /// </summary>
    /// <param name='error'>エラー。</param>
    private void ExecuteOnFailedEvent(string error)
    {
        if (_onFailedHandler != null) {
            _onFailedHandler(error);
        }
    }
    
    /// <summary>
    /// Google Play Storeの購入成功の場合を送信するイベントを実行する。
    /// </summary>
    /// <param name='purchase'>購入オブジェクト。</param>
    private void ExecuteOnPurchaseSucceededEvent(GooglePurchase purchase)
    {
        if (_onPurchaseSucceededHandler != null) {
            _onPurchaseSucceededHandler(purchase);
        }
    }
    
    /// <summary>
    /// Google Play Storeの購入失敗の場合を送信するイベントを実行する。
    /// </summary>
    /// <param name='error'>エラー。</param>
    /// <param name="isCanceled">ユーザーによるキャンセルの場合はtrue。</param>
    private void ExecuteOnPurchaseFailedEvent(string error, bool isCanceled)
    {
        if (_onPurchaseFailedHandler != null) {
            _onPurchaseFailedHandler(error, isCanceled);
        }
    }
    
    /// <summary>
    /// 在庫データ取得成功の場合を送信するイベントを実行する。
    /// </summary>
    /// <param name='purchases'>購入オブジェクト。</param>
    /// <param name='skuInfos'>商品情報。</param>
    private void ExecuteOnQueryInventorySucceededEvent(System.Collections.Generic.List<GooglePurchase> purchases,
        System.Collections.Generic.List<GoogleSkuInfo> skuInfos)
    {
        if (_onQueryInventorySucceededHandler != null) {
            _onQueryInventorySucceededHandler(purchases, skuInfos);
        }
    }
    
    /// <summary>
    /// 商品データ取得失敗の場合を送信するイベントを実行する。
    /// </summary>
    /// <param name='error'>エラー。</param>
    private void ExecuteOnQueryInventoryFailedEvent(string error)
    {
        if (_onQueryInventoryFailedHandler != null) {
            _onQueryInventoryFailedHandler(error);
        }
    }

    /// <summary>
    /// デベロッパー・ペイロードに入れる情報をJSONにする。
    /// </summary>
    /// <returns>The creating developer payload.</returns>
    /// <param name="transactionId">Transaction I.</param>
    /// <param name="productId">Product I.</param>
    private string CreatingDeveloperPayload(string transactionId, string productId) {
	    var developerPayloadData = new DeveloperPayloadData();
		developerPayloadData.transactionId = transactionId;
		developerPayloadData.productId = productId;
	    // JsonFx writes the object as a JSON object holding the two IDs; Purchase passes this
	    // string as the developer payload.
	    return JsonWriter.Serialize(developerPayloadData);
    }
    #endregion
}
