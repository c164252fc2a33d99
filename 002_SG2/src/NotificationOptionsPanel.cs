/*
 * Notification options page with radio buttons for stamina recovery and cumulative login notices,
 * index 0 meaning on. The handlers change the cached NotificationPrefData, which SavePreferences
 * stores into the general preferences; only a stamina recovery change is sent to analytics.
 */
using SG2;
using UnityEngine;

public class NotificationOptionsPanel : GeneralOptionsPanel
{
	protected RadioButtonController _staminaRecoveryRadioButton;
	protected RadioButtonController _cumulativeLoginRadioButton;
	
	protected NotificationPrefData _data;
	protected bool _isStaminaRecovery;

	protected override string AnalyticsKeyPrefix {
		get {
			return "notification_options";
		}
	}
	
	/// <summary>
	/// Read once from LocalNotificationManager; later changes go to this same object.
	/// </summary>
	protected NotificationPrefData Data {
		get {
			if (_data == null) {
				_data = LocalNotificationManager.ReadPreferences();
			}
			return _data;
		}
	}
	
	protected override void LoadSliders()
	{
		_staminaRecoveryRadioButton = LoadRadio("StaminaRecovery", OnStaminaRecoverySliderStateDidChange);
		_cumulativeLoginRadioButton = LoadRadio("CumulativeLogin", OnCumulativeLoginSliderStateDidChange);
	}
	
	protected void OnStaminaRecoverySliderStateDidChange(RadioButtonController radioButton)
	{
		Data.isStaminaRecovery = (radioButton.SelectedIndex == 0);
	}
	
	protected void OnCumulativeLoginSliderStateDidChange(RadioButtonController radioButton)
	{
		Data.isCumulativeLogin = (radioButton.SelectedIndex == 0);
	}
	
	protected override void LoadPreferences()
	{		
		uint index;
		
		index = 0;
		if (Data.isStaminaRecovery == false) {
			index = 1;
		}
		_isStaminaRecovery = (index == 0);
		_staminaRecoveryRadioButton.SelectedIndex = index;
		
		index = 0;
		if (Data.isCumulativeLogin == false) {
			index = 1;
		}
		_cumulativeLoginRadioButton.SelectedIndex = index;
	}
	
	protected override bool SavePreferences(GeneralPrefData curData)
	{
		curData.notification = Data;	
		if (curData.notification.isStaminaRecovery != _isStaminaRecovery) {
			// Sends the new value: started on (true) and now off sends !true, so "off".
			ChangeBoolOptionAnalytics("stamina_recovery", !_isStaminaRecovery);
		}
		return true;
	}
}
