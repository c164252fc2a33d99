namespace SG2
{
    /// <summary>
    /// Read side of UserRewardDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserRewardDataMap
    {
    }
}
