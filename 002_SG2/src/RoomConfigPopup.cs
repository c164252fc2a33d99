/*
 * Room setup popup that forwards random-match, friend-match and cancel presses to handlers set
 * from outside, passing itself along. Load must be called to attach the button handlers. Random
 * and friend presses are forwarded only on release while the popup is enabled; cancel forwards
 * every press event. Toggling the quick-match checkbox plays one of two sound effects depending on
 * its new state.
 */
using UnityEngine;

/// <summary>
/// ルーム設定ポップアップ
/// </summary>
public class RoomConfigPopup : SimplePopup {
	private const int CREATE_ROOM_RETRY_COUNT = 3;
	public I18n.LocalizableBase dungeonTitle;
	public I18n.LocalizableBase questTitle;
	public SimpleButton btnRandomMatch;
	public SimpleButton btnFriendMatch;
	public SimpleButton btnCancel;
	
	public UICheckbox checkQuickMatch;

	private OnPressHandler _onCancelPressed;
	private OnPressHandler _onRandomMatchPressed;
	private OnPressHandler _onFriendMatchPressed;
	private OnRealTimeNetworkExceptionHandler _onDisconnectError;

	private SG2.QuestStartDetailInfo _questInfo;
	private LobbyManager.MatchingMode _matchingMode;

	private int createRoomCount = 0;

	private SimplePopup _loadPopup;
	
	private SG2.UserProxy _proxy;
	private SG2.UserPartyProxy _party;
	private SG2.UserCharacterProxy _leaderProxy;
		
	public void Load(){
		UpdateActions();
	}
	
	protected void UpdateTitle(SG2.IMasterDungeonData dungeon, SG2.IMasterQuestData quest)
	{
	}
		
	private void UpdateActions() {
		// Binds each button to its forwarding method; a handler that is not set makes the press do
		// nothing.
		btnCancel.OnPressDelegate = OnCancelPressed;
		btnFriendMatch.OnPressDelegate = OnFriendMatchPressed;
		btnRandomMatch.OnPressDelegate = OnRandomMatchPressed;
	}
	
	public delegate void OnPressHandler(RoomConfigPopup popup, bool isDown, SimpleButton button);
	public delegate void OnRealTimeNetworkExceptionHandler(RoomConfigPopup popup, RealTimeNetworkErrorInfo errorInfo);

	public void SetCancelEvent(OnPressHandler handler) {
		_onCancelPressed = handler;
	}

	public void SetRandomMatchEvent(OnPressHandler handler) {
		_onRandomMatchPressed = handler;
	}

	public void SetFriendMatchEvent(OnPressHandler handler) {
		_onFriendMatchPressed = handler;
	}
	public void SetDisconnectErrorEvent(OnRealTimeNetworkExceptionHandler handler) {
		_onDisconnectError = handler;
	}

	protected void OnCancelPressed(bool isDown, SimpleButton button)
	{
		// Unlike the match buttons, cancel is forwarded on press-down too and whether or not the
		// popup is enabled.
		if( _onCancelPressed != null ){
			_onCancelPressed(this, isDown, button);
		}
	}

	protected void OnRandomMatchPressed(bool isDown , SimpleButton button)
	{
		// Forwarded only on release while enabled, so the handler always receives isDown false.
		if (enabled && !isDown) {
			if( _onRandomMatchPressed != null )
			{
				_onRandomMatchPressed(this, isDown, button);
			}
		}
	}

	protected void OnFriendMatchPressed(bool isDown , SimpleButton button)
	{
		if (enabled && !isDown)
		{
			if( _onFriendMatchPressed != null ){
				_onFriendMatchPressed(this, isDown, button);
			}

		}
	}

	private SG2.MultiPlayCreateRoomResponse _createRoomResponse;

	public void OnChangeCheckMark()
	{
		// Picks the sound effect from the checkbox's new checked state.
		if(checkQuickMatch.isChecked)
		{
			SoundManager.Instance.PlaySE("1b",1f, 1f, 0);
		}
		else
		{
			SoundManager.Instance.PlaySE("2",1f, 1f, 0);
		}
	}
}
