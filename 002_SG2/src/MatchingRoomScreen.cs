/*
 * Hosts the matching room menu as the single cell of a list screen and handles leaving the room.
 * Load must be called instead of Instantiate, which does nothing. Load takes the MatchingManager
 * from the same GameObject, registers the master-switch and disconnect handlers, clears the switch
 * flag and then builds the grid. BuildCells creates the menu, loads it with the shared manager,
 * and routes its back and dissolution buttons here. A lost connection or a switch of master client
 * shows an error popup, and its confirmation returns to the previous screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MatchingRoomScreen : SimpleListMenuScreen
{
    [SerializeField]
    protected GameObject menuPrefab;

    protected MatchingManager _matchingManager;

    public override void Instantiate()
    {
    }

    public override void PopContext()
    {
        base.PopContext();
    }

    /// <summary>
    /// On release while connected, the master leaves the room and disconnects Photon, while a guest
    /// only leaves the room. The base back handling then runs in every case.
    /// </summary>
    protected override void OnBackPressed(bool isDown, SimpleButton button)
    {
        if (enabled && !isDown)
        {
			if(_matchingManager.IsConnect)
			{
				if(_matchingManager.IsMaster)
				{
                    _matchingManager.LeaveRoom();
				    _matchingManager.DisconnectPhoton(true);
				}
				else
				{
                    _matchingManager.LeaveRoom();
				}
            } 
        }

        base.OnBackPressed(isDown, button);
    }

    protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
    {
        localizedHeader.I18nKey = "menu.screen.header.quest.matching_room";
        localizedHeader.UpdateTranslation();
    }


    public void Load()
    {
        _matchingManager = GetComponent<MatchingManager>();

		_matchingManager.onMasterClientSwitched = new RealTimeNetworkBase.RealTimeNetworkPlayerHandler(_OnMasterClientSwitched);
		_matchingManager.onErrorDisconected = new RealTimeNetworkBase.RealTimeNetworkExceptionHandler(_OnDisconnectError);

		_matchingManager.IsSwitchMasterClient = false;
        
        base.Instantiate();
    }

	protected override void InitializeGrid()
	{
        _grid.showScrollBars = UISimpleGrid.ShowCondition.WhenDragging;

		base.InitializeGrid();
	}

	/// <summary>
	/// Yields exactly one cell. menu.Load runs before the cell is returned, so the room callbacks
	/// are in place once the grid shows it.
	/// </summary>
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		var go = NGUIUtils.InstantiateFarAway(menuPrefab, t);
		var trans = go.transform;
		var cell = go.GetComponent<UISimpleGridCell>();
        var menu = go.GetComponent<MatchingRoomMenu>();

        menu.Load(_matchingManager);
        menu.OnScreenBack = new SimpleButton.OnPressHandler(OnScreenBack);

        menu.BtnDissolution.OnPressDelegate = OnBackPressed;
        

		yield return cell;
  
	}

	/// <summary>
	/// The flag is set before leaving, so the menu's UpdateSubLeaderList does not show the no-guest
	/// popup during the switch.
	/// </summary>
	protected void _OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		_matchingManager.IsSwitchMasterClient = true;
		if(_matchingManager.IsConnect == true)
		{
            _matchingManager.LeaveRoom();
		}
        RealTimeNetworkErrorInfo errorInfo = new RealTimeNetworkErrorInfo(0, "multiplay_error.leave_owner");
        ShowNetworkErrorPopup(errorInfo, OnMasterClientSwitchedComfirmed);
	}

	private void _OnDisconnectError(RealTimeNetworkErrorInfo errorInfo)
	{
		Dbg.Error("####### [MatchingRoom]OnDisconnectError ####");
		//マルチプレイ失敗.
		RealTimeNetworkErrorInfo copyErrorInfo = new RealTimeNetworkErrorInfo(0, "multiplay_error.connect_fail_room");
		ShowNetworkErrorPopup(copyErrorInfo, OnConnectionFailComfirmed);
	}

    protected void OnMasterClientSwitchedComfirmed(bool isDown, SimpleButton button)
    {
	    // Both confirmation handlers call the base back handler directly, which skips this class's
	    // leave-room step.
	    base.OnBackPressed(isDown, button);
    }

	protected void OnConnectionFailComfirmed(bool isDown, SimpleButton button)
	{
		base.OnBackPressed(isDown, button);
	}

    protected void OnScreenBack(bool isDown, SimpleButton button)
    {
        base.OnBackPressed(isDown, button);
    }

	protected void ShowNetworkErrorPopup(RealTimeNetworkErrorInfo errorInfo, SimpleButton.OnPressHandler callback)
	{
		ScreenController.Instance.ShowMultiPlayErrorPopup(errorInfo, callback);
	}
}
