/*
 * Sends one gacha spin request to the server and reacts to its result. SpinGacha stores the gacha
 * id and data and builds a request whose price depends on whether the gacha is step-up, paid by
 * ticket or normal. It runs the request through the screen controller with a result callback and
 * with a handler that picks the error dialog type. On success the callback records analytics and
 * then pushes the pod animation screen with the granted characters and deck. On a coin shortfall
 * it refreshes the currency and shows an insufficient screen, and other errors go to the error
 * delegate that the owning screen sets.
 */
#define SYSLOG_ERROR

using UnityEngine;
using System;
using System.Collections.Generic;
using SG2;
using FiveRocksUnity;

public class GachaSpin : MonoBehaviourBase
{
	/// <summary>
	/// Called when the gacha spin error occurs.
	/// </summary>
	public delegate void OnSpinErrorHandler();

	/// <summary>
	/// PlayGachaAnimation casts the screen made from this prefab to GachaPodAnimationScreen, so the
	/// prefab must carry that component.
	/// </summary>
	public GameObject animationPrefab;
	/// <summary>
	/// Used only for premium or step-up shortfalls, and its screen is cast to
	/// GachaInsufficientScreen.
	/// </summary>
	public GameObject gachaInsufficientContentPrefab;

	/// <summary>
	/// The gacha identifier.
	/// </summary>
	protected uint _gachaId;

	/// <summary>
	/// The gacha data.
	/// </summary>
	protected IMasterGachaData _gacha;

	/// <summary>
	/// Raised when spin gacha could not be executed.
	/// </summary>
	protected OnSpinErrorHandler _onSpinErrorHandler;

	/// <summary>
	/// Gets or sets the on spin error delegate.
	/// </summary>
	/// <value>The on spin error delegate.</value>
	public OnSpinErrorHandler OnSpinErrorDelegate {
		get { return _onSpinErrorHandler; }
		set { _onSpinErrorHandler = value; }
	}

	/// <summary>
	/// Executes proper api and and show animation.
	/// </summary>
	/// <param name="userProxy">User proxy.</param>
	/// <param name="gachaId">Identifier for gacha.</param>
	/// <param name="gacha">Gacha.</param>
	/// <param name="isUseTicket">If set to <c>true</c> is use ticket.</param>
	/// <param name="isFirstFree">If set to <c>true</c> is first gacha free.</param>
	/// <param name="spinCount">Spin count.</param>
	/// <param name="freeBonus">Free bonus.</param>
	public void SpinGacha(UserProxy userProxy, uint gachaId, IMasterGachaData gacha,
		bool isUseTicket, bool isFirstFree, uint spinCount, uint freeBonus, bool replaceScreen)
	{
		// These are stored before the request is built because the step-up helpers below read
		// _gacha and _gachaId.
		_gachaId = gachaId;
		_gacha = gacha;

		var request = new GachaSpinRequest ();
		request.gachaId = gachaId;
		request.type = gacha.type;
		request.useTickets = isUseTicket;
		request.times = spinCount;
		request.freeBonus = freeBonus;

		// The step-up branch comes before the ticket flag, so a step-up gacha is always priced by
		// its next step. When it can't be spun, price and step count are sent as zero and the
		// request still goes out.
		if (gacha.IsStepUpGacha) {
			if (GachaCommon.CanSpinStepUpGacha(_gacha, _gachaId)) {
				uint num = GachaCommon.GetStepUpCount (gachaId);
				request.stepUpCount = num;

				request.price = GachaCommon.GetNextStepUpPrice(_gacha, _gachaId);
			} else {
				Dbg.Error ("can't spin stepup gacha.");
				request.price = 0;
				request.stepUpCount = 0;
			}
		} else if (isUseTicket) {
			// The price is sent per spin, not for the whole batch. The analytics later multiply it
			// by request.times.
			request.price = gacha.tickets;
		} else {
			request.price = gacha.price;
		}

		var api = new GachaSpinAPI (request);

		// Both callback paths return true. The dialog shown for an error is chosen separately by
		// GachaSpinAPIErrorDialogTypeHandler.
		ScreenController.Instance.ExecuteClientAPI (api, "gacha_spin", (error) => {
			if (error != null) {
				// Only this code takes the refresh path. Every other error code, including
				// "stones_insufficient", goes to the error delegate if one is set.
				bool isCurrencyInsufficient = error.Code == "deka_coins_insufficient";

				if (isCurrencyInsufficient) {
					// The currency is refreshed first, and a new UserProxy is built inside the
					// callback, so the popup shows the refreshed amount rather than the one in the
					// proxy passed in.
					SG2Instance.Purchase.UpdateCurrency(() => {
						userProxy = new UserProxy();
						ShowPointsInsufficientErrorPopup(gacha, request.price, userProxy.GetDeviceCurrencyAmount(),
							request.times, request.freeBonus);
					});
				} else if (_onSpinErrorHandler != null) {
					_onSpinErrorHandler();
				}

				return true;
			}

			// Analytics run before the animation and read both the request sent and the server
			// response.
			SpinGachaAnalytics (gacha, isFirstFree, request, api.Response);

			this.PlayGachaAnimation(gacha, api.Response.characterGrants, api.Response.deck, replaceScreen);

			return true;
		}, GachaSpinAPIErrorDialogTypeHandler, true, false);
	}//SpinGacha()

	private ScreenController.APIErrorDialogType GachaSpinAPIErrorDialogTypeHandler (APIError error, string context)
	{
		// CANCEL_RETRY is also the result for any code not listed below.
		ScreenController.APIErrorDialogType dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;

		switch (error.Code) {
		// This indicates server error
		case "system_timeout":
		case "system_failure":
		case "unspecified":
			dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			break;
			
		// show points insufficient errors after it was already handled, so no need to display anything now
		case "deka_coins_insufficient":
		case "stones_insufficient":
			// The dialog is hidden because the spin callback shows its own insufficient screen or
			// popup for this case.
			dialogType = ScreenController.APIErrorDialogType.HIDE;
			break;
			
		// All configuration related errors. No point in trying more.
		// These should rarely ever happen!
		case "master_invalid":
		case "status_invalid":
		case "not_found":
		case "tickets_insufficient":
		case "friend_points_insufficient":
		case "characters_limit":
		case "account_invalid":
		case "syntax_invalid":
			dialogType = ScreenController.APIErrorDialogType.OK;
			break;
			
		case "stones_not_confirmed":
			dialogType = ScreenController.APIErrorDialogType.HIDE_AND_CLOSE;
			break;

		// All device communication failures
		case "internet_unreachable":
		case "connection":
		case "response_read":
		case "response_parse":
			dialogType = ScreenController.APIErrorDialogType.RETRY;
			break;
		}

		return dialogType;
	} //GachaSpinAPIErrorDialogTypeHandler()

	protected void PlayGachaAnimation(IMasterGachaData gacha, IUserCharacterGrantDataMap grants, IUserDeckData deck, bool replaceScreen)
	{
		// replaceScreen decides between replacing the current screen and pushing on top of it. In
		// both cases the animation screen gets ShouldReloadGachaSelection, which always returns
		// true.
		if (replaceScreen) {
			MenuController.Instance.PushAndReplaceScreen(animationPrefab, (screen) => {
				var screenContent = (GachaPodAnimationScreen)screen;
				screenContent.Load(gacha, grants, deck, ShouldReloadGachaSelection);
			});
		}
		else {
			MenuController.Instance.PushScreen(animationPrefab, (screen) => {
				var screenContent = (GachaPodAnimationScreen)screen;
				screenContent.Load(gacha, grants, deck, ShouldReloadGachaSelection);
			});
		}
	}//PlayGachaAnimation()

	/// <summary>
	/// Shoulds the reload gacha selection.
	/// </summary>
	/// <returns><c>true</c>, if reload gacha selection was shoulded, <c>false</c> otherwise.</returns>
	protected bool ShouldReloadGachaSelection()
	{
		return true;
	}

	/// <summary>
	/// Shows the points insufficient error popup.
	/// </summary>
	/// <param name="cost">Cost.</param>
	/// <param name="have">Have.</param>
	/// <param name="spinCount">Spin count.</param>
	/// <param name="freeBonus">Free bonus.</param>
	public void ShowPointsInsufficientErrorPopup(IMasterGachaData gacha, uint cost, uint have, uint spinCount, uint freeBonus)
	{
		// Premium and step-up gachas get the dedicated screen with cost, balance and counts. All
		// others get a simple popup, after which the error delegate runs; on the top screen, that
		// delegate re-enables its buttons.
		if (gacha.IsPremiumGacha || gacha.IsStepUpGacha) {
			ScreenController.Instance.PushScreen (gachaInsufficientContentPrefab, (screen) => {
				var screenContent = (GachaInsufficientScreen)screen;
				screenContent.Setup (gacha, cost, have, spinCount, freeBonus);
			});
		} else {
			var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup ("friend_points_insufficient", 
				"friend_points_insufficient", null, null);
			popup.SetupMiddleButton ("ok", (popUpButtonIsDown, popUpButton) => {
				// The popup acts only on button release, and only while it is still enabled.
				if (!popUpButtonIsDown && popup.enabled) {
					popup.Close ();

					if (_onSpinErrorHandler != null) {
						_onSpinErrorHandler ();
					}
				}
			});
			popup.Show ();
		}
	}//ShowPointsInsufficientErrorPopup()

	protected void SpinGachaAnalytics(IMasterGachaData gacha, bool isFirstFree, GachaSpinRequest request, GachaSpinResponse response)
	{
		//
		// Countly
		//
		uint id = request.gachaId;
		string type;
		// The payment type is checked in this order: free, then tickets, then coins, then friend
		// points. For example, a first-free premium spin is logged as "free".
		if (isFirstFree) {
			type = "free";
		} else if (request.useTickets) {
			type = "tickets";
		} else if (gacha.IsPremiumGacha || gacha.IsStepUpGacha) {
			type = "coins";
		} else {
			type = "friendpoints";
		}

		var segmentation = new Dictionary<string, string>(3);
		SG2Instance.AddUserSegmentation(segmentation);
		segmentation["times"] = request.times.ToString();
		segmentation["payment"] = type;

		// For gacha id 12 the event is "gacha_12.spin", with the spin count passed as the sum.
		CountlyManager.Emit("gacha_" + id + ".spin", 1, (double)request.times, segmentation);

		string emitCount;
		// Step-up gachas log by step number, and others log by spin count, e.g.
		// "gacha_12.spin_10".
		if (gacha.IsStepUpGacha) {
			emitCount = ".spin_step_" + request.stepUpCount;
		} else {
			emitCount = ".spin_" + request.times;
		}
		CountlyManager.Emit("gacha_" + id + emitCount, 1);

		segmentation = new Dictionary<string, string>(5);
		SG2Instance.AddUserSegmentation(segmentation);
		if (gacha.IsStepUpGacha) {
			segmentation["step_up"] = request.stepUpCount.ToString();
		} else {
			segmentation["times"] = request.times.ToString();
		}

		uint amount;
		// First-free spins emit the spend event without an amount.
		if (isFirstFree) {
			amount = 0;
			CountlyManager.Emit("gacha_" + id + ".spend_" + type, 1, segmentation);
		} else {
			// The amount is spin count times per-spin price, e.g. 10 spins at 50 give 500.
			amount = request.times * request.price;
			CountlyManager.Emit("gacha_" + id + ".spend_" + type, 1, amount, segmentation);
		}

		IUserCharacterGrantDataMap grants = response.characterGrants;
		UserDeckData deck = response.deck;

		// One ".get" event is emitted for each granted key that also exists in the deck, with
		// "char" set to "characterId,level,skillLevel".
		if (((grants != null) && (deck != null)))
		{
			foreach (string charPlaceNo in grants.Keys)
			{
				if (deck.ContainsKey(charPlaceNo))
				{
					UserCharacterData job = deck[charPlaceNo];

					if (job != null)
					{
						segmentation = new Dictionary<string, string>(4);
						SG2Instance.AddUserSegmentation(segmentation);

						var getCount = job.characterId + "," +
							job.level + "," +
							job.skillLevel;

						segmentation["char"] = getCount.ToString();

						CountlyManager.Emit("gacha_" + id + ".get", 1, segmentation);
					}
				}
			}
		}

		segmentation = new Dictionary<string, string>(5);
		SG2Instance.AddUserSegmentation(segmentation);
		segmentation["gacha_id"] = id.ToString();
		segmentation["payment"] = type;

		CountlyManager.Emit("spend.gacha", 1, segmentation);

		segmentation = new Dictionary<string, string>(5);
		SG2Instance.AddUserSegmentation(segmentation);
		segmentation["type"] = "gacha";
		segmentation["target"] = "gacha_" + id;

		// amount is unsigned, so this test only catches zero, as for first-free spins or a zero
		// price.
		if (amount <= 0)
		{
			CountlyManager.Emit("spend." + type, 1, segmentation);
		}
		else
		{
			CountlyManager.Emit("spend." + type, 1, amount, segmentation);
		}

		// An exception from the tracking calls is logged here instead of reaching the spin
		// callback, which plays the animation next.
		try
		{
			switch (type)
			{
			case "friendpoints":
				// Friend-point spins are tracked with the spin count as the value, while coin and
				// ticket spins are tracked with the spent amount.
				FiveRocksUnity.FiveRocks.TrackEvent("FriendGacha", "FriendGacha", "SpinGacha", "Normal", "Times", (long)request.times);
				break;
			case "cosmos":
			case "coins":
			case "tickets":
				FiveRocksUnity.FiveRocks.TrackEvent("SpentSoul", "Gacha"+id.ToString(), "SpinGacha", request.times.ToString(), "Spent", (long)amount);
				break;
			case "free":
			default:
				break;
			}
		}
		catch(Exception e)
		{
			Dbg.Error(e.Message);
		}
	}//SpinGachaAnalytics()
}//GachaSpin
