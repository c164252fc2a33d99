/*
 * Connects a friend-gacha banner's "Have" point display and "Badge" child to anchor widgets
 * supplied by the caller. It writes the user's friend points into the "Value" label and registers
 * OnChangeBadgeCount as the badge's count source.
 */
using Holoville.HOTween;
using SG2;
using UnityEngine;

public class FriendGachaBannerInfo : MonoBehaviour
{
    public FriendGachaBannerInfo()
    {
    }

    /// <summary>
    /// Each child's UIAnchorEx, if it has one, is pointed at its own container. The point total is
    /// then formatted with thousands separators, so 12345 is shown as "12,345".
    /// </summary>
    public void SetUp(UIWidget badgeAnchorParent, UIWidget pointAnchorParent)
    {
        GameObject pointRoot = base.transform.FindChild("Have").gameObject;
        if (pointRoot == null)
        {
            return;
        }
        GameObject badgeRoot = base.transform.FindChild("Badge").gameObject;
        if (badgeRoot == null)
        {
            return;
        }
        UIAnchorEx pointAnchorEx = pointRoot.GetComponent<UIAnchorEx>();
        if (pointAnchorEx != null)
        {
            pointAnchorEx.widgetContainer = pointAnchorParent;
        }

        // The same variable is reused here for the badge child's anchor.
        pointAnchorEx = badgeRoot.GetComponent<UIAnchorEx>();
        if (pointAnchorEx != null)
        {
            pointAnchorEx.widgetContainer = badgeAnchorParent;
        }
        UserProxy proxy = new UserProxy();
        
        BadgeController badgeController;
        badgeController = badgeRoot.GetComponent<BadgeController>();
        badgeController.SetupChangeBadgeCountHandler(new BadgeController.OnDidChangeBadgeCountHandler(this.OnChangeBadgeCount));
        UILabel pointLabel;
        pointLabel = pointRoot.transform.FindChild("Value").gameObject.GetComponent<UILabel>();
        pointLabel.text = proxy.friendPoints.ToString("#,0");
    }

    
    /// <summary>
    /// Returns 0 while the tutorial is enabled. Otherwise it returns the manager's friend gacha
    /// count.
    /// </summary>
    private int OnChangeBadgeCount(BadgeCountManager badgeCountManager)
    {
        if (MenuController.IsTutorialEnabled)
        {
            return 0;
        }
        else
        {
            return (badgeCountManager.FriendGachaCount);
        }
    }
}
