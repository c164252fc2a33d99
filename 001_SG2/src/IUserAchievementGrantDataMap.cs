namespace SG2
{
    /// <summary>
    /// Read side of UserAchievementGrantDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserAchievementGrantDataMap
    {
    }
}
