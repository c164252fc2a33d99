/*
 * Two list-menu screens each show a single grid cell: an invite page with the user's code and
 * share buttons, and a detail page with one image. Each InitializeGrid initializes the grid and
 * creates the cell, then waits for the cell's image to load before calling base.InitializeGrid.
 * The load callback pads the grid's top and bottom margins so a cell shorter than the grid area is
 * centred. BuildCells yields only the cell that CreateCell stored, so CreateCell has to run first.
 * InviteUsersRowContents builds the invite message and hooks up the copy, share, detail and
 * code-input buttons. It also lays out the share buttons depending on whether LINE is installed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SG2;

public class InviteUsersContent : SimpleListMenuScreen
{
	public const string BANNER_IMG_PATH		= "invite/input/banner.png";

	public GameObject detailPrefab;
	public GameObject contentsPrefab;

	protected UISimpleGridCell			_cell;
	protected InviteUsersRowContents	_row;

	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.other.user_invite.top";
		localizedHeader.UpdateTranslation();
	}

	public override void PopContext()
	{
		// Reloads the row with a fresh UserProxy and a null image handler, so the margin centring
		// in OnLoadBanner does not run again.
		_row.Load(new UserProxy(), BANNER_IMG_PATH, null, OnDetailButtonPressed);
		
		base.PopContext();
	}

	protected override void InitializeGrid()
	{
		_grid.Initialize();
		CreateCell(new UserProxy(), OnLoadBanner);
	}

	protected void OnLoadBanner()
	{
		// screenUsed is the background's pixel offset plus the margins summed per axis, (x+z,
		// y+w). Example: Area.y 960, pixelOffset.y 600, margins y 20 and w 20 give 640 used and
		// 320 left. That adds 160 to both margins and hides the scroll bars. When the cell fills
		// the area, offset is zero or negative and the margins are left alone.
		Vector2 screenUsed	= _row.BgStretch.pixelOffset;
		Vector4 margin		= this._grid.margin;
		screenUsed			+= new Vector2(margin.x, margin.y) + new Vector2(margin.z, margin.w);
		Vector2 displayed	= this._grid.Area - screenUsed;
		float offset		= displayed.y / 2.0f;
		if(0.0f < offset) {
			this._grid.margin.y		+= offset;
			this._grid.margin.w		+= offset;
			
			this._grid.showScrollBars	= UISimpleGrid.ShowCondition.No;
		}
		
		base.InitializeGrid();
	}

	protected void CreateCell(UserProxy proxy, Action complete)
	{
		Transform transformCache	= this.contentsPrefab.transform;
		// The cell and its row are cached because BuildCells and OnLoadBanner read them later.
		GameObject cellInstance		= NGUIUtils.InstantiateFarAway(this.contentsPrefab, this._grid.transform, transformCache);
		this._cell					= cellInstance.GetComponent<UISimpleGridCell>();
		this._row					= cellInstance.GetComponent<InviteUsersRowContents>();
		
		// complete fires whatever the success flag says, so grid setup goes on even when the
		// banner fails to load.
		_row.Load(proxy, BANNER_IMG_PATH, delegate(ResourceUITexture t, bool success) {
				if(complete != null) {
					complete();
				}
			}, OnDetailButtonPressed);
	}

	protected void OnDetailButtonPressed(bool isDown, SimpleButton button)
	{
		// Acts on release and clears enabled first, so repeated presses push only one detail
		// screen.
		if(enabled && isDown == false) {
			enabled		= false;

			ScreenController.Instance.PushScreen(detailPrefab, delegate(SimpleScreen obj) {
				InviteUsersDetailContent screen		= (InviteUsersDetailContent)obj;
				screen.Show();
			});
		}
	}

	protected override System.Collections.Generic.IEnumerable<UISimpleGridCell> BuildCells(Transform transform)
	{
		yield return this._cell;
	}
}

public class InviteUsersDetailContent : SimpleListMenuScreen
{
	public const string DETAIL_IMG_PATH = "invite/input/detail.png";
	protected UISimpleGridCell _cell;
	protected InviteUsersDetailRowContent _row;
	protected string _imgSrc;
	public GameObject contentsPrefab;

	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.other.user_invite.detail";
		localizedHeader.UpdateTranslation();
	}

	protected override void InitializeGrid()
	{
		_grid.Initialize();
		CreateCell(OnLoadImage);
	}
	
	protected void OnLoadImage()
	{
		// Same centring as InviteUsersContent.OnLoadBanner, measured from the detail row's
		// Background stretch.
		Vector2 screenUsed	= _row.Stretch.pixelOffset;
		Vector4 margin		= this._grid.margin;
		screenUsed			+= new Vector2(margin.x, margin.y) + new Vector2(margin.z, margin.w);
		Vector2 displayed	= this._grid.Area - screenUsed;
		float offset		= displayed.y / 2.0f;
		if(0.0f < offset) {
			this._grid.margin.y		+= offset;
			this._grid.margin.w		+= offset;
			
			this._grid.showScrollBars	= UISimpleGrid.ShowCondition.No;
		}
		
		base.InitializeGrid();
	}
	
	protected void CreateCell(Action complete)
	{
		Transform transformCache	= this.contentsPrefab.transform;
		GameObject cellInstance		= NGUIUtils.InstantiateFarAway(this.contentsPrefab, this._grid.transform, transformCache);
		this._cell					= cellInstance.GetComponent<UISimpleGridCell>();
		this._row					= cellInstance.GetComponent<InviteUsersDetailRowContent>();
		
		_row.Load(DETAIL_IMG_PATH, delegate(ResourceUITexture t, bool success) {
			if(complete != null) {
				complete();
			}
		});
	}

	protected override System.Collections.Generic.IEnumerable<UISimpleGridCell> BuildCells(Transform transform)
	{
		yield return this._cell;
	}
}

public class InviteUsersDetailRowContent : MonoConstructable
{
	public ResourceUITexture texture;

	protected UIStretchEx _stretch;
	/// <summary>
	/// On first access, looks up the Background stretch, forces it to update so pixelOffset is
	/// current, and caches it. Returns null if the child or component is absent.
	/// </summary>
	public UIStretchEx Stretch {
		get {
			if(_stretch == null) {
				Transform bg	= _transform.Find("Background");
				if(bg != null) {
					_stretch	= bg.GetComponent<UIStretchEx>();
					if(_stretch != null) {
						_stretch.ForceRecursiveUpdate();
					}
				}
			}
			return _stretch;
		}
	}

	public void Load(string url, ResourceUITexture.OnDidLoadHandler OnDidLoad)
	{
		UIStretchEx		stretch			= Stretch;
		stretch.enabled					= true;
		
		texture.Load(url, false, false, OnDidLoad);
	}
}

public class InviteUsersRowContents : MonoConstructable
{
	/// <summary>
	/// Format template for the share URL. {0} receives the URL-escaped invite message.
	/// </summary>
	protected const string TWEET_URL	= "https://twitter.com/intent/tweet?&text={0}";
	public ResourceUITexture texture;
	public GameObject inputScreenPrefab;
	protected GameObject _searchButton;
	protected string _inviteMessage;

	protected SimpleButton _twitterButton;
	protected SimpleButton _lineButton;
	protected SimpleButton	_mailButton;
	protected Transform _innerBgTrans;
	protected Transform _mailTrans;

	/// <summary>
	/// Sizes captured once in OnConstruct. AdjustView uses them to restore or shrink the
	/// background.
	/// </summary>
	protected float _initialSNSIconHeight;
	protected float _initialHeight;
	protected float _initialInnerBgHeight;
	protected float _initialSearchButtonHeight;

	protected string	_inviteId;

	protected UIStretchEx _bgStretch;
	public UIStretchEx BgStretch {
		get {
			if(_bgStretch == null) {
				Transform bg	= _transform.Find("Background");
				if(bg != null) {
					_bgStretch	= bg.GetComponent<UIStretchEx>();
					if(_bgStretch != null) {
						_bgStretch.ForceRecursiveUpdate();
					}
				}
			}
			return _bgStretch;
		}
	}

	/// <summary>
	/// Reading BgStretch here fills _bgStretch, which AdjustView then uses directly, without the
	/// property's lookup.
	/// </summary>
	protected override bool OnConstruct()
	{
		_initialHeight			= BgStretch.pixelOffset.y;
		_innerBgTrans			= _transform.Find("ID/InnerBackground");
		_initialInnerBgHeight	= _innerBgTrans.localScale.y;
		_initialSearchButtonHeight	= _transform.Find("SearchButton/Background").localScale.y;
		_mailTrans				= _transform.Find("ID/MailButton");
		_initialSNSIconHeight	= _mailTrans.localScale.y;
		return true;
	}

	public void Load(UserProxy proxy, string url, ResourceUITexture.OnDidLoadHandler OnDidLoadImage, SimpleButton.OnPressHandler OnDetailButotnPressed)
	{
		Construct();

		// The template's {0} receives the proxy's invite ID, spaced by
		// FormatString.SeparateInviteIdBySpace. The Twitter, LINE and mail handlers all send this
		// message.
		this._inviteMessage	= I18nInstance.Translate("menu.invite_users.invite_message_template");
		_inviteId	= proxy.inviteId;
		_inviteMessage	= string.Format(_inviteMessage, FormatString.SeparateInviteIdBySpace(_inviteId));

		// Search Button
		_searchButton		= _transform.Find("SearchButton").gameObject;

		LocalizedUISysFontLabelHelper		userId		= _transform.Find("ID/UserId").GetComponent<LocalizedUISysFontLabelHelper>();
		// The label shows the ID from SG2Instance.User.Data.registry, not from proxy.
		userId.SetTranslated (FormatString.SeparateInviteIdBySpace(SG2Instance.User.Data.registry.inviteId));


		// Detail Button
		SimpleButton detailButton		= _transform.Find("AdjustZ/DetailButton").GetComponent<SimpleButton>();
		detailButton.OnPressDelegate	= OnDetailButotnPressed;


		// Copy Button
		SimpleButton copyButton			= _transform.Find("ID/CopyButton/Background").GetComponent<SimpleButton>();
		copyButton.OnPressDelegate		= OnDidPressCopy;


		// Search Button
		Transform searchButtonBg		= _transform.Find("SearchButton/Background");
		SimpleButton searchButton		= searchButtonBg.GetComponent<SimpleButton>();
		searchButton.OnPressDelegate	= OnInputButtonPress;

		this.texture.Load(url, false, false, OnDidLoadImage);

		// Twitter/Line/Mail Button
		Transform twitter				= _transform.Find("ID/TwitterButton");
		Transform line					= _transform.Find("ID/LineButton");
		this._twitterButton				= twitter.GetComponent<SimpleButton>();
		UIAnchorEx twitterAnchor		= twitter.GetComponent<UIAnchorEx>();
		this._lineButton				= line.GetComponent<SimpleButton>();
		UIAnchorEx lineAnchor			= line.GetComponent<UIAnchorEx>();
		this._mailButton				= _mailTrans.GetComponent<SimpleButton>();
		UIAnchorEx mailAnchor			= _mailTrans.GetComponent<UIAnchorEx>();
		this.InitialActions();
		
		// With LINE installed, the three buttons sit at -100, 0 and 100 pixels. Otherwise the LINE
		// button is hidden and Twitter and mail move to -50 and 50. All three anchors are then
		// forced to update so the new offsets apply.
		if(LINE.IsInstalled) {
			line.gameObject.SetActive(true);
			twitterAnchor.pixelOffset.x		= -100;
			lineAnchor.pixelOffset.x		= 0;
			mailAnchor.pixelOffset.x		= 100;
		}
		else {
			line.gameObject.SetActive(false);
			twitterAnchor.pixelOffset.x		= -50;
			mailAnchor.pixelOffset.x		= 50;
		}
		lineAnchor.ForceRecursiveUpdate();
		twitterAnchor.ForceRecursiveUpdate();
		mailAnchor.ForceRecursiveUpdate();

		AdjustView(proxy.isInviteInputAvailable);
	}

	protected void OnDidPressCopy(bool isDown, SimpleButton button)
	{
		if(enabled && isDown == false) {
			CopyPaste.CopyToClipboard(_inviteId);
		}
	}

	public void AdjustView(bool isInviteInputAvailable)
	{
		// Example: a background height of 600 and a search button height of 80 give 600 - 80 - 5 =
		// 515 when input is unavailable. The search button subtree is hidden to match.
		if(isInviteInputAvailable) {
			_bgStretch.pixelOffset.y			= _initialHeight;
			_bgStretch.ForceRecursiveUpdate();
			
			NGUIUtils.SetActiveDownwards(_searchButton, true);
		}
		else {
			_bgStretch.pixelOffset.y			= _initialHeight - _initialSearchButtonHeight - 5.0f;
			_bgStretch.ForceRecursiveUpdate();
			
			NGUIUtils.SetActiveDownwards(_searchButton, false);
		}
	}

	#region SNS Action
	protected void InitialActions()
	{
		this._twitterButton.OnPressDelegate = this.OnTwitterButtonPress;
		this._lineButton.OnPressDelegate = this.OnLineButtonPress;
		this._mailButton.OnPressDelegate = this.OnMailButtonPress;
	}

	protected void OnTwitterButtonPress(bool isDown, SimpleButton button)
	{
		if(isDown == false && enabled) {
			// The message is URL-escaped, put into TWEET_URL and opened with Application.OpenURL.
			string url = string.Format(TWEET_URL, WWW.EscapeURL(this._inviteMessage));
			Application.OpenURL(url);
		}
	}

	protected void OnLineButtonPress(bool isDown, SimpleButton button)
	{
		if(isDown == false && enabled) {
			LINE.SendText(this._inviteMessage);
		}
	}

	protected void OnMailButtonPress(bool isDown, SimpleButton button)
	{
		if(isDown == false && enabled) {
			// The recipient is left empty; only the title and body are filled.
			string to				= string.Empty;
			string title			= I18nInstance.Translate("menu.invite_users.invite_mail_title");
			string body				= this._inviteMessage;
			MailUtils.SendMail(to, title, body);
		}
	}

	protected void OnInputButtonPress(bool isDown, SimpleButton button)
	{
		if(isDown == false && enabled) {
			enabled		= false;

			// The handler removes itself from OnWillDestroy and sets del to null. This restores
			// enabled once, when the input screen is destroyed.
			ScreenController.Instance.PushScreen(inputScreenPrefab, delegate(SimpleScreen screen) {
					SimpleScreen.OnWillDestroyHandler del	= null;
					del		= delegate(SimpleScreen screen2) {
							if(del != null) {
								screen.OnWillDestroy	-= del;
								del						= null;

								enabled					= true;
							}
						};
					screen.OnWillDestroy	+= del;
				});
		}
	}
	#endregion SNS Action
}
