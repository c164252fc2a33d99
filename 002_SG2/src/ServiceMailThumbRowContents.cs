/*
 * Row in the service mail list that extends a character thumb row with sender name, sent date and
 * read state. Awake caches the named child transforms after the base setup. Each update skips any
 * part whose child is missing.
 */
using UnityEngine;

public class ServiceMailThumbRowContents : CharacterThumbRowContents
{
	
	protected Transform _nameTrans = null;
    protected Transform _newTrans = null;
    protected Transform _readTrans = null; // Mail is already read.
    protected Transform _dateTrans = null;
    protected Transform _iconTrans = null; // Mail is not already read.
    protected Transform _iconKaraTrans = null; // Mail is alerady read.
    
    protected override void Awake()
    {
        base.Awake();
        
        _nameTrans = _transform.Find("Name");
        _newTrans = _transform.Find("New");
        _readTrans = _transform.Find("Read");
        _dateTrans = _transform.Find("Date");
        _iconTrans = _transform.Find("Icon");
        _iconKaraTrans = _transform.Find("IconKara");
    }

    //
    // Parameter update.
    //
	
    public virtual void UpdateName()
    {
        if (_nameTrans == null)
        {
            return;
        }
        I18n.LocalizableBase l = _nameTrans.GetComponent<I18n.LocalizableBase>();
        l.I18nKey = "menu.service_mail_sender.name";
        l.UpdateTranslation();
    }
    public virtual void UpdateSentDate(TimeUtils.RelativeTime relativeTime)
    {
        if (_dateTrans == null)
        {
            return;
        }
        I18n.LocalizableBase l = _dateTrans.GetComponent<I18n.LocalizableBase>();
        // The date key is chosen by relativeTime.timeKey with relativeTime.time as its single
        // parameter, so each time unit has its own translation.
        l.I18nKey = "menu.service_mail.sent_at_format." + relativeTime.timeKey;
        l.I18nParameters = new string[]{relativeTime.time.ToString()};
        l.UpdateTranslation();
    }
    /// <summary>
    /// Read mails hide the New badge and the mail icon. Unread mails register the mail icon's
    /// widget with sync for shared animation and hide the Read and IconKara icons. Nothing is
    /// switched back on here, and sync is used only when isRead is false.
    /// </summary>
    public virtual void UpdateIsRead(bool isRead, SyncAnimationManager sync)
    {
        if (isRead == true)
        {
            // New badge.
            if (_newTrans != null)
            {
                _newTrans.gameObject.SetActive(false);
            }
            // Mail badge.
            if (_iconTrans != null)
            {
                _iconTrans.gameObject.SetActive(false);
            }
        }
        else
        {
            // Mail badge.
            if (_iconTrans != null)
            {
                UIWidget w = _iconTrans.GetComponent<UIWidget>();
                sync.AddTarget(w);
            }
            // Open icon.
            if (_readTrans != null)
            {
                _readTrans.gameObject.SetActive(false);
            }
            // Open icon.
            if (_iconKaraTrans != null)
            {
                _iconKaraTrans.gameObject.SetActive(false);
            }
        }
    }
}
