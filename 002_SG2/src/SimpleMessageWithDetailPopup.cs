/*
 * Adds a detail text set like the message, but with the "popup.detail." key prefix and no null-key
 * check.
 */
using UnityEngine;
using I18n;

public class SimpleMessageWithDetailPopup : SimpleMessagePopup
{
	public LocalizableBase localizedDetail;

	public void SetupDetail( string detailKey, object[] parameters = null )
	{
		if( parameters != null )
		{
			localizedDetail.I18nParameters = parameters;
		}
		localizedDetail.I18nKey = "popup.detail." + detailKey;
		localizedDetail.UpdateTranslation();
	}
}
