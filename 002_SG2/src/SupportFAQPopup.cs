/*
 * Full-screen web popup that reacts to screen-change requests from its web view. A "resolved" key
 * just closes it, while an "unsolved" key closes it and then opens the support mail composer with
 * _context. The handler is attached after the base setup and detached again on destroy.
 */
using System;
using UnityEngine;

public class SupportFAQPopup : AlertPopup
{
	//-------------------------------------------------------------------------
	//	定数
	//-------------------------------------------------------------------------
	protected const string DestinationKeyResolved = "resolved";		//	問題解決
	protected const string DestinationKeyUnSolved = "unsolved";		//	問題なのに解決しなかった

	//-------------------------------------------------------------------------
	//	プロパティ
	//-------------------------------------------------------------------------
	public override bool IsFullScreen
	{
		get { return true; }
	}

	//-------------------------------------------------------------------------
	//	メソッド
	//-------------------------------------------------------------------------
	public override void SetupURL(string url, string titleKey, string context, Action callback = null)
	{
		base.SetupURL(url, titleKey, context, callback);
		
		if (webViewField != null)
		{
			// Removing before adding keeps the handler registered only once, even when SetupURL is
			// called repeatedly on the same web view.
			webViewField.OnReceiveScreenChangeRequest -= OnReceiveScreenChangeRequest;
			webViewField.OnReceiveScreenChangeRequest += OnReceiveScreenChangeRequest;
		}
	}

	protected override void OnDestroy()
	{
		if (webViewField != null)
		{
			webViewField.OnReceiveScreenChangeRequest -= OnReceiveScreenChangeRequest;
		}
		base.OnDestroy();
	}

	protected void OnReceiveScreenChangeRequest(string destinationKey, string destinationParam)
	{
		// Requests that arrive while the component is disabled are ignored.
		if(enabled == false)
		{
			return;
		}

		if(destinationKey == DestinationKeyResolved)
		{
			//	解決扱い
			Close();
		}
		else if(destinationKey == DestinationKeyUnSolved)
		{
			//	問題なのに解決せず
			Close();
			Support.SendMail(_context);
		}
	}
}
