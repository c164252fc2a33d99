/*
 * Fills one row of the mail inbox. Awake looks up children under "Helper" after the base setup and
 * replaces the thumbnail, name and rank transforms with them. The virtual Update methods write the
 * sent date, a shortened message and the read markers. A missing child turns the matching update
 * into a no-op.
 */
using UnityEngine;

public class FriendsMailThumbRowContents : CharacterThumbRowContents
{
	protected const int MESSAGE_MAX_LENGTH = 28;

	protected Transform _newTrans;
	protected Transform _readTrans;
	protected Transform _sentDateTrans;
	protected Transform _messageTrans;

	protected override void Awake()
	{
		base.Awake();
		_thumbContainer = _transform.Find("Helper/Thumbnail");
		_nickNameTrans = _transform.Find("Helper/Profile/Name");
		_rankTrans = _transform.Find("Helper/Profile/Rank/Value");
		_newTrans = _transform.Find("Helper/Profile/New");
		_readTrans = _transform.Find("Helper/Profile/Read");
		_sentDateTrans = _transform.Find("Helper/Profile/Date");
		_messageTrans = _transform.Find("Helper/Message");
	}

	public virtual void UpdateSentDate(TimeUtils.RelativeTime relativeTime)
	{
		if(_sentDateTrans == null) {
			return;
		}

		I18n.LocalizableBase localizableBase = _sentDateTrans.GetComponent<I18n.LocalizableBase>();
		// The key suffix comes from timeKey, and the one parameter is the count, so time 3 is
		// passed as "3".
		localizableBase.I18nKey = "menu.friends_mail.sent_at_format." + relativeTime.timeKey;
		localizableBase.I18nParameters = new string[]{ relativeTime.time.ToString() };
		localizableBase.UpdateTranslation();
	}

	public virtual void UpdateMessage(string title)
	{
		if(_messageTrans == null) {
			return;
		}

		// Text longer than 28 characters is cut to 28 and gets "..." added. A 40-character message
		// therefore shows as 31 characters, and null passes through unchanged.
		if(title != null && title.Length > MESSAGE_MAX_LENGTH) {
			title = title.Substring(0, MESSAGE_MAX_LENGTH) + "...";
		}

		I18n.LocalizableBase localizableBase = _messageTrans.GetComponent<I18n.LocalizableBase>();
		localizableBase.SetTranslated(title);
	}

	public virtual void UpdateIsRead(bool isRead)
	{
		// This method only hides markers: a read mail hides New, an unread mail hides Read.
		// Neither marker is re-activated here.
		if(isRead == true && _newTrans != null) {
			_newTrans.gameObject.SetActive(false);
		}
		if(isRead == false && _readTrans != null) {
			_readTrans.gameObject.SetActive(false);
		}
	}
}
