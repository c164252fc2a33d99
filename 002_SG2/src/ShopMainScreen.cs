/*
 * Builds the shop's main list menu with three rows (buying stones, recovering stamina and
 * enlarging the character box) and runs each row's flow. The component's enabled flag works as a
 * busy lock: each press handler returns early while it is false and clears it, and later steps
 * such as failure callbacks, cancelled spend popups and result popups set it back. The stamina and
 * box flows both run login, a currency refresh, a spend confirmation popup and then a client API
 * call whose callbacks show the result. The Soul balloon on the stone row is drawn only after its
 * resources download.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SG2;

/// <summary>
/// ショップメインメニュー.
/// スクリーンの作り方の例としてということで、ミニマムな感じで.
/// </summary>
public class ShopMainScreen : StandardListMenuScreen
{
	public GameObject tradeItemsPrefab;
	public UIFont rowTitleFont;

	protected MenuController menuCtrl;
	/// <summary>
	/// Looks the controller up by scene path on first use and caches it; while the object is
	/// absent, each access searches again and returns null.
	/// </summary>
	public MenuController MenuCtrl {
		get {
			if( menuCtrl == null ) {
				GameObject obj = GameObject.Find("UIRoot/Camera/Menu");
				if( obj != null ) {
					menuCtrl = obj.GetComponent<MenuController>();
				}
			}

			return menuCtrl;
		}
	}

	// analytics
	protected string _context = "menu.shop_main";

	protected override void BuildLocalizedHeader (I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.shop.main";
		localizedHeader.UpdateTranslation();
	}

	/// <summary>
	/// Only the stone row carries real balloon kinds (ShopList, Soul), which UpdateBallon and
	/// GetBalloonTargetMenu match on; the other rows use Invalid.
	/// </summary>
	protected override Menu[] BuildMenuListData ()
	{
		return new Menu[] {
			// 石の購入
			new Menu(
				OnBuyStonesPressed,
				I18nInstance.LocalizeI18nKeyForPlatform("shop.buy_stones"),
				null,
				null,
				null,
				I18nInstance.LocalizeRegularNameForPlatform("icon_currency_L"),
				null,
				null,
				BalloonManager.BalloonPlaceKind.ShopList,
				BalloonManager.BalloonIndexKind.Soul
				),
			// スタミナの回復
			new Menu(
				OnRecoverStaminaPressed,
				"shop.recover_stamina",
				null,
				I18nInstance.LocalizeI18nKeyForPlatform("shop.recover_stamina"),
				null,
				"icon_staminaMax",
				null,
				null,
				BalloonManager.BalloonPlaceKind.Invalid,
				BalloonManager.BalloonIndexKind.Invalid
				),
			// ボックス数を追加する
			new Menu(
				OnExtendCharactersPressed,
				"shop.extend_characters",
				null,
				null,
				null,
				"icon_addParty",
				null,
				null,
				BalloonManager.BalloonPlaceKind.Invalid,
				BalloonManager.BalloonIndexKind.Invalid
				),
			};
	}

	protected override void UpdateTitle ( Transform trans, string key, object[] prms )
	{
		// The row font is set before the base update, which then fills in the title text.
		var titleLabel = trans.Find("Title").GetComponent<LocalizedUILabelHelper>();
		titleLabel.Label.font = rowTitleFont;
		base.UpdateTitle(trans, key, prms);
	}

	// 石の購入
	protected void OnBuyStonesPressed ( SimpleButton button )
	{
		if( enabled ) {
			enabled = false;

			// The lock is released here, and this callback is passed both to the beta check and to
			// the purchase screen, so it clears whatever the success value.
			Action<bool> purchaseInterrupt = (success) => {
				enabled = true;
			};

			ScreenController.BetaCheckMethodDelegate checkMethod = () => {
				// β版の確認が取れたら、通常フロー.
				MenuController.Instance.ShowPurchaseScreen (( success) => {
					purchaseInterrupt(success);
				});
			};
			StartCoroutine(MenuController.Instance.CheckBetaTestOnPurchase(checkMethod, purchaseInterrupt));
		}
	}

	// スタミナの回復
	protected void OnRecoverStaminaPressed ( SimpleButton button ) 
	{
		if( enabled ) {
			enabled = false;

			// A failed login releases the lock at once; when stamina is already full,
			// ConfirmRecoveryStamina shows the limit popup and leaves the lock for that popup's OK
			// button.
			ScreenController.Instance.ContinueLoginUser(( success ) => {
				if (!success) {
					enabled = true;
					return;
				}

				if(ConfirmRecoveryStamina()) {
					// 所持石数を更新する.
					SG2Instance.Purchase.UpdateCurrency(()=> {
						// 通常処理.
						ShowRecoverStaminaConfirmationPopup();
					});
				}
			}, ScreenController.ShowLoginReason.LoginRequired);
		}
	}

	protected bool ConfirmRecoveryStamina()
	{
		var userData = new UserProxy();
		// Example: stamina 40 of max 50 returns true and the flow continues; 50 of 50 shows the
		// limit popup and returns false.
		if (userData.Stamina < userData.maxStamina) {
			return true;
		}

		var popup = ScreenController.Instance.CreateSimpleMessagePopup ("shop_stamina_recovery_limit");
		// The button reacts only on release and only while the popup is still enabled, then closes
		// it and releases the screen's lock; the other result popups follow the same pattern.
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				enabled = true;
			}
		});
		popup.Show();

		return false;
	}

	protected void ShowRecoverStaminaConfirmationPopup ()
	{
		SpendPopup.SpendType spendType;
		uint recoveryStaminaTicketCost = 0;
		uint recoveryStaminaCurrencyCost = 0;
		var userData = new UserProxy();

		recoveryStaminaTicketCost = SG2Instance.Master.Data.commonDefinitions.recoverStaminaTickets;
		recoveryStaminaCurrencyCost = SG2Instance.Master.Data.commonDefinitions.recoverStaminaPrice;
		spendType = SpendPopup.SpendType.Currency;

		// The spend popup is shown with the currency price and the device currency balance, even
		// though the payment chosen below may use tickets.
		uint recoveryCost = recoveryStaminaCurrencyCost;
		uint useTicketAmount = userData.GetDeviceCurrencyAmount();

		ScreenController.Instance.ShowSpendPopup (SpendPopup.SpendSituation.Stamina, spendType, recoveryCost, useTicketAmount, false, delegate(bool cancelled) {
			if(!cancelled) {
				// Tickets take priority. With a ticket cost of 1 and 2 tickets held, tickets are
				// spent. With 0 tickets and currency at least the price, currency is spent.
				// Otherwise the insufficient-stones popup ends the flow.
				if(userData.GetTicketAmount() >= recoveryStaminaTicketCost) {
					RecoverStamina(true);
				} else if(userData.GetDeviceCurrencyAmount() >= recoveryStaminaCurrencyCost) {
					RecoverStamina(false);
				} else {
					MenuController.Instance.ShowShopStoneInsufficient(delegate(bool success) {
						enabled = true;
					});
				}
			} else {
				enabled = true;
			}
		});
	}

	protected void RecoverStamina(bool useTickets)
	{
		var request = new ShopStaminaRequest();
		request.useTickets = useTickets;
		var api = new ShopStaminaAPI(request);

		ScreenController.Instance.ExecuteClientAPI(
			api,
			"shop_stamina",
			delegate(APIError error) {
				// On error, only the lock is released; on success, analytics are sent and the lock
				// stays held until the result popup's OK button.
				if(error != null) {
					enabled = true;
					return true;
				}

				ScreenController.Instance.RecoverStaminaAnalytics(request, _context, null);

				OnDidRecoverStaminaSuccessfully();
				return true;
			},
			ScreenController.Instance.ShopStaminaErrorHandler,
			true
		);
	}

	protected void OnDidRecoverStaminaSuccessfully()
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup ("stamina_recovered");
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				enabled = true;
			}
		});
		popup.Show();
	}


	// ボックス数を追加する
	protected void OnExtendCharactersPressed ( SimpleButton button )
	{
		if( enabled ) {
			enabled = false;

			// This is the same login and currency-refresh sequence as stamina recovery, but with
			// no pre-check, so the slot limit is tested only after the player confirms.
			ScreenController.Instance.ContinueLoginUser(( success ) => {
				if (!success) {
					enabled = true;
					return;
				}

				// 所持石数を更新する.
				SG2Instance.Purchase.UpdateCurrency (() => {
					ShowExtendCharactersConfirmationPopup ();
				});
			}, ScreenController.ShowLoginReason.LoginRequired);
		}
	}

	protected void ShowExtendCharactersConfirmationPopup ()
	{
		SpendPopup.SpendType spendType;
		uint boxExpandCurrencyCost = 0;
		uint useTicketAmount = 0;

		var userData = new UserProxy();

		boxExpandCurrencyCost = SG2Instance.Master.Data.commonDefinitions.boxExpandPrice;
		spendType = SpendPopup.SpendType.Currency;

		uint boxExpandCost = boxExpandCurrencyCost;
		useTicketAmount = userData.GetDeviceCurrencyAmount();

		ScreenController.Instance.ShowSpendPopup(SpendPopup.SpendSituation.ExtendCharacters, spendType, boxExpandCost, useTicketAmount, false, delegate(bool cancelled) {
			if(!cancelled) {
				// A full box shows the max-characters popup before any payment check, and that
				// popup's OK releases the lock.
				if( !CheckCharacterSlots_ExtendBox() ) {
					ShowMaxCharacters();
					return;
				}

				// Box expansion here is paid only with currency; ExtendCharacters(false) starts
				// when the balance covers boxExpandPrice.
				if(userData.GetDeviceCurrencyAmount() >= boxExpandCurrencyCost) {
					StartCoroutine(ExtendCharacters(false));
				} else {
					// Reached only when the balance is below the price; the insufficient-stones
					// popup appears when CheckUserStone_ExtendBox returns false.
					if( !CheckUserStone_ExtendBox() ) {
						MenuController.Instance.ShowShopStoneInsufficient(delegate(bool success) {
							enabled = true;
						});
					}
				}

			} else {
				enabled = true;
			}
		});
	}
	/// <summary>
	/// Runs as a coroutine but ends right after issuing the request, and the outcome arrives
	/// through the API callbacks. The request carries the current box size, the price (tickets or
	/// currency, per useTickets) and the expansion size; each stays 0 when its source data is
	/// missing.
	/// </summary>
	protected IEnumerator ExtendCharacters(bool useTickets)
	{
		var sp = ScreenController.Instance.CreateCommunicationsLoadingPopup(true);
		sp.Show();

		uint maxCharacters = 0;
		uint boxExpandTickets = 0;
		uint boxExpandPrice = 0;
		uint boxExpandAdditionalSize = 0;

		if (SG2Instance.User != null && SG2Instance.User.Data != null && SG2Instance.User.Data.profile != null) {
			maxCharacters = SG2Instance.User.Data.profile.maxCharacters;
		}

		if (SG2Instance.Master != null && SG2Instance.Master.Data != null && SG2Instance.Master.Data.commonDefinitions != null) {
			if( useTickets ) {
				boxExpandPrice = SG2Instance.Master.Data.commonDefinitions.boxExpandTickets;
			} else {
				boxExpandPrice = SG2Instance.Master.Data.commonDefinitions.boxExpandPrice;
			}
			boxExpandAdditionalSize = SG2Instance.Master.Data.commonDefinitions.boxExpandAdditionalSize;
		}

		var request = new ShopExpandBoxRequest();
		request.maxCharacters = maxCharacters;
		request.boxExpandAdditionalSize = boxExpandAdditionalSize;
		request.boxExpandPrice = boxExpandPrice;
		request.useTickets = useTickets;

		var api = new ShopExpandBoxAPI(request);

		ScreenController.Instance.ExecuteClientAPI(
			api,
			"extend_box",
			delegate(APIError error) {
				if(error == null) {
					// analytics
					ScreenController.Instance.ExpandBoxAnalytics(request, _context);
					OnDidExtendCharactersSuccessfully();
				} else {
					// Failure shows the communications popup and releases the lock; success keeps
					// the lock until the result popup's OK.
					var popup = ScreenController.Instance.CreateCommunicationsFailedMessagePopup ();
					popup.Show();
					enabled = true;
				}
				return true;
			},
			delegate(APIError error2, string context2) {
				// Maps server error codes to a dialog type. Unlisted codes keep the CANCEL_RETRY
				// default, "stones_not_confirmed" gets HIDE_AND_CLOSE, network and response codes
				// get RETRY, and validation or balance codes get OK.
				ScreenController.APIErrorDialogType category = ScreenController.APIErrorDialogType.CANCEL_RETRY;

				switch (error2.Code) {
				case "system_timeout":
				case "system_failure":
				case "unspecified":
					category = ScreenController.APIErrorDialogType.CANCEL_RETRY;
					break;
				case "master_invalid":
				case "status_invalid":
				case "max_characters_limit":
				case "profile_invalid":
				case "tickets_insufficient":
				case "syntax_invalid":
				case "account_invalid":
				case "deka_coins_insufficient":
				case "stones_insufficient":
					category = ScreenController.APIErrorDialogType.OK;
					break;
				case "stones_not_confirmed":
					category = ScreenController.APIErrorDialogType.HIDE_AND_CLOSE;
					break;
				case "internet_unreachable":
				case "connection":
				case "response_read":
				case "response_parse":
					category = ScreenController.APIErrorDialogType.RETRY;
					break;
				}
				return category;
			},
			true
		);
		yield break;
	}

	protected void OnDidExtendCharactersSuccessfully()
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup ("extend_characters");
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				enabled = true;
			}
		});
		popup.Show();
	}

	/// <summary>
	/// True only while the user's current box size is below the master maximum. For example, 200
	/// below 300 is true and 300 of 300 is false; missing data leaves both at 0, which gives false.
	/// </summary>
	protected bool CheckCharacterSlots_ExtendBox()
	{
		uint maxCharacters = 0;
		uint extendMaxCharacters = 0;

		if (SG2Instance.User != null && SG2Instance.User.Data != null && SG2Instance.User.Data.profile != null) {
			maxCharacters = SG2Instance.User.Data.profile.maxCharacters;
		}

		if (SG2Instance.Master != null && SG2Instance.Master.Data != null && SG2Instance.Master.Data.commonDefinitions != null) {
			extendMaxCharacters = SG2Instance.Master.Data.commonDefinitions.maxCharacters;
		}

		return (maxCharacters < extendMaxCharacters);
	}

	/// <summary>
	/// True only when the master price is above 0, the account is registered and the device
	/// currency covers the price; a price of 0 or an unregistered account returns false.
	/// </summary>
	protected bool CheckUserStone_ExtendBox()
	{
		uint boxExpandCost = 0;

		if (SG2Instance.Master != null && SG2Instance.Master.Data != null && SG2Instance.Master.Data.commonDefinitions != null) {
			boxExpandCost = SG2Instance.Master.Data.commonDefinitions.boxExpandPrice;
		}
		if (boxExpandCost > 0) {

			var userData = new UserProxy();
			if (SG2Instance.UserAccount != null && SG2Instance.UserAccount.IsRegistered) {
				uint useTicketAmount = userData.GetDeviceCurrencyAmount();
				return (useTicketAmount >= boxExpandCost);
			}
		}

		return false;
	}

	protected void ShowMaxCharacters()
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup ("max_characters_limit");
		popup.SetupMiddleButton("ok", delegate(bool popUpButtonIsDown, SimpleButton popUpButton) {
			if (!popUpButtonIsDown && popup.enabled) {
				popup.Close();
				enabled = true;
			}
		});
		popup.Show();
	}

	protected override void UpdateBallon (Transform trans, StandardListMenuScreen.Menu menu)
	{
		// When a balloon should show, its resources are downloaded first and ShowSoulSaleBalloon
		// draws it in the download callback; otherwise any balloon on this row is released.
		if(BalloonManager.IsShowBalloon(menu.PlaceKind, menu.IndexKind)) {
			var balloonData = BalloonManager.GetBalloonData(menu.PlaceKind, menu.IndexKind);
			var resIdList = BalloonManager.GetResourcesIdList(balloonData.balloonId);
			if (MenuCtrl != null) {
				MenuCtrl.DownloadResourcesWithPopup(resIdList, true, true, ShowSoulSaleBalloon);
			}
		} else {
			BalloonManager.ReleaseBalloon(menu.Balloon);
		}
	}

	protected void ShowSoulSaleBalloon(ClientResourceError error, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
	{
		// The download popup is closed whether or not the download failed, and a failed download
		// draws nothing.
		if( popup != null ) {
			popup.Close ();
		}
		if (error == null) {
			StandardListMenuScreen.Menu balloonMenu = GetBalloonTargetMenu(BalloonManager.BalloonPlaceKind.ShopList, BalloonManager.BalloonIndexKind.Soul);
			MasterBalloonData balloonData = BalloonManager.GetBalloonData(balloonMenu.PlaceKind, balloonMenu.IndexKind);
			if (balloonMenu != null) {
				Transform backGround = balloonMenu.RowTransform.Find ("Background");
				if (backGround != null) {
					// An existing balloon is kept when its id matches the current data and
					// replaced when the id differs; a row with no balloon gets a new one.
					if (balloonMenu.Balloon != null) {
						if (balloonMenu.Balloon.balloonId != balloonData.balloonId) {
							BalloonManager.ReleaseBalloon (balloonMenu.Balloon);
							CreateSoulSaleBalloon (balloonMenu, balloonData, backGround);
						}
					} else {
						CreateSoulSaleBalloon (balloonMenu, balloonData, backGround);
					}
				}
			}
		}
	}
	protected StandardListMenuScreen.Menu GetBalloonTargetMenu(BalloonManager.BalloonPlaceKind placeKind, BalloonManager.BalloonIndexKind indexKind)
	{
		StandardListMenuScreen.Menu retMenu = null;
		// Returns the first menu matching both kinds, or null when none does.
		foreach( StandardListMenuScreen.Menu menu in _menus ) {
			if(menu.PlaceKind == placeKind && menu.IndexKind == indexKind) {
				retMenu = menu;
				break;
			}
		}
		return retMenu;
	}
	protected void CreateSoulSaleBalloon(StandardListMenuScreen.Menu menu, MasterBalloonData balloonData, Transform transformBackground)
	{
		// The balloon sits at a fixed offset within the background's parent, with z set 5 below
		// the background's own z.
		Vector3 localPosition = new Vector3(150.0f, 15.0f, transformBackground.localPosition.z - 5.0f);
		GameObject obj = UIPartsCreator.Instance.CreateBalloon(BalloonManager.BalloonPlaceKind.ShopList, BalloonManager.BalloonIndexKind.Soul, transformBackground.parent, localPosition);
		// The balloon record is stored on the menu only when both the data and the created object
		// exist, so a failed creation leaves menu.Balloon unchanged.
		if(balloonData != null && obj != null) {
			menu.Balloon = new BalloonManager.Balloon();
			menu.Balloon.balloonId = balloonData.balloonId;
			menu.Balloon.balloonObject = obj;
		}
	}
}
