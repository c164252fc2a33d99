using System.Collections.Generic;
using System.IO;
using SG2;
using UnityEngine;

/// <summary>
/// LocalNotification manager class
/// </summary>
public class LocalNotificationManager : MonoBehaviourBase {
    #region Constant

    private const string NOTIFICATION_ID_LIST_FILE_NAME = "pee6AiCooPei7gie.dat";

    #endregion

    #region Field

    protected static LocalNotificationManager _instance = null;

    private string _pathFileName;
    private bool _isApplicationPause;

    private List<int> _notificationIdList;
    private List<int> NotificationIdList {
        get {
            if (_notificationIdList == null) {
                _notificationIdList = new List<int>();
                AddNotificationIdsFromFile();
            }
            return _notificationIdList;
        }
    }

    public static LocalNotificationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject gameObject = GameObject.Find("LocalNotificationManager");
                if (gameObject)
                {
                    _instance = gameObject.GetComponent<LocalNotificationManager>();
                    if (_instance != null) {
                        DontDestroyOnLoad(gameObject);
                    }
                }
            }
            return _instance;
        }
    }

    #endregion

    #region MonoBehaviour

    protected void Start()
    {
        CancelNotifications();
    }

    protected void Update()
    {
        #if UNITY_ANDROID
        if (Input.GetKeyDown(KeyCode.Escape)) {
            SysDialog.Bindings.CreateApplicationQuitDialog();
        }
        #endif
    }

    public void OnApplicationPause(bool pause)
    {
        Dbg.Warning("LocalNotificationManager OnApplicationPause pause=" + pause);

        if (pause) {
            ScheduleNotifications();
        } else {
            CancelNotifications();
        }

        _isApplicationPause = pause;
    }

    public void OnApplicationQuit()
    {
        if (_isApplicationPause) {
            return;
        }

        try {
            ScheduleNotifications();
        } catch (System.Exception e) {
            Dbg.Exception("Scheduling notifications on ApplicationQuit Exception: " + e);
        }
    }

    #endregion

    #region public method

    public void CancelNotifications()
    {
        Dbg.Warning("Cancelling notifications");

        List<int> notificationIdList = NotificationIdList;
        if (notificationIdList != null && notificationIdList.Count > 0) {
#if UNITY_ANDROID
            Dbg.Warning("RemoveLocalNotification(Scheduled).");
            foreach (int notificationIdRef in notificationIdList) {
                Dbg.Warning("Cancelling notification with id: " + notificationIdRef);
                EtceteraAndroid.cancelNotification(notificationIdRef);
            }
#endif
            notificationIdList.Clear();
        }

        SaveNotificationIdsToFile();

#if UNITY_ANDROID
        Dbg.Warning("cancelAllNotifications");
        EtceteraAndroid.cancelAllNotifications();
#endif
    }

    #endregion

    #region private method

    public static NotificationPrefData ReadPreferences()
    {
        GeneralPrefManager generalPref = SG2Instance.GeneralPref;
        if (generalPref != null) {
            GeneralPrefData data = generalPref.Data;
            if (data != null && data.notification != null) {
                return MigrateNotificationPrefDataState.Migrate(data.notification);
            }
        }

        return new NotificationPrefData {
            isStaminaRecovery = true,
            isCumulativeLogin = true,
            version = NotificationPrefData.VERSION,
        };
    }

    protected void ScheduleNotifications()
    {
        // ログインしていない、またはゲストアカウントの場合は何もしない。
        if (SG2Instance.UserAccount == null || !SG2Instance.UserAccount.IsRegistered) {
            return;
        }

        var proxy = new UserProxy();
        if (!proxy.IsValid) {
            return;
        }

        Dbg.Warning("Scheduling Notifications");

        var notificationPrefs = ReadPreferences();

        if (notificationPrefs.isStaminaRecovery) {
            // スタミナ回復通知
            AddStaminaRecoveryNotification(proxy);
        } else {
            Dbg.Warning("AddLocalNotification Stamina Recovery: off");
        }

        if (notificationPrefs.isCumulativeLogin) {
            // 累計ログインボーナス受取通知
            AddCumulativeLoginNotification(proxy);
        } else {
            Dbg.Warning("AddLocalNotification Cumulative Login: off");
        }
        SaveNotificationIdsToFile();
    }

    private void AddStaminaRecoveryNotification(UserProxy proxy)
    {
        uint staminaFullTimeRemaining = proxy.StaminaFullTimeRemaining;
        if (staminaFullTimeRemaining > 0) {
            Dbg.Warning(" Stamina Recovery in " + staminaFullTimeRemaining);
#if UNITY_ANDROID
            var title   = I18nInstance.Translate("local_notifications.stamina_recovered.title");
            var message = I18nInstance.Translate("local_notifications.stamina_recovered.description");
            var notificationId = EtceteraAndroid.scheduleNotification(
                staminaFullTimeRemaining, title, message, message, null);
            Dbg.Warning("Scheduled stamina notification with id: " + notificationId);
            NotificationIdList.Add(notificationId);
#endif
        }
    }

    private void AddCumulativeLoginNotification(UserProxy proxy)
    {
        uint dailyBonusNotificationRemainSeconds = proxy.GetCumulativeLoginNotificationRemainSeconds();
        if (dailyBonusNotificationRemainSeconds <= 0) {
            return;
        }
        var dataUserGetRef = SG2Instance.User.Data;
        if (dataUserGetRef == null ||
            dataUserGetRef.cumulativeLogin == null) {
            Dbg.Error("cumulativeLogin data is null.");
            return;
        }

        uint nextCount = proxy.GetCumulativeLoginNotificationNextCount();
        if (nextCount == 0) {
            Dbg.Error("cumulativeLogin nextCount is 0.");
            return;
        }

        object[] argsArray = {
                I18nUtils.ToOrdinal(nextCount)
        };
        string message = I18nInstance.Translate("local_notifications.cumulative_login.description", argsArray);
        var scheduleDateTime = System.DateTime.Now.AddSeconds(dailyBonusNotificationRemainSeconds);
#if UNITY_ANDROID
        string title = I18nInstance.Translate("local_notifications.cumulative_login.title");

        int notificationId = EtceteraAndroid.scheduleNotification(
            dailyBonusNotificationRemainSeconds, title, message, message, null);

        Dbg.Warning("Scheduled Cumulative Login notification with id: " + notificationId);
        NotificationIdList.Add(notificationId);
#endif
    }

    private string GetNotificationIdListFileName()
    {
        if (_pathFileName == null) {
            _pathFileName = Path.Combine(Application.persistentDataPath, NOTIFICATION_ID_LIST_FILE_NAME);
        }
        return _pathFileName;
    }

    private void AddNotificationIdsFromFile()
    {
        byte[] data = IOUtils.ReadBinaryFile(GetNotificationIdListFileName());
        if (data != null) {
            try {
                using (var ms = new MemoryStream(data)) {
                    using (var reader = new BinaryReader(ms)) {
                        long length = ms.Length;
                        long remainLength = length;
                        const long SIZEOF_NOTIFICATION_ID = 4;
                        while (remainLength >= SIZEOF_NOTIFICATION_ID) {
                            int notificationId = reader.ReadInt32();
                            remainLength = (length - ms.Position);
                            Dbg.Warning("Read NotificationID " + notificationId);
                            NotificationIdList.Add(notificationId);
                        }
                    }
                }
            } catch (System.Exception e) {
                Dbg.Exception("Reading NotificationID from file Exception: " + e);
            }
        }
    }

    private void SaveNotificationIdsToFile()
    {
        List<int> notificationIdList = NotificationIdList;
        string fileName = GetNotificationIdListFileName();

        if (notificationIdList.Count > 0) {
            try {
                using (var ms = new MemoryStream()) {
                    using (var writer = new BinaryWriter(ms)) {
                        foreach (int notificationId in notificationIdList) {
                            writer.Write(notificationId);
                        }
                    }

                    if (IOUtils.WriteBinaryFile(fileName, ms.ToArray())) {
                        return;
                    }
                }
            } catch (System.Exception e) {
                Dbg.Exception("Writing NotificationID into file Exception: " + e);
            }
        }
        IOUtils.FileDelete(fileName);
    }
    #endregion
}
