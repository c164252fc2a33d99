/*
 * Builds the in-game shop screen that lists stone packs and handles buying them. BuildMenuListData
 * loads the product ids and sorts them by total stones. BuildCells then makes one row per product,
 * fills in its labels and wires its buy button, and records each row in rowBalloons, which Update
 * scans every frame to show or drop sale balloons. A buy press disables the screen and runs an
 * optional age check, a limit check and store setup before the purchase itself. The purchase
 * result then leads to a success popup, a cancel or an error popup, and most of these paths turn
 * the screen back on.
 */
#define SYSLOG_WARNING

using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using SG2;

public class ShopStonePurchaseScreen : SimpleListMenuScreen
{
	// 購入確認調査用エラーコード
	public const string INQUIRY_ERROR_CODE = "transaction_not_found";
	// 購入確認調査用メッセージ
	public const string NO_QUERY_INVENTORY_INFO = "iab_no_query_inventory_info";

	public GameObject rowPrefab;

	protected IMasterShopStoneDataMap _stones;
	protected List<string> _productIds;
	protected uint _platform;
	protected string _currency;
	protected bool _autoPopscreen = false;
	protected SG2.UserProxy _userProxy;
	protected string _targetProductId;
	protected Dictionary<string, BalloonManager.BalloonRowData> rowBalloons;
	protected Dictionary<BalloonManager.BalloonIndexKind, ScreenController.OnDownloadResourcesWithPopupHandler> onDidDownloadBalloon;
	protected MenuController menuCtrl;
	/// <summary>
	/// Finds the menu controller by its scene path on first use and keeps it. If the object is
	/// missing it returns null, and the search runs again on the next access.
	/// </summary>
	public MenuController MenuCtrl
	{
		get
		{
			if (menuCtrl == null)
			{
				GameObject tmpMenuGo = GameObject.Find("UIRoot/Camera/Menu");
				if (tmpMenuGo != null)
				{
					menuCtrl = tmpMenuGo.GetComponent<MenuController>();
				}
			}
			return menuCtrl;
		}
	}
	
	/// <summary>
	/// Runs every frame and asks each row's balloon to refresh. It depends on rowBalloons having
	/// been created in Instantiate.
	/// </summary>
	private void Update()
	{
		foreach (BalloonManager.BalloonRowData tmpRowData in rowBalloons.Values)
        {
            UpdateBallon( tmpRowData );
        }
	}
	
	/// <summary>
	/// Creates rowBalloons so that Update has something to iterate before any cells exist. Also
	/// maps each of the seven balloon kinds to its download-complete handler, which UpdateBallon
	/// looks up by kind.
	/// </summary>
	public override void Instantiate()
	{
		_userProxy = new SG2.UserProxy();
		rowBalloons = new Dictionary<string, BalloonManager.BalloonRowData>();
        onDidDownloadBalloon = new Dictionary<BalloonManager.BalloonIndexKind, ScreenController.OnDownloadResourcesWithPopupHandler>();
        onDidDownloadBalloon.Add(BalloonManager.BalloonIndexKind.Soul00001, new ScreenController.OnDownloadResourcesWithPopupHandler(ShowSoulSaleBalloon0001));
        onDidDownloadBalloon.Add(BalloonManager.BalloonIndexKind.Soul00002, new ScreenController.OnDownloadResourcesWithPopupHandler(ShowSoulSaleBalloon0002));
        onDidDownloadBalloon.Add(BalloonManager.BalloonIndexKind.Soul00003, new ScreenController.OnDownloadResourcesWithPopupHandler(ShowSoulSaleBalloon0003));
        onDidDownloadBalloon.Add(BalloonManager.BalloonIndexKind.Soul00004, new ScreenController.OnDownloadResourcesWithPopupHandler(ShowSoulSaleBalloon0004));
        onDidDownloadBalloon.Add(BalloonManager.BalloonIndexKind.Soul00005, new ScreenController.OnDownloadResourcesWithPopupHandler(ShowSoulSaleBalloon0005));
        onDidDownloadBalloon.Add(BalloonManager.BalloonIndexKind.Soul00006, new ScreenController.OnDownloadResourcesWithPopupHandler(ShowSoulSaleBalloon0006));
        onDidDownloadBalloon.Add(BalloonManager.BalloonIndexKind.Soul00007, new ScreenController.OnDownloadResourcesWithPopupHandler(ShowSoulSaleBalloon0007));
		
		base.Instantiate();
	}
	
	/// <summary>
	/// Once ShowMasterUpdatedPopup has set _autoPopscreen, popping this screen destroys it and
	/// steps the screen controller back one screen instead of running the base behaviour.
	/// </summary>
	public override void PopContext()
	{
		// 自動遷移の場合
		if (_autoPopscreen)
		{
			// 自身を破棄
			_PopContext();
			// 一つ前に戻る
			ScreenController.Instance.PopScreen();

			return;
		}

		base.PopContext();
	}
	
	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.needsPlatformLocalize = true;
		localizedHeader.I18nKey = "menu.screen.header.shop.buy_stones";
		localizedHeader.UpdateTranslation();
	}
	
	/// <summary>
	/// Loads the stone master data and the fixed platform key and currency that all price lookups
	/// use. It then gets the product id list and sorts it in ascending order of purchase +
	/// provision. For example, a 60+0 pack (60) comes before a 100+10 pack (110), and equal totals
	/// compare as 0. Every id in the list must exist in _stones, or the indexer inside the comparer
	/// fails.
	/// </summary>
	protected void BuildMenuListData()
	{
		_stones = SG2Instance.Master.Data.stones;
		_platform = 2;
		_currency = "JPY";

		_productIds = SG2Instance.Purchase.RequestProducts(false);
		_productIds.Sort((string s1, string s2) =>
                         {
			uint i1 = _stones[s1].purchase + _stones[s1].provision;
			uint i2 = _stones[s2].purchase + _stones[s2].provision;
			if (i1 > i2)
				return 1;
			else if (i1 < i2)
				return -1;
			
			return 0;
		});
	}
	
	/// <summary>
	/// Returns the master price for the product under the fixed platform and currency. It returns 0
	/// when the id is null, when any level of the lookup is null, or when the lookup throws,
	/// because the catch swallows the exception.
	/// </summary>
	private uint _GetPriceForCamp(string productId)
	{
		if (productId != null)
		{
			try
			{
				SG2.MasterShopStoneData data = _stones[productId];
				if(data != null && data.platforms[_platform] != null && data.platforms[_platform][_currency] != null){
					return data.platforms[_platform][_currency].price;
				}
			}
			catch (Exception)
			{
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Builds rows lazily, so each row is only created when the grid enumerates this iterator. It
	/// replaces rowBalloons with a fresh dictionary, so rows from an earlier build are no longer
	/// updated. A duplicate product id would make Add throw.
	/// </summary>
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
        Transform prefabTrans = rowPrefab.transform;
        rowBalloons = new Dictionary<string, BalloonManager.BalloonRowData>();
		foreach (var productId in _productIds)
		{
			var stone = _stones[productId];
			
			var go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
			var cell = go.GetComponent<UISimpleGridCell>();
			var trans = go.transform;

            // Records the row's transform under its product id so that balloon code can later find
            // the row to attach to.
            BalloonManager.BalloonRowData tmpRowBalloonData = new BalloonManager.BalloonRowData();
            tmpRowBalloonData.ProductId = productId;
            tmpRowBalloonData.RowTransform = trans;
            rowBalloons.Add(productId, tmpRowBalloonData);

            UpdateNameAndCount(trans, stone);
            UpdatePrice(trans, stone);
            UpdateAction(trans, productId);
			
			yield return cell;
		}
	}
	
	/// <summary>
	/// Shows or hides the pack-name sprite depending on whether the stone has a pack name, then
	/// fills the two count labels.
	/// </summary>
	protected void UpdateNameAndCount(Transform trans, IMasterShopStoneData stone)
	{
		//パック名の画像表示
		var packNameTrans = trans.Find("PackName");
		if(packNameTrans != null)
		{
			var localizedUISpriteHelper = packNameTrans.GetComponent<LocalizedUISpriteHelper>();
			if (localizedUISpriteHelper != null)
			{
				if (!string.IsNullOrEmpty(stone.packName))
				{
					//パック名が存在する場合は表示
					if (localizedUISpriteHelper.gameObject.activeSelf == false)
						localizedUISpriteHelper.gameObject.SetActive(true);

					localizedUISpriteHelper.prefix = "word_pack" + stone.packName;
					localizedUISpriteHelper.UpdateSpriteName();
				}
				else
				{
					//パック名が存在しない場合は非表示
					if (localizedUISpriteHelper.gameObject.activeSelf == true)
						localizedUISpriteHelper.gameObject.SetActive(false);
				}
			}
		}

		var bonusI18nkey = "menu.shop.stone.name_and_count_format";
		var bonusLabel = trans.Find("Bonus/Label").GetComponent<I18n.LocalizableBase>();
		// For example, purchase 100 and provision 10 give a total of 110, so the plural key is
		// used. The bonus label receives "10" and the main label receives "110". A total of
		// exactly 1 selects the singular key.
		var tmpPurchaseAllCount = stone.purchase + stone.provision;
		bonusI18nkey += (tmpPurchaseAllCount == 1 ? ".singular" : ".plural");
		
		bonusLabel.I18nKey = bonusI18nkey;
		bonusLabel.I18nParameters = new string[]{stone.provision.ToString()};
		bonusLabel.UpdateTranslation();

		var cosmoI18nkey = "menu.shop.stone.cosmo_format.cosmo";
		var Label = trans.Find("Label").GetComponent<I18n.LocalizableBase>();
		Label.I18nKey = cosmoI18nkey;
		Label.I18nParameters = new string[] { tmpPurchaseAllCount.ToString() };
		Label.UpdateTranslation();
	} 
	
	/// <summary>
	/// Unlike _GetPriceForCamp, this lookup has no guard, so a missing platform or currency entry
	/// throws here.
	/// </summary>
	protected void UpdatePrice(Transform trans, IMasterShopStoneData stone)
	{
		var label = trans.Find("Button/Label").GetComponent<I18n.LocalizableBase>();
		label.SetTranslated(stone.platforms[_platform][_currency].label);
	}
	
	/// <summary>
	/// Stores the product id on the button so that OnBuyPressed can read it back from button.Data.
	/// </summary>
	protected void UpdateAction(Transform trans, string productId)
	{
		var background = trans.Find("Button/Background");
		var button = background.GetComponent<SimpleButton>();
		button.Data = productId;
		button.OnPressDelegate = OnBuyPressed;
	}

    /// <summary>
    /// Runs for every row on every frame. The product id must map to a valid balloon kind and the
    /// row transform must still exist. When the balloon is inside its display window, the code
    /// requests its resources and the kind's handler places it after the download. Outside the
    /// window, any existing balloon is released.
    /// </summary>
    protected override void UpdateBallon(BalloonManager.BalloonRowData targetRowData)
    {
        BalloonManager.BalloonIndexKind tmpIndexKind = BalloonManager.ConvertSoulIndex(targetRowData.ProductId);
        if (tmpIndexKind != BalloonManager.BalloonIndexKind.Invalid && targetRowData.RowTransform != null)
        {
            //現在の日付が、開始～終了日内だった表示 DateTime.Now
            BalloonManager.BalloonPlaceKind tmpPlaceKind = BalloonManager.BalloonPlaceKind.SoulList;
            if (BalloonManager.IsShowBalloon(tmpPlaceKind, tmpIndexKind) == true)
            {
                SG2.MasterBalloonData tmpBalloonData = BalloonManager.GetBalloonData(tmpPlaceKind, tmpIndexKind);
                //表示可能だったのでダウンロードチェック
                List<string> tmpResourcesIdList = BalloonManager.GetResourcesIdList(tmpBalloonData.balloonId);
                if (MenuCtrl != null)
                {
                    //ダウンロードしてから再表示▲吹き出しチェック
                    MenuCtrl.DownloadResourcesWithPopup(tmpResourcesIdList, true, true, onDidDownloadBalloon[tmpIndexKind]);
                }
            }
            else
            {
                //不要になった▲吹き出し破棄処理▲手動で生成したものはオブジェクトをDestoryしない破棄
                BalloonManager.ReleaseBalloon(targetRowData.RowBalloon);
                // Clearing the reference lets ShowSoulSaleBalloon take its create branch when the
                // balloon becomes visible again.
                targetRowData.RowBalloon = null;//ここをNULLしないと再表示できない
            }
        }
    }

    /// <summary>
    /// Finds the row for this balloon kind's product. If that row has no balloon, one is created.
    /// If it has a balloon with a different master balloon id, the old one is released and
    /// replaced. A balloon with the same id is left as it is, so repeated downloads do not rebuild
    /// it every frame.
    /// </summary>
    protected void ShowSoulSaleBalloon(BalloonManager.BalloonIndexKind indexKind)
    {
        SG2.MasterBalloonData tmpBalloonData = BalloonManager.GetBalloonData(BalloonManager.BalloonPlaceKind.SoulList, indexKind);
        string tmpProductId = BalloonManager.BalloonIndexes[indexKind];
        BalloonManager.BalloonRowData tmpRowBalloonData = GetBalloonRowData(tmpProductId);
        if (tmpRowBalloonData.RowBalloon != null)
        {
            if (tmpRowBalloonData.RowBalloon.balloonId != tmpBalloonData.balloonId)
            {
                //マスター値が、IDを再度取得した場合で、同じでない場合のみ変更
                BalloonManager.ReleaseBalloon(tmpRowBalloonData.RowBalloon);
                tmpRowBalloonData.RowBalloon = CreateSoulSaleBalloon(indexKind, tmpBalloonData, tmpRowBalloonData.RowTransform);
            }
        }
        else
        {
            tmpRowBalloonData.RowBalloon = CreateSoulSaleBalloon(indexKind, tmpBalloonData, tmpRowBalloonData.RowTransform);
        }
    }

    /// <summary>
    /// Download callback for kind Soul00001. It closes the download popup when one is given, and
    /// places the balloon only when the download reported no error. The six handlers below do the
    /// same for their own kinds.
    /// </summary>
    protected void ShowSoulSaleBalloon0001(SG2.ClientResourceError error, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
    {
        if (popup != null)
        {
            popup.Close();
        }
        
        if (error == null)
        {
            ShowSoulSaleBalloon(BalloonManager.BalloonIndexKind.Soul00001);
        }
    }
    protected void ShowSoulSaleBalloon0002(SG2.ClientResourceError error, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
    {
        if (popup != null)
        {
            popup.Close();
        }
        
        if (error == null)
        {
            ShowSoulSaleBalloon(BalloonManager.BalloonIndexKind.Soul00002);
        }
    }
    protected void ShowSoulSaleBalloon0003(SG2.ClientResourceError error, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
    {
        if (popup != null)
        {
            popup.Close();
        }
        
        if (error == null)
        {
            ShowSoulSaleBalloon(BalloonManager.BalloonIndexKind.Soul00003);
        }
    }
    protected void ShowSoulSaleBalloon0004(SG2.ClientResourceError error, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
    {
        if (popup != null)
        {
            popup.Close();
        }
        
        if (error == null)
        {
            ShowSoulSaleBalloon(BalloonManager.BalloonIndexKind.Soul00004);
        }
    }
    protected void ShowSoulSaleBalloon0005(SG2.ClientResourceError error, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
    {
        if (popup != null)
        {
            popup.Close();
        }
        
        if (error == null)
        {
            ShowSoulSaleBalloon(BalloonManager.BalloonIndexKind.Soul00005);
        }
    }
    protected void ShowSoulSaleBalloon0006(SG2.ClientResourceError error, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
    {
        if (popup != null)
        {
            popup.Close();
        }
        
        if (error == null)
        {
            ShowSoulSaleBalloon(BalloonManager.BalloonIndexKind.Soul00006);
        }
    }
    protected void ShowSoulSaleBalloon0007(SG2.ClientResourceError error, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
    {
        if (popup != null)
        {
            popup.Close();
        }
        
        if (error == null)
        {
            ShowSoulSaleBalloon(BalloonManager.BalloonIndexKind.Soul00007);
        }
    }
    
    /// <summary>
    /// Does a linear scan of the row keys for an exact match. It returns null when no row has this
    /// product id.
    /// </summary>
    protected BalloonManager.BalloonRowData GetBalloonRowData(string productId)
    {
        BalloonManager.BalloonRowData tmpRowData = null;
        foreach (string tmpProductId in rowBalloons.Keys)
        {
            if (tmpProductId == productId)
            {
                tmpRowData = rowBalloons[tmpProductId];
                break;
            }
        }
        return tmpRowData;
    }

    /// <summary>
    /// Creates the balloon object under the row at a fixed local offset. It always returns a
    /// Balloon instance, but balloonId and balloonObject are set only when both the master data and
    /// the created object are non-null.
    /// </summary>
    protected BalloonManager.Balloon CreateSoulSaleBalloon(BalloonManager.BalloonIndexKind indexKind, SG2.MasterBalloonData balloonData, Transform parent)
    {
        //とりあえずザックリ200ではなく50
        Vector3 tmpLocalPos = new Vector3(50f, 6f, -5f);
        GameObject tmpBalloonGo = UIPartsCreator.Instance.CreateBalloon(BalloonManager.BalloonPlaceKind.SoulList, indexKind, parent, tmpLocalPos);
        BalloonManager.Balloon tmpBalloon = new BalloonManager.Balloon();
        if (balloonData != null && tmpBalloonGo != null)
        {
            tmpBalloon.balloonId = balloonData.balloonId;
            tmpBalloon.balloonObject = tmpBalloonGo;
        }
        return tmpBalloon;
    }

	/// <summary>
	/// Acts on button release only. Disabling the component makes later presses return early until
	/// an error, cancel or failed master update turns it back on. When age confirmation is
	/// required, ExecutePurchase is passed to the age popup as its callback and runs from there.
	/// </summary>
	public void OnBuyPressed(bool isDown, SimpleButton button)
	{
		if (isDown || !this.enabled)
			return;
		
		this.enabled = false;
		_targetProductId = (string)button.Data;

        // 年齢申告が必要だった場合は年齢申告後に購入処理を始める
        if (AgeAuthenticationManager.Instance.IsNeedAgeAuthentication() == true)
        {
            FlexiblePopup tmpAgePopup = ScreenController.Instance.CreateAgeAuthenticationPopup(ExecutePurchase);
            tmpAgePopup.Show();
        }
        else
        {
            ExecutePurchase();
        }
	}
	
	/// <summary>
	/// Shows a limit error for products over the purchase limit, which also re-enables the screen
	/// when the user presses OK. Otherwise it goes to the store setup path using the product saved
	/// in _targetProductId.
	/// </summary>
	protected void ExecutePurchase()
	{
        if (AgeAuthenticationManager.Instance.IsOverPurchaseLimitPrice(_targetProductId) == true)
        {
            //購入上限の場合はエラーポップアップ
            ShowErrorPopup("over_purchase_limit_price");
        }
        else
        {
            StartPurchaseForAndroid(_targetProductId);
        }
	}
	
	/// <summary>
	/// Starts the store purchase for the registered user. The result callback first closes the top
	/// popup, which is the loading popup shown earlier, and then passes the result to
	/// OnPurchaseComplete.
	/// </summary>
	protected void StartPurchase(string productId, SimplePopup loading)
	{
		var userId = SG2Instance.User.Data.registry.userId;
		SG2Instance.Purchase.Purchase(userId, productId, (purchasedProductId, success, cancelled, error) =>
		                  {
			ScreenController.Instance.CloseTopPopup();
			
			OnPurchaseComplete(purchasedProductId, success, cancelled, error, loading);
		});
	}
	
	/// <summary>
	/// Shows the loading popup and starts the purchase directly, with no billing setup step.
	/// </summary>
	protected void StartPurchaseForiOS(string productId)
	{
		var loading = ScreenController.Instance.CreateCommunicationsLoadingPopup(true);
		loading.Show();
		
		StartPurchase(productId, loading);
	}
	
	/// <summary>
	/// Shows the loading popup, then sets up billing before purchasing. Both handlers are
	/// registered before Init, so whichever outcome Init reports finds its handler in place. On
	/// success the same loading popup is handed on to StartPurchase. On failure that popup is
	/// closed and a purchase error is shown.
	/// </summary>
	protected void StartPurchaseForAndroid(string productId)
	{
		var loading = ScreenController.Instance.CreateCommunicationsLoadingPopup(true);
		loading.Show();

		// フェーズ1 : IAB初期化完了後、購入処理を開始する
		IABManager.SucceededEventDelegate tmpOnSucceededInit = delegate() {

			StartPurchase( productId, loading );
		};

		// フェーズ2 : IAB初期化失敗した場合、エラーポップアップ表示
		IABManager.FailedEventDelegate tmpOnFailedInit = delegate( string _ ) {
			
			ScreenController.Instance.CloseTopPopup();
			ShowErrorPopup("shop_stone_purchase_error");
		};

		// IAB初期化
		IABManager.Instance.SetSucceededEventHandler( tmpOnSucceededInit );
		IABManager.Instance.SetFailedEventHandler( tmpOnFailedInit );
		IABManager.Instance.Init ();
	}
	
	/// <summary>
	/// Calls onComplete at once for users without a registered account. Otherwise it prepares
	/// recovery data for the user and then either finishes or starts the recovery coroutine.
	/// </summary>
	protected void StartCleanUpAndRecoverPurchase(Action onComplete)
	{
		if (!SG2Instance.UserAccount.IsRegistered) {
			if (onComplete != null)
				onComplete();
			return;
		}

		var userId = SG2Instance.User.Data.registry.userId;

		SG2Instance.Purchase.CreateRecoverUserPurchaseData(userId);

		var cleanUpConfCount = 0;
		var recoverConfCount = 0;

		if ((cleanUpConfCount + recoverConfCount) <= 0) {
			if (onComplete != null)
				onComplete();
			return;
		}

		// When purchases will be recovered, a notice popup comes first and the coroutine starts
		// only after the user presses OK. Cleanup alone starts at once.
		if (recoverConfCount > 0) {
			ShowRecoverStartPopup(() => {

				StartCoroutine(_StartRecoverPurchase(onComplete));
			});

		} else {

			StartCoroutine(_StartRecoverPurchase(onComplete));
		}
	}
	
	/// <summary>
	/// Processes pending purchases one at a time. The _execute flag stops a new call from starting
	/// until the previous callback has advanced index, and the loop yields once per frame while
	/// waiting. Cleanup results are only logged. The loading popup is closed, and onComplete
	/// called, only after both loops finish.
	/// </summary>
	protected IEnumerator _StartRecoverPurchase(Action onComplete)
	{
		Dbg.Warning("Start StartRecoverPurchase");

		var loading = ScreenController.Instance.CreateCommunicationsLoadingPopup(true);
		loading.Show();

		var userId = SG2Instance.User.Data.registry.userId;
		var count = SG2Instance.Purchase.CleanUpPurchaseCount(userId);
		var index = 0;
		var _execute = false;

		Dbg.Warning("CleanUpPurchase" + " Count:" + count);

		while (index < count) {
			if (!_execute) {
				Dbg.Warning("CleanUpPurchase" + " process index:" + index);

				_execute = true;
				SG2Instance.Purchase.CleanUpPurchase(userId, (productId, success, cancelled, error) =>
				                         {

					Dbg.Warning("CleanUpPurchase" +" productId:"+ productId +" success:"+ success +" cancelled:"+ cancelled +" error:"+ error);
					
					++index;
					_execute = false;
				});
			}
			yield return null;
		}

		count = SG2Instance.Purchase.GetRecoverPurchaseCount(userId);
		index = 0;
		_execute = false;

		Dbg.Warning("RecoverPurchase" + " Count:" + count);

		while (index < count) {
			if (!_execute) {
				Dbg.Warning("RecoverPurchase" + " process index:" + index);

				_execute = true;
				SG2Instance.Purchase.RecoverPurchase(userId, (productId, success, cancelled, error) =>
				                         {
					
					Dbg.Warning("RecoverPurchase" + " productId:" + productId + " success:" + success + " cancelled:" + cancelled + " error:" + error);
					
					// A failed recovery moves straight on to the next item. A successful one shows
					// the success popup and continues only after the user presses OK.
					if (!success) {
						++index;
						_execute = false;
						return;
					}
					
					OnPurchaseSuccess(productId, () => {
						
						++index;
						_execute = false;
					});
				});
			}
			yield return null;
		}

		ScreenController.Instance.CloseTopPopup();

		onComplete();
		
		Dbg.Warning("End StartRecoverPurchase");
	}
	
	/// <summary>
	/// On success the screen stays disabled while the user status update runs. On cancel the screen
	/// closes the loading popup and turns itself back on. Any other failure shows an error popup.
	/// </summary>
	protected void OnPurchaseComplete(string productId, bool success, bool cancelled, string error, SimplePopup loading)
	{
		if (success)
		{
			// The master price is converted to an int and then divided by 100 with integer
			// division. For example, 12000 becomes 120 and 12050 also becomes 120. A price of 0
			// from a failed lookup gives 0.
			uint price = _GetPriceForCamp(productId);
			int i = (int) price /100;
			// Errors from the tracking calls are only logged, so a failure there does not stop the
			// success flow below.
			try{

				FoxPlugin.addParameter("_sku", productId);
				FoxPlugin.addParameter("_price", i+"");
				FoxPlugin.sendLtv(3636);
				FoxPlugin.sendEventPurchase("PURCHASE","FIX",null,null,productId,productId,i, 1,"JPY");
				FiveRocksUnity.FiveRocks.TrackPurchase(productId, "JPY", i, null);
			} catch (Exception e){
				Debug.LogError(e.Message);
			}

			PurchaseAnalytics( productId, price );

			// ユーザーステータス更新に送って、結果次第で OnPurchaseSuccess を呼ぶ
			CallUserStatusUpdateOnPurchaseSuccess(productId); 
		}
		else
		if (cancelled)
		{
			OnPurchaseCancel(productId, error, loading);
		}
		else
		{
			OnPurchaseError(productId, error);
		}
	}
	
	/// <summary>
	/// Refreshes the user status, including balloons, before showing success. If the API reports an
	/// error the screen stays disabled and no success popup appears. In both branches the callback
	/// returns false to ExecuteClientAPI.
	/// </summary>
	protected void CallUserStatusUpdateOnPurchaseSuccess( string productId )
	{
		var req = new UserStatusAPI();
		req.Request.balloons = true;
		ScreenController.Instance.ExecuteClientAPI(req, "users_status", 
		                                           ( APIError error ) => {
			Debug.Log("[ShopStonePurhaseScreen] User status update after purchase");

			if ( error != null )
			{
				// 致命的なAPIエラー
				this.enabled = false;
				return false;
			}

			// 購入処理成功
			OnPurchaseSuccess( productId );
			return false;
		},
		PurchaseManager.UserStatusAPIAfterPurchaseErrorDialogTypeHandler,
		true,
		false);
	}

	/// <summary>
	/// After the user confirms the success popup, this screen is popped.
	/// </summary>
	protected void OnPurchaseSuccess( string productId )
	{
		OnPurchaseSuccess(productId, () => {
			ScreenController.Instance.PopScreen();
		});
	}
	
	/// <summary>
	/// Reads the purchased amount from master data and the user's new total from a fresh UserProxy,
	/// after the virtual UpdateUserProxy hook has run. These two values become the message
	/// parameters. A pack total of exactly 1 selects the singular message key.
	/// </summary>
	protected void OnPurchaseSuccess(string productId, Action onComplete)
	{

		var stone = _stones[productId];
		var purchaseStone = stone.purchase + stone.provision;
		_userProxy = new SG2.UserProxy();
		UpdateUserProxy();
		
		var messageKey = "stone_purchased_format." + (purchaseStone == 1 ? I18nInstance.LocalizeI18nKeyForPlatform("singular") : I18nInstance.LocalizeI18nKeyForPlatform("plural"));
		
		var newTatomebaStone = _userProxy.purchase + _userProxy.provision;
		
		var popup = ScreenController.Instance.CreateSimpleMessagePopup(messageKey, new string[] {
			
			purchaseStone.ToString(), newTatomebaStone.ToString(),
		});
		// The popup.enabled check keeps repeated release events from closing the popup twice or
		// running onComplete twice.
		popup.SetupMiddleButton("ok", (isDown, button) => {
			if (!isDown && popup.enabled) {
				popup.Close();
				
				if (onComplete != null)
					onComplete();
			}
		});
		popup.Show();
	}
	
	/// <summary>
	/// With no parameters it shows a plain message. With parameters it shows a detail popup that
	/// carries the message key and those parameters. Pressing OK closes the popup and re-enables
	/// the screen, so the user can press buy again.
	/// </summary>
	protected void ShowErrorPopup(string message, string[] parms = null)
	{
		SimpleMessagePopup popup;
		if (parms == null) {
			popup = ScreenController.Instance.CreateSimpleMessagePopup(message);
		} else {
			popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup("communications_failed", message, null, parms);
		}

		popup.SetupMiddleButton("ok", (isDown, button) => {
			if (!isDown && popup.enabled) {
				popup.Close();
				
				this.enabled = true;
			}
		});
		popup.Show();
	}

    /// <summary>
    /// After OK, it continues the master data update. If that fails the screen is re-enabled. If it
    /// succeeds, the updated notice is shown.
    /// </summary>
    protected void ShowMasterInvalidErrorPopup()
    {
        SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(
                               "communications_failed", "shop_master_invalid_error");

        popup.SetupMiddleButton("ok", (isDown, button) => {
            if ( !isDown && popup.enabled ) {
                popup.Close();

                ScreenController.Instance.ContinueUpdateMasterData(( bool success )=>{
                    
                    // 失敗してたら終わる
                    if ( success == false )
                    {
                        this.enabled = true;
                        return;
                    }
                    
                    // ポップアップ表示
                    ShowMasterUpdatedPopup();
                    
                }, 0);
            }
        });
        popup.Show();
    }

    /// <summary>
    /// After OK, the screen is flagged for auto-pop and its contents object is destroyed. A new
    /// instance of this screen's prefab is then pushed so the list is rebuilt from the updated
    /// master data.
    /// </summary>
    protected void ShowMasterUpdatedPopup()
    {
        SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("shop_master_updated");
        
        popup.SetupMiddleButton("ok", (isDown, button) => {
            if ( !isDown && popup.enabled ) {
               popup.Close();

                // 自動遷移フラグ
                _autoPopscreen = true;
                
                // マスターデータの更新で作り直すので、強制的にゲームオブジェクトを削除する
                if (_contentsGo != null)
                {
                    // The field is cleared before Destroy, so nothing later sees a reference to
                    // the destroyed contents.
                    GameObject tmpContentsGo = _contentsGo;
                    _contentsGo = null;
                    Destroy(tmpContentsGo);
                }

                // 自身を差し替える
                ScreenController.Instance.PushScreen(_prefab);
            }
        });
        popup.Show();
    }

    protected void ShowRecoverStartPopup(Action onComplete)
    {
        var popup = ScreenController.Instance.CreateSimpleMessagePopup("shop_recover_start");
        popup.SetupMiddleButton("ok", (isDown, button) => {
            if (!isDown && popup.enabled) {
                popup.Close();
                
                if (onComplete != null)
                    onComplete();
            }
        });
        popup.Show();
    }

	/// <summary>
	/// An empty error becomes "undefined" so that the detail popup always has a string to show. The
	/// "master_update_required" error goes to the master update flow instead of the general
	/// purchase error.
	/// </summary>
	public void OnPurchaseError(string productId, string error)
	{
		_userProxy = new SG2.UserProxy();
		UpdateUserProxy();

		// エラー表記
		if (string.IsNullOrEmpty(error)) {
			error = "undefined";
		}
		var tmpParms = new string[] { error };

		// マスタ無効時は専用のポップアップを表示
		if ( error == "master_update_required" ) {
			ShowMasterInvalidErrorPopup();
		}
		else {
			ShowErrorPopup("shop_stone_purchase_error", tmpParms);
		}
	}
	
	/// <summary>
	/// Closes the loading popup itself when one is passed, and turns the screen back on so another
	/// purchase can start.
	/// </summary>
	public void OnPurchaseCancel(string productId, string error, SimplePopup loading)
	{
		_userProxy = new SG2.UserProxy();
		UpdateUserProxy();
		
		if (loading != null)
			loading.Close();
		
		this.enabled = true;
	}
	
	/// <summary>
	/// Empty here. It is called after _userProxy is recreated on success, error and cancel, so a
	/// subclass can fill the proxy at those points.
	/// </summary>
	protected virtual void UpdateUserProxy()
	{
	}

	/// <summary>
	/// Adds the user's segmentation values and then sets product_id, which overwrites any existing
	/// key of that name. The amount uses floating-point division, so 12050 becomes 120.5, unlike
	/// the integer value sent in OnPurchaseComplete.
	/// </summary>
	protected void PurchaseAnalytics( string productId, uint price )
	{

		var segmentation = new Dictionary<string, string>(4);
		SG2Instance.AddUserSegmentation(segmentation);
		// SKUを代入
		segmentation["product_id"] = productId;

		CountlyManager.Emit(
			"purchase", 1L, price / 100d, segmentation);
	}

}
