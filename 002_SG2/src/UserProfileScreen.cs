using UnityEngine;
using SG2;

/// <summary>
/// The other tab's user status: the player's nickname and id, and the button that opens the
/// nickname change (UserProfileNameInputScreen).
/// </summary>
public class UserProfileScreen : SimpleScreen
{
	public GameObject nameInputScreenPrefab;
	public LocalizedUISysFontLabelHelper localizedNickName;
	public LocalizedUISysFontLabelHelper localizedUserId;
	public SimpleButton changeButton;

	public override void Instantiate()
	{
		base.Instantiate();
		changeButton.OnPressDelegate = OnChangePressed;
		UpdateProfile();
	}

	public override void PopContext()
	{
		// The nickname may have been changed on the screen that was on top.
		UpdateProfile();
		base.PopContext();
	}

	public override void Close()
	{
		base.Close();
		AnimateClose(true, 0.2f);
	}

	protected void UpdateProfile()
	{
		var user = new UserProxy();
		localizedNickName.SetTranslated(user.nickName);
		// The id is shown as the invite screen shows it, in groups of four.
		localizedUserId.SetTranslated(FormatString.SeparateInviteIdBySpace(user.inviteId));
	}

	protected void OnChangePressed(bool isDown, SimpleButton button)
	{
		if (!isDown && enabled)
		{
			enabled = false;
			string nickname = new UserProxy().nickName;
			ScreenController.Instance.PushScreen(nameInputScreenPrefab, (screen) => {
				((UserProfileNameInputScreen)screen).Load(nickname);
			});
		}
	}
}
