/*
 * Screen that hosts the row showing a prepared transfer code and password. Instantiate creates and
 * shows the row, and SetResponse then passes the prepare response to it, so SetResponse must come
 * after Instantiate; DataTranserPanel calls it from its PushScreen callback.
 */
using UnityEngine;
using SG2;

public class DataTransferSuccessContent : SimpleScreen
{
	public GameObject content;
	protected DataTransferSuccessContentRow _content;
	private InheritingPrepareResponse response;

	public override void Instantiate()
	{
		base.Instantiate();
        _content = (DataTransferSuccessContentRow)Instantiate(content, _transform);
		_content.Load ();
		_content.Show ();
	}

	public void SetResponse(InheritingPrepareResponse res){
		this.response = res;
		_content.SetResponseParam (this.response);
	}

	protected void Back()
	{
		ScreenController.Instance.PopScreen();
	}
	
	/// <summary>
	/// The OK button closes the popup and then runs onPopupClose if one was given.
	/// </summary>
	protected void ShowPopup(string messageKey, string detailKey, OnPopupClose onPopupClose = null)
	{
		var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(messageKey, detailKey);
		popup.SetupMiddleButton("ok", (isDown, button) => {
			if (!isDown && popup.enabled) {
				popup.Close();
				if (onPopupClose != null) {
					onPopupClose();
				}
			}
		});
		popup.Show();
	}
	
	protected void OnOKButtonSubmit()
	{
		if (enabled) {
			enabled = false;
		}
	}
	
	protected void OnOKButtonPressed(bool isDown, SimpleButton button)
	{
		if (!isDown && enabled) {
			enabled = false;
		}
	}
	
	public override void Close()
	{
		base.Close();
		AnimateClose(true);
	}
	
	protected delegate void OnPopupClose();

}
