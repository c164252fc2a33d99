/*
 * Reward popup that fills its icon and a translated message from one reward. Setup initializes
 * bonusIcon and then uses the reward value as the message's only parameter. Close adds a
 * 0.2-second close animation.
 */
using UnityEngine;

public class ServiceMailRewardPopup : SimpleMessagePopup
{
    public ServiceMailRewardIcon bonusIcon;

    public void Setup(SG2.UserRewardData reward, string key)
    {
        bonusIcon.Initialize(reward);
        UpdateRewardMessage(reward, key);
    }

    protected void UpdateRewardMessage(SG2.UserRewardData reward, string format)
    {
        string key = UserRewardFormatUtils.GetRewardI18nKey(reward.type, format);
        object value = UserRewardFormatUtils.GetRewardValueString(reward);
        SetupMessage(key, new object[]{value});
    }

    //
    // SimpleScreen.
    //
    public override void Close()
    {
        base.Close();
        AnimateClose(true, 0.2f);
    }
}
