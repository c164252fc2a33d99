/*
 * Header for friend-point gacha banners. It shows the user's friend points in haveValue and, when
 * given a badge handler, hooks it to the BadgeController found at "Header/Badge".
 */
using SG2;
using UnityEngine;


public class GachaBannerFriendHeader : GachaBannerHeaderBase
{
    public UILabel haveValue;

    public GachaBannerFriendHeader()
    {
    }

    public override void Initialize(IMasterGachaData masterGachaData, uint gachaId, BadgeController.OnDidChangeBadgeCountHandler onChangeBadgeCount = null)
    {
        base.Initialize(masterGachaData, gachaId, onChangeBadgeCount);

        // Base Initialize has already refreshed the points and resized the cell. The badge hookup
        // is skipped when no handler is passed.
        if (onChangeBadgeCount != null)
        {
            Transform badgeTransform = this.transform.Find("Header/Badge");
            BadgeController badgeController = badgeTransform.GetComponent<BadgeController>();
            badgeController.SetupChangeBadgeCountHandler(onChangeBadgeCount);
        }
    }

    public override void UpdatePoints()
    {
        UserProxy proxy = new UserProxy();
        this.haveValue.text = proxy.friendPoints.ToString("#,0");
    }
}
