/*
 * Game options page with radio buttons for BGM, sound effects and keeping the deck position, where
 * index 0 means on (not muted, or saving) and 1 means off. Changes go straight to SoundManager and
 * the cached deck settings. LoadPreferences records the starting states, so SavePreferences sends
 * analytics only for options that changed.
 */
using SG2;
using UnityEngine;

public class GameOptionsPanel : GeneralOptionsPanel
{
	protected RadioButtonController _bgmRadioButton;
	protected RadioButtonController _seRadioButton;
	protected RadioButtonController _saveDeckPositionRadioButton;

	protected bool _isBGMMuted;
	protected bool _isSEMuted;
	protected bool _isSaveDeckPosition;
	protected UserDeckPrefData _userDeckSettings;

	protected override string AnalyticsKeyPrefix {
		get {
			return "game_options";
		}
	}

	/// <summary>
	/// Read once from UserDeckSettingsManager and then reused, so the radio handler and
	/// SavePreferences change and store the same object.
	/// </summary>
	protected UserDeckPrefData UserDeckSettings {
		get {
			if (_userDeckSettings == null) {
				_userDeckSettings = UserDeckSettingsManager.ReadPreferences();
			}
			return _userDeckSettings;
		}
	}

	protected override void LoadSliders()
	{
		_bgmRadioButton = LoadRadio("BGM", OnBGMSliderStateDidChange);
		_seRadioButton = LoadRadio("SE", OnSESliderStateDidChange);
		_saveDeckPositionRadioButton = LoadRadio("SaveDeckPosition", OnSaveDeckPositionSliderStateDidChange);
	}

	protected void OnBGMSliderStateDidChange(RadioButtonController radioButton)
	{
		SoundManager.Instance.IsBGMMuted = (radioButton.SelectedIndex == 0)? false : true;
		SoundManager.Instance.ThemaSongAudio = null;
	}

	protected void OnSESliderStateDidChange(RadioButtonController radioButton)
	{
		SoundManager.Instance.IsSEMuted = (radioButton.SelectedIndex == 0)? false : true;
	}
	
	protected void OnSaveDeckPositionSliderStateDidChange(RadioButtonController radioButton)
	{
		UserDeckSettings.isSaveDeckPosition = (_saveDeckPositionRadioButton.SelectedIndex == 0);
	}
	
	protected override void LoadPreferences()
	{		
		var s = SoundManager.Instance;
		uint index;
		
		index = 0;
		if (s.IsBGMMuted) {
			index = 1;
		}
		_isBGMMuted = (index != 0);
		_bgmRadioButton.SelectedIndex = index;

		index = 0;
		if (s.IsSEMuted) {
			index = 1;
		}
		_isSEMuted = (index != 0);
		_seRadioButton.SelectedIndex = index;
		
		//ユーザー情報のデッキ番号を保存するかどうか
		index = 0;
		if (UserDeckSettings.isSaveDeckPosition == false) {
			index = 1;
		}
		_isSaveDeckPosition = (index == 0);
		_saveDeckPositionRadioButton.SelectedIndex = index;
	}

	protected override bool SavePreferences(GeneralPrefData curData)
	{
		var soundManager = SoundManager.Instance;
		if (soundManager != null) {
			curData.sound = new SoundPrefData();
			curData.sound.isBGMMuted = soundManager.IsBGMMuted;
			curData.sound.isSEMuted = soundManager.IsSEMuted;
		
			// The flag sent is the old muted state, which equals the new enabled state: starting
			// muted (true) and unmuting sends "on".
			if (curData.sound.isBGMMuted != _isBGMMuted) {
				ChangeBoolOptionAnalytics("bgm", _isBGMMuted);
			}
			if (curData.sound.isSEMuted != _isSEMuted) {
				ChangeBoolOptionAnalytics("se", _isSEMuted);
			}
		}
		
		curData.userDeck = UserDeckSettings;
		if (curData.userDeck.isSaveDeckPosition != _isSaveDeckPosition) {
			// Here the new value is sent directly: starting with saving on (true) and switching it
			// off sends !true, so "off".
			ChangeBoolOptionAnalytics("save_deck_position", !_isSaveDeckPosition);
		}
		return true;
	}
}
