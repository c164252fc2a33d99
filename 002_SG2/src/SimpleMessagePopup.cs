/*
 * Shows a localized message with up to three optional buttons. Instantiate deactivates all three.
 * Callers then activate the ones they want through the Setup*Button methods before Show, which
 * destroys the buttons still inactive, refreshes child components and shows the popup. Message and
 * button texts are looked up by adding fixed prefixes to the given keys.
 */
using UnityEngine;
using I18n;

public class SimpleMessagePopup : SimplePopup
{
	public LocalizableBase localizedMessage;

	public GameObject leftButton;
	public GameObject middleButton;
	public GameObject rightButton;

	public override void Instantiate()
	{
		if( leftButton != null )
		{
			NGUIUtils.SetActiveDownwards( leftButton, false );
		}

		if( middleButton != null )
		{
			NGUIUtils.SetActiveDownwards( middleButton, false );
		}

		if( rightButton != null )
		{
			NGUIUtils.SetActiveDownwards( rightButton, false );
		}
		base.Instantiate();
	}

	public override void Show()
	{
		if( leftButton != null && leftButton.activeSelf == false )
		{
			Destroy( leftButton );
			leftButton = null;
		}
		if( middleButton != null && middleButton.activeSelf == false )
		{
			Destroy( middleButton );
			middleButton = null;
		}
		if( rightButton != null && rightButton.activeSelf == false )
		{
			Destroy( rightButton );
			rightButton = null;
		}

		ForceUpdate();

		base.Show();
	}

	/// <summary>
	/// A null key leaves the message unchanged. Parameters are replaced only when given, so earlier
	/// ones persist; key "error" becomes "popup.main.error".
	/// </summary>
	public void SetupMessage( string messageKey, object[] parameters = null )
	{
		if( messageKey == null )
		{
			return;
		}

		if( parameters != null )
		{
			localizedMessage.I18nParameters = parameters;
		}

		localizedMessage.I18nKey = "popup.main." + messageKey;
		localizedMessage.UpdateTranslation();
	}
	
	public void SetupLeftButton( string buttonKey, SimpleButton.OnPressHandler onPressDelegate )
	{
		SetupButton( leftButton, buttonKey, onPressDelegate );
	}

	public void SetupMiddleButton( string buttonKey, SimpleButton.OnPressHandler onPressDelegate )
	{
		SetupButton( middleButton, buttonKey, onPressDelegate );
	}
	
	public void SetupRightButton( string buttonKey, SimpleButton.OnPressHandler onPressDelegate )
	{
		SetupButton( rightButton, buttonKey, onPressDelegate );
	}

	/// <summary>
	/// The button is activated, its label key becomes "popup.action." plus buttonKey, and the
	/// delegate replaces any existing one. An optional "PressedLabel" child gets the same key.
	/// </summary>
	protected void SetupButton( GameObject button, string buttonKey, SimpleButton.OnPressHandler onPressDelegate )
	{
		NGUIUtils.SetActiveDownwards( button, true );
		var btnLabel = button.GetComponentInChildren<LocalizableBase>();
		if( btnLabel != null )
		{
			btnLabel.I18nKey = "popup.action." + buttonKey;
			btnLabel.UpdateTranslation();
		}
		var btn = button.GetComponentInChildren<SimpleButton>();
		btn.OnPressDelegate = onPressDelegate;

		var pressedLabel = button.transform.Find( "PressedLabel" );
		if( pressedLabel != null )
		{
			btnLabel = pressedLabel.GetComponent<LocalizableBase>();
			if( btnLabel != null )
			{
				btnLabel.I18nKey = "popup.action." + buttonKey;
				btnLabel.UpdateTranslation();
			}
		}
	}

	/// <summary>
	/// Components of this object are included in GetComponentsInChildren, so this one is skipped to
	/// avoid calling itself endlessly.
	/// </summary>
	public override void ForceUpdate()
	{
		var objs = GetComponentsInChildren<MonoBehaviourBase>();
		foreach( var obj in objs )
		{
			if( obj != this as MonoBehaviourBase )
			{
				obj.ForceUpdate();
			}
		}
	}
}
