/*
 * Screen that hosts the transfer input row: Instantiate creates the row from the content prefab,
 * wires its buttons through Load, then shows it; the row itself sends the request.
 */
using UnityEngine;
using SG2;

public class DataTransferInputContent : SimpleScreen
	{
	public GameObject content;
	protected DataTransferInputRowContent _content;
	private InheritingPrepareResponse response;

	public override void Instantiate()
	{
		base.Instantiate();
		_content = (DataTransferInputRowContent)Instantiate(content, _transform);
		_content.Load ();
		_content.Show ();
	}

	protected void Back()
	{
		ScreenController.Instance.PopScreen();
	}

	/// <summary>
	/// The OK button closes the popup and then calls onPopupClose when one is given.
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
	
	/// <summary>
	/// Runs the base close before starting the close animation.
	/// </summary>
	public override void Close()
	{
		base.Close();
		AnimateClose(true);
	}

	protected delegate void OnPopupClose();
}
