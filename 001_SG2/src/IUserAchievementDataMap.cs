namespace SG2
{
    /// <summary>
    /// Read side of UserAchievementDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserAchievementDataMap
    {
    }
}
