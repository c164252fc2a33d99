/*
 * Row of the success screen: shows the transfer code and password from the prepare response and
 * closes the screens on a button press.
 */
using UnityEngine;
using I18n;
using SG2;

public class DataTransferSuccessContentRow : SimpleMessagePopup
{
	private InheritingPrepareResponse response;

	public void Load()
	{
		var ok = transform.Find("Button/Background").GetComponent<SimpleButton>();
		ok.OnPressDelegate = OnPressInputButton;
	}

	public void SetResponseParam (InheritingPrepareResponse res)
	{
        response = res;
		UISysFontLabel transIDLabel = transform.Find("transID").GetComponent<UISysFontLabel>();
		UISysFontLabel passwordLabel = transform.Find("password").GetComponent<UISysFontLabel>();
		transIDLabel.Text = response.inheritingCode;
		passwordLabel.Text = response.password;
	}

	protected void OnPressInputButton(bool isDown, SimpleButton button)
	{
		if (!isDown && enabled) {
			enabled = false;
			Back();
		}
	}

	/// <summary>
	/// Pops twice, removing the success screen and the screen beneath it in one press.
	/// </summary>
	protected void Back()
	{
        ScreenController.Instance.PopScreen();
		ScreenController.Instance.PopScreen();
	}
}
