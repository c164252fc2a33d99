using UnityEngine;
using SG2;
using System;
#if SYSLOG_ERROR
using SysLogSender;
#endif

public class NoticeHelper
{
    static readonly double noticeHour = 5;

    static private bool _openedAtLeastOnce = false;
    static private DateTime _lastOpenedDateTime;
    
    static public bool CheckAndOpenPopup(string context, MonoBehaviour bindWindow = null)
    {
        if (!_CheckDateTime())
        {
            return false;
        }
        
        OpenPopup(context, bindWindow);
        return true;
    }
    
    static public void OpenPopup(string context, MonoBehaviour bindWindow = null)
    {
        if (bindWindow != null)
        {
            bindWindow.enabled = false;
        }
        
        var query = WebViewUtils.GetStandardQueryParameters();
        if (ScreenController.Instance == null)
        {
            Dbg.Error("NoticeHelper::OpenPopup(): ScreenController.Instance is null.");
            return;
        }
        var noticeUrl = "http://www.game-site.example/information/information.html";
        if (string.IsNullOrEmpty(noticeUrl))
        {
            Dbg.Error("NoticeHelper::OpenPopup(): noticeURL is null.");
            return;
        }
        ScreenController.Instance.ShowInformationAlertPopup
        (noticeUrl + query,
             "popup.main.loading_news",
            context,
            delegate(){
            if (bindWindow != null) bindWindow.enabled = true;
        });
    }

    static private bool _CheckDateTime()
    {
        if (!_openedAtLeastOnce)
        {
            _openedAtLeastOnce = true;
            _lastOpenedDateTime = DateTime.Now;
            _lastOpenedDateTime = _lastOpenedDateTime.AddHours (-noticeHour);
            return true;
        }

        var currentDateTime = DateTime.Now;
        currentDateTime = currentDateTime.AddHours (-noticeHour);
        if (currentDateTime.Day != _lastOpenedDateTime.Day)
        {
            _lastOpenedDateTime = currentDateTime;
            return true;
        }
        
        return false;
    }
}
