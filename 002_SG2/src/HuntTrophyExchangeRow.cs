/*
 * Shows one trophy-exchange entry in a list. Setup stores the proxy and runs the base row setup.
 * If a reward exists, it fills the required-trophy label and remaining-times label, sets the hot
 * marker and binds the exchange button. The proxy is put in the button's Data, so one shared press
 * handler can tell the rows apart. When no exchanges remain, the row is shown as closed and faded.
 */
using UnityEngine;
using SG2;

public class HuntTrophyExchangeRow : HuntRewardRow
{
	/// <summary>
	/// Alpha applied to the times label, times sprite and reward detail once an exchange is closed.
	/// </summary>
	public static float DISABLED_ALPHA = 0.65f;

	public	I18n.LocalizableBase				requireTrophyCountLabel;
	public	LocalizedUISysFontLabelHelper		exchangeTimesLabel;
	public	SimpleButton						exchangeButton;
	public	LocalizedStateUISpriteHelper		wordExchange;
	public	UISprite							timesSprite;
	public	Transform							exchangeCloseTrans;
	public	Transform							hotIconTrans;
	
	protected	uint					_remainingTimes;
	protected	MasterHuntTrophyExchangeProxy	_proxy;
	
	public uint RemainingTimes
	{
		get{ return _remainingTimes;}
	}

	public MasterHuntTrophyExchangeProxy Proxy
	{
		get{ return _proxy;}
	}

	public void Setup(MasterHuntTrophyExchangeProxy proxy, SimpleButton.OnPressHandler handler)
	{
		_proxy = proxy;
		_Setup(_proxy);
		if (_proxy == null || _proxy.reward == null)
		{
			return;
		}

		UpdateRequireTrophies(_proxy.count);
		UpdateExchangeTimes(_proxy.RemainingTimes);
		UpdateHotSprite(_proxy);
		UpdateAction(_proxy, handler);
	}
	
	protected void UpdateRequireTrophies(uint requireCount)
	{
		requireTrophyCountLabel.i18nKey = "menu.reward_list.need.hunt_trophies.format";
		requireTrophyCountLabel.I18nParameters = new object[] { requireCount };
		requireTrophyCountLabel.UpdateTranslation();
	}
	
	/// <summary>
	/// Reuses the label's existing parameter array and creates a one-element array only if none
	/// exists. Since the count is unsigned, the close branch is reached only at exactly zero.
	/// </summary>
	protected void UpdateExchangeTimes(uint remainingTimes)
	{
		_remainingTimes = remainingTimes;
		if (exchangeTimesLabel.I18nParameters == null)
		{
			exchangeTimesLabel.I18nParameters = new string[1];
		}
		exchangeTimesLabel.I18nParameters[0] = _remainingTimes.ToString();
		exchangeTimesLabel.UpdateTranslation();
		if (_remainingTimes <= 0)
		{
			ExchangeClose();
		}
	}
	
	protected void UpdateAction(MasterHuntTrophyExchangeProxy proxy, SimpleButton.OnPressHandler handler)
	{
		exchangeButton.Data = proxy;
		exchangeButton.OnPressDelegate = handler;
	}
	
	/// <summary>
	/// Switches the button word to its off sprite, disables the button, shows the closed overlay
	/// and icon, and fades the labels and sprite to DISABLED_ALPHA.
	/// </summary>
	protected void ExchangeClose()
	{
		wordExchange.prefix = "word_changeButtonOff";
		wordExchange.UpdateSpriteName();
		
		exchangeButton.enabled = false;
		exchangeButton.ForceUpdate();
		
		NGUIUtils.SetActiveDownwards(exchangeCloseTrans, true);
		rewardIcon.ShowClosed();
		
		UIWidget timeTrans = exchangeTimesLabel.GetComponent<UIWidget>();
		timeTrans.alpha = DISABLED_ALPHA;
		
		UIWidget detailTrans = rewardDetail.GetComponent<UIWidget>();
		detailTrans.alpha = DISABLED_ALPHA;
		
		timesSprite.alpha = DISABLED_ALPHA;
	}

	/// <summary>
	/// The hot icon is shown only for entries that are marked hot and not yet received.
	/// </summary>
	public void UpdateHotSprite(MasterHuntTrophyExchangeProxy proxy)
	{
		if (!proxy.IsRecieve && proxy.isHot)
		{
			NGUIUtils.SetActiveDownwards(hotIconTrans, true);
		}
		else
		{
			NGUIUtils.SetActiveDownwards(hotIconTrans, false);
		}
	}
}
