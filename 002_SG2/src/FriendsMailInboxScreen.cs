/*
 * Inbox of friend mails read from the user's stored data at Instantiate. Mails with a missing
 * entry or an invalid sender profile are skipped. The rest are sorted newest first and shown as
 * rows under a description cell. Tapping a row opens a preview screen; an unread mail is first
 * marked opened on the server. That sets _needsReload, so when the preview is popped, PopContext
 * rebuilds this screen. The screen is also rebuilt if the user proxy captured at Instantiate has
 * gone old. Thumbnail taps push a character detail screen, as in the friend list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I18n;
using SG2;

public class FriendsMailInboxScreen : SimpleListMenuScreen
{
	public GameObject mailPopupPrefab;
	public GameObject descriptionPrefab;
	public GameObject rowPrefab;
	public GameObject infoPrefab;

	/// <summary>
	/// Set only after a successful open request; read in PopContext to decide on a rebuild.
	/// </summary>
	protected bool _needsReload;
	protected List<MailData> _mails;
	/// <summary>
	/// Null when the account is missing or not registered, in which case it never triggers a
	/// rebuild.
	/// </summary>
	protected UserProxy _userProxy;

	public override void Instantiate()
	{
		LoadUserProxy();

		var friendMails = SG2Instance.User.Data.friendMails;
		var mailKeyCount = 0;
		if (friendMails != null && friendMails.mails != null) {
			mailKeyCount = friendMails.mails.Count;
		}
		// Capacity is the raw key count; skipped mails can leave the list shorter.
		_mails = new List<MailData>(mailKeyCount);
		// The guard also keeps AppendFriendMails from running when friendMails or its mail table
		// is null.
		if (mailKeyCount > 0) {
			AppendFriendMails(friendMails);
		}

		base.Instantiate();
	}

	public override void PopContext()
	{
		base.PopContext();
		// Runs when a pushed screen such as the preview returns here. The screen is disabled
		// before the replace so it takes no input meanwhile.
		if (_needsReload || IsUserProxyUpdated()) {
			enabled = false;
			PushAndReplaceWithSelf();
		}
	}

	protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.friends.mail_inbox";
		localizedHeader.UpdateTranslation();
	}

	protected void AppendFriendMails(UserFriendMailListData friendMails)
	{
		// Left Mail
		var mails = friendMails.mails;
		var profiles = friendMails.profiles;
		foreach (var mailKey in mails.Keys) {
			var mail = mails[mailKey];
			// Each mail needs its sender's profile; when the profile table is missing, every mail
			// is skipped.
			if (mail == null || profiles == null) continue;
			var p = profiles[mail.userId];
			// Mails from senders whose profile is null or invalid are left out of the inbox.
			if (p == null || !p.IsValid) continue;
			var mailData = new MailData();
			mailData.friendMail = new UserFriendMailProxy(mailKey, mail, p);
			_mails.Add(mailData);
		}
	}

	protected override void InitializeGrid()
	{
		_delayBuildEnabled = true;
		// Sorting must happen before base.InitializeGrid, which builds cells in _mails order.
		BuildMenuListData();
		base.InitializeGrid();
	}

	/// <summary>
	/// Uses the same layout as the friend list, but multiplies by the mail count. Example:
	/// description 100, row 80, padding 4, two mails gives a list height of 268.
	/// </summary>
	protected override void CalculateScroll()
	{
		// Top
		var top = _grid.margin.y * -1;

		// Contents Height
		var topDescriptionHeight = 0.0f;
		if (descriptionPrefab != null) {
			var cell = descriptionPrefab.GetComponent<UISimpleGridCell>();
			topDescriptionHeight = cell.size.y;
			if (cell.stretch != null) {
				topDescriptionHeight += cell.stretch.gameObject.transform.localScale.y;
			}
		}
		var rowHeight = 0.0f;
		if (rowPrefab != null) {
			var rowCell = rowPrefab.GetComponent<UISimpleGridCell>();
			rowHeight = rowCell.size.y;
			if (rowCell.stretch != null) {
				rowHeight += rowCell.stretch.gameObject.transform.localScale.y;
			}
		}
		var listHeight = topDescriptionHeight + (rowHeight + _grid.padding.y) * _mails.Count;
		
		// Bottom
		var bottom = _grid.margin.w;
		
		var minScroll = new Vector2(0, Mathf.RoundToInt(top));
		var maxScroll = new Vector2(0, Mathf.RoundToInt(bottom + listHeight));
		_grid.useCalculateScroll = true;
		_grid.calculatedMinScroll = minScroll;
		_grid.calculatedMaxScroll = maxScroll;
	}
	
	protected void BuildMenuListData()
	{
		// Newest first: a sentAt of 5 returns -1 against 3, so the first mail goes before the
		// second. Equal times return 0, and List.Sort gives no fixed order for them.
		_mails.Sort((MailData m1, MailData m2) => {
			if (m1.sentAt > m2.sentAt) { return -1; }
			if (m1.sentAt < m2.sentAt) { return  1; }
			return 0;
		});
	}
	
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		yield return CreateTopDescription(t);

		var prefabTrans = rowPrefab.transform;
		foreach (var mail in _mails) {
			var go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
			var cell = go.GetComponent<UISimpleGridCell>();
			var trans = go.transform;
			
			var row = go.GetComponent<FriendsMailThumbRowContents>();
			SetupFriendMailRow(mail.friendMail, row);
			
			UpdateAction(trans, mail);
			
			yield return cell;
		}
	}

	protected UISimpleGridCell CreateTopDescription(Transform t)
	{
		var go = NGUIUtils.InstantiateFarAway(descriptionPrefab, t);
		var cell = go.GetComponent<UISimpleGridCell>();
		var label = go.transform.Find("Label");
		var sysLabel = label.GetComponent<UISysFontLabel>();
		if (_mails.Count > 0) {
			// The count is passed as an object, for the format placeholder.
			sysLabel.Text = I18nInstance.Translate("menu.screen.description.friends.mail_inbox.format", new object[]{_mails.Count});
		} else {
			sysLabel.Text = I18nInstance.Translate("menu.screen.description.friends.mail_inbox.empty");
		}
		sysLabel.enabled = true;
		
		return cell;
	}

	protected void SetupFriendMailRow(UserFriendMailProxy mail, FriendsMailThumbRowContents row)
	{
		row.SetThumb(mail.leader.characterId, mail.leader.level, mail.leader.skillLevel, _grid);
		row.UpdateNickName(mail.nickName);
		row.UpdateRank(mail.rank);
		row.UpdateSentDate(mail.SentAtRelative);
		// The read marker is the inverse of IsNew.
		row.UpdateIsRead(!mail.IsNew);
		row.UpdateMessage(mail.message);
		row.Thumb.OnPressDelegate = OnThumbPressed;
	}

	protected void OnThumbPressed(CharacterThumb thumb, bool isDown)
	{
		if (!enabled) return;
		if (isDown) return;
		
		enabled = false;
		ScreenController.Instance.PushScreen(
			infoPrefab,
			delegate(SimpleScreen screen) {
				var s = (CharacterDetailSliderScreen)screen;
				s.LoadCharacter(thumb.Proxy, false);
			}
		);
	}

	protected void UpdateAction(Transform trans, MailData mail)
	{
		var bg = trans.Find("Background");
		var btn = bg.GetComponent<SimpleButton>();
		// The whole MailData is stored, so the press handler can open it without a lookup.
		btn.Data = mail;
		btn.OnPressDelegate = OnFriendMailPressed;
	}
	
	public void OnFriendMailPressed(bool isDown, SimpleButton button)
	{
		// Acts only on release while enabled. Disabling blocks double taps until a pushed screen
		// returns and re-enables the screen.
		if (enabled && !isDown) {
			enabled = false;
			var mailData = (MailData)button.Data;
			if (mailData != null && mailData.friendMail != null) {
				// Only unread mails go through the server open call; mails already read go
				// straight to the preview.
				if (mailData.friendMail.IsNew) {
					OpenFriendMail(mailData.friendMail, mailData);
				} else {
					OnOpenSuccessfully(mailData);
				}
			}
		}
	}

	protected void OpenFriendMail(UserFriendMailProxy mail, MailData data)
	{
		var request = new FriendMailOpenRequest{
			friendMailId = mail.mailId,
		};
		var client = new FriendMailOpenAPI(request);

		ScreenController.Instance.ExecuteClientAPI (
			client,
			"friends_mails_open",
			delegate(APIError error) {
				if (error != null) {
					enabled = true;
					return true;
				}
				// Flags a rebuild so the read state shown in the list is refreshed when the
				// preview is popped.
				_needsReload = true;
				OnOpenSuccessfully(data);
				return true;
			},
			delegate(APIError error2, string context2) {
				var type2 = ScreenController.APIErrorDialogType.CANCEL_RETRY;
				// Unlisted codes keep the CANCEL_RETRY default.
				switch (error2.Code) {
				case "unspecified":
					type2 = ScreenController.APIErrorDialogType.CANCEL_RETRY;
					break;
				case "status_invalid":
				case "not_found":
				case "syntax_invalid":
					type2 = ScreenController.APIErrorDialogType.OK;
					break;
				case "internet_unreachable":
				case "connection":
				case "response_read":
				case "response_parse":
					type2 = ScreenController.APIErrorDialogType.RETRY;
					break;
				}
				return type2;
			},
			true,
			false
		);
	}
	
	protected void OnOpenSuccessfully(MailData mail)
	{
		ScreenController.Instance.PushScreen(
			mailPopupPrefab,
			delegate(SimpleScreen screen) {
				var s = (FriendsMailPreviewScreen)screen;
				s.LoadMail(mail);
				s.Show();
			}
		);
	}

	protected override void OnBackPressed(bool isDown, SimpleButton button)
	{
		// Unlike the friend list, enabled is not cleared before popping here.
		if (enabled && !isDown) {
			ScreenController.Instance.PopScreen();
		}
	}

	protected void LoadUserProxy()
	{
		_userProxy = null;
		if (SG2Instance.UserAccount != null && SG2Instance.UserAccount.IsRegistered) {
			_userProxy = new UserProxy();
		}
	}

	protected bool IsUserProxyUpdated()
	{
		// True only for a registered account whose proxy reports IsOld.
		return _userProxy != null && _userProxy.IsOld;
	}
}
