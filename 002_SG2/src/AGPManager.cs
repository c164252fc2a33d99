#define SYSLOG_WARNING

using System;
using System.Collections.Generic;
using SG2;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// AGP Manager.
/// </summary>
public class AGPManager : MonoConstructable
{
	#region Member variables

	/// <summary>
	/// true if AGP overlapped by webview or popup.
	/// </summary>
	bool _isOverlapping = false;

	/// <summary>
	/// Set together with _isOverlapping each frame: true for any top popup, while _isOverlapping is
	/// true only for full-screen or backgrounded ones.
	/// </summary>
	bool _isPopUpOpening;

	/// <summary>
	/// dekaPointProxy.asId
	/// </summary>
	string _asId = null;

	/// <summary>
	/// dekaPointProxy.dekaId
	/// </summary>
	string _asUserId = null;

	/// <summary>
	/// dekaPointProxy.accessToken
	/// </summary>
	string _accessToken = null;

	/// <summary>
	/// dekaPointProxy.accessTokenExpiresAt
	/// </summary>
	string _expireDate = null;

	/// <summary>
	/// the following are used for balloon cool time.
	/// </summary>
	float _timerCounter = 0.0f;

	/// <summary>
	/// Mirrors the last mode sent to AGP so SetModalMode only calls through when the value changes.
	/// </summary>
	private bool _isModalMode = false;
	public float firstInterval; //　First interval of balloon display time
	public float balloonInterval; //　Interval of balloon display time

	bool _isInitAGP = false;
	/// <summary>
	/// Starts true so the first ShowAGP after init actually calls AGP.ShowUI.
	/// </summary>
	bool _isHidden = true;

	#endregion

	#region MonoBehaviour functions

	protected static AGPManager _instance = null;

	public static AGPManager Instance
	{
		get
		{
			// Lazily binds to a scene object named "AGPManager"; returns null when that object or
			// its component is absent, so callers must check.
			if(_instance == null)
			{
				GameObject agpManagerObject = GameObject.Find("AGPManager");
				if(agpManagerObject != null)
				{
					_instance = agpManagerObject.GetComponent<AGPManager>();
					if(_instance != null) 
					{
						_instance.enabled=true;
						_instance.Construct();
					}
				}
			}
			return _instance;
		}
	}

	public void Update()
	{
		// Does it hide AGP while popup and transition screen are displayed?
		MenuController c = MenuController.Instance;
		if(c == null) { return; }

		SimplePopup topPopup = c.TopPopup;
		// top popup
		if(topPopup == null) 
		{
			_isOverlapping = false;
			_isPopUpOpening = false;
		}
		else if(topPopup.IsFullScreen  ||  topPopup.showBackground )
		{
			_isOverlapping = true;
			_isPopUpOpening = true;
		}

		else
		{
			_isOverlapping = false;
			_isPopUpOpening = true;
		}

		// Priority order: an overlapping popup hides AGP, any other popup only makes it modal, and
		// with no popup it becomes modeless and is shown once the header is fully visible.
		if(_isOverlapping)
		{
			HideAGP();
		}
		else if(_isPopUpOpening)
		{
			SetModalMode(true);
		}
		else
		{
			SetModalMode(false);

			if(c.Header.fullyVisible) { ShowAGP(); }
		}

		// The tutorial forces modal mode after the popup check, overriding the modeless setting
		// from the same frame.
		if(MenuController.IsTutorialEnabled){SetModalMode(true);}

		/* balloon cool time inspection */
		_timerCounter -= Time.deltaTime;
		// The balloon fires when the countdown crosses zero, then restarts from balloonInterval;
		// the first wait comes from firstInterval set in InitAGP.
		if( _timerCounter <= 0.0f )
		{
			ShowBalloon();
			_timerCounter = balloonInterval;
		}
	}

	#endregion

	#region Authorization functions

	bool SetAuthInfo( UserProxy proxy )
	{
		_asId = proxy.asId;
		_asUserId = proxy.dekaId;
		_accessToken = proxy.accessToken;
		uint expire = proxy.accessTokenExpiresAt;
		
		// All three ids must be non-empty and the expiry non-zero; otherwise the fields are left
		// partly overwritten and false is returned.
		if(string.IsNullOrEmpty(_asId) || string.IsNullOrEmpty(_asUserId) || string.IsNullOrEmpty(_accessToken) || expire==0)
		{
			return false;
		}
		
		DateTime date = TimeUtils.FromUnixTime( expire );
		// Expiry is formatted as a UTC-style ISO string, e.g. 1700000000 becomes
		// "2023-11-14T22:13:20Z".
		_expireDate =date.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
		return true;
	}

	#endregion

	#region Initialize, update, and finalize

	/// <summary>
	/// It does initial processing of the AGP which should be executed first of all before an application startup.
	/// </summary>
	public void InitAGP()
	{
		// The balloon countdown is reset even if initialization bails out below.
		_timerCounter = firstInterval;

		MenuController c = MenuController.Instance;
		if(c == null) { return; }

		// do not InitAGP during app review
		if(ScreenController.IsAppleReview) { return;}

		if(!SG2Instance.UserAccount.IsRegistered) { return;}
		
		var proxy = new UserProxy();
		if(proxy == null) { return; }

		// get authorization info
		if(!SetAuthInfo(proxy)) { return;}

		string streaming = string.Empty;

		streaming = "Official";

		AGP.SetCallbackObjectName( gameObject.name );
		AGP.SetUserAgent( CRA.CraftAPI.ASFoundationGetUserAgent() );
		AGP.SetMaintainAspect( true );

		UIRoot root = UIRootHelper.Instance.UIRoot;
		// Uses the larger of the UIRoot height limits; on taller screens bitmaps are scaled by the
		// ratio, e.g. 1920 / 1280 gives 1.5 on both axes.
		int normalHeight = ( root.maximumHeight > root.minimumHeight ) ? root.maximumHeight : root.minimumHeight;
		if( Screen.height > normalHeight ){
			float ratio = (float)Screen.height / (float)( normalHeight );
			AGP.SetForceBitmapScale( ratio, ratio );
		}

		AGP.InitAGP( _asId, _asUserId, _accessToken, _expireDate, "million", 0, 0, 5, streaming );

		_isInitAGP = true;
		_isHidden = true;
		_isModalMode = false;

		// Tells the header whether AGP is active so it can lay out its other button.
		c.Header.AdjustOtherButton( _isInitAGP );
	}

	/// <summary>
	/// Updates the authorization info.
	/// </summary>
	/// <param name='proxy'>
	/// Proxy.
	/// </param>
	public void UpdateAuthData( SG2.UserProxy proxy )
	{
		if(proxy == null) {return;}
		if(!SG2Instance.UserAccount.IsRegistered) { return;}

		// Before initialization this call only runs InitAGP, which builds its own UserProxy
		// instead of using the one passed in.
		if(!_isInitAGP)
		{ 
			// The AGP initial processing is not completed yet.
			InitAGP();
			return;
		}

		// set old data
		string oldId=_asId;
		string oldUserId=_asUserId;
		string oldToken=_accessToken;
		string oldDate=_expireDate;

		// get authorization info
		if(!SetAuthInfo( proxy )) { return;}

		// Skips the AGP call when nothing changed, so repeated refreshes with identical data send
		// nothing.
		if(oldId==_asId && oldUserId==_asUserId &&
		   oldToken==_accessToken && oldDate==_expireDate){ return;}

		// update authorization info
		AGP.UpdateAuthData( _asId, _asUserId, _accessToken,_expireDate);

		// Make sure authentication information is valid
		AGP.CanAuthorize();
	}

	#endregion

	#region AGP misc functions
	
	/// <summary>
	/// Shows the AGP.
	/// </summary>
	public void ShowAGP(){ if(_isInitAGP && !_isOverlapping && _isHidden){ AGP.ShowUI(); _isHidden = false;} }
	
	/// <summary>
	/// Hides the AGP.
	/// </summary>
	public void HideAGP(){ if(_isInitAGP && !_isHidden) { AGP.HideBalloon(); AGP.HideUI(); _isHidden = true; } }
	
	/// <summary>
	/// Shows the balloon.
	/// </summary>
	public void ShowBalloon(){ if(_isInitAGP && !AGP.IsHiddenUI()) { AGP.ShowBalloon(); } }
	
	/// <summary>
	/// Sets the modalMode.
	/// </summary>
	/// <param name='flg'>
	/// true:modal , false:modaless
	/// </param>
	public void SetModalMode( bool flg ){ if(_isInitAGP){ if(_isModalMode!=flg){ AGP.SetModalMode(flg); _isModalMode=flg;}} }
	
	/// <summary>
	/// Stops AGP processing.
	/// </summary>
	public void DestroyAGP()
	{
		if(_isInitAGP)
		{
			AGP.Destroy();
			// Cleared so later show, hide and modal calls become no-ops until InitAGP runs again.
			_isInitAGP=false;
		}
		
		if(MenuController.Instance!=null)
		{
			MenuController.Instance.Header.AdjustOtherButton(_isInitAGP);
		}
	}

	#endregion

	#region Callback functions for AGP

	/// <summary>
	/// AGP's CanAuthorizeCallback
	/// </summary>
	public void AGPCanAuthorizeCallback(string jsonstr){
		Dbg.Warning("##### AGPNeedReLogin:" + jsonstr);

		var respons = JsonReader.Deserialize<Dictionary<string,string>>(jsonstr);
		// Expects a "reloginFlg" key with an integer string; a missing key or non-numeric value
		// throws here.
		int reloginFlg = int.Parse( respons["reloginFlg"] );

		// reloginFlg
		if( reloginFlg!=0 && _isInitAGP )
		{
			DestroyAGP();
		}
	  }
	
	/// <summary>
	/// AGP's ErrorCallback
	/// </summary>
	public void AGPErrorCallback(string jsonstr){
		Dbg.Warning("##### AGPErrorCallback:" + jsonstr);
		// Any error reported by AGP shuts it down for the session.
		DestroyAGP();
	  }

	#endregion
}
