/*
 * Shows a thumbnail row with a friend-request button. Awake hooks the button to a handler that,
 * when an enabled button is released, passes the stored user id and button root to the callback
 * set through SetOnPressFriendRequestEvent; until that call, pressing does nothing and the id is
 * empty.
 */
using UnityEngine;
using SG2;

public class FriendRequestRow : CharacterThumbRowContents {
#region INSPCTOR_FIELD
	[SerializeField] protected GameObject friendRequestBtnRoot;
	[SerializeField] protected SimpleButton friendRequestButton;
#endregion
#region DELEGATE
	public delegate void OnPressFriendRequestDelegate(string userId, GameObject requestButtonRoot);
#endregion
#region PROPERTY
	protected OnPressFriendRequestDelegate onPressFriendRequest;
#endregion

	protected	string	userId	;

#region METHOD
	protected override void Awake(){
		base.Awake();
		_nickNameTrans = this.transform.Find("UserParam/NickName");
		_rankTrans = this.transform.Find("UserParam/Rank");
		userId = string.Empty;
		friendRequestButton.OnPressDelegate = OnPressFriendRequestButton;
	}

	protected void OnPressFriendRequestButton(bool isDown, SimpleButton button){
		if(!isDown && button.enabled){
			if(onPressFriendRequest != null){
				onPressFriendRequest(userId, friendRequestBtnRoot);
			}
		}
	}
	
	public void SetEnableFriendRequestButton(bool isEnable){
		// Toggles the button's parent object, so anything else under that parent appears or
		// disappears with it.
		friendRequestButton.transform.parent.gameObject.SetActive(isEnable);
	}
	
	public void SetOnPressFriendRequestEvent(string i_userId, OnPressFriendRequestDelegate onPressEvent){
		userId = i_userId;
		onPressFriendRequest = onPressEvent;
	}

#endregion
}
