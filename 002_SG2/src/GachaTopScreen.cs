using UnityEngine;
using System.Collections.Generic;
using SG2;
using I18n;

/// <summary>
/// Lottery top screen. It builds the single row, sends button presses to a confirmation, a direct
/// spin or an insufficient-funds screen, and opens the odds page.
/// </summary>
public class GachaTopScreen : SimpleListMenuScreen
{
	protected UserProxy _userProxy;

	/// <summary>
	/// The gacha top row prefab.
	/// </summary>
	public GameObject gachaTopRowPrefab;
	
	/// <summary>
	/// The gacha top row contents.
	/// </summary>
	protected GachaTopRowContents gachaTopRow;
	
	/// <summary>
	/// The gacha confirm content prefab.
	/// </summary>
	public GameObject gachaConfirmContentPrefab;

	/// <summary>
	/// The gacha In sufficient content prefab.
	/// </summary>
	public GameObject gachaInsufficientContentPrefab;

	/// <summary>
	/// The gacha spin.
	/// </summary>
	private GachaSpin _gachaSpin;
	
	/// <summary>
	/// The gacha identifier.
	/// </summary>
	protected uint _gachaId;
	
	/// <summary>
	/// The gacha data.
	/// </summary>
	protected IMasterGachaData _gacha;

	/// <summary>
	/// The gacha tag.
	/// </summary>
	protected string _context = "gacha_screen";
	
	/// <summary>
	/// The _is use ticket.
	/// </summary>
	private bool _isUseTicket = false;

	/// <summary>
	/// Do nothing
	/// </summary>
	public override void Instantiate()
	{
	}

	/// <summary>
	/// Gacha for pop context.
	/// </summary>
	public override void PopContext ()
	{
		base.PopContext ();

		// Returning to this screen reloads the row with a fresh UserProxy, so the balance and step
		// count reflect any spin made since.
		if( _gacha == null ){ return; }

		_userProxy = new UserProxy ();
		gachaTopRow.LoadGacha (_gachaId, _gacha, _userProxy);
	}

	/// <summary>
	/// Loads the gacha.
	/// </summary>
	/// <param name="gachaId">Gacha identifier.</param>
	/// <param name="gacha">Gacha.</param>
	public void LoadGacha(uint gachaId, IMasterGachaData gacha)
	{
		_gachaId = gachaId;
		_gacha = gacha;

		_userProxy = new UserProxy();
		
		// GachaSpin must sit on the same object as this screen, and OnSpinError is set before any
		// button can trigger a spin.
		_gachaSpin = this._transform.GetComponent<GachaSpin>();
		_gachaSpin.OnSpinErrorDelegate = OnSpinError;
		
		// base.Instantiate builds the grid through BuildCells, which assigns gachaTopRow, so it
		// must run before gachaTopRow is used.
		base.Instantiate();
		
		gachaTopRow.LoadGacha(_gachaId, _gacha, _userProxy);

		// gacha button settings
		UpdateAction();
	}
	
	/// <summary>
	/// Builds the localized header.
	/// </summary>
	/// <param name="localizedHeader">Localized header.</param>
	protected override void BuildLocalizedHeader (LocalizableBase localizedHeader)
	{
		localizedHeader.SetTranslated(_gacha.name.ToString());
	}
	
	/// <summary>
	/// Initializes the grid.
	/// </summary>
	protected override void InitializeGrid()
	{
		_grid.side = UISimpleGrid.Side.Center;

		base.InitializeGrid ();
	}
	
	/// <summary>
	/// Builds the cells.
	/// </summary>
	/// <returns>The cells.</returns>
	/// <param name="t">T.</param>
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		//
		// プレミアムくじのコンテンツ
		//

		var go = NGUIUtils.InstantiateFarAway(gachaTopRowPrefab, t);
		// Only one row is built, and it is kept so LoadGacha and UpdateAction can reach it.
		gachaTopRow = go.GetComponent<GachaTopRowContents>();
		var cell = go.GetComponent<UISimpleGridCell>();

		if (cell != null)
		{
			yield return cell;
		}
	}//BuildCells()

	/// <summary>
	/// Updates the action.
	/// </summary>
	protected void UpdateAction()
	{
		gachaTopRow.singleGachaButton.OnPressDelegate = OnButtonPressed;
		gachaTopRow.firstFreeGachaButton.OnPressDelegate = OnButtonPressed;
		gachaTopRow.multipleGachaButton.OnPressDelegate = OnButtonPressed;
		gachaTopRow.stepUpGachaButton.OnPressDelegate = OnButtonPressed;
		gachaTopRow.ratioViewButton.OnPressDelegate = OpenWebView;
	}

	/// <summary>
	/// Ons the button pressed.
	/// </summary>
	/// <param name="isDown">If set to <c>true</c> is down.</param>
	/// <param name="button">Button.</param>
	protected void OnButtonPressed(bool isDown, SimpleButton button)
	{
		// Acts only on release. The screen is disabled next so a second tap cannot start another
		// spin while one is in progress.
		if (this.enabled && !isDown)
		{
			// When the character limit is reached the screen stays enabled, because the return
			// comes before the disable.
			if (!MenuController.Instance.CheckCharactersLimit())
				return;
			
			this.enabled = false;

			var data = (GachaTopSpinData)button.Data;
			uint spinCount = data.SpinCount;
			uint freeBonus = data.FreeBonus;

			bool isFirstFree = false;

			// The same test as GachaTopRowContents.LoadGacha, run again so a spin made since the
			// row loaded is taken into account.
			if (_gacha.isFirstFree && (GachaCommon.GetGachaHistoryData (_gachaId) == null))
			{
				isFirstFree = true;
			}
			
			uint price = 0;
			uint have = 0;

			if (_gacha.IsPremiumGacha || _gacha.IsStepUpGacha)
			{
				// Currency is refreshed before any price is compared with the balance. The
				// comparison and the screen that follows both run inside the callback.
				SG2Instance.Purchase.UpdateCurrency(() => {
				if (_gacha.IsStepUpGacha)
				{
					_isUseTicket = false;
					price = GachaCommon.GetNextStepUpPrice(_gacha, _gachaId);
					have = _userProxy.GetDeviceCurrencyAmount();

					if (have >= price)
					{
						ShowGachaConfirmScreen(price, have, _isUseTicket, isFirstFree, spinCount, freeBonus);
					}
					else
					{
						_gachaSpin.ShowPointsInsufficientErrorPopup(_gacha, price, have, spinCount, freeBonus);
					}
				}
				else
				{
					// A new UserProxy is built after the refresh, so this branch reads the updated
					// balance.
					_userProxy = new UserProxy ();
					uint ticket = _userProxy.GetTicketAmount ();
					// ticketCost is not used, and tickets are never chosen for payment here.
					uint ticketCost = _gacha.tickets * spinCount;

					// A first free spin goes to confirmation even when the balance is short.
					if (isFirstFree)
					{
						// 初回無料の場合
						_isUseTicket = false;
						price = _gacha.price * spinCount;
						have = _userProxy.GetDeviceCurrencyAmount();

						ShowGachaConfirmScreen(price, have, _isUseTicket, isFirstFree, spinCount, freeBonus);
					}
					else
					{
						_isUseTicket = false;
						price = _gacha.price * spinCount;
						have = _userProxy.GetDeviceCurrencyAmount();

						if (have >= price)
						{
							ShowGachaConfirmScreen(price, have, _isUseTicket, isFirstFree, spinCount, freeBonus);
						}
						else
						{
							_gachaSpin.ShowPointsInsufficientErrorPopup(_gacha, price, have, spinCount, freeBonus);
						}
					}
				}
				});
			}
			else
			{
				// Friend lotteries skip both confirmation and the currency refresh, and spin
				// immediately when the points cover the price. For example, 3 draws at 200 need
				// 600 points.
				_isUseTicket = false;
				price = _gacha.price * spinCount;
				have = _userProxy.friendPoints;

				if (have >= price)
				{
					_gachaSpin.SpinGacha(_userProxy, _gachaId, _gacha, _isUseTicket, isFirstFree, spinCount, freeBonus, false);
				}
				else
				{
					_gachaSpin.ShowPointsInsufficientErrorPopup(_gacha, price, have, spinCount, freeBonus);
				}
			}
		}
	}
	
	/// <summary>
	/// Opens the web view.
	/// </summary>
	/// <param name="isDown">If set to <c>true</c> is down.</param>
	/// <param name="button">Button.</param>
	protected void OpenWebView(bool isDown, SimpleButton button)
	{
		if (!this.enabled || isDown)
		{
			return;
		}

		// クエリパラメータの生成
		string url = WebViewUtils.GetStandardQueryParameters() + 
						string.Format("&gacha={0}", _gachaId);

		// Input stays disabled while the odds page loads and is enabled again when the popup
		// closes.
		this.enabled = false;
		ScreenController.Instance.ShowAlertPopup("http://www.game-portal.example/gacharatio/gacharatio.html" + url, "popup.main.loading_gacha_details", _context, () => {
			this.enabled = true;
		});
	}

	/// <summary>
	/// Shows the gacha confirm screen.
	/// </summary>
	/// <param name="cost">Cost.</param>
	/// <param name="have">Have.</param>
	/// <param name="isUseTicket">If set to <c>true</c> is use ticket.</param>
	/// <param name="isFirstFree">If set to <c>true</c> is first free.</param>
	/// <param name="spinCount">Spin count.</param>
	protected void ShowGachaConfirmScreen(uint cost, uint have, bool isUseTicket, bool isFirstFree, uint spinCount, uint freeBonus)
	{
		// The confirm screen receives this screen's current _userProxy. After a premium refresh,
		// that is the proxy built inside the callback.
		ScreenController.Instance.PushScreen(gachaConfirmContentPrefab, (screen) => {
			var screenContent = (GachaConfirmScreen)screen;
			screenContent.Setup(_userProxy, _gachaId, _gacha, cost, have, isUseTicket, isFirstFree, spinCount, freeBonus);
		});
	}

	/// <summary>
	/// Ons the spin error.
	/// </summary>
	protected void OnSpinError()
	{
		// This is the only place in this file where input is enabled again after a failed spin. A
		// successful spin leaves the screen disabled until something else re-enables it.
		this.enabled = true;
	}
}

/// <summary>
/// Gacha top spin data.
/// </summary>
public class GachaTopSpinData
{
	protected uint _spinCount = 0;
	protected uint _freeBonus = 0;

	/// <summary>
	/// Gets the spin count.
	/// </summary>
	/// <value>The spin count.</value>
	public uint SpinCount { get { return _spinCount; } set { _spinCount = value; } }

	/// <summary>
	/// Gets the free bonus.
	/// </summary>
	/// <value>The free bonus.</value>
	public uint FreeBonus { get { return _freeBonus; } set { _freeBonus = value; } }
}
