/*
 * Runs the player's decision on whether to pay currency to continue a failed quest. Initialize
 * builds a template request and Show stamps a submit token. The chain then runs spend popup, login
 * check, a balance check that can lead to the purchase screen, a confirmation, and the solo or
 * multiplayer continue API. The component's enabled flag guards the chain: ShowContinuePopup
 * proceeds only while it is enabled and turns it off. Each path that leads back to the popup or
 * finishes the decision turns it on again first. OnDidFinishDecision reports the result.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SG2;

public class QuestContinueController : MonoConstructable
{
	/// <summary>
	/// Receives (false, null) when the player gives up, or true and the request after the server
	/// accepts the continue.
	/// </summary>
	public delegate void OnDidFinishDecisionHandler(bool isContinue, UserQuestContinueRequest request);
	public event OnDidFinishDecisionHandler OnDidFinishDecision;

	/// <summary>
	/// Handed to ContinueUpdateMasterData before the purchase screen opens.
	/// </summary>
	protected const uint MASTER_UPDATE_SECONDS = 600;

	public GameObject buyStonesPrefab;
	public GameObject menuBackground;

	protected UserQuestContinueRequest _request;
	protected Transform _container;
	protected bool _isHunt;
	protected UserProxy _userProxy;

	/// <summary>
	/// Must run before Show, because _request is only created here.
	/// </summary>
	public void Initialize(IUserCurrentQuestParticipationData participation, Transform container, bool isHunt)
	{
		_request = new UserQuestContinueRequest();
		_request.questId = participation.request.questId;
		_request.dungeonEventId = participation.response.dungeonEventId;

		_container = container;
		_isHunt = isHunt;

	}

	protected void ShowPopup(SimplePopup popup)
	{
		// Without a container the popup stays where it was created.
		if (_container != null)
		{
			popup.transform.parent = _container;
			popup.transform.localPosition = Vector3.zero;
		}

		popup.Show();
	}

	public void Show()
	{
		// The same token is reused for every retry within this decision, because QuestContinue
		// copies it from _request.
		_request.submitToken = TimeUtils.SecondsSinceEpoch();

		ShowContinuePopup();
	}

	protected void ShowContinuePopup()
	{
		if (enabled)
		{
			enabled = false;

			// The popup is built inside the currency-refresh callback, so both counts reflect the
			// refreshed balance.
			SG2Instance.Purchase.UpdateCurrency(() => {
				SpendPopup.SpendType type = SpendPopup.SpendType.Currency;
				uint currentCount = 0;
				uint originCount = 0;
				type = SpendPopup.SpendType.Currency;
				currentCount = ContinueStones;
				originCount = HaveStones;

				SpendPopup popup = ScreenController.Instance.CreateSpendPopup(SpendPopup.SpendSituation.Continue, type, currentCount, originCount, _isHunt,
					delegate(bool cancelled) {
						if (!cancelled)
						{
							OnContinuePressed();
						}
						else
						{
							ShowContinueFinalConfirmPopup();
						}
					});

				popup.Show();
			});
		}
	}

	protected void ShowContinueFinalConfirmPopup()
	{
		SpendPopup.SpendType type = SpendPopup.SpendType.Currency;
		uint currentCount = 0;
		uint originCount = 0;
		type = SpendPopup.SpendType.Currency;
		currentCount = ContinueStones;
		originCount =  HaveStones;
		
		
		// A non-cancelled answer goes back to the continue popup. A cancelled one is the final
		// give-up.
		SpendPopup popup = ScreenController.Instance.CreateSpendPopup(SpendPopup.SpendSituation.GiveupConfirm, type, currentCount, originCount, _isHunt,
			delegate(bool cancelled) {
				if (!cancelled)
				{
					enabled = true;

					ShowContinuePopup();
				}
				else
				{
					enabled = true;

					OnDidFinishDecision(false, null);
				}
		});
		
		popup.Show();
	}

	protected void OnContinuePressed()
	{
		ScreenController.Instance.ContinueLoginUser(delegate(bool success) {
			if (!success)
			{
				enabled = true;

				ShowContinuePopup();
			}
			else 
			{
				// With a price of 5, holding 5 leads to the confirmation and holding 4 leads to
				// the purchase prompt. This is the only call to ShowQuestContinueConfirm, and it
				// passes false, so continues are paid with currency.
				if (HaveStones >= ContinueStones)
				{
					ShowQuestContinueConfirm(false);
				}
				else
				{
					ConfirmStones();
				}
			}
		}, ScreenController.ShowLoginReason.Continue);
	}
	
	protected void ConfirmStones()
	{
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(I18nInstance.LocalizeI18nKeyForPlatform("shop_stones_insufficient"), "shop_stones_insufficient", null, null);
		// Shared by the "no" button and by CheckBetaTestOnPurchase, and both reopen the continue
		// popup.
		Action<bool> purchaseInterrupt = (bool success) =>
		{
			enabled = true;
			
			ShowContinuePopup();
		};

		ScreenController.BetaCheckMethodDelegate afterBetaCheck = () => 
		{
			popup.Close();

			OnBuyStonesPressed();
		};

		popup.SetupLeftButton("no_",  delegate(bool isDown, SimpleButton button) {
			// Acts on button release, and only while the popup component is still enabled.
			if (!isDown && popup.enabled)
			{
				purchaseInterrupt(false);
			}
		});

		popup.SetupRightButton("yes_", delegate(bool isDown, SimpleButton button)
		                               {
			if(!isDown && popup.enabled)
			{
				// CheckBetaTestOnPurchase receives both delegates. afterBetaCheck closes this
				// popup and starts the purchase flow.
				StartCoroutine( ScreenController.Instance.CheckBetaTestOnPurchase(afterBetaCheck,purchaseInterrupt) );
			}
		});
		
		ShowPopup(popup);
	}


	protected void ShowQuestContinueConfirm(bool useTickets)
	{
		string messageKey;
		object[] arguments;

		// The ticket branch passes its key unchanged, while the currency branch first turns its
		// key into the platform variant.
		if (useTickets)
		{
			messageKey = "quest_continue_confirmation_tickets";
			arguments = new object[] { ContinueTickets };
		}
		else 
		{
			messageKey = I18nInstance.LocalizeI18nKeyForPlatform("quest_continue_confirmation_currency");
			arguments = new object[] { ContinueStones };
		}

		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup(messageKey, arguments);
		
		popup.SetupLeftButton("no_", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled)
			{
				enabled = true;
				
				ShowContinuePopup();
			}
		});
		
		popup.SetupRightButton("yes_", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled)
			{
				popup.Close();
				
				QuestContinue(useTickets);
			}
		});
		
		// This popup is placed under QuestController's bottom anchor instead of going through
		// ShowPopup.
		popup.transform.parent = QuestController.Instance.bottomPopupAnchor;
		popup.transform.localPosition = Vector3.zero;
		popup.Show();
	}

	protected void QuestContinue(bool useTickets)
	{
		// A fresh request per call lets useTickets vary without touching the _request template.
		UserQuestContinueRequest request = new UserQuestContinueRequest();
		request.dungeonEventId = this._request.dungeonEventId;
		request.questId = this._request.questId;
		request.submitToken = this._request.submitToken;
		request.useTickets = useTickets;

		// Multiplayer sends the room id and multiplay submit token from the current participation,
		// not _request's token.
		if(QuestController.Instance.Participation.playMode == QuestPlayMode.Solo)
		{
			UserQuestContinueAPI userQuestContinueAPI = new UserQuestContinueAPI(request);

			ScreenController.Instance.ExecuteClientAPI(userQuestContinueAPI, "quests_continue", delegate(APIError error) {
				if (error != null)
				{
					// APIErrorDialogTypeHandler maps deka_coins_insufficient to HIDE, and this
					// callback sends the player to the purchase prompt. Any other error reopens
					// the continue popup, and the callback returns false.
					bool shouldConfirmStones = error.Code == "deka_coins_insufficient";
					if (shouldConfirmStones)
					{
						ConfirmStones();
					}
					else 
					{
						enabled = true;
						ShowContinuePopup();
					}
					
					return false;
				}
				
				// Re-enabling lets a later Show run this chain again.
				enabled = true;

				SpendContinueAnalytics(request);
				FiveRocksSendQuestContinue( request );

				OnDidFinishDecision(true, request);
				
				return true;
			}, APIErrorDialogTypeHandler, true, false);
		}
		else
		{
			MultiPlayQuestContinueRequest multi_request = new MultiPlayQuestContinueRequest();
			multi_request.roomId = SG2Instance.User.Data.currentQuestParticipation.roomId;
			multi_request.submitToken = SG2Instance.User.Data.currentQuestParticipation.multiplaySubmitToken;
			
			Debug.Log("multi_request.roomId:" + multi_request.roomId);
			Debug.Log("multi_request.submitToken:" + multi_request.submitToken);
			
			MultiplayQuestContinueAPI multiQuestContinueAPI = new MultiplayQuestContinueAPI(multi_request);
			
			ScreenController.Instance.ExecuteClientAPI(multiQuestContinueAPI, "quests_continue", delegate(APIError error) {
				if (error != null)
				{
					bool shouldConfirmStones = error.Code == "deka_coins_insufficient";
					if (shouldConfirmStones)
					{
						ConfirmStones();
					}
					else 
					{
						enabled = true;
						ShowContinuePopup();
					}
					
					return false;
				}
				
				enabled = true;

				// The listener still receives the solo-style request built above, not
				// multi_request.
				FiveRocksSendMultiplayQuestContinue( request.questId, QuestController.Instance.Participation.request.dungeonId );

				OnDidFinishDecision(true, request);
				
				return true;
			}, APIErrorDialogTypeHandler, true, false);
		}

	}

	private ScreenController.APIErrorDialogType APIErrorDialogTypeHandler(APIError error, string context)
	{
		// Codes not listed fall back to CANCEL_RETRY.
		ScreenController.APIErrorDialogType dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
		
		switch (error.Code)
		{
		case "system_timeout":
		case "system_failure":
		case "unspecified":
			dialogType = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			break;
			
		case "master_invalid":
		case "status_invalid":
		case "account_invalid":
		case "not_found":
		case "syntax_invalid":
		case "tickets_insufficient":
		case "invalid_submit_token":
			dialogType = ScreenController.APIErrorDialogType.OK;
			break;
			
		case "deka_coins_insufficient":
		case "stones_insufficient":
			dialogType = ScreenController.APIErrorDialogType.HIDE;
			break;
			
		case "deka_coins_not_confirmed":
		case "stones_not_confirmed":
			dialogType = ScreenController.APIErrorDialogType.HIDE_AND_CLOSE;
			break;
			
		case "internet_unreachable":
		case "connection":
		case "response_read":
		case "response_parse":
			dialogType = ScreenController.APIErrorDialogType.RETRY;
			break;
		}
		
		return dialogType;
	}

	protected UserProxy UserProxy
	{
		get
		{
			// A new proxy replaces one that is missing or reports IsOld, so the balances below
			// come from a current proxy.
			if(_userProxy == null || _userProxy.IsOld)
			{
				_userProxy = new UserProxy();
			}
			
			return _userProxy;
		}
	}
	protected uint ContinueStones { get { return SG2Instance.Master.Data.commonDefinitions.continuePrice; } }
	protected uint HaveStones { get { return UserProxy.GetDeviceCurrencyAmount(); } }

	protected uint ContinueTickets { get { return SG2Instance.Master.Data.commonDefinitions.continueTickets; } }
	protected uint HaveTickets { get { return UserProxy.GetTicketAmount(); } }

	protected void OnBuyStonesPressed()
	{
		ScreenController.Instance.ContinueUpdateMasterData(delegate(bool success) {
			
			if (!success)
			{
				// On failure the method calls itself again until the master update succeeds.
				OnBuyStonesPressed();
			}
			else
			{
				// menuBackground stays visible while the purchase screen is open and is hidden
				// again when that screen is destroyed.
				NGUIUtils.SetActiveSelf(menuBackground, true);

				ScreenController.Instance.PushScreen(buyStonesPrefab, delegate(SimpleScreen screen) {																																						
					SimpleScreen.OnWillDestroyHandler del = null;
					// The handler removes itself, and the null check keeps it from running twice.
					// Closing the purchase screen returns to the continue popup.
					del = delegate(SimpleScreen screen2) {
						if (del != null)
						{
							screen2.OnWillDestroy -= del;

							del = null;
								
							NGUIUtils.SetActiveSelf(menuBackground, false);

							enabled = true;
								
							ShowContinuePopup();
						}
					};
					screen.OnWillDestroy += del;
				});
			}
		}, MASTER_UPDATE_SECONDS);
	}

	/// <summary>
	/// Sends two Countly events. The first is spend.continue with the quest id and payment type.
	/// The second is spend.&lt;payment&gt; with the amount. For quest 12 paid in coins at price 5,
	/// that is spend.coins, amount 5, target quest_12.
	/// </summary>
	protected void SpendContinueAnalytics(UserQuestContinueRequest request)
	{
		// Count
		const string type = "continue";
		string target = "quest_" + request.questId;

		string payment;
		uint paymentAmount;
		
		if(request.useTickets)
		{
			payment = "tickets";
			paymentAmount = ContinueTickets;
		}
		else
		{
			payment = "coins";
			paymentAmount = ContinueStones;
		}
		
		Dictionary<string, string> segation = new  Dictionary<string,string>(5); 
		SG2Instance.AddUserSegmentation(segation);
		
		segation["quest_id"] = request.questId.ToString();
		segation["payment"] = payment;
		CountlyManager.Emit("spend.continue", 1, segation);
		
		// A new dictionary keeps quest_id and payment out of the second event.
		segation = new  Dictionary<string,string>(5); 
		SG2Instance.AddUserSegmentation(segation);
		
		segation["type"] = type;
		segation["target"] = target;
		CountlyManager.Emit("spend." + payment , 1, paymentAmount, segation);

		//FiveRocks
		try{
			// Of the two values payment can hold here, only coins sends a tracking event.
			switch( payment ){
				case "cosmos":
				case "coins":{
					FiveRocksUnity.FiveRocks.TrackEvent("SpentSoul", "QuestContinue", "QuestContinue", string.Empty, "Spent",(long)paymentAmount, null, 0, null, 0);
				}break;
				case "free":break;
				default:break;
			}
		}catch(Exception e){
			// Tracking failures are logged and swallowed, so the continue result is still
			// reported.
			Dbg.Error( e.Message );
		}
	}

	//============================================================
	// FiveRocks
	//============================================================
	private void FiveRocksSendQuestContinue( UserQuestContinueRequest req )	{
		try{
			if( req == null ) return;
			// Quest ids below 90000 are reported as Normal and the rest as Special, so 89999 is
			// Normal and 90000 is Special.
			if( req.questId < 90000 ){
				FiveRocksUnity.FiveRocks.TrackEvent("ContinueQuest", "Normal", req.questId.ToString(), req.dungeonEventId.ToString(), "ContinueCount", 1, null, 0, null, 0);
			}else{
				FiveRocksUnity.FiveRocks.TrackEvent("ContinueQuest", "Special", req.questId.ToString(), req.dungeonEventId.ToString(), "ContinueCount", 1, null, 0, null, 0);
			}
		}catch(Exception e){
			Dbg.Error( e.Message );
			Dbg.Error("############# [ERROR!]FiveRocks TrackEvent Clear-Quest");
		}
	}

	private void FiveRocksSendMultiplayQuestContinue( uint questId, uint dungeonId )	{
		try{
			// Uses the same 90000 split as the solo event, with the dungeon id in place of the
			// dungeon event id.
			if( questId < 90000 ){
				FiveRocksUnity.FiveRocks.TrackEvent("MultiContinueQuest", "Normal", questId.ToString(), dungeonId.ToString(), "ContinueCount", 1, null, 0, null, 0);
			}else{
				FiveRocksUnity.FiveRocks.TrackEvent("MultiContinueQuest", "Special", questId.ToString(), dungeonId.ToString(), "ContinueCount", 1, null, 0, null, 0);
			}
		}catch(Exception e){
			Dbg.Error( e.Message );
			Dbg.Error("############# [ERROR!]FiveRocks TrackEvent Clear-Quest");
		}
	}

}
