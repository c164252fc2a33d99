/*
 * Keeps one scene-level set of badge counts for missions, gacha and friend features, read from SG2
 * user and master data. The Instance getter finds a GameObject named BadgeCountManager, keeps it
 * across scene loads and constructs it. Construction and every frame's Update both go through
 * UpdateData, which recomputes only when there is no user proxy or the current one reports IsOld.
 * Recalculate fills every cached field from its Calculate method, and then OnDidChangeBadgeCount
 * subscribers are notified. UpdateBadgeCount forces the same recalculation and notification
 * whenever it is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class BadgeCountManager : MonoConstructable
{
    public delegate void OnDidChangeBadgeCountHandler(BadgeCountManager badgeCountManager);
    public event OnDidChangeBadgeCountHandler OnDidChangeBadgeCount;

    protected static BadgeCountManager _instance = null;
    /// <summary>
    /// Resolves the singleton on first access. It returns null while no GameObject named
    /// BadgeCountManager carrying this component exists, and it retries the lookup on every later
    /// access until one is found.
    /// </summary>
    public static BadgeCountManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject objTarget = GameObject.Find("BadgeCountManager");
                if (objTarget != null)
                {
                    _instance = objTarget.GetComponent<BadgeCountManager>();
                    if (_instance != null)
                    {
                        // Construct is called here so that OnConstruct computes the counts before
                        // the instance is returned.
                        DontDestroyOnLoad(objTarget);
                        _instance.enabled = true;
                        _instance.Construct();
                    }
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Each cached count below is written only by Recalculate. The getters never recompute.
    /// </summary>
    protected int _missionCount;
    /// <summary>
    /// ミッションのバッジ表示回数を取得する.
    /// </summary>
    public int MissionCount
    {
        get { return this._missionCount; }
    }

    protected int _specialMissionCount;
    /// <summary>
    /// ミッションのうちスペシャルミッションのバッジ表示回数を取得する.
    /// </summary>
    public int SpecialMissionCount
    {
        get { return this._specialMissionCount; }
    }

    protected int _huntMissionCount;
    /// <summary>
    /// ミッションのうち狩りのバッジ表示回数を取得する.
    /// </summary>
    public int HuntMissionCount
    {
        get { return this._huntMissionCount; }
    }

    protected int _gachaCount;
    /// <summary>
    /// ガチャのバッジ表示回数を取得する.
    /// </summary>
    public int GachaCount
    {
        get { return this._gachaCount;}
    }

    protected int _friendGachaCount;
    /// <summary>
    /// ガチャのうち義理ガチャのバッジ表示回数を取得する.
    /// </summary>
    public int FriendGachaCount
    {
        get { return this._friendGachaCount; }
    }

    protected int _friendCount;
    /// <summary>
    /// 義理のバッジ表示回数を取得する.
    /// </summary>
    public int FriendCount
    {
        get { return this._friendCount; }
    }

    protected int _approvalPendingCount;
    /// <summary>
    /// 義理のうち承認待ちのバッジ表示回数を取得する.
    /// </summary>
    public int ApprovalPendingCount
    {
        get { return this._approvalPendingCount; }
    }

    protected int _unreadMessageCount;
    /// <summary>
    /// 義理のうち未読メッセージのバッジ表示回数を取得する.
    /// </summary>
    public int UnreadMessageCount
    {
        get { return this._unreadMessageCount; }
    }

    protected int _presentFromProviderCount;
    /// <summary>
    /// 配信元からのプレゼントのバッジ表示回数を取得する.
    /// </summary>
    public int PresentFromProviderCount
    {
        get { return this._presentFromProviderCount; }
    }

    /// <summary>
    /// User proxy whose friendPoints feeds the friend gacha count. It is null while no registered
    /// account exists.
    /// </summary>
    protected SG2.UserProxy _userProxy;

    protected override bool OnConstruct()
    {
        this.UpdateData();

        return true;
    }

    protected void ReloadUserProxy()
    {
        // The old proxy is dropped first. If the account is missing or unregistered, _userProxy
        // stays null and UpdateData skips recalculation.
        this._userProxy = null;

        if (SG2Instance.UserAccount != null && SG2Instance.UserAccount.IsRegistered)
        {
            this._userProxy = new SG2.UserProxy();
        }
    }

    protected void UpdateData()
    {
        // Runs every frame, but does work only when the proxy is missing or stale. With no
        // registered user nothing is recomputed and no event fires, so the counts keep their last
        // values (zero before any calculation).
        if (this._userProxy == null || this._userProxy.IsOld )
        {
            this.ReloadUserProxy();
            if (this._userProxy == null)
            {
                return;
            }
            this.Recalculate();
            this.OnChangeBadgeCount();
        }
    }

    protected void Update()
    {
        this.UpdateData();
    }

    protected void OnChangeBadgeCount()
    {
        if ( this.OnDidChangeBadgeCount != null )
        {
            this.OnDidChangeBadgeCount(this);
        }
    }

    protected void Recalculate()
    {
        // Each Calculate call queries the data afresh. The totals for missions and friends call
        // their part methods again rather than reusing the fields set on the neighbouring lines.
        this._missionCount = this.CalculateMissionCount();
        this._specialMissionCount = this.CalculateSpecialMissionCount();
        this._huntMissionCount = this.CalculateHuntMissionCount();
        this._gachaCount = this.CalculateGachaCount();
        this._friendGachaCount = this.CalculateFriendGachaCount();
        this._friendCount = this.CalculateFriendCount();
        this._approvalPendingCount = this.CalculateApprovalPendingCount();
        this._unreadMessageCount = this.CalculateUnreadMessageCount();
        this._presentFromProviderCount = this.CalculatePresentFromProviderCount();
    }

    /// <summary>
    /// バッチ表示に関するバッジカウント更新を行う.
    /// </summary>
    public void UpdateBadgeCount()
    {
        // Unlike UpdateData, this ignores proxy staleness and always notifies.
        // CalculateFriendGachaCount reads _userProxy, so this expects UpdateData to have created
        // one.
        this.Recalculate();
        this.OnChangeBadgeCount();
    }

    /// <summary>
    /// バッチ表示回数を求める.
    /// </summary>
    /// <returns>表示回数</returns>
    protected int CalculateMissionCount()
    {
        // Sum of the two mission parts. For example, 3 uncleared special missions plus 1 open hunt
        // gives 4.
        return CalculateSpecialMissionCount() + CalculateHuntMissionCount();
    }

    /// <summary>
    /// スペシャルミッションのバッチ表示回数を求める.
    /// </summary>
    /// <returns>表示回数</returns>
    protected int CalculateSpecialMissionCount()
    {
        int count = 0;
        // Counts special-mission dungeons that are active, already published (publishAt not later
        // than the proxy's current date) and not cleared. Each failed check continues to the next
        // entry, and a null participation list yields 0.
        SG2.UserDungeonParticipationListProxy dungeonParticipations = new SG2.UserDungeonParticipationListProxy((uint)SG2.MasterDungeonProxy.DungeonType.SpecialMission, false);
        if (dungeonParticipations.Participations != null)
        {
            foreach (var item in dungeonParticipations.Participations)
            {
                if (!item.proxy.IsActive)
                {
                    continue;
                }

                if (item.proxy.publishAt > item.proxy.GetNowDate())
                {
                    continue;
                }

                if (item.clearState == SG2.UserDungeonParticipationListProxy.ClearState.Cleared)
                {
                    continue;
                }

                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// 狩りのバッチ表示回数を求める.
    /// </summary>
    /// <returns>表示回数</returns>
    protected int CalculateHuntMissionCount()
    {
        // Yields at most 1. The badge shows only when a current hunt event exists, is not cleared,
        // and has the publish status Publishing.
        SG2.UserDungeonParticipationListProxy huntList = new SG2.UserDungeonParticipationListProxy((uint)SG2.MasterDungeonProxy.DungeonType.Hunt, false);
        SG2.UserDungeonParticipationListProxy.DungeonParticipation huntDungeonParticipation = huntList.GetCurrentPublishHuntEvent();

        if (huntDungeonParticipation != null)
        {
            SG2.MasterDungeonProxy masterDungeonProxy = huntDungeonParticipation.proxy;
            if (huntDungeonParticipation.clearState != SG2.UserDungeonParticipationListProxy.ClearState.Cleared)
            {
                if (masterDungeonProxy.GetPublishStatus() == (uint)SG2.MasterDungeonProxy.PublishStatus.Publishing)
                {
                    return 1;
                }
            }
        }

        return 0;
    }
    
    /// <summary>
    /// ガチャのバッチ表示を求める.
    /// </summary>
    /// <returns>ガチャの表示回数</returns>
    protected int CalculateGachaCount()
    {
        return CalculateFriendGachaCount();
    }

    /// <summary>
    /// 義理ガチャのバッチ表示を求める.
    /// </summary>
    /// <returns>義理ガチャの表示回数</returns>
    protected int CalculateFriendGachaCount()
    {
        int count = 0;
        SG2.IMasterGachaDataMap masterGachaDataList = SG2Instance.Master.Data.gachas;
        SG2.Client client = SG2Instance.Client;
        // Server time in the uint form used by the master gacha start and end dates.
        uint nowTime = TimeUtils.LongToUint(client.CurrentRemoteTime);
        foreach (var item in masterGachaDataList)
        {
            SG2.MasterGachaData masterGachaData = item.Value;
            if (masterGachaData == null
                || !masterGachaData.IsFriendGacha)
            {
                continue;
            }

            // Both bounds are exclusive, so a gacha that starts exactly now or ends exactly now is
            // skipped.
            if (masterGachaData.startDate >= nowTime
                || masterGachaData.endDate <= nowTime)
            {
                continue;
            }

            // 義理ポイントのガチャは1件のみしかでない
            count = (int)(_userProxy.friendPoints / masterGachaData.price);

            // The count is how many draws the friend points cover, using integer division: 250
            // points at a price of 100 gives 2. The loop stops at the first friend gacha inside
            // its time window.
            break;
        }

        return count;
    }

    /// <summary>
    /// 義理のバッチ表示回数を求める.
    /// </summary>
    protected int CalculateFriendCount()
    {
        // Sum of pending friend requests, unread messages and new service-mail presents.
        return CalculateApprovalPendingCount() + CalculateUnreadMessageCount() + CalculatePresentFromProviderCount();
    }

    /// <summary>
    /// 義理のうち承認待ちのバッチ表示回数を求める.
    /// </summary>
    protected int CalculateApprovalPendingCount()
    {
        int count = 0;
        SG2.IUserFriendRequestListHeadData frienRequestList = SG2Instance.User.Data.friendRequests;
        if (frienRequestList != null
            && frienRequestList.profiles != null)
        {
            // Each pending friend-request profile counts as one. A missing list or profile
            // collection counts as zero.
            count = frienRequestList.profiles.Count;
        }

        return count;
    }

    /// <summary>
    /// 義理のうち未読メッセージのバッチ表示回数を求める.
    /// </summary>
    protected int CalculateUnreadMessageCount()
    {
        int count = 0;

        return count;
    }

    /// <summary>
    /// 義理のうち配信元からのプレゼントのバッチ表示回数を求める.
    /// </summary>
    protected int CalculatePresentFromProviderCount()
    {
        int count = 0;

        SG2.UserServiceMailDataMap serviceMails  = SG2Instance.User.Data.serviceMails;

        if (serviceMails != null)
        {
            int serviceNum = 0;
            // serviceNum accumulates across every key, so after the loop count holds the total of
            // valid, new mails in all lists. Null lists and null, invalid or non-new mails are
            // skipped. For example, two keys with 2 and 1 qualifying mails give 3.
            foreach (KeyValuePair<string, List<SG2.UserServiceMailData>> pair in serviceMails)
            {
                List<SG2.UserServiceMailData> list = pair.Value;
                if (list == null)
                {
                    continue;
                }
                foreach (SG2.UserServiceMailData data in list)
                {
                    if (data == null
                        || !data.IsValid
                        || !data.IsNew)
                    {
                        continue;
                    }
                    serviceNum++;
                }
                count = serviceNum;
            }
        }

        return count;
    }
}
