/*
 * Shows the user's service-mail inbox as a scrolling grid: a description cell with the mail count,
 * then one row per valid mail, newest first. Instantiate flattens the user's mail map into _mails.
 * InitializeGrid sorts the list before the base class builds cells, and BuildCells yields the
 * cells lazily. Pressing a row opens a preview popup. When the popup reports the mail was received
 * or read, or the user data has gone stale, PopContext rebuilds the screen on return.
 */
using UnityEngine;
using SG2;
using System.Collections.Generic;

/// <summary>
/// Pairs a mail proxy with the row button; every getter reads through serviceMail.
/// </summary>
public class ServiceMailData {
	public UserServiceMailProxy serviceMail = null;
	
	public string mailId { get { return serviceMail.mailId; } }
	public TranslatedString message { get { return serviceMail.message; } }
	public UserRewardData reward { get { return serviceMail.reward; } }
	public uint sentAt { get { return serviceMail.sentAt; } }
}

public class ServiceMailInboxScreen : SimpleListMenuScreen
{
	public GameObject mailPopupPrefab;
	public GameObject descriptionPrefab;
	public GameObject rowPrefab;
	public GameObject infoPrefab;

	protected bool _needsReload = false;
	protected List<ServiceMailData> _mails;
	protected UserProxy _userProxy = null;
	protected SyncAnimationManager _syncAnimationManager;

	/// <summary>
	/// The list capacity is the number of mail ids in the map. Each id can hold several mails, so
	/// the final count can be larger.
	/// </summary>
	public override void Instantiate ()
	{
		LoadUserProxy ();
		
		// メールのロード
		UserServiceMailDataMap serviceMails = SG2Instance.User.Data.serviceMails;
		int serviceMailCount = 0;
		if (serviceMails != null) {
			serviceMailCount = serviceMails.Count;
		}
		_mails = new List<ServiceMailData> (serviceMailCount);
		if (serviceMailCount > 0) {
			AppendServiceMails (serviceMails);
		}
		base.Instantiate ();
	}

	public override void PopContext ()
	{
		base.PopContext ();
		// Disabling first blocks row presses while the screen replaces itself with a fresh copy.
		if (_needsReload || IsUserProxyUpdated ()) {
			// 再読込
			this.enabled = false;
			PushAndReplaceWithSelf ();
		}
	}

	protected override void BuildLocalizedHeader (I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.friends.present";
		localizedHeader.UpdateTranslation ();
	}
	
	protected void AppendServiceMails (UserServiceMailDataMap serviceMails)
	{
		// Flattens id → list of mails into one list. Null lists, null mails and mails that fail
		// IsValid are dropped.
		foreach (string mailId in serviceMails.Keys) {
			List<UserServiceMailData> mails = serviceMails[mailId];
			if (mails == null) {
				continue;
			}
			foreach (UserServiceMailData serviceMail in mails) {
				if (serviceMail == null || !serviceMail.IsValid) {
					continue;
				}
				
				ServiceMailData data = new ServiceMailData ();
				data.serviceMail = new UserServiceMailProxy (mailId, serviceMail);
				_mails.Add (data);
			}
		}
	}
	
	protected override void InitializeGrid ()
	{
		// Sorting must happen before base.InitializeGrid, because BuildCells walks _mails in
		// order.
		_delayBuildEnabled = true;

		// リストを作る
		BuildMenuListData ();
		
		base.InitializeGrid ();
	}

	protected override void CalculateScroll ()
	{
		// The top margin is negated to get the minimum scroll. The content height is description +
		// (row + padding) × mails. For example, 100 + (80 + 10) × 3 = 370, plus the bottom margin,
		// gives the maximum.
		float margin_t = _grid.margin.y * -1.0f;
		float margin_b = _grid.margin.w;
		float descriptionSize = 0;
		
		if (descriptionPrefab != null) {
			UISimpleGridCell gridCell = descriptionPrefab.GetComponent<UISimpleGridCell> ();
			descriptionSize = gridCell.size.y;
			if (gridCell.stretch != null) {
				descriptionSize += gridCell.stretch.gameObject.transform.localScale.y;
			}
		}
		
		float rowSize = 0;
		if (rowPrefab != null) {
			UISimpleGridCell gridCell = rowPrefab.GetComponent<UISimpleGridCell> ();
			rowSize = gridCell.size.y;
			if (gridCell.stretch != null) {
				rowSize += gridCell.stretch.gameObject.transform.localScale.y;
			}
		}

		float contentsSize = descriptionSize + (rowSize + _grid.padding.y) * _mails.Count;
		
		Vector2 minScroll = new Vector2 (0, Mathf.RoundToInt (margin_t));
		Vector2 maxScroll = new Vector2 (0, Mathf.RoundToInt (margin_b + contentsSize));
		
		_grid.useCalculateScroll = true;
		_grid.calculatedMinScroll = minScroll;
		_grid.calculatedMaxScroll = maxScroll;
	}

	protected void BuildMenuListData ()
	{
		// Sorts by sentAt, descending, so the newest mail comes first. Equal times keep no
		// guaranteed order.
		_mails.Sort (delegate (ServiceMailData m1, ServiceMailData m2) {
			if (m1.sentAt > m2.sentAt) {
				return -1;
			} else if (m1.sentAt < m2.sentAt) {
				return 1;
			} else {
				return 0;
			}
		});
	}

	protected override IEnumerable<UISimpleGridCell> BuildCells (Transform t)
	{
		// お知らせの出力
		yield return CreateTopDescription (t);
		
		// 行テンプレートの出力
		Transform prefabTrans = rowPrefab.transform;
		// Fetched before the loop because SetupServiceMailRow passes it to each row to sync the
		// read-state animation.
		_syncAnimationManager = gameObject.GetComponent<SyncAnimationManager> ();
		foreach (ServiceMailData mail in _mails) {
			GameObject cellObject = NGUIUtils.InstantiateFarAway (rowPrefab, t, prefabTrans);
			UISimpleGridCell rowCell = cellObject.GetComponent<UISimpleGridCell> ();
			Transform rowTrans = cellObject.transform;

			ServiceMailThumbRowContents row = cellObject.GetComponent<ServiceMailThumbRowContents> ();
			SetupServiceMailRow (mail.serviceMail, row);
			UpdateAction (rowTrans, mail);
			
			yield return rowCell;
		}
	}

	protected UISimpleGridCell CreateTopDescription (Transform t)
	{
		// お知らせの表示
		GameObject cellObject = NGUIUtils.InstantiateFarAway (descriptionPrefab, t, null);
		UISimpleGridCell rowCell = cellObject.GetComponent<UISimpleGridCell> ();
		Transform labelTransform = cellObject.transform.Find ("Label");
		UISysFontLabel label = labelTransform.GetComponent<UISysFontLabel> ();
		// With mails, the text shows the count next to maxMergedMails; otherwise an empty-inbox
		// text is used.
		if (_mails.Count > 0) {
			uint max = SG2Instance.Master.Data.commonDefinitions.maxMergedMails;
			label.Text = I18nInstance.Translate ("menu.screen.description.friends.present.format", _mails.Count, max);
		} else {
			label.Text = I18nInstance.Translate ("menu.screen.description.friends.present.empty");
		}
		label.enabled = true;
		return rowCell;
	}

	protected void SetupServiceMailRow (UserServiceMailProxy mail, ServiceMailThumbRowContents row)
	{
		row.UpdateName ();
		row.UpdateSentDate (mail.SentAtRelative);
		row.UpdateIsRead (!mail.IsNew, _syncAnimationManager);
	}
	
	protected void UpdateAction (Transform trans, ServiceMailData mail)
	{
		Transform actionTrans = trans.Find ("Background");
		SimpleButton action = actionTrans.GetComponent<SimpleButton> ();
		action.Data = mail;
		action.OnPressDelegate = OnServiceMailPressed;
	}

	public void OnServiceMailPressed (bool isDown, SimpleButton button)
	{
		// Acts on release only and disables the screen so a second press can't open another popup.
		// The screen is disabled even when the button has no mail attached.
		if (enabled && !isDown) {
			enabled = false;
			ServiceMailData serviceMail = (ServiceMailData)button.Data;
			if (serviceMail != null && serviceMail.serviceMail != null) {
				OnOpenSuccessfully (serviceMail);
			}
		}
	}
	
	protected void OnOpenSuccessfully (ServiceMailData mail)
	{
		// The popup's callback only sets a flag. The reload itself happens in PopContext when the
		// popup is popped.
		ScreenController.Instance.PushScreen (mailPopupPrefab, delegate (SimpleScreen screen) {
			ServiceMailPreviewScreen mailPreview = (ServiceMailPreviewScreen)screen;
			mailPreview.LoadMail (mail, delegate () {
				// 受け取ったか既読にした
				_needsReload = true;
			});
			mailPreview.Show ();
		});
	}
	
	protected override void OnBackPressed (bool isDown, SimpleButton button)
	{
		// Ignores presses while the screen is disabled, for example during a popup or a reload.
		if (enabled && !isDown) {
			ScreenController.Instance.PopScreen (null);
		}
	}
	
	/// <summary>
	/// Keeps the proxy taken when the screen opened; IsUserProxyUpdated later compares against it
	/// through IsOld.
	/// </summary>
	protected void LoadUserProxy ()
	{
		_userProxy = null;
		if (SG2Instance.UserAccount != null && SG2Instance.UserAccount.IsRegistered) {
			_userProxy = new UserProxy ();
		}
	}
	
	protected bool IsUserProxyUpdated ()
	{
		return _userProxy != null && _userProxy.IsOld;
	}
}
