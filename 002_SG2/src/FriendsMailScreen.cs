/*
 * Shared base for mail screens. The preview's web view is shown only while this component is
 * enabled, and the game object is deactivated and reactivated on push and pop.
 */
using UnityEngine;

public class FriendsMailScreen : SimpleScreen
{
	public GameObject mailPreviewPrefab;
	protected MailPreview _mailPreview;

	/// <summary>
	/// Unity calls these when enabled changes, so disabling a screen to block input also hides its
	/// web view.
	/// </summary>
	protected void OnEnable()
	{
		UpdateVisibility();
	}
	
	protected void OnDisable()
	{
		UpdateVisibility();
	}

	public void UpdateVisibility()
	{
		if (_mailPreview != null) {
			_mailPreview.webViewField.SetVisibility(enabled);
		}
	}

	public override void Close()
	{
		base.Close();
		AnimateClose(true, 0.2f);
	}

	public override void PushContext()
	{
		NGUIUtils.SetActiveDownwards(gameObject, false);
		base.PushContext();
	}

	public override void PopContext()
	{
		NGUIUtils.SetActiveDownwards(gameObject, true);
		base.PopContext();
	}
}
