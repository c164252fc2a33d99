/*
 * Next cumulative-login time and count, plus the reward data.
 */
namespace SG2
{
	public partial interface IUserCumulativeLoginInfo
	{
        uint nextLoginAt { get; }
        uint nextCount { get; }

        UserCumulativeLoginRewardData rewardData { get; }
    }
}
