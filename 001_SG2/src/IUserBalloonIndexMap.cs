namespace SG2
{
    /// <summary>
    /// Read side of UserBalloonIndexMap, as the game reads it.
    /// </summary>
    public partial interface IUserBalloonIndexMap
    {
    }
}
