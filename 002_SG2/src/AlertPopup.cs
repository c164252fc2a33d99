/*
 * A full-screen popup that sets its title from an i18n key and loads a URL into its web view. When
 * loading completes, the title label is destroyed and the optional callback runs.
 */
using System;
using UnityEngine;


public class AlertPopup : SimpleMessagePopup
{
	public WebViewField webViewField;

	protected string _context;

	public override bool IsFullScreen
	{
		get
		{
			return true;
		}
	}

	public virtual void SetupURL(string url, string titleKey, string context, Action callback = null)
	{
		_context = context;
		if (webViewField != null)
		{
			localizedMessage.I18nKey = titleKey;
			localizedMessage.UpdateTranslation();
			webViewField.SetupURL(url, delegate
			{
				if (localizedMessage != null)
				{
					UnityEngine.Object.Destroy(localizedMessage.gameObject);
					localizedMessage = null;
				}
				if (callback != null)
				{
					callback();
				}
			});
		}
	}
}
