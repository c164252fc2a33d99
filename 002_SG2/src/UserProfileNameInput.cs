using UnityEngine;

/// <summary>
/// Nickname entry popup: an input field above the message popup's buttons. The checks on the
/// name are the caller's.
/// </summary>
public class UserProfileNameInput : SimpleMessagePopup
{
	protected UIFormattedSysInput _input;

	/// <summary>
	/// Fills the field with the current nickname; an empty string leaves it blank.
	/// </summary>
	public void Load(string nickname)
	{
		_input = GetComponentInChildren<UIFormattedSysInput>();
		if (_input != null)
		{
			_input.text = nickname;
		}
	}

	public string GetNickName()
	{
		if (_input == null || string.IsNullOrEmpty(_input.text))
		{
			return string.Empty;
		}
		return _input.text;
	}
}
