/*
 * Play mode menu that wires three buttons during construction. Each handler sets
 * MenuController.MultiplayModeState before moving on. Solo sets SOLO and pushes the quest screen.
 * Join sets MULTI_MEMBER and pushes the party select screen. Create opens a RoomConfigPopup, whose
 * random and friend buttons set MULTI_OWNER and push the quest screen carrying the matching mode
 * and quick-match flag. The screen handlers act on release while the menu is enabled, and the
 * popup handlers while the popup is enabled.
 */
using SG2;
using UnityEngine;

public class PlayModeMenu : MonoConstructable
{
    public GameObject multiPlayPartySelectPrefab;
    public SimpleButton btnSelectSolo;
    public SimpleButton btnSelectCreateRoom;
    public SimpleButton btnSelectJoinRoom;
    public GameObject roomConfigPopup;

    protected override bool OnConstruct()
    {
        // The buttons have no handlers until OnConstruct runs.
        this.btnSelectSolo.OnPressDelegate = new SimpleButton.OnPressHandler( OnSelectSoloPressed );
        this.btnSelectCreateRoom.OnPressDelegate = new SimpleButton.OnPressHandler( OnSelectCreateRoomPressed );
        this.btnSelectJoinRoom.OnPressDelegate = new SimpleButton.OnPressHandler( OnSelectJoinRoomPressed );

        return true;
    }

    protected void OnSelectSoloPressed( bool isDown, SimpleButton button )
    {
        if ( !this.enabled || isDown )
        {
            return;
        }

        //シングル選択時に通信タイプを更新
        MenuController.Instance.MultiplayModeState = MenuController.MultiplayMode.SOLO;

        // The cast assumes questPrefab yields a DungeonSelectionScreen. UpdateBaseActions runs
        // after hasBackButton is set so the back button takes effect.
        MenuController.Instance.PushScreen( MenuController.Instance.questPrefab, ( screen ) =>
        {
            var selectionScreen = (DungeonSelectionScreen)screen;
            selectionScreen.hasBackButton = true;
            selectionScreen.UpdateBaseActions();
        } );
    }

    protected void OnSelectCreateRoomPressed( bool isDown, SimpleButton button )
    {
        if ( isDown )
        {
            return;
        }
        if ( !this.enabled || isDown )
        {
            return;
        }

        // All three popup callbacks are registered before Load and Show.
        var popup = ( RoomConfigPopup )ScreenController.Instance.CreateTopPopup( roomConfigPopup, true );
        popup.SetCancelEvent( OnRoomConfigCancelPressed );
        popup.SetRandomMatchEvent( OnRoomConfigRandomMatchPressed );
        popup.SetFriendMatchEvent( OnRoomConfigFriendMatchPressed );
        popup.Load();
        popup.Show();
    }

    protected void OnSelectJoinRoomPressed( bool isDown, SimpleButton button )
    {
        if ( isDown )
        {
            return;
        }
        if ( !this.enabled || isDown )
        {
            return;
        }

        //マルチ募集開始時に通信タイプを更新
        MenuController.Instance.MultiplayModeState = MenuController.MultiplayMode.MULTI_MEMBER;

        // The cast assumes the prefab yields a MultiPlayPartySelectScreen, which is loaded once
        // pushed.
        MenuController.Instance.PushScreen( this.multiPlayPartySelectPrefab, ( screen ) =>
        {
            var partySelectScreen = (MultiPlayPartySelectScreen)screen;
            partySelectScreen.Load();
        } );
    }

    protected void OnRoomConfigCancelPressed( RoomConfigPopup popup, bool isDown, SimpleButton button )
    {
        if ( !isDown && popup.enabled )
        {
            popup.Close();
            // Cancel closes the popup and leaves the menu enabled.
            this.enabled = true;
        }
    }
    protected void OnRoomConfigRandomMatchPressed( RoomConfigPopup popup, bool isDown, SimpleButton button )
    {
        if ( !isDown && popup.enabled )
        {
            popup.Close();
            // The popup is closed before navigating, but its quick-match checkbox is read later
            // inside the push callback.
            this.OpenDungeonSelectScreen( LobbyManager.MatchingMode.RANDOM, popup );
            this.enabled = true;
        }
    }

    protected void OnRoomConfigFriendMatchPressed( RoomConfigPopup popup, bool isDown, SimpleButton button )
    {
        if ( !isDown && popup.enabled )
        {
            popup.Close();
            this.OpenDungeonSelectScreen( LobbyManager.MatchingMode.FRIEND, popup );
            this.enabled = true;
        }
    }

    protected void OpenDungeonSelectScreen( LobbyManager.MatchingMode matchingMode, RoomConfigPopup popup )
    {
        //オーナー選択時に通信タイプを更新
        MenuController.Instance.MultiplayModeState = MenuController.MultiplayMode.MULTI_OWNER;

        //クエスト・ダンジョン選択画面へ遷移
        MenuController.Instance.PushScreen( MenuController.Instance.questPrefab, ( screen ) =>
        {
            var selectionScreen = (DungeonSelectionScreen)screen;
            selectionScreen.hasBackButton = true;
            selectionScreen.UpdateBaseActions();

            // フレンドorランダムで遷移する
            selectionScreen.MatchingInfo.Mode = matchingMode;

            //フレンド or ランダムの条件付き募集を遷移時に作成
            selectionScreen.MatchingInfo.IsEnableQuickMatch = popup.checkQuickMatch.isChecked;
        } );
    }
}
